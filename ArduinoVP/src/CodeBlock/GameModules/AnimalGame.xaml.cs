/*
 * Collects one numeric setting for each of ten rows and sends them to the main window for
 * building. Each row click reads that row control's current result into its slot of gameSetting.
 * It then reapplies a limit that keeps SetGorillaFree true only while no row has a result of 8 or
 * more. The rows are put into mAnimalResList only once the window has loaded. Pressing play passes
 * every slot to StartGameModule under the row's name and only then calls Run_Build.
 */
using ArduinoVP.CodeBlock.LogicBox;
using CommUtil;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NLog;
using Newtonsoft.Json;
using ArduinoVP.CodeBlock.View;

namespace ArduinoVP.CodeBlock.GameModules
{
	/// <summary>
	/// AnimalGame.xaml 的交互邏輯
	/// </summary>
	///
	public partial class AnimalGame : GameBaseWindow
	{
		//宣告一個array，點擊checkBox後處理
		string[] gameSetting = new string[10];
		/// <summary>
		/// Holds the ten row controls in display order; stays empty until Window_Loaded fills it.
		/// </summary>
		private List<IAnimalGameResult> mAnimalResList;

		public AnimalGame(MainWindow win)
		{
			this.InitializeComponent();
			SetMainWindow(win);

			//init
			mAnimalResList = new List<IAnimalGameResult>();

		}

		/// <summary>
		/// Wraps each slot as a one-item list under the LED value key, because StartGameModule
		/// takes a list per module. A row that was never clicked still holds null in its slot, and
		/// that null is what is sent.
		/// </summary>
		private void PlayAnimalGame(object sender, MouseButtonEventArgs e)
		{
			List<KeyValueDataObj> dataRow1 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow2 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow3 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow4 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow5 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow6 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow7 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow8 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow9 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> dataRow10 = new List<KeyValueDataObj>();


			dataRow1.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[0]));
			dataRow2.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[1]));
			dataRow3.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[2]));
			dataRow4.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[3]));
			dataRow5.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[4]));
			dataRow6.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[5]));
			dataRow7.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[6]));
			dataRow8.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[7]));
			dataRow9.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[8]));
			dataRow10.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, gameSetting[9]));

			mWin.StartGameModule("Row1", dataRow1);
			mWin.StartGameModule("Row2", dataRow2);
			mWin.StartGameModule("Row3", dataRow3);
			mWin.StartGameModule("Row4", dataRow4);
			mWin.StartGameModule("Row5", dataRow5);
			mWin.StartGameModule("Row6", dataRow6);
			mWin.StartGameModule("Row7", dataRow7);
			mWin.StartGameModule("Row8", dataRow8);
			mWin.StartGameModule("Row9", dataRow9);
			mWin.StartGameModule("Row10", dataRow10);

			// Runs once, after all ten modules have their values, so the build sees every row.
			mWin.Run_Build();
		}

		/// <summary>
		/// Sets every row control back to result 1. The strings in gameSetting keep their last
		/// clicked values until each row is clicked again.
		/// </summary>
		private void AnimalGameRefresh(object sender, MouseButtonEventArgs e)
		{
			foreach (var mItem in mAnimalResList)
			{
				mItem.SetGameResult(1);
			}
		}

		private void AnimalGameInfo(object sender, MouseButtonEventArgs e)
		{
			Process.Start("http://vendor.example/products-data?id=406");
		}

		/// <summary>
		/// Example: with results 3, 8 and 1, the scan stops at the 8, so every row, including the
		/// one holding 8, gets SetGorillaFree(false). Once no row is at 8 or higher, all rows get
		/// true again.
		/// </summary>
		private void CheckOnlyOneGorilla()
		{
			bool isAllowed = true;
			
			foreach (var item in mAnimalResList)
			{
				if (item.GetGameResult() >= 8)
				{
					isAllowed = false;
					break;
				}
			}
			foreach (var item in mAnimalResList)
			{
				item.SetGorillaFree(isAllowed);
			}
		}

		/// <summary>
		/// The ref parameter is an element of the gameSetting array, so the assignment writes
		/// straight into that row's slot. The limit check runs after the slot is written and covers
		/// all rows, not only the clicked one.
		/// </summary>
		private void CommonRowClickHandler(IAnimalGameResult animalRes, ref string gameSetting)
		{
		
			int selectedKey = animalRes.GetGameResult();
			gameSetting = selectedKey.ToString();
			CheckOnlyOneGorilla();
		}

		/// <summary>
		/// Each handler ties one row control to its zero-based slot: Row1 to index 0, through Row10
		/// to index 9.
		/// </summary>
		private void Row1Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row1, ref gameSetting[0]);
		}
		private void Row2Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row2, ref gameSetting[1]);
		}
		private void Row3Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row3, ref gameSetting[2]);
		}
		private void Row4Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row4, ref gameSetting[3]);
		}
		private void Row5Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row5, ref gameSetting[4]);
		}
		private void Row6Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row6, ref gameSetting[5]);
		}
		private void Row7Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row7, ref gameSetting[6]);
		}
		private void Row8Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row8, ref gameSetting[7]);
		}
		private void Row9Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row9, ref gameSetting[8]);
		}
		private void Row10Clicked(object sender, RoutedEventArgs e)
		{
			CommonRowClickHandler(Row10, ref gameSetting[9]);
		}

		/// <summary>
		/// Rows are added in the same order as the XAML rows. Before this runs, the list is empty,
		/// so refresh and the limit check change nothing.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//inti the info
			mAnimalResList.Add(Row1);
			mAnimalResList.Add(Row2);
			mAnimalResList.Add(Row3);
			mAnimalResList.Add(Row4);
			mAnimalResList.Add(Row5);
			mAnimalResList.Add(Row6);
			mAnimalResList.Add(Row7);
			mAnimalResList.Add(Row8);
			mAnimalResList.Add(Row9);
			mAnimalResList.Add(Row10);
		}
	}
}
