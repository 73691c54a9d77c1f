/*
 * Hosts the block-programming editor and routes its work between the visual program area, a build
 * server reached through the comm object from SetBrivetorCommID, and the board on the serial link.
 * A one-second timer drives heartbeats, command timeouts, the flashing watchdog and deferred
 * shutdowns. Build responses arrive as base64 gzip hex, are written to disk and flashed by
 * starting avrdude, whose '#' progress on stderr feeds the build progress window. Projects can be
 * parked on a stack in the shared data object and popped back later. That is how game windows
 * borrow the editor and how the window closes and reopens the device-detect form after a link
 * failure.
 */
using ArduinoVP.CodeBlock.LogicBox;
using ArduinoVP.CodeBlock.View;
using ArduinoVP.Events;
using ArduinoVP.Zenvevo;
using ArduinoVP.Properties;
using ArduinoVP.Utils;
using CommUtil;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ArduinoVP.Lang;

namespace ArduinoVP
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Gates the user-code buttons: the variable group's editor button and the user-code block
        /// button that UpdateModuleByCourse adds for both project types.
        /// </summary>
        private static bool ENABLE_USER_CODE = true;//---是否啟用使用者自訂Code功能

        /// <summary>
        /// Both heartbeat values count ticks of the one-second timer, so a beat goes out every 120
        /// to 179 ticks.
        /// </summary>
        private static int HEART_BEAT_TICK_BASE = 120;//---心跳基本時間
        private static int HEART_BEAT_TICK_RAND_MAX = 60;//---心跳每次增加現的時間

        private static Logger mLogger = LogManager.GetCurrentClassLogger();
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        private string mProjectName = "";//---專案存檔名稱，空白代表未存檔
        private BrivetorWinLayout mMainWinLayout = BrivetorWinLayout.Tab;

        private Random mRand = new Random();

        /// <summary>
        /// Set from the server response handler and read on the next timer tick, which then runs
        /// TemporarilyCloseHandler outside the dispatcher callback.
        /// </summary>
        private bool mIsTemporarilyCloseApp = false;//---當isOpenDetectedForm == true時，是否臨時關閉本app

        private VariableEditForm mVarEditForm = null;
        private UserEditCodeForm mUserVarEditForm = null;
        private ConsoleForm mConsoleForm = null;
        private CodeForm mCodeForm = null;
        private CodeForm mPythonForm = null;

        private CodeBlock.GameModules.AnimalGame mAnimalGame = null;
        private CodeBlock.GameModules.PushEggGame mPushEggGame = null;
        private CodeBlock.GameModules.CanCarGame mCanCarGame = null;
        private CodeBlock.GameModules.QuidditchGame mQuidditchGame = null;//---魁地奇遊戲(Harry Potter)

        /// <summary>
        /// Created in Window_Loaded only when a server comm object is already assigned, so the
        /// heartbeat, the command timeouts and the flashing watchdog all depend on
        /// SetBrivetorCommID being called before the window loads.
        /// </summary>
        private System.Windows.Forms.Timer mHeartBeatTimer = null;//---心跳定時器
        private int mHeartBeatTick = 0;//---心跳Timer

        /// <summary>
        /// Counted down once per timer tick; any decoded server response resets it to 0, and
        /// reaching 0 by counting shows the timeout message.
        /// </summary>
        private int mBrivetorCommandTimeout = 0;//---0: 未啟動, >0指定時間, 到時代表傳送Timeout

        private CategoryButton btnGrpStructure;
        private CategoryButton btnGrpOperator;
        private CategoryButton btnGrpVariable;
        private CategoryButton btnGrpFunction;
        private CategoryButton btnGrpModule;
        private CategoryButton btnGrpGame;
        private CategoryButton btnLed;

        /// <summary>
        /// Label shown in the build progress window during flashing; it moves from reading to
        /// writing to verifying as mDownloadStep advances.
        /// </summary>
        private string mDownloadAction = "";
        private BrivetorProgramWindow mBrivetorProgramWindow = null;//---Tab Content
        private BrivetorHardwareWindow mBrivetorHardwardWindow = null;//---Tab Content

        /// <summary>
        /// Read at the end of Window_Closing: when set, the device-detect form is opened and the
        /// game window is only hidden so it can be reused.
        /// </summary>
        private bool mIsOpenAutoDetectedForm = false; //---在終止時是否自動開啟OpenAutoDetectForm
        private BrivetorComm mBrivetorComm = null;//---與Server協定

        private bool mIsDebugPlaying = false;
        private bool mIsDownloadFile = false;//---是否正在下載檔案

        private BrivetorBuildForm mBrivetorBuildForm = null;//--- 下載Code進度視窗
        /// <summary>
        /// Process_Exited treats any value above 0 as a successful flash, because it means the read
        /// phase finished with a full 50-mark progress line.
        /// </summary>
        private int mDownloadStep = 0;//---0: Reading; 1: Writing; other verifing
        /// <summary>
        /// Set to 20 when avrdude starts, which gives about 20 seconds at the one-second timer
        /// interval before the process is killed.
        /// </summary>
        private int mProgramCountdownTick = 0;//---倒數Tick: 大於0啟動, 不等0, 倒數為0就終止程式
        private Process mProgramProcess = null;//---程式

        /// <summary>
        /// When true, Window_Closing skips the unsaved-project prompt; set before temporary closes
        /// and before explicit shutdown.
        /// </summary>
        private bool mIsForceShutdown = false;
        /// <summary>
        /// Record which floating windows MinimizeAllWindows minimized, so that Window_StateChanged
        /// restores only those.
        /// </summary>
        private bool mIsRecoverBrivetorPreviewForm = false;
        private bool mIsRecoverConsoleForm = false;

        /// <summary>
        /// Let callbacks running off the UI thread marshal back through Dispatcher.Invoke to the
        /// same method.
        /// </summary>
        private delegate void EnableDebugButtonDelegate(bool isEn); //---方便非主Thread直接呼叫UI元件
        private delegate void TemporarilyCloseHandlerDelegate(); //---方便非主Thread直接呼叫UI元件

        private void SetBrivetorCommnadTimeout(int tick)
        {
            this.mBrivetorCommandTimeout = tick;
        }

        private void ClearBrivetorCommnadTimeout()
        {
            this.mBrivetorCommandTimeout = 0;
        }

        public void SetBrivetorCommID(int id)
        {
            // Takes the comm object registered under this id in the shared data object;
            // Window_Closing later logs it out and removes it by its UID.
            this.mBrivetorComm = gDataObj.GetBrivetorComm(id);
        }

        public MainWindow()
        {
            InitializeComponent();

            // Brushes come from this window's XAML resources and are stored in the shared data
            // object for block views to use.
            gDataObj.NodeLogicFillBrush = (Brush)this.FindResource("nodeFillBrush");
            gDataObj.NodeModuleFillBrush = (Brush)this.FindResource("nodeModuleFillBrush");

            mBrivetorProgramWindow = new BrivetorProgramWindow();
            // Program-area events keep the overview window, the custom module buttons and the code
            // windows in step with the editor.
            mBrivetorProgramWindow.ProgramAreaPositionChangedEvent += MBrivetorProgramWindow_ProgramAreaPositionChangedEvent;
            mBrivetorProgramWindow.RemoveCustomModuleEvent += MBrivetorProgramWindow_RemoveCustomModuleEvent;
            mBrivetorProgramWindow.EditCustomModuleEvent += MBrivetorProgramWindow_EditCustomModuleEvent;
            mBrivetorProgramWindow.LBViewSelectioinChanged += MBrivetorProgramWindow_LBViewSelectioinChanged;

            mBrivetorHardwardWindow = new BrivetorHardwareWindow();

            UpdateMainWindowLayout();

            // The board manager can be absent, so authorize and link-error handling are wired only
            // when it exists.
            if (gDataObj.ArduinoCommMgr != null)
            {
                gDataObj.ArduinoCommMgr.AuthorizeResultEvent += ArduinoCommMgr_AuthorizeResultEvent;
                gDataObj.ArduinoCommMgr.CommErrorException += ArduinoCommMgr_CommErrorException;
            }

            // Runs before Window_Loaded has built the category buttons, so UpdateModuleByCourse
            // returns early here and Window_Loaded later builds the module buttons for the chosen
            // type.
            NewProject();
        }

        private void TemporarilyCloseHandler()
        {
            // The link-error event and the timer can both reach here; off the UI thread the call
            // is re-entered through the dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new TemporarilyCloseHandlerDelegate(TemporarilyCloseHandler));
            }
            else
            {
                mLogger.Info("Temporarily close application.");
                // The project is parked on the shared stack first, so the next window can restore
                // it through PopProject in its Window_Loaded.
                this.SaveTempProject();
                mIsOpenAutoDetectedForm = true;
                // Skips the unsaved prompt in Window_Closing and makes that handler hide the game
                // window and open the device-detect form.
                mIsForceShutdown = true;
                this.Close();
            }
        }

        private void ArduinoCommMgr_CommErrorException(object sender, EventArgs e)
        {
            mLogger.Info("Detected USB disconnect.");
            TemporarilyCloseHandler();
        }

        private void MBrivetorProgramWindow_LBViewSelectioinChanged(object sender, LBViewEventArgs e)
        {
            // Only windows that are currently open are refreshed: the C view gets the selected
            // block's C source, and the Python window below gets its Python source.
            if (mCodeForm != null)
            {
                Paragraph code = e.mLBView.GetZenveVo_Source();
                if (code != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mCodeForm.ShowCCode(code);
                    } ));
                }
            }

            if (mPythonForm != null)
            {
                Paragraph code = e.mLBView.GetZenveVo_PythonSource();
                if (code != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mPythonForm.ShowCCode(code);
                    }));
                }
            }
        }

        private void MBrivetorProgramWindow_EditCustomModuleEvent(object sender, LBManagerEventArgs e)
        {
            LogicBoxManager lbMgr = e.mLBManager;
            int index = GetCustomModuleIndex(lbMgr);
            // A manager without a button in the module group gives a negative index and is
            // ignored.
            if (index >= 0)
            {
                btnGrpModule.GetChild(index).CategoryText = lbMgr.DisplayName;
            }
        }

        private void MBrivetorProgramWindow_RemoveCustomModuleEvent(object sender, LBManagerEventArgs e)
        {
            LogicBoxManager lbMgr = e.mLBManager;
            int index = GetCustomModuleIndex(lbMgr);
            if (index >= 0)
            {
                btnGrpModule.RemoveCustomModuleBtn(lbMgr);
            }
        }

        private void ArduinoCommMgr_AuthorizeResultEvent(object sender, IntEventArgs e)
        {
            // Only a result of 1 enables the debug buttons; other results leave them unchanged.
            if (e.Result == 1)
            {
                this.EnableDebugButton(true);
                // With a game window open, playback starts as soon as authorization succeeds, on
                // the UI thread.
                if (gDataObj.GameWindow != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DoDebugPlayProgame();
                    }));
                }
            }

        }

        private void MBrivetorProgramWindow_ProgramAreaPositionChangedEvent(object sender, RatioEventArgs e)
        {
            // The overview window may be closed (null), so the ratio is forwarded only while it
            // exists.
            if (gDataObj.BrivetorProgramPreviewForm != null)
            {
                gDataObj.BrivetorProgramPreviewForm.MoveOverViewRectByRatio(e.RatioWidth, e.RatioHeight);
            }
        }

        private void btnSplitH_Click(object sender, RoutedEventArgs e)
        {
            SetWindowLayout(BrivetorWinLayout.Horizontal);
        }

        private void btnSplitV_Click(object sender, RoutedEventArgs e)
        {
            SetWindowLayout(BrivetorWinLayout.Vertical);
        }

        private void btnSplitTab_Click(object sender, RoutedEventArgs e)
        {
            SetWindowLayout(BrivetorWinLayout.Tab);
        }
        
        private void UpdateDebugButton()
        {
            // The play button doubles as pause; its icon shows the action the next click performs.
            if (mIsDebugPlaying)
            {
                btnDebugPlay.ImgSource = gDataObj.IconDebugPause;
            }
            else
            {
                btnDebugPlay.ImgSource = gDataObj.IconDebugPlay;
            }
        }

        private void EnableDebugButton(bool isEn)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new EnableDebugButtonDelegate(EnableDebugButton), new object[] { isEn });
            }
            else
            {
                btnDebugPlay.IsEnabled = isEn;
                btnDebugReset.IsEnabled = isEn;
                btnDebugStep.IsEnabled = isEn;
            }
        }

        private void btnDebugReset_Click(object sender, RoutedEventArgs e)
        {
            if (gDataObj.ArduinoCommMgr == null)
            {
                return;
            }

            // Reset also leaves the program in the not-playing state, so the button shows play
            // again.
            gDataObj.ArduinoCommMgr.DoDebugReset();
            mIsDebugPlaying = false;
            e.Handled = true;
            UpdateDebugButton();
        }

        private void ResetDebugButton()
        {
            // Only a running program is paused; the state is forced to not-playing either way.
            if (mIsDebugPlaying)
            {
                gDataObj.ArduinoCommMgr.DoDebugPause();
            }

            mIsDebugPlaying = false;
            UpdateDebugButton();
        }

        private void DoDebugPlayProgame()
        {
            if (gDataObj.ArduinoCommMgr == null)
            {
                return;
            }

            // Toggles between play and pause. The flag flips after the command is sent, so a
            // second call undoes the first.
            if (mIsDebugPlaying)
            {
                gDataObj.ArduinoCommMgr.DoDebugPause();
            }
            else
            {
                gDataObj.ArduinoCommMgr.DoDebugPlay();
            }

            mIsDebugPlaying = !mIsDebugPlaying;
            UpdateDebugButton();
        }

        private void btnDebugPlay_Click(object sender, RoutedEventArgs e)
        {
            DoDebugPlayProgame();
            e.Handled = true;
        }

        private void btnDebugStep_Click(object sender, RoutedEventArgs e)
        {
            if (gDataObj.ArduinoCommMgr == null)
            {
                return;
            }

            gDataObj.ArduinoCommMgr.DoDebugStep();
            e.Handled = true;
        }

        private void SetWindowLayout(BrivetorWinLayout layout)
        {
            // Rebuilding only on an actual change keeps repeated clicks on the current layout from
            // tearing down and recreating the containers.
            if (mMainWinLayout != layout)
            {
                mMainWinLayout = layout;
                UpdateMainWindowLayout();
            }
        }

        //---動態調整 HW(上) + SPD(左下) + Code(右下)
        private void UpdateMainWindowLayout()
        {
            // Both child windows are detached from their current containers first, because a WPF
            // element can have only one logical parent and adding it to the new container would
            // otherwise throw.
            mainContent.Children.Clear();

            if (mBrivetorHardwardWindow != null && mBrivetorHardwardWindow.Parent != null)
            {
                WpfUtils.RemoveChild(mBrivetorHardwardWindow.Parent, mBrivetorHardwardWindow);
            }

            if (mBrivetorProgramWindow != null && mBrivetorProgramWindow.Parent != null)
            {
                WpfUtils.RemoveChild(mBrivetorProgramWindow.Parent, mBrivetorProgramWindow);
            }

            // Tab layout gives each area a tab; the hardware tab is left out when the setting
            // hides that area, so only the program tab remains.
            if (mMainWinLayout == BrivetorWinLayout.Tab)
            {
                String title = "";
                System.Windows.Controls.TabControl tc = new System.Windows.Controls.TabControl();
                TabItem tabItem = null;

                title = ArduinoVP.Lang.R.getStr("MW_ProgramBoard");
                mBrivetorProgramWindow.UpdateTitle(false, title);
                tabItem = new TabItem();
                tabItem.Header = title;
                tabItem.Content = mBrivetorProgramWindow;
                tabItem.Foreground = System.Windows.Media.Brushes.White;
                tc.Items.Add(tabItem);

                if (!Settings.Default.HideHardwareDataArea)
                {
                    title = ArduinoVP.Lang.R.getStr("MW_HardwareInfo");
                    mBrivetorHardwardWindow.UpdateTitle(false, title);
                    tabItem = new TabItem();
                    tabItem.Header = title;
                    tabItem.Content = mBrivetorHardwardWindow;
                    tabItem.Foreground = System.Windows.Media.Brushes.White;
                    tc.Items.Add(tabItem);
                }

                mainContent.Children.Add(tc);
            }
            else if (mMainWinLayout == BrivetorWinLayout.Horizontal)
            {
                // Horizontal layout has three rows: hardware on top, a 5-pixel splitter row in the
                // middle, and the program area below. The two outer rows share the remaining
                // height.
                Grid grid = new Grid();
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(5.0);

                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(rd);
                grid.RowDefinitions.Add(new RowDefinition());

                GridSplitter spl = new GridSplitter();
                spl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                spl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                Grid.SetRow(mBrivetorHardwardWindow, 0);
                Grid.SetRow(spl, 1);
                Grid.SetRow(mBrivetorProgramWindow, 2);

                grid.Children.Add(mBrivetorHardwardWindow);
                grid.Children.Add(spl);
                grid.Children.Add(mBrivetorProgramWindow);

                mainContent.Children.Add(grid);

                mBrivetorProgramWindow.IsShowTitile = true;
                mBrivetorHardwardWindow.IsShowTitile = true;
            }
            else
            {
                // Any layout other than tab or horizontal uses columns: hardware on the left, a
                // 5-pixel splitter column, and the program area on the right.
                Grid grid = new Grid();

                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(5.0);

                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(cd);
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                GridSplitter spl = new GridSplitter();
                spl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                spl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                Grid.SetColumn(mBrivetorHardwardWindow, 0);
                Grid.SetColumn(spl, 1);
                Grid.SetColumn(mBrivetorProgramWindow, 2);

                grid.Children.Add(mBrivetorHardwardWindow);
                grid.Children.Add(spl);
                grid.Children.Add(mBrivetorProgramWindow);

                mainContent.Children.Add(grid);

                mBrivetorProgramWindow.IsShowTitile = true;
                mBrivetorHardwardWindow.IsShowTitile = true;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void btnCustomModule_Click(object sender, RoutedEventArgs e)
        {
            // Two kinds of sender reach here. A button bound to an existing module manager places
            // a block linked to that manager. The module group itself, routed from its function
            // button, carries no manager, so a new custom module is created.
            CategoryButton cb = sender as CategoryButton;
            if (cb != null)
            {
                var lbView = CommonCreateLogicBoxView(LogicBoxType.M_CUSTOM_MODULE, cb.LBManager);
                // Only a newly created module gets a button. The button is bound to the manager
                // the new view links to, and AddCustomModuleButton skips managers that already
                // have one.
                if (cb.LBManager == null && lbView != null)
                {
                    var lbv_cm = lbView as LBView_CustomModule;
                    if (lbv_cm != null)
                    {
                        this.AddCustomModuleButton(lbv_cm.GetLinkLogicBoxManager());
                    }
                }
            }
        }

        //---變數管理
        private void btnVariable_Click(object sender, RoutedEventArgs e)
        {
            // A form that is still loaded is restored and focused instead of opening a second
            // copy; the same pattern is used for the other floating windows below.
            if (mVarEditForm != null && mVarEditForm.IsLoaded)
            {
                mVarEditForm.WindowState = WindowState.Normal;
                mVarEditForm.Focus();
                return;
            }

            mVarEditForm = new VariableEditForm();
            mVarEditForm.ShowDialog();  //---Modal Dialog
        }

        //---使用者自訂Code Edit Form
        private void btnUserCodeVariable_Click(object sender, RoutedEventArgs e)
        {
            // The editor is modeless and kept in a field. Its Closed handler clears the field, so
            // the next click creates a fresh form.
            if (mUserVarEditForm != null && mUserVarEditForm.IsLoaded)
            {
                mUserVarEditForm.WindowState = WindowState.Normal;
                mUserVarEditForm.Focus();
                return;
            }

            mUserVarEditForm = new UserEditCodeForm();
            mUserVarEditForm.CodeType = UserEditCodeForm.CODE_TYPE_VARIABLE;
            mUserVarEditForm.Closed += MUserVarEditForm_Closed;
            mUserVarEditForm.UserCodeSaveEvent += MUserVarEditForm_UserCodeSaveEvent;
            // With no stored user code yet, the editor starts from the InitCode setting.
            if ( StringUtil.IsStrNull(gDataObj.mUserCode_VariableSrc) )
            {
                mUserVarEditForm.UserCodeSource = Settings.Default.InitCode;
            }
            else
            {
                mUserVarEditForm.UserCodeSource = gDataObj.mUserCode_VariableSrc;
            }

            mUserVarEditForm.Show(); //---Modaless Dialog
        }

        private void MUserVarEditForm_UserCodeSaveEvent(object sender, StringEventArgs e)
        {
            // The source is read back from the form rather than from the event arguments.
            gDataObj.mUserCode_VariableSrc = mUserVarEditForm.UserCodeSource;
        }

        private void MUserVarEditForm_Closed(object sender, EventArgs e)
        {
            mUserVarEditForm = null;
        }

        //---程式尚未儲存，需要詢問者傳回true
        private bool CheckProjectNotSave()
        {
            // Returns true when the project counts as unsaved. For an unnamed project that means
            // more than one node item. For a named project it means the saved signature no longer
            // matches.
            bool ret = false;

            if ( StringUtil.IsStrNull( mProjectName ) )
            {
                // An unnamed project is judged by node count alone; a count of 0 or 1 is treated
                // as empty.
                if (gDataObj.GetProjectNodeItemCount() > 1)
                {
                    return true;
                }

                return false;
            }

            // Current block data is flushed before the signature comparison; if that flush fails
            // the project is reported as saved.
            if (gDataObj.SaveAllLogicBoxViewData())
            {
                ret = gDataObj.IsProjectModified( mProjectName );
            }

            return ret;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A canceled close returns before any cleanup, so settings, windows and connections
            // stay untouched.
            if (!mIsForceShutdown && CheckProjectNotSave())
            {
                if ( System.Windows.MessageBox.Show( (String)FindResource("MW_FileNotSaveForceExit"), (String)FindResource("MW_Caution"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (!e.Cancel)
            {
                if ( gDataObj.BrivetorProgramPreviewForm != null )
                {
                    gDataObj.BrivetorProgramPreviewForm.Close();
                }

                // Timer, board link and server session are stopped before the floating windows
                // close; the server session is logged out and removed from the shared registry.
                if ( mHeartBeatTimer != null )
                {
                    mHeartBeatTimer.Stop();
                }

                if (gDataObj.ArduinoCommMgr != null)
                {
                    gDataObj.ArduinoCommMgr.Stop();
                }

                if (mBrivetorComm != null)
                {
                    mLogger.Info("Server Logout.");
                    mBrivetorComm.Do_Logout();
                    gDataObj.RemoveBrivetorComm(mBrivetorComm.UID);
                }

                if (mConsoleForm != null)
                {
                    mConsoleForm.Close();
                }

                if (mCodeForm != null)
                {
                    mCodeForm.Close();
                }

                if (mPythonForm != null)
                {
                    mPythonForm.Close();
                }

                if (mUserVarEditForm != null)
                {
                    mUserVarEditForm.Close();
                }
            }

            Settings.Default.Save();

            // During a temporary close the game window is hidden and this window's Closing handler
            // is detached. The next MainWindow reattaches its own handler and shows it again in
            // Window_Loaded.
            if (gDataObj.GameWindow != null && gDataObj.GameWindow.ShowActivated)
            {
                if (mIsOpenAutoDetectedForm)
                {
                    gDataObj.GameWindow.Hide();
                    gDataObj.GameWindow.Closing -= MGameWindow_Closing;
                }
                else
                {
                    gDataObj.GameWindow.Close();
                    gDataObj.GameWindow = null;
                }
            }

            gDataObj.CloseAllLogicBoxView();

            // The flag is cleared before the detect form opens, and the form is shown only on the
            // temporary-close path.
            if (mIsOpenAutoDetectedForm)
            {
                mIsOpenAutoDetectedForm = false;
                ArduinoDetectForm detectForm = new ArduinoDetectForm();
                detectForm.Show();
            }
        }

        //---暫時關閉程式前，自動儲存專案
        private void SaveTempProject()
        {
            // The current name, possibly empty, is pushed with its temp filename. The project is
            // then saved under the temp name, so the real name is restored only when PopProject
            // runs.
            ProjectNameObj pnObj = new ProjectNameObj();
            pnObj.SetProjectName(mProjectName);
            gDataObj.PushProjectName(pnObj);

            mProjectName = pnObj.TempFilename;
            SaveProject(false);
        }

        //---forceNew = true, 那麼一定要選檔名, 否則存在同一檔名中
        private bool SaveProject(bool forceNew)
        {
            // With forceNew, or when no name is set, a save dialog is shown; canceling it returns
            // false before the title is updated.
            bool ret = false;

            if ( forceNew || StringUtil.IsStrNull( mProjectName ) )
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.DefaultExt = ".fco";    //---Default file extension
                dlg.AddExtension = true;
                dlg.Filter = "ZenveVo file (*.fco)|*.fco";

                if ( dlg.ShowDialog() == true )
                {
                    mProjectName = dlg.FileName;
                }
                else
                {
                    return ret;
                }
            }

            // A name chosen in the dialog is kept even when the block data fails validation, so
            // the next plain save goes to that file without asking.
            if (!StringUtil.IsStrNull(mProjectName))
            {
                if (!gDataObj.SaveAllLogicBoxViewData())
                {
                    System.Windows.MessageBox.Show((String)FindResource("MW_FoundErrorNoSave"));
                }
                else
                {
                    gDataObj.SaveSerialize(mProjectName);
                    // The signature recorded after writing is the baseline that IsProjectModified
                    // compares against.
                    gDataObj.AddProjectSignature(mProjectName);
                    ret = true;
                }
            }

            UpdateTitle();

            return ret;
        }

        //---關閉檔案
        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //---專案存檔
        private void menuSave_Click(object sender, RoutedEventArgs e)
        {
            SaveProject(false);
        }

        //---建立程式需求空間
        private void AddAllProgramSpace()
        {
            // Adds one tab per manager, in index order, then selects the first.
            int count = gDataObj.GetLogicBoxManagerCount();
            for (int i = 0; i < count; i++)
            {
                mBrivetorProgramWindow.AddProgramTab(gDataObj.GetLogicBoxManager(i));
            }

            mBrivetorProgramWindow.SetSelectedProgramTab(0);
        }

        private void AddFirstProgramSpace(bool isNew)
        {
            LogicBoxManager lbMgr = null;
            if (isNew)
            {
                // The second argument is whether any managers exist at this point; the new manager
                // gets the localized main name.
                lbMgr = gDataObj.GetNewLogicBoxManager(R.getStr("MW_Main"), gDataObj.GetLogicBoxManagerCount() > 0);
            }
            else
            {
                lbMgr = gDataObj.GetLogicBoxManager(0);
            }
            mBrivetorProgramWindow.AddProgramSpace(lbMgr);
        }

        //---讀取專案檔
        private void ReloadProject(string filename)
        {
            // Clearing first ensures tabs, custom module buttons and shared data from the previous
            // project do not mix with the loaded one.
            ResetProject();

            mProjectName = filename;
            
            if (gDataObj.LoadSerialize(mProjectName))
            {
                AddAllProgramSpace();

                // Flushing the views right after loading lets the stored signature match the
                // loaded state, so a freshly opened project does not count as modified.
                if (gDataObj.SaveAllLogicBoxViewData()) //---會更新 LBView的Tag
                {
                    gDataObj.AddProjectSignature(mProjectName);
                }
            }
            else
            {
                // A failed load leaves the project unnamed, but the type, custom modules and title
                // below are still refreshed.
                mProjectName = "";
            }

            UpdateProjectType();
            AddAllCustomModule();

            UpdateTitle();
        }

        private void UpdateProjectType()
        {
            int type = gDataObj.GetSystemProjectType();

            // Farm projects enable only the plant brick and robot projects only the robot brick.
            // Music and color light stay disabled for both, and the enabled one gets the blue
            // border.
            if (type == CommonDataObj.SYS_PROJECT_TYPE_FARM)
            {
                brick_robot.IsEnabled = false;
                brick_music.IsEnabled = false;
                brick_color_light.IsEnabled = false;
                brick_plant.IsEnabled = true;

                border_color_light.BorderBrush = System.Windows.Media.Brushes.White;
                border_music.BorderBrush = System.Windows.Media.Brushes.White;
                border_robot.BorderBrush = System.Windows.Media.Brushes.White;
                border_plant.BorderBrush = System.Windows.Media.Brushes.Blue;
            }
            else
            {
                brick_robot.IsEnabled = true;
                brick_music.IsEnabled = false;
                brick_color_light.IsEnabled = false;
                brick_plant.IsEnabled = false;

                border_color_light.BorderBrush = System.Windows.Media.Brushes.White;
                border_music.BorderBrush = System.Windows.Media.Brushes.White;
                border_robot.BorderBrush = System.Windows.Media.Brushes.Blue;
                border_plant.BorderBrush = System.Windows.Media.Brushes.White;
            }

            UpdateModuleByCourse(type);
        }

        private void CloseAllUserCodeWindows()
        {
            // The user-code editor is closed and its field cleared so the next open starts fresh.
            if (mUserVarEditForm != null)
            {
                mUserVarEditForm.Close();
                mUserVarEditForm = null;
            }

            gDataObj.CloseAllLogicBoxView();
        }

        //---開啟專案
        private void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            // The open dialog appears only when the project is saved or the user agreed to discard
            // changes.
            if ( !CheckProjectNotSave_And_Confirm() )
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".fco"; // Default file extension
                dlg.AddExtension = true;
                dlg.CheckFileExists = true;
                dlg.Filter = "ZenveVo file (*.fco)|*.fco";

                if ( dlg.ShowDialog() == true )
                {
                    ReloadProject(dlg.FileName);
                }
            }
        }

        private bool CheckProjectNotSave_And_Confirm()
        {
            // Returns true when the caller should stop. An unsaved project stays blocking unless
            // the user answers yes, and whenever the caller may proceed the user-code windows are
            // closed first.
            bool ret = false;

            ret = CheckProjectNotSave();

            if (ret)
            {
                if (System.Windows.MessageBox.Show( (String)FindResource("MW_FileNotSaveForceExit"), (String)FindResource("MW_Caution"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ret = false;
                }
            }

            if (!ret)
            {
                CloseAllUserCodeWindows();
            }

            return ret;
        }

        //---新專案
        private void menuNew_Click(object sender, RoutedEventArgs e)
        {
            if ( !CheckProjectNotSave_And_Confirm() )
            {
                NewProject();
            }
        }

        private void NewProject()
        {
            // The type chooser appears only when no parked project is on the stack, which includes
            // the first project built by the constructor.
            bool isCreateNewProgram = (gDataObj.GetProjectCount() == 0);
            ProjectTypeChooseForm pjTypeForm = null;

            if (isCreateNewProgram)
            {
                pjTypeForm = new ProjectTypeChooseForm();
                pjTypeForm.ShowDialog();
            }

            ResetProject();
            AddFirstProgramSpace(true);
            UpdateTitle();

            // The chosen course is applied after the reset, because ResetProject also resets the
            // shared data that holds the type.
            if (isCreateNewProgram && pjTypeForm != null)
            {
                gDataObj.SetSystemProjectType(pjTypeForm.CourseID);
                this.UpdateProjectType();
            }
        }

        private void ResetProject()
        {
            mProjectName = "";
            mBrivetorProgramWindow.Reset();
            // The module group is still null when the constructor runs NewProject, so its custom
            // buttons are removed only once Window_Loaded has created it.
            if (btnGrpModule != null)
            {
                btnGrpModule.RemoveCustomModuleBtn();
            }

            gDataObj.Reset();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {

        }

        //---2017-03-15: 統一Logic Box創造為lbView
        private LBViewBase CommonCreateLogicBoxView(LogicBoxType logicType)
        {
            return CommonCreateLogicBoxView(logicType, null);
        }

        private LBViewBase CommonCreateLogicBoxView(LogicBoxType logicType, LogicBoxManager lbMgr)
        {
            LBViewBase retLbViewBase = null;

            // Blocks are always created in the selected program tab; with no selected tab this
            // returns null.
            ProgramSpaceView psv = mBrivetorProgramWindow.GetSelectedProgramSpace();
            if (psv != null)
            {
                LogicBoxManager curLbMgr = psv.GetLogicBoxManager();

                // A module block linked to the manager of the tab it would be placed in is refused
                // with a message, and null is returned.
                if (curLbMgr != null && curLbMgr == lbMgr)
                {
                    System.Windows.MessageBox.Show( R.getStr("MW_ERR_ModuleLinkItSelf") );
                }
                else
                {
                    retLbViewBase = psv.CommonCreateLogicBoxView(logicType, lbMgr);
                }
            }

            return retLbViewBase;
        }

        //---2017-03-08: Edit common method
        private void commonFunctionButton_Click(object sender, RoutedEventArgs e)
        {
            // Buttons without a block type, such as group headers, do nothing. A created user-code
            // block is also registered with the shared data object.
            CategoryButton catBtn = sender as CategoryButton;

            if ( catBtn != null)
            {
				if (catBtn.MyLogicBoxType != ArduinoVP.CodeBlock.LogicBox.LogicBoxType.UNKNOW)
				{
					var lb = CommonCreateLogicBoxView(catBtn.MyLogicBoxType);
					if (lb != null && catBtn.MyLogicBoxType == LogicBoxType.M_USER_CODE)
					{
						gDataObj.AddLBUserCode(lb as ArduinoVP.CodeBlock.LogicBox.LBView_UserCoding);
					}
				}
            }
        }

        private void btnAnimalFight_Click(object sender, RoutedEventArgs e)
        {
            // Each game button reuses its own loaded instance. Otherwise a new instance is passed
            // to OpenGameWindow, which only focuses the current game if any game window is already
            // open.
            if (mAnimalGame != null && mAnimalGame.IsLoaded)
            {
                mAnimalGame.Focus();
                return;
            }

            mAnimalGame = new CodeBlock.GameModules.AnimalGame(this);
            OpenGameWindow(mAnimalGame, "game_001.fco");
        }

        private void btnCanBattle_Click(object sender, RoutedEventArgs e)
        {
            if (mCanCarGame != null && mCanCarGame.IsLoaded)
            {
                mCanCarGame.Focus();
                return;
            }

            mCanCarGame = new CodeBlock.GameModules.CanCarGame(this);
            OpenGameWindow(mCanCarGame, "game_003.fco");
        }

        private void btnPushEgg_Click(object sender, RoutedEventArgs e)
        {
            if (mPushEggGame != null && mPushEggGame.IsLoaded)
            {
                mPushEggGame.Focus();
                return;
            }

            mPushEggGame = new CodeBlock.GameModules.PushEggGame(this);
            OpenGameWindow(mPushEggGame, "game_002.fco");
        }

        private void btnQuidditch_Click(object sender, RoutedEventArgs e)
        {
            if (mQuidditchGame != null && mQuidditchGame.IsLoaded)
            {
                mQuidditchGame.Focus();
                return;
            }

            mQuidditchGame = new CodeBlock.GameModules.QuidditchGame(this);
            OpenGameWindow(mQuidditchGame, "game_002.fco");
        }

        //---2017-03-15: Create lbView
        private CategoryButton CreateCategoryButton(String textKey)
        {
            return CreateCategoryButton(false, textKey, null, null, null, null, null, LogicBoxType.UNKNOW);
        }

        private CategoryButton CreateCategoryButton(String textKey, LogicBoxType type)
        {
            return CreateCategoryButton(false, textKey, null, null, null, null, null, type);
        }

        private CategoryButton CreateCategoryButton(bool isCategory, String textKey, String imgName, Brush backBrush, Brush txtBrush, string imgCollapseClose, string imgCollapseOpen, LogicBoxType type)
        {
            // Every button is appended to the end of the category dock, docked to the top.
            // Non-group buttons start collapsed.
            CategoryButton cBtn = new CategoryButton();
            cBtn.MyLogicBoxType = type;
            cBtn.IsCategory = isCategory;
            cBtn.CategoryText = R.getStr(textKey);
            // Images are pack resources under Resources; a failed load leaves that image unset and
            // the button is still built.
            if (!StringUtil.IsStrNull( imgName ) )
            {
                try
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri("pack://application:,,,/Resources/" + imgName);
                    img.EndInit();
                    cBtn.imgCategory.Source = img;
                }
                catch (Exception ex)
                {
                    
                }
            }

            if (!StringUtil.IsStrNull(imgCollapseClose))
            {
                try
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri("pack://application:,,,/Resources/" + imgCollapseClose);
                    img.EndInit();
                    cBtn.IMG_CollapseClose = img;
                    cBtn.imgAdd.Source = img;
                }
                catch (Exception ex)
                {

                }
            }

            if (!StringUtil.IsStrNull(imgCollapseOpen))
            {
                try
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri("pack://application:,,,/Resources/" + imgCollapseOpen);
                    img.EndInit();
                    cBtn.IMG_CollapseOpen = img;
                }
                catch (Exception ex)
                {

                }
            }

            if (backBrush != null)
            {
                cBtn.SetBGColor(backBrush);
            }

            if (txtBrush != null)
            {
                cBtn.SetTxtColor(txtBrush);
            }

            // Every button reports size changes so Cb_SizeChanged can keep its inner width in
            // step.
            cBtn.SizeChanged += Cb_SizeChanged;

            cBtn.SetValue(DockPanel.DockProperty, Dock.Top);
            dockCategory.Children.Add(cBtn);
            if (!isCategory)
            {
                cBtn.Visibility = Visibility.Collapsed;
            }

            return cBtn;
        }

        private void UpdateTitle()
        {
            string name = mProjectName;

            if (StringUtil.IsStrNull(name))
            {
                name = R.getStr("MW_NoName");
            }

            // The title joins the localized window title, the first three parts of the running
            // assembly's version, and the project name or the localized no-name text in brackets.
            Title = R.getStr("MW_WindowTitle") + StringUtil.GetVersionStr( System.Reflection.Assembly.GetExecutingAssembly(), 3 ) + "   [ " + name + " ]";
        }

        private void SetToolTabHeader(TabItem tabItem, String txtKey)
        {
            // A tab that is missing or is not a TabItem is skipped.
            if (tabItem == null)
            {
                return;
            }

            tabItem.Header = R.getStr(txtKey);
        }

        private CategoryButton CommonAddFunctionButton(CategoryButton group, String strKey, LogicBoxType type)
        {
            // CreateCategoryButton puts the new button at the end of the dock, which lies below
            // any groups created later. It is therefore moved to just after the group's previous
            // last child so each group's buttons stay together.
            CategoryButton cb = CreateCategoryButton(strKey, type);
            cb.Click += commonFunctionButton_Click;
            group.Add(cb);

            if (dockCategory != null && group.GetChildCount() >= 2)
            {
                dockCategory.Children.Remove(cb);

                //---永遠在倒數第二個 Button
                CategoryButton cbTarget = group.GetChild(group.GetChildCount() - 2);
                // Example: a group with children A and B gains C; the count becomes 3, the target
                // is index 1 (B), and C is inserted right after B in the dock. A first child
                // (count 1) stays at the dock's end.
                int idx = dockCategory.Children.IndexOf(cbTarget);
                if (idx >= 0)
                {
                    dockCategory.Children.Insert(idx + 1, cb);
                }
            }

            return cb;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //---2017-02-18: 以下建立左邊Button區
            CategoryButton cb = null;

            // Heartbeat, timeouts and response handling exist only with a server comm object, so
            // it must be assigned before the window loads.
            if (mBrivetorComm != null)
            {
                this.ReloadHeartBeatTick();
                mHeartBeatTimer = new Timer();
                // One tick per second; every countdown field in this class is measured in these
                // ticks.
                mHeartBeatTimer.Interval = 1000;
                mHeartBeatTimer.Tick += MHeartBeatTimer_Tick;
                mHeartBeatTimer.Start();

                mBrivetorComm.ZenveVoReadEvent += BrivetorCommMgr_ZenveVoReadEvent;
            }

            btnGrpStructure = CreateCategoryButton(true, "MW_Structure", //---文字依語系而變
                "20180308--20.png", gDataObj.Brush_Structure, //---20x20
                gDataObj.Brush_TxtOperator, "UI-F.png", "UI-F.png", LogicBoxType.UNKNOW);
            CommonAddFunctionButton(btnGrpStructure, "MW_Condition", LogicBoxType.L_CONDITION);
            CommonAddFunctionButton(btnGrpStructure, "MW_Loop", LogicBoxType.L_LOOP);
            CommonAddFunctionButton(btnGrpStructure, "MW_Switch", LogicBoxType.L_SWITCH);
            CommonAddFunctionButton(btnGrpStructure, "MW_LoopBreak", LogicBoxType.L_LOOP_BREAK);

            btnGrpOperator = CreateCategoryButton(true, "MW_Operators", //---文字依語系而變
                "20180308--21.png", gDataObj.Brush_Operator,
                gDataObj.Brush_TxtOperator, "UI-F.png", "UI-F.png", LogicBoxType.UNKNOW);
            CommonAddFunctionButton(btnGrpOperator, "MW_Arithmetic", LogicBoxType.L_ARITHMETIC);
            CommonAddFunctionButton(btnGrpOperator, "LB_Equation", LogicBoxType.L_EQUATION);

            btnGrpVariable = CreateCategoryButton(true, "MW_Variable", //---文字依語系而變
                "20180327--22.png", gDataObj.Brush_Variable, 
                gDataObj.Brush_TxtVariable, "UI-F.png", "UI-F.png", LogicBoxType.UNKNOW);
            // The variable group's buttons open editors rather than create blocks, so they use
            // their own click handlers.
            cb = CreateCategoryButton("MW_Variable", LogicBoxType.UNKNOW);
            cb.Click += btnVariable_Click;
            btnGrpVariable.Add(cb);

            if (MainWindow.ENABLE_USER_CODE)
            {
                cb = CreateCategoryButton( "MW_UserCodeVariable", LogicBoxType.UNKNOW);
                cb.Click += btnUserCodeVariable_Click;
                btnGrpVariable.Add(cb);
            }

            //---2017-02-19 functions button
            btnGrpFunction = CreateCategoryButton(true, "MW_Function", //---文字依語系而變
                "20180308--23.png", gDataObj.Brush_Function,
                gDataObj.Brush_TxtOperator, "UI-F.png", "UI-F.png", LogicBoxType.UNKNOW);
            CommonAddFunctionButton(btnGrpFunction, "MW_Delay", LogicBoxType.M_DELAY);

            // The digital read and write blocks appear only when the IsDigitalRW setting is on.
            if (Settings.Default.IsDigitalRW)
            {
                CommonAddFunctionButton(btnGrpFunction, "MW_Digital_Write", LogicBoxType.M_DIGITAL_WRITE);
                CommonAddFunctionButton(btnGrpFunction, "MW_Digital_Read", LogicBoxType.M_DIGITAL_READ);
            }

            btnGrpModule = CreateCategoryButton(true, "MW_Module", //---文字依語系而變
                "20180327--24.png", gDataObj.Brush_Module,
                gDataObj.Brush_TxtOperator, "UI-F.png", "UI-F.png", LogicBoxType.UNKNOW);
            // The module group's extra function button creates a new custom module through
            // btnCustomModule_Click.
            btnGrpModule.BtnFunctionClickEvent += BtnGrpModule_BtnFunctionClickEvent;
            btnGrpModule.EnableFunctionButton("UI-E.png");

            btnGrpGame = CreateCategoryButton(true, "MW_GameModule", //---文字依語系而變
                null, gDataObj.Brush_Game,
                gDataObj.Brush_TxtOperator, "UI-F.png", "UI-F.png", LogicBoxType.UNKNOW);

            // Module and game buttons depend on the project type, so they are built by the same
            // routine that UpdateProjectType calls.
            UpdateModuleByCourse(gDataObj.GetSystemProjectType());

            // With the hardware area hidden, the layout buttons and their separator are hidden as
            // well.
            if (Settings.Default.HideHardwareDataArea)
            {
                btnSplitV.Visibility = Visibility.Collapsed;
                btnSplitH.Visibility = Visibility.Collapsed;
                btnSplitTab.Visibility = Visibility.Collapsed;

                seperateLine.Visibility = Visibility.Collapsed;
            }

            //---2016-12-10 Edit control text
            if(toolTabCtrl.Items.Count > 0 )
            {
                SetToolTabHeader(toolTabCtrl.Items[0] as TabItem, "MW_Project");
            }

            if(toolTabCtrl.Items.Count > 1 )
            {
                SetToolTabHeader(toolTabCtrl.Items[1] as TabItem, "MW_Category");
            }

            //---2017-03-15 Create floating windows
            CreateBrivetorPreviewForm();

            // Restores a project parked by a temporary close or by a game window, replacing the
            // new project built in the constructor.
            PopProject();

            // A game window that survived a temporary close is reattached to this new main window
            // and shown again.
            if (gDataObj.GameWindow != null)
            {
                gDataObj.GameWindow.Closing += MGameWindow_Closing;
                gDataObj.GameWindow.SetMainWindow(this);
                gDataObj.GameWindow.Show();
            }
        }

        private void UpdateModuleByCourse(int type)
        {
            // Does nothing until Window_Loaded has created both groups, which covers calls from
            // the constructor.
            if (btnGrpModule == null || btnGrpGame == null)
            {
                return;
            }

            CategoryButton cb = null;
            btnGrpModule.Clear(dockCategory);
            btnGrpGame.Clear(dockCategory);
            // The game group is taken out of the dock while modules are rebuilt, so new module
            // buttons appended at the dock's end land directly under the module header. Robot
            // projects add it back afterwards; farm projects have no game group.
            if (dockCategory != null)
            {
                dockCategory.Children.Remove(btnGrpGame);
            }

            if (type == CommonDataObj.SYS_PROJECT_TYPE_FARM)
            {
                // The LED button is kept because AddCustomModuleButton copies its visibility to
                // match the group's current collapsed state.
                btnLed = CommonAddFunctionButton(btnGrpModule, "MW_LEDLight", LogicBoxType.M_COLOR_LED);
                CommonAddFunctionButton(btnGrpModule, "MW_Bluetooth", LogicBoxType.M_BLUETOOTH);
                CommonAddFunctionButton(btnGrpModule, "MW_Console", LogicBoxType.M_CONSOLE);
                CommonAddFunctionButton(btnGrpModule, "LB_HT_Module", LogicBoxType.M_TEMP_HUM_DHT11);
                CommonAddFunctionButton(btnGrpModule, "LB_Tone", LogicBoxType.M_TONE);
                CommonAddFunctionButton(btnGrpModule, "LB_Fan", LogicBoxType.M_FAN);
                CommonAddFunctionButton(btnGrpModule, "LB_Fan_State", LogicBoxType.M_FAN_STATE);
                CommonAddFunctionButton(btnGrpModule, "LB_SoilMoisture_Module", LogicBoxType.M_SOIL_MOISTURE);
                CommonAddFunctionButton(btnGrpModule, "LB_Raindrop_Module", LogicBoxType.M_RAINDROP);
                CommonAddFunctionButton(btnGrpModule, "LB_Bright_Module", LogicBoxType.M_BRIGHTNESS);
                CommonAddFunctionButton(btnGrpModule, "LB_Main_Board_State", LogicBoxType.M_MAIN_BOARD_STATE);
                CommonAddFunctionButton(btnGrpModule, "LB_Water_Pump", LogicBoxType.M_WATER_PUMP);
                CommonAddFunctionButton(btnGrpModule, "LB_Water_Pump_State", LogicBoxType.M_WATER_PUMP_STATE);
                CommonAddFunctionButton(btnGrpModule, "LB_PlantLight_Module", LogicBoxType.M_PLANT_LIGHT);
                CommonAddFunctionButton(btnGrpModule, "LB_PlantLight_State", LogicBoxType.M_PLANT_LIGHT_STATE);

                if (MainWindow.ENABLE_USER_CODE)
                {
                    CommonAddFunctionButton(btnGrpModule, "LB_UserCode", LogicBoxType.M_USER_CODE);
                }
            }
            else
            {
                btnLed = CommonAddFunctionButton(btnGrpModule, "MW_LEDLight", LogicBoxType.M_LED);
                CommonAddFunctionButton(btnGrpModule, "MW_DistanceSensor", LogicBoxType.M_DISTANCE_SENSOR);
                CommonAddFunctionButton(btnGrpModule, "MW_DCMotor", LogicBoxType.M_DC_MOTOR);
                CommonAddFunctionButton(btnGrpModule, "MW_Bluetooth", LogicBoxType.M_BLUETOOTH);
                CommonAddFunctionButton(btnGrpModule, "MW_Console", LogicBoxType.M_CONSOLE);
                CommonAddFunctionButton(btnGrpModule, "MW_WirelessJoystick", LogicBoxType.M_WIRELESS_JOYSTICK);
                CommonAddFunctionButton(btnGrpModule, "MW_Robotic_Arm", LogicBoxType.M_ROBOTIC_ARM);
                CommonAddFunctionButton(btnGrpModule, "MW_IR_Distance", LogicBoxType.M_IR_DISTANCE);
                CommonAddFunctionButton(btnGrpModule, "MW_Headlight", LogicBoxType.M_HEADLIGHT);
                CommonAddFunctionButton(btnGrpModule, "MW_Buzzer", LogicBoxType.M_BUZZER);

                if (MainWindow.ENABLE_USER_CODE)
                {
                    CommonAddFunctionButton(btnGrpModule, "LB_UserCode", LogicBoxType.M_USER_CODE);
                }

                if (dockCategory != null)
                {
                    dockCategory.Children.Add(btnGrpGame);

                    cb = CreateCategoryButton("GM_AnimalFight");
                    cb.Click += btnAnimalFight_Click;
                    btnGrpGame.Add(cb);

                    cb = CreateCategoryButton("GM_CanBattle");
                    cb.Click += btnCanBattle_Click;
                    btnGrpGame.Add(cb);

                    cb = CreateCategoryButton("GM_PushEgg");
                    cb.Click += btnPushEgg_Click;
                    btnGrpGame.Add(cb);

                    cb = CreateCategoryButton("GM_MiniQuidditch");
                    cb.Click += btnQuidditch_Click;
                    btnGrpGame.Add(cb);
                }
            }
        }

        private void PopProject()
        {
            // Only the top parked project is restored. The temp file is loaded, the real name is
            // restored afterwards, and the temp file is deleted.
            if (gDataObj.GetProjectCount() > 0)
            {
                ProjectNameObj pnObj = gDataObj.PopProjectName();
                // An entry with no temp filename is popped and dropped without loading anything.
                if (pnObj != null && !StringUtil.IsStrNull(pnObj.TempFilename))
                {
                    ReloadProject(pnObj.TempFilename);
                    mProjectName = pnObj.Filename;
                    File.Delete(pnObj.TempFilename);
                }
            }

            UpdateTitle();
        }

        private void BtnGrpModule_BtnFunctionClickEvent(object sender, RoutedEventArgs e)
        {
            // The module group is passed as sender so btnCustomModule_Click sees a button with no
            // manager and creates a new module.
            btnCustomModule_Click(btnGrpModule, e);
            e.Handled = true;
        }

        private void CreateBrivetorPreviewForm()
        {
            PreviewFloatForm pv = new PreviewFloatForm();
            // Placed in the bottom-right of the work area; a work area ending at x=1920, y=1040
            // puts the 200x200 window at Left 1720, Top 840.
            pv.Width = 200;
            pv.Height = 200;
            var workingRectangle = System.Windows.SystemParameters.WorkArea;
            pv.Left = workingRectangle.Right - pv.Width;
            pv.Top = workingRectangle.Bottom - pv.Height;
            // Closing clears the shared reference, so menuOverview_Click builds a new one instead
            // of showing a closed window.
            pv.Closed += MBrivetorPreviewForm_Closed;
            pv.Title = R.getStr("OV_Overview");
            pv.Show();
            gDataObj.BrivetorProgramPreviewForm = pv;

            pv.ViewBlockPositionChangedEvent += BrivetorPreviewForm_ViewBlockPositionChangedEvent;
            pv.ViewScaleChangedEvent += BrivetorPreviewForm_ViewScaleChangedEvent;

            mBrivetorProgramWindow.UpdatePreview();
        }

        private void BrivetorPreviewForm_ViewScaleChangedEvent(object sender, RatioEventArgs e)
        {
            // The width ratio is used as the zoom factor, then the overview is redrawn to match.
            mBrivetorProgramWindow.UpdateScale(e.RatioWidth);
            mBrivetorProgramWindow.UpdatePreview();
        }

        private void BrivetorPreviewForm_ViewBlockPositionChangedEvent(object sender, RatioEventArgs e)
        {
            mBrivetorProgramWindow.MoveScrollView(e.RatioWidth, e.RatioHeight);
        }

        private void MBrivetorPreviewForm_Closed(object sender, EventArgs e)
        {
            gDataObj.BrivetorProgramPreviewForm = null;
        }

        //---讓所有Button寬度相同
        private void Cb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CategoryButton cb = sender as CategoryButton;
            if (cb != null)
            {
                // The inner grid is kept 3 units narrower than the button, so a button 200 wide
                // gets a grid 197 wide.
                cb.GridWidth = cb.ActualWidth - 3;
            }
        }

        private void ReloadHeartBeatTick()
        {
            // A generator seeded from a new Guid gives each reload its own delay; Next(60) yields
            // 0 to 59, so the total ranges from 120 to 179.
            Random rnd = new Random(Guid.NewGuid().GetHashCode());
            mHeartBeatTick = HEART_BEAT_TICK_BASE + rnd.Next(HEART_BEAT_TICK_RAND_MAX);
        }

        private void MHeartBeatTimer_Tick(object sender, EventArgs e)
        {
            // While a download is in progress the tick stays at or below zero and keeps falling,
            // so the beat is sent on the first tick after the download flag clears.
            mHeartBeatTick--;
            if ( mHeartBeatTick <= 0)
            {
                if (mBrivetorComm != null && !mIsDownloadFile)
                {
                    this.ReloadHeartBeatTick();
                    // Arms the response timeout; any decoded reply from the server clears it.
                    this.SetBrivetorCommnadTimeout(CommonDataObj.DEFAULT_BRIVETOR_COMMAND_TIMEOUT);
                    mBrivetorComm.SendCmdHeartBeat();
                    mLogger.Debug("Send heart beat to server.");
                }
            }

            if (mBrivetorCommandTimeout > 0)
            {
                mBrivetorCommandTimeout--;
                // The message shows once, when the counter reaches 0 by counting down; a value
                // already at 0 means no command is pending.
                if (mBrivetorCommandTimeout == 0)
                {
                    System.Windows.MessageBox.Show( (String)FindResource("MW_SendCmdTimeout"));
                    mLogger.Error("Server no response timeout!");
                }
            }

            if ( mProgramCountdownTick > 0 )
            {
                mProgramCountdownTick--;
                // On expiry the Exited handler is detached before Kill, so the kill does not
                // trigger a second exit report. The handler is then called directly with
                // mDownloadStep at 0, which reports a failed flash.
                if ( mProgramCountdownTick == 0 && mProgramProcess != null )
                {
                    mDownloadStep = 0;
                    mLogger.Error("Program timeout!");
                    mProgramProcess.Exited -= Process_Exited;
                    mProgramProcess.Kill();
                    mProgramProcess = null;
                    Process_Exited(null, null);
                }
            }

            //---當連線中斷時
            if (mIsTemporarilyCloseApp)
            {
                // The flag is cleared before the close starts so a later tick cannot start it
                // again.
                mIsTemporarilyCloseApp = false;
                this.TemporarilyCloseHandler();
            }
        }

        //---當Feliz Code送出時的接收事件
        private void BrivetorCommMgr_ZenveVoReadEvent(object sender, BytesEventArgs e)
        {
            // A missing Application object means the app is shutting down and there is no
            // dispatcher to run on.
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            // Responses are ignored while the download flag is set; otherwise they are decoded and
            // handled on the UI thread.
            if ( !mIsDownloadFile )
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ResponseDataObj respData = mBrivetorComm.DecodeResponseObj(e.Data);
                    if (respData != null)
                    {
                        // Every decoded reply clears the command timeout. A reply with a non-OK
                        // code stops the server link, closes the build window and flags a
                        // temporary close for the next timer tick.
                        bool success = (respData.Code == ResponseDataObj.CODE_OK);
                        this.ClearBrivetorCommnadTimeout();

                        if (!success)
                        {
                            mBrivetorComm.NotifyStop();
                            this.CloseBrivetorBuildForm();
                            mIsTemporarilyCloseApp = true;
                            return;
                        }

                        //---In OK, parser data
                        if (respData.Cmd == BrivetorCommnadDataObj.JOB_BEAT)
                        {
                            mLogger.Debug("Server heart beat OK.");
                        }
                        else if (respData.Cmd == BrivetorCommnadDataObj.JOB_BUILD)
                        {
                            mLogger.Info( String.Format("Server build response: {0}", success) );

                            // The hex file arrives as base64 text of a gzip stream; it is
                            // decompressed in 8 KB reads straight into the download file while the
                            // byte count is kept.
                            if (success && !StringUtil.IsStrNull(respData.HexFile))
                            {
                                byte[] sourceData = Convert.FromBase64String(respData.HexFile);
                                FileStream fs = null;
                                GZipStream gs = null;
                                MemoryStream ms = null;
                                byte[] buf = new byte[8192];
                                int buflen = 0;

                                int total = 0;
                                try
                                {
                                    ms = new MemoryStream(sourceData);
                                    fs = new FileStream(gDataObj.GetDownloadFileName(), FileMode.Create);
                                    gs = new GZipStream(ms, System.IO.Compression.CompressionMode.Decompress);

                                    while ((buflen = gs.Read(buf, 0, buf.Length)) > 0)
                                    {
                                        fs.Write(buf, 0, buflen);
                                        total += buflen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // a hex file cut short is not flashed
                                    total = 0;
                                }

                                // The three streams are closed quietly, whether or not
                                // decompression finished.
                                IOUtil.CloseQuietly(fs);
                                IOUtil.CloseQuietly(ms);
                                IOUtil.CloseQuietly(gs);

                                mLogger.Info( String.Format("Hex size: {0}", total) );

                                // A decompressed file of 1000 bytes or less is treated as a failed
                                // build; for example 500 bytes shows the build error instead of
                                // flashing.
                                if (total > 1000)
                                {
                                    DownloadFirmware();
                                }
                                else
                                {
                                    this.CloseBrivetorBuildForm();
                                    System.Windows.MessageBox.Show((String)FindResource("MW_BuildError"));
                                    mLogger.Error("Server build failed! Size too samll.");
                                }
                            }
                            else
                            {
                                this.CloseBrivetorBuildForm();
                                System.Windows.MessageBox.Show((String)FindResource("MW_BuildError"));
                                mLogger.Error("Server build failed!");
                            }
                        }
                    }
                    else
                    {
                        // A reply that cannot be decoded is handled like a failure: the link is
                        // stopped and a temporary close is flagged for the next tick.
                        mLogger.Error("Server unknow response!");
                        mBrivetorComm.NotifyStop();
                        mIsTemporarilyCloseApp = true;
                    }
                }));
            }
        }

        //---專案另存檔
        private void menuSaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveProject( true );
        }

        
        private void menuConsole_Click(object sender, RoutedEventArgs e)
        {
            if (mConsoleForm != null && mConsoleForm.IsLoaded)
            {
                mConsoleForm.WindowState = WindowState.Normal;
                mConsoleForm.Focus();
                return;
            }

            mConsoleForm = new ConsoleForm();
            mConsoleForm.Show(); //---停用原來Modal作法
        }

        private void menuCode_Click(object sender, RoutedEventArgs e)
        {
            if (mCodeForm != null && mCodeForm.IsLoaded)
            {
                mCodeForm.WindowState = WindowState.Normal;
                mCodeForm.Focus();
                return;
            }

            mCodeForm = new CodeForm();
            mCodeForm.Show(); //---停用原來Modal作法
        }

        private void menuPython_Click(object sender, RoutedEventArgs e)
        {
            if (mPythonForm != null && mPythonForm.IsLoaded)
            {
                mPythonForm.WindowState = WindowState.Normal;
                mPythonForm.Focus();
                return;
            }

            mPythonForm = new CodeForm();
            // The Python window reuses the code window class with its own title; selection changes
            // send it the Python source.
            mPythonForm.Title = "Python Code Window";
            mPythonForm.Show(); //---停用原來Modal作法
        }

        public void StartGameModule(string tag, List<KeyValueDataObj> updateValues)
        {
            // Public entry used by game windows, which receive this window in their constructors.
            // It updates block values by tag in the selected tab's manager and does nothing when
            // no tab or manager is selected.
            ProgramSpaceView psv = mBrivetorProgramWindow.GetSelectedProgramSpace();
            if (psv != null)
            {
                LogicBoxManager lbMgr = psv.GetLogicBoxManager();
                if (lbMgr != null)
                {
                    lbMgr.UpdateLogicBoxValue(tag, updateValues);
                }
            }
        }
        
        private void OpenGameWindow(CodeBlock.GameModules.GameBaseWindow win, string gameFilename)
        {
            // Only one game window may be open at a time; a second request only focuses the
            // existing one.
            if (gDataObj.GameWindow != null)
            {
                gDataObj.GameWindow.Focus();
                return;
            }

            // Only a named project that has changed triggers the prompt; an unnamed project is
            // parked without asking.
            if (!StringUtil.IsStrNull(mProjectName))
            {
                if (CheckProjectNotSave())
                {
                    if (System.Windows.MessageBox.Show((String)FindResource("MW_FileNotSaveForceExit"), (String)FindResource("MW_Caution"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
            }

            // The current project is parked so closing the game can restore it through PopProject.
            // The game's project file from the game folder then replaces it.
            this.SaveTempProject();
            mProjectName = CommonDataObj.GAME_DIR + "\\" + gameFilename;
            ReloadProject(mProjectName);

            gDataObj.GameWindow = win;

            // Closing the game clears the shared reference and pops the parked project back.
            win.Closing += MGameWindow_Closing;
            win.Show();
        }

        private void MGameWindow_Closing(object sender, CancelEventArgs e)
        {
            gDataObj.GameWindow = null;
            PopProject();
        }

        private void menuOverview_Click(object sender, RoutedEventArgs e)
        {
            // An existing overview is shown again; one that was closed is rebuilt, because its
            // Closed handler cleared the reference.
            if (gDataObj.BrivetorProgramPreviewForm != null )
            {
                gDataObj.BrivetorProgramPreviewForm.Show();
                return;
            }

            CreateBrivetorPreviewForm();
        }

        private void ShowBrivetorBuildForm(string msg, int percent)
        {
            // Reuses a loaded progress window for new text and percent; otherwise a new one is
            // opened.
            if (mBrivetorBuildForm != null && mBrivetorBuildForm.IsLoaded)
            {
                mBrivetorBuildForm.SetMessage(msg, percent);
                mBrivetorBuildForm.WindowState = WindowState.Normal;
                mBrivetorBuildForm.Focus();
                return;
            }

            //---開啟
            mBrivetorBuildForm = new BrivetorBuildForm();
            mBrivetorBuildForm.SetMessage(msg, percent);
            mBrivetorBuildForm.Show();
        }

        private void SetBrivetorBuildMsg(string msg, int percent)
        {
            // Unlike ShowBrivetorBuildForm, this never opens a window, so progress updates
            // arriving after the window closed are dropped.
            if (mBrivetorBuildForm != null && mBrivetorBuildForm.IsLoaded)
            {
                mBrivetorBuildForm.SetMessage(msg, percent);
                mBrivetorBuildForm.WindowState = WindowState.Normal;
                mBrivetorBuildForm.Focus();
            }
        }

        private void CloseBrivetorBuildForm()
        {
            if (mBrivetorBuildForm != null)
            {
                mBrivetorBuildForm.Close();
            }
        }

        public void Run_Build()
        {
            // Block data is flushed first; on validation errors nothing is built or sent.
            if (!gDataObj.SaveAllLogicBoxViewData())
            {
                System.Windows.MessageBox.Show((String)FindResource("MW_FoundErrorNoSave"));
                return;
            }

            // Without a server comm object the build does nothing. After a successful local build,
            // debug playback is paused and disabled, the progress window opens at 0 percent, and
            // the build timeout is armed before the command is sent.
            if (mBrivetorComm != null)
            {
                if (gDataObj.BuildZenveVo())
                {
                    //---Disable Debug
                    this.ResetDebugButton();
                    this.EnableDebugButton(false);
                    this.ShowBrivetorBuildForm((String)FindResource("MW_Building"), 0);
                    this.SetBrivetorCommnadTimeout(CommonDataObj.DEFAULT_BRIVETOR_BUILD_TIMEOUT);
                    mBrivetorComm.SendCmdBuild(gDataObj.GetBuildFileName());
                    
                    //---Start build progress-----
                    mLogger.Info("Server build start...");
                }

                //---Remove build file
                gDataObj.ForceRemoveBuildFile();
            }
        }

        private void menuBuild_Click(object sender, RoutedEventArgs e)
        {
            this.Run_Build();
        }

        //---傳送時，破壞USB，無法tty
        private void DownloadFirmware()
        {
            // The board manager is stopped so avrdude can open the same serial port;
            // Process_Exited starts it again.
            gDataObj.ArduinoCommMgr.Stop();
            mProgramCountdownTick = 20;
            mLogger.Info("Program the hex start...");

            // An empty or non-COM programmer setting selects the wiring programmer on the board's
            // own serial port; a COM setting selects stk500v2 on that port. Both use 115200 baud
            // and -D, which skips avrdude's automatic chip erase.
            string arg = "";
            if (StringUtil.IsStrNull(Settings.Default.BTProgrammerPort) || !Settings.Default.BTProgrammerPort.StartsWith("COM", StringComparison.InvariantCultureIgnoreCase))
            {
                arg = String.Format("-C\".\\avrdude.conf\" -patmega2560 -cwiring -P\\\\.\\{0} -b115200 -D -Uflash:w:\"{1}\":i ",
                    gDataObj.ArduinoCommMgr.GetSerialPort(), gDataObj.GetDownloadFileName());
            }
            else
            {
                arg = String.Format("-C\".\\avrdude.conf\" -patmega2560 -cstk500v2 -P\\\\.\\{0} -b115200 -D -Uflash:w:\"{1}\":i ",
                    Settings.Default.BTProgrammerPort, gDataObj.GetDownloadFileName());
            }

            // The working directory is the Tools folder, so the relative avrdude.conf path in the
            // arguments is resolved there. Redirected streams need UseShellExecute off.
            ProcessStartInfo myInfo = new ProcessStartInfo(".\\Tools\\avrdude.exe");
            myInfo.Arguments = arg;
            myInfo.CreateNoWindow = true;
            myInfo.UseShellExecute = false;
            myInfo.WorkingDirectory = ".\\Tools";
            myInfo.RedirectStandardError = true;
            myInfo.RedirectStandardOutput = true;
            mDownloadStep = 0; //---Reading;
            mDownloadAction = R.getStr("MW_Reading");
            
            Process myProc = Process.Start(myInfo);
            myProc.OutputDataReceived += Process_OutputDataReceived;
            myProc.ErrorDataReceived += Process_ErrorDataReceived;
            // EnableRaisingEvents is required for Exited to fire; the asynchronous line reads
            // deliver progress through the handler below.
            myProc.EnableRaisingEvents = true;
            myProc.Exited += Process_Exited;
            myProc.BeginOutputReadLine();
            myProc.BeginErrorReadLine();
            // Kept so the timer can kill the process when the 20-tick countdown runs out.
            mProgramProcess = myProc;
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                // Progress is taken from the number of '#' marks in one stderr line; lines without
                // any are ignored.
                int count = (from c in e.Data where (c == '#') select c).Count();
                if ( count > 0 )
                {
                    // Progress is (step*50 + marks)*2/3. For example, step 0 with 25 marks gives
                    // 16, step 1 with 50 gives 66, and step 2 with 50 gives 100. A line with 50 or
                    // more marks advances the step and switches the label to writing, then
                    // verifying.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // (0-49 Read, 50-99 Write, 100-150 Verify)
                        int progress = (mDownloadStep * 50 + count) * 2 / 3;
                        this.SetBrivetorBuildMsg( mDownloadAction, progress ); //---顯示使用者壓縮、上傳及連線遠端進度, 0-49, Read, 50-99: Write, 100-150: Verify

                        if (count >= 50)
                        {
                            mDownloadStep++; //---Read Step --> Write Step --> Verify Step

                            if (mDownloadStep == 1)
                            {
                                mDownloadAction = R.getStr("MW_Writing");
                            }
                            else
                            {
                                mDownloadAction = R.getStr("MW_Verifing");
                            }
                        }
                    }));
                }
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // Clearing the countdown stops the timer from killing a process that has already
            // ended; the UI work is sent to the dispatcher because Exited is raised off the UI
            // thread.
            mProgramProcess = null;
            mProgramCountdownTick = 0;

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.CloseBrivetorBuildForm();
                gDataObj.ArduinoCommMgr.Start();

                // Success is judged only by whether the read phase completed; the exit code is not
                // consulted.
                if (mDownloadStep > 0)
                {
                    mLogger.Info("Program OK.");
                    System.Windows.MessageBox.Show((String)FindResource("MW_Build_OK"));
                }
                else
                {
                    mLogger.Error("Program Failed!");
                    System.Windows.MessageBox.Show((String)FindResource("MW_BuildError"));
                }
            }));
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void mZoomBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int v = (int)e.NewValue;

            if ( v != 10 )
            {
                if (v > 10)
                {
                }
                else
                {
                }
            }
        }

        private int GetCustomModuleIndex(LogicBoxManager lbMgr)
        {
            // Negative when the manager has no button in the module group.
            return btnGrpModule.GetCustomModuleIndex(lbMgr);
        }

        private void AddCustomModuleButton(LogicBoxManager lbMgr)
        {
            // Managers that already have a button are skipped, so repeated calls from
            // AddAllCustomModule and btnCustomModule_Click do not duplicate buttons.
            if (GetCustomModuleIndex(lbMgr) < 0)
            {
                CategoryButton cb = CreateCategoryButton(lbMgr.DisplayName);
                cb.LBManager = lbMgr;
                cb.Click += btnCustomModule_Click;
                btnGrpModule.Add(cb);

                // Uses the same move-to-follow-the-previous-child placement as
                // CommonAddFunctionButton, so custom modules stay inside the module group's block.
                if (dockCategory != null && btnGrpModule.GetChildCount() >= 2)
                {
                    dockCategory.Children.Remove(cb);

                    //---永遠在倒數第二個 Button
                    CategoryButton cbTarget = btnGrpModule.GetChild(btnGrpModule.GetChildCount() - 2);
                    int idx = dockCategory.Children.IndexOf(cbTarget);
                    if (idx >= 0)
                    {
                        dockCategory.Children.Insert(idx + 1, cb);
                    }
                }

                // Takes the visibility of the LED button, a child of the same group, so the new
                // button matches whether the group is collapsed or expanded.
                if (btnLed != null)
                {
                    cb.Visibility = btnLed.Visibility;
                }
            }
        }

        private void AddAllCustomModule()
        {
            // Only managers marked as modules get buttons; other managers are the program tabs.
            int count = gDataObj.GetLogicBoxManagerCount();
            for ( int i = 0; i < count; i++ )
            {
                LogicBoxManager lbMgr = gDataObj.GetLogicBoxManager(i);
                if (lbMgr.IsModule)
                {
                    AddCustomModuleButton(lbMgr);
                }
            }
        }

        private void btnAppClose_Click(object sender, RoutedEventArgs e)
        {
            // An unnamed project always triggers the prompt; a named one triggers it only when
            // modified.
            if (StringUtil.IsStrNull(mProjectName) || CheckProjectNotSave())
            {
                if (System.Windows.MessageBox.Show((String)FindResource("MW_FileNotSaveForceExit"), (String)FindResource("MW_Caution"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // The flag lets Window_Closing skip its own unsaved prompt during the shutdown this
            // click starts.
            mIsForceShutdown = true;
            System.Windows.Application.Current.Shutdown();
        }

        private void btnAppMinimize_Click(object sender, RoutedEventArgs e)
        {
            MinimizeAllWindows();
        }

        private void MinimizeAllWindows()
        {
            // Floating windows that are visible are minimized with the main window and marked for
            // restoring.
            this.WindowState = WindowState.Minimized;

            if (gDataObj.BrivetorProgramPreviewForm != null && gDataObj.BrivetorProgramPreviewForm.IsVisible )
            {
                mIsRecoverBrivetorPreviewForm = true;
                gDataObj.BrivetorProgramPreviewForm.WindowState = WindowState.Minimized;
            }
            else
            {
                mIsRecoverBrivetorPreviewForm = false;
            }

            if (mConsoleForm != null && mConsoleForm.IsVisible)
            {
                mIsRecoverConsoleForm = true;
                mConsoleForm.WindowState = WindowState.Minimized;
            }
            else
            {
                mIsRecoverConsoleForm = false;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Marked windows are restored only when the main window returns to Maximized, and each
            // mark is cleared after use.
            if (WindowState == WindowState.Maximized)
            {
                if (mIsRecoverBrivetorPreviewForm)
                {
                    mIsRecoverBrivetorPreviewForm = false;
                    gDataObj.BrivetorProgramPreviewForm.WindowState = WindowState.Normal;
                }

                if (mIsRecoverConsoleForm)
                {
                    mIsRecoverConsoleForm = false;
                    mConsoleForm.WindowState = WindowState.Normal;
                }
            }
        }

        private void DockPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Three right clicks in a row copy the log file path (app.log in the log folder) to
            // the clipboard.
            if (e.ClickCount == 3)
            {
                System.Windows.Clipboard.SetText(CommonDataObj.LOG_DIR + "\\app.log");
            }
        }
    }
}
