/*
 * Lets the learner draw one wire from each of four range connectors to one of four bulbs, then
 * sends the chosen bulb labels to the main window. Clicking a range connector sets clickedLine and
 * start. While clickedLine is nonzero, each mouse move redraws that range's Line, through tmp,
 * from start to the cursor. Clicking a free bulb fixes the line on the bulb's point, stores the
 * bulb's label in rangeToBulb and sets clickedLine back to 0. Play sends the four labels in
 * reverse slot order and builds; reset clears the canvas and all slots.
 */
using ArduinoVP.CodeBlock.LogicBox;
using CommUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NLog;
using Newtonsoft.Json;

namespace ArduinoVP.CodeBlock.GameModules
{
	/// <summary>
	/// CanCarGame.xaml 的交互邏輯
	/// </summary>
	/// 

	public partial class CanCarGame : GameBaseWindow
	{
		/// <summary>
		/// One reusable Line per range; the same object is removed from DrawCanvas and added back
		/// rather than replaced.
		/// </summary>
		private System.Windows.Shapes.Line newLine1 = new System.Windows.Shapes.Line();
		private System.Windows.Shapes.Line newLine2 = new System.Windows.Shapes.Line();
		private System.Windows.Shapes.Line newLine3 = new System.Windows.Shapes.Line();
		private System.Windows.Shapes.Line newLine4 = new System.Windows.Shapes.Line();
		Point org = new Point(0, 0);
		Point start;
		Point end;
		byte clickedLine = 0;//20150407 - byte range: 0 - 255，因為不想有負的，所以用byte(0 ~ 255)
							   //20150616 - 用來存目前線與哪個燈號連動
		System.Windows.Shapes.Line tmp;
		/// <summary>
		/// Each bulb handler checks its key here but stores the same value as a literal through
		/// SelectBulb, so the two must be changed together.
		/// </summary>
		private static readonly string KEY_BULB_1 = "1";
		private static readonly string KEY_BULB_2 = "3";
		private static readonly string KEY_BULB_3 = "7";
		private static readonly string KEY_BULB_4 = "15";
		 //20150616 - 用來存目前各射線的光源, 103-3-27 change for later on use to store the value
		string[] rangeToBulb = new string[4];

		public CanCarGame(MainWindow win)
		{
			this.InitializeComponent();
			SetMainWindow(win);
		}

		#region Wire Game 20150407
		/// <summary>
		/// Clears the slot and the line of whichever other range was still pending, so only one
		/// wire follows the mouse, and this range's own slot. With clickedLine at 0, only the own
		/// slot is cleared.
		/// </summary>
		private void line8797_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//箭頭指向與光源相連的點,因此當三條射線移到這裡時，要先去除之前的值，在重新選擇
			RemoveBulb(clickedLine);
			RemoveBulb(1);

			//射線沒歸位，當原先的燈被選中
			if (clickedLine == 2)
				DrawCanvas.Children.Remove(newLine2);
			else if (clickedLine == 3)
				DrawCanvas.Children.Remove(newLine3);
			else if (clickedLine == 4)
				DrawCanvas.Children.Remove(newLine4);
			
			// This point matches the connector's margin of 120,368; range 1 maps to
			// rangeToBulb[0].
			start = new Point(120, 368);
			clickedLine = 1;
		}

		private void line7787_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//箭頭指向與光源相連的點,因此當三條射線移到這裡時，要先去除之前的值，在重新選擇
			RemoveBulb(clickedLine);
			RemoveBulb(2);

			//射線沒歸位，當原先的燈被選中
			if (clickedLine == 1)
				DrawCanvas.Children.Remove(newLine1);
			else if (clickedLine == 3)
				DrawCanvas.Children.Remove(newLine3);
			else if (clickedLine == 4)
				DrawCanvas.Children.Remove(newLine4);

			start = new Point(263, 368);
			clickedLine = 2;
		}

		private void line6777_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//箭頭指向與光源相連的點,因此當三條射線移到這裡時，要先去除之前的值，在重新選擇
			RemoveBulb(clickedLine);
			RemoveBulb(3);

			//射線沒歸位，當原先的燈被選中
			if (clickedLine == 1)
				DrawCanvas.Children.Remove(newLine1);
			else if (clickedLine == 2)
				DrawCanvas.Children.Remove(newLine2);
			else if (clickedLine == 4)
				DrawCanvas.Children.Remove(newLine4);
			
			start = new Point(414, 368);
			clickedLine = 3;
		}

		private void line5767_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//箭頭指向與光源相連的點,因此當三條射線移到這裡時，要先去除之前的值，在重新選擇
			RemoveBulb(clickedLine);
			RemoveBulb(4);

			//射線沒歸位，當原先的燈被選中
			if (clickedLine == 1)
				DrawCanvas.Children.Remove(newLine1);
			else if (clickedLine == 2)
				DrawCanvas.Children.Remove(newLine2);
			else if (clickedLine == 3)
				DrawCanvas.Children.Remove(newLine3);
			
			start = new Point(557, 368);
			clickedLine = 4;
		}

		/// <summary>
		/// Removes every drawn line at once, then empties all four slots through RemoveBulb with
		/// ranges 1 to 4. Setting clickedLine to 0 stops mouse moves from drawing.
		/// </summary>
		private void ResetCanCarGame()
		{
			DrawCanvas.Children.Clear();
			//重設
			for (int i = 1; i < 5; i++)
			{
				RemoveBulb((byte)i);  
			}
			clickedLine = 0;
		}


		#endregion




		#region Function Code

		/// <summary>
		/// Returns true when any range already holds key, so each bulb can take only one wire. A
		/// key that StringUtil.IsStrNull flags returns false before the loop, and null or empty
		/// slots never equal a bulb key.
		/// </summary>
		private bool IsBulbSelected( string key )
		{
			bool isSelected = false;

			if (StringUtil.IsStrNull(key))
			{
				return isSelected;
			}

			for (byte i = 0; i < 4; i++)
			{
				if (key.Equals(rangeToBulb[i]) == true)
				{
					isSelected = true;
					break;
				}
			}

			return isSelected;
		}


		/// <summary>
		/// Acts only when this bulb is free and a range is pending. Example: with range 1 picked,
		/// start is 120,368, so the line is fixed from there to 95,465 and rangeToBulb[0] becomes
		/// "1". clickedLine then goes to 0, so the next mouse move leaves the line alone.
		/// </summary>
		private void Bulb1label(object sender, MouseButtonEventArgs e)
		{
			if (IsBulbSelected(KEY_BULB_1) == false && clickedLine != 0)
			{
				// The Line is removed before it is added back because an element can have only one
				// parent panel, and adding it a second time throws.
				DrawCanvas.Children.Remove(tmp);
				end = new Point(95, 465);
				tmp.Stroke = System.Windows.Media.Brushes.Red;
				tmp.StrokeThickness = 2;
				tmp.X1 = start.X;
				tmp.Y1 = start.Y;
				tmp.X2 = end.X;
				tmp.Y2 = end.Y;
				DrawCanvas.Children.Add(tmp);

				SelectBulb(clickedLine, "1");

				clickedLine = 0;
			}
		
		}

		/// <summary>
		/// Same steps as the first bulb, ending at 256,465 and storing "3".
		/// </summary>
		private void Bulb2label(object sender, MouseButtonEventArgs e)
		{
			if (IsBulbSelected(KEY_BULB_2) == false && clickedLine != 0)
			{
				DrawCanvas.Children.Remove(tmp);
				end = new Point(256, 465);

				tmp.Stroke = System.Windows.Media.Brushes.Red;
				tmp.StrokeThickness = 2;
				tmp.X1 = start.X;
				tmp.Y1 = start.Y;
				tmp.X2 = end.X;
				tmp.Y2 = end.Y;
				DrawCanvas.Children.Add(tmp);

				SelectBulb(clickedLine, "3");

				clickedLine = 0;
			}
		}

		private void Bulb3label(object sender, MouseButtonEventArgs e)
		{
			if (IsBulbSelected(KEY_BULB_3) == false && clickedLine != 0)
			{
				DrawCanvas.Children.Remove(tmp);
				end = new Point(424, 465);
				tmp.Stroke = System.Windows.Media.Brushes.Red;
				tmp.StrokeThickness = 2;
				tmp.X1 = start.X;
				tmp.Y1 = start.Y;
				tmp.X2 = end.X;
				tmp.Y2 = end.Y;
				DrawCanvas.Children.Add(tmp);

				SelectBulb(clickedLine, "7");

				clickedLine = 0;
			}
		}

		private void Bulb4label(object sender, MouseButtonEventArgs e)
		{
			if (IsBulbSelected(KEY_BULB_4) == false && clickedLine != 0)
			{
				DrawCanvas.Children.Remove(tmp);
				end = new Point(592, 465);
				tmp.Stroke = System.Windows.Media.Brushes.Red;
				tmp.StrokeThickness = 2;
				tmp.X1 = start.X;
				tmp.Y1 = start.Y;
				tmp.X2 = end.X;
				tmp.Y2 = end.Y;
				DrawCanvas.Children.Add(tmp);

				SelectBulb(clickedLine, "15");

				clickedLine = 0;
			}
		}

		private void ResetThisGame(object sender, MouseButtonEventArgs e)
		{
			ResetCanCarGame();
		}

		/// <summary>
		/// Each move removes the pending range's Line and adds it again with its end at the cursor.
		/// With clickedLine at 0, the default case returns and nothing is drawn.
		/// </summary>
		private void RedPointConnector_MouseMove(object sender, MouseEventArgs e)
		{
			switch (clickedLine)
			{
				case 1:
					if (newLine1 != null)
						DrawCanvas.Children.Remove(newLine1);
               
					tmp = newLine1;
					break;
				case 2:
					if (newLine1 != null)
						DrawCanvas.Children.Remove(newLine2);
				   
					tmp = newLine2;
					break;
				case 3:
					if (newLine1 != null)
						DrawCanvas.Children.Remove(newLine3);
				    
					tmp = newLine3;
					break;
				case 4:
					if (newLine4 != null)
						DrawCanvas.Children.Remove(newLine4);
					
					tmp = newLine4;
					break;
				default:
					return;
			}
			end = e.GetPosition(this);
			tmp.Stroke = System.Windows.Media.Brushes.Red;
			tmp.StrokeThickness = 2;
			tmp.X1 = start.X;
			tmp.Y1 = start.Y;
			tmp.X2 = end.X;
			tmp.Y2 = end.Y;
			DrawCanvas.Children.Add(tmp);
		}

		/// <summary>
		/// Slot order is reversed here: rangeToBulb[3], set from the connector at x 557, goes to
		/// Range5767, and slot 0, set from the connector at x 120, goes to Range8797. Slots that
		/// were never wired are sent as null or empty strings.
		/// </summary>
		private void playCanCarGame(object sender, MouseButtonEventArgs e)
		{
			List<KeyValueDataObj> data1 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> data2 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> data3 = new List<KeyValueDataObj>();
			List<KeyValueDataObj> data4 = new List<KeyValueDataObj>();

			data1.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, rangeToBulb[3]));
			data2.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, rangeToBulb[2]));
			data3.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, rangeToBulb[1]));
			data4.Add(new KeyValueDataObj(LBView_LED.KEY_LED_VALUE, rangeToBulb[0]));

			mWin.StartGameModule("Range5767", data1);
			mWin.StartGameModule("Range6777", data2);
			mWin.StartGameModule("Range7787", data3);
			mWin.StartGameModule("Range8797", data4);
			mWin.Run_Build();
		}

		private void CanCarInfo(object sender, MouseButtonEventArgs e)
		{
			Process.Start("http://vendor.example/products-data?id=407");
		}

		/// <summary>
		/// Ranges are 1 to 4 and map to indexes 0 to 3; any other value, including the 0 that
		/// clickedLine holds when nothing is pending, is ignored. The empty string makes
		/// IsBulbSelected treat the old bulb as free.
		/// </summary>
		private void RemoveBulb(byte range)
		{
			if (range < 1 || range > 4)
			{
				return;
			}
			rangeToBulb[range - 1] = "";
		}

		/// <summary>
		/// Maps ranges 1 to 4 onto slots 0 to 3; any other value leaves every slot unchanged.
		/// </summary>
		private void SelectBulb(byte range, string bulbLabel)
		{
			switch (range)
			{
				case 1:
					rangeToBulb[0] = bulbLabel;
					break;

				case 2:
					rangeToBulb[1] = bulbLabel;
					break;

				case 3:
					rangeToBulb[2] = bulbLabel;
					break;

				case 4:
					rangeToBulb[3] = bulbLabel;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Public wrapper that lets other callers ask the base window whether this game window has
		/// loaded.
		/// </summary>
		public bool IsCanCarWinLoaded()
		{
			return IsGameWindowLoaded();
		}

		/// <summary>
		/// Public wrapper that passes a focus request to the base window's GameWinFocus.
		/// </summary>
		public void CanCarFocus()
		{
			GameWinFocus();
		}

		#endregion
	}


}
