/*
 * Detects the Arduino, checks its authorization, and confirms a server login before the main
 * editor opens. On load, a BackgroundWorker polls for an Arduino serial port while a one-second
 * timer animates a waiting message. A found port is wrapped in a 19200-baud serial worker inside
 * an ArduinoCommManager, which is stored in the shared CommonDataObj and started. Its authorize
 * result either opens an AuthorizeFix window or, for product "MT01", registers a BrivetorComm and
 * sends a login. The login reply's session ID is checked with SHA-256. Success opens MainWindow
 * after 1.5 seconds; failure sets gIsShutdown, which a 500 ms timer polls to stop communications
 * and close.
 */
using ArduinoVP.Events;
using CommUtil;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ArduinoVP.Zenvevo;
using ArduinoVP.Lang;
using ArduinoVP.CodeBlock.View;
using NLog;

namespace ArduinoVP
{
    public partial class ArduinoDetectForm : Window
    {
        /// <summary>
        /// Process-wide singleton where the Arduino manager and BrivetorComm objects are stored, so
        /// they stay reachable after this window closes.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
        private static Logger mLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// WinForms timers raise Tick on the thread that created them (the UI thread here), so
        /// their handlers can touch controls directly.
        /// </summary>
        private System.Windows.Forms.Timer mTimer;
        private System.Windows.Forms.Timer mShutdownTimer;
        private System.Windows.Forms.Timer mAutoLoginTimer;
        private BackgroundWorker mFindComPortWorker;
        public AuthorizeFix mAuthorizeFix;

        /// <summary>
        /// Written by the background worker and read in RunWorkerCompleted, which runs only after
        /// DoWork has returned.
        /// </summary>
        private string mArduinoPort = "";           //偵測到作該參數可判斷有無偵測到設備
        /// <summary>
        /// Signaled when the detection loop exits, whether it found a port or was cancelled.
        /// Window_Closing waits on it so the worker is finished before teardown continues.
        /// </summary>
        private ManualResetEvent mFindComPortWorkerFinishEvent = new ManualResetEvent(false);
        /// <summary>
        /// Never set to anything but 0 here. It is the key used with GetBrivetorComm and is handed
        /// to MainWindow.
        /// </summary>
        private int mBrivetorCommID = 0;
        private string mDotStr = " ";
        /// <summary>
        /// Set on a failed server login and polled by MShutdownTimer_Tick. It also suppresses
        /// SendCmdLogin once a shutdown has been requested.
        /// </summary>
        private bool gIsShutdown = false;       //關閉視窗
        /// <summary>
        /// Counts ticks of the waiting animation; after three dots it wraps back to zero.
        /// </summary>
        private int tickCount = 0;

        public ArduinoDetectForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //檢查目錄是否完整
            if (!gDataObj.CheckWorkDirecotry())
            {
                // Returns before any worker or timer is created, so the closing handlers find them
                // null and skip them.
                MessageBox.Show(R.getStr("MW_ErrMissingWorkDir"));
                Close();
                return;
            }

            //偵測設備
            mFindComPortWorkerFinishEvent.Reset();
            // The event is reset just above so that Window_Closing's WaitOne blocks only until
            // this run's loop ends.
            mFindComPortWorker = new BackgroundWorker();
            mFindComPortWorker.DoWork += MFindComPortWorker_DoWork;
            mFindComPortWorker.RunWorkerCompleted += MFindComPortWorker_RunWorkerCompleted;
            // Required for the CancelAsync call in Window_Closing to set CancellationPending.
            mFindComPortWorker.WorkerSupportsCancellation = true;
            mFindComPortWorker.RunWorkerAsync();

            mTimer = new System.Windows.Forms.Timer();
            mTimer.Interval = 1000;
            mTimer.Tick += MTimer_Tick;
            mTimer.Start();

            mShutdownTimer = new System.Windows.Forms.Timer();
            mShutdownTimer.Interval = 500;
            mShutdownTimer.Tick += MShutdownTimer_Tick;
            mShutdownTimer.Start();

            //自動登入
            mAutoLoginTimer = new System.Windows.Forms.Timer();
            // Created here but started only after the server session ID validates, so the main
            // window opens 1.5 seconds after a successful login.
            mAutoLoginTimer.Interval = 1500;
            mAutoLoginTimer.Tick += MAutoLoginTimer_Tick;

            // Fills the server combo from settings and preselects the saved host; if the host
            // appears more than once, the last match wins.
            mServerConnect.Items.Clear();
            StringCollection list = Properties.Settings.Default.ServerList;
            int selIndex = -1;
            string loadHost = Properties.Settings.Default.ServerHost;
            for (int i = 0; i < list.Count; i++)
            {
                string tmp = list[i];
                if (tmp.Equals(loadHost))
                {
                    selIndex = i;
                }
                // IDs are 1-based, so the first entry displays as "0001".
                mServerConnect.Items.Add(new ServerItem(i + 1, tmp));
            }
            if (selIndex >= 0)
            {
                mServerConnect.SelectedIndex = selIndex;
            }
            else
            {
                // Falls back to the first entry when the saved host is not in the list; the
                // resulting SelectionChanged writes that host back to settings.
                mServerConnect.SelectedIndex = 0;
            }

            // Matches the saved port against each item's text; with no match, the port combo keeps
            // its current selection.
            string lastPort = Properties.Settings.Default.ServerPort.ToString();
            for (int i = 0; i < mServerPort.Items.Count; i++)
            {
                ComboBoxItem item = mServerPort.Items[i] as ComboBoxItem;
                if (item != null && (item.Content.ToString().Equals(lastPort)))
                {
                    mServerPort.SelectedIndex = i;
                    break;
                }
            }
        }

        private void MFindComPortWorker_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. mArduinoPort is null only when the loop was cancelled before
            // finding a device, and then nothing is set up.
            if (mArduinoPort != null)
            {
                mLogger.Info("Found device: " + mArduinoPort);

                CommSerialWorker serialWorker = new CommSerialWorker(
                    mArduinoPort, 19200, false);
                // The serial link runs at 19200 baud with DTR enabled.
                serialWorker.DTREnable = true;

                ArduinoCommManager mgr = new ArduinoCommManager();
                mgr.ArduinoCommWorker = serialWorker;
                gDataObj.ArduinoCommMgr = mgr;
                // The result handler is attached before mgr.Start() so it is in place once the
                // manager runs.
                mgr.AuthorizeResultEvent += Mgr_AuthorizeResultEvent;

                mStatusMsg.Content = "Found!!";

                // Stops the dot animation so it does not overwrite "Found!!". The field is nulled
                // so CloseTimers skips this timer.
                mTimer.Stop();
                mTimer = null;

                mgr.Start();
            }
        }

        private void MFindComPortWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            // Retries AutodetectArduinoPort with no delay until a port is returned or cancellation
            // is requested.
            while (!bw.CancellationPending)
            {
                mArduinoPort = CommonUtils.AutodetectArduinoPort(null);
                if (mArduinoPort != null)
                    break;
            }

            // Reached on both success and cancellation, which releases Window_Closing's WaitOne.
            mFindComPortWorkerFinishEvent.Set();
        }

        private void CloseTimers()
        {
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            if (mShutdownTimer != null)
            {
                mShutdownTimer.Stop();
            }
            if (mAutoLoginTimer != null)
            {
                mAutoLoginTimer.Stop();
            }
        }

        private void MAutoLoginTimer_Tick(object sender, EventArgs e)
        {
            if (mAutoLoginTimer != null)
            {
                // Makes the timer one-shot, so ShowMainWindows runs only once.
                mAutoLoginTimer.Stop();
            }
            ShowMainWindows();
        }

        //關閉視窗
        private void MShutdownTimer_Tick(object sender, EventArgs e)
        {
            // Checked every 500 ms. Once set, this stops the Brivetor link if the ID is non-zero,
            // waits for the Arduino manager to stop, then closes.
            if (gIsShutdown == true)
            {
                mShutdownTimer.Stop();
                if (mBrivetorCommID != 0)
                {
                    gDataObj.BrivetorCommStop(mBrivetorCommID);
                }
                if (gDataObj.ArduinoCommMgr != null)
                {
                    gDataObj.ArduinoCommMgr.WaitStop();
                }
                Close();
            }
        }

        private void MTimer_Tick(object sender, EventArgs e)
        {
            // Trace: ticks 1–3 append a dot each (" .", " ..", " ..."); tick 4 resets to " ". The
            // cycle repeats every four seconds.
            tickCount++;
            if (tickCount > 3)
            {
                tickCount = 0;
                mDotStr = " ";
            }
            else
            {
                mDotStr += ".";
            }
            mStatusMsg.Content = FindResource("WaitArduinoConnect") + mDotStr;
        }

        private void Mgr_AuthorizeResultEvent(object sender, IntEventArgs e)
        {
            // Result 1 means the device authorized. Dispatcher.Invoke runs the block on the UI
            // thread and blocks the raising thread until it finishes.
            if (e.Result == 1)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new System.Action(
                        () =>
                        {
                            mTxtLicense.Text = gDataObj.ArduinoCommMgr.MyAuthorizData.SerialCode;
                            mCourseName.Content =
                                gDataObj.ArduinoCommMgr.MyAuthorizData.S_Product;
                            mLogger.Info(string.Format("Got device info: {0}, {1}",
                                gDataObj.ArduinoCommMgr.MyAuthorizData.S_Product,
                                gDataObj.ArduinoCommMgr.MyAuthorizData.CourseID));

                            // Only product "MT01" goes on to a server login; other products just
                            // have their info shown while the window keeps waiting.
                            if (gDataObj.ArduinoCommMgr.MyAuthorizData.S_Product == "MT01")
                            {
                                // Reuses a BrivetorComm already registered under this ID;
                                // otherwise it creates one, subscribes its read event and
                                // registers it.
                                BrivetorComm brivetorComm = gDataObj.GetBrivetorComm(mBrivetorCommID);
                                if (brivetorComm == null)
                                {
                                    brivetorComm = new BrivetorComm();
                                    mBrivetorCommID = 0;
                                    brivetorComm.UID = mBrivetorCommID;
                                    brivetorComm.ZenveVoReadEvent += BrivetorCommMgr_ZenveVoReadEvent;

                                    BrivetorComm fc = gDataObj.GetBrivetorComm(mBrivetorCommID);
                                    if (fc != null)
                                    {
                                        //要先停這個 BrivetorComm
                                        //在此設定情境下會造成競爭
                                        fc.NotifyStop();
                                    }

                                    gDataObj.AddBrivetorComm(brivetorComm);
                                }
                                // The serial code is refreshed on every authorize result,
                                // including when the BrivetorComm is reused.
                                brivetorComm.SerialCode = gDataObj.ArduinoCommMgr.MyAuthorizData.SerialCode;

                                if (gIsShutdown == false)
                                {
                                    brivetorComm.SendCmdLogin();
                                }
                            }
                        }
                    )
                );
            }
            else
            {
                mLogger.Info("Got device info failed!");
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new System.Action(
                        () =>
                        {
                            // If an AuthorizeFix window is already open, it is restored and
                            // focused. Otherwise a new topmost one is shown and this window
                            // closes, which runs Window_Closing.
                            if (mAuthorizeFix != null && mAuthorizeFix.IsLoaded)
                            {
                                mAuthorizeFix.WindowState = WindowState.Normal;
                                mAuthorizeFix.Focus();
                            }
                            else
                            {
                                mAuthorizeFix = new AuthorizeFix();
                                mAuthorizeFix.Topmost = true;
                                mAuthorizeFix.Show();
                                Close();
                            }
                        }
                    )
                );
            }
        }

        private bool IsSessionIDValid(string session)
        {
            bool isValid = false;
            // Expects "nonce-hash". Trace "abc-XYZ": t[0] "abc" is combined with a fixed string,
            // the MAC address and the local address, then hashed. Segments after the second are
            // ignored.
            string[] t = session.Split('-');
            BrivetorComm brivetorComm = gDataObj.GetBrivetorComm(mBrivetorCommID);
            if (brivetorComm != null && t != null && t.Length >= 2)
            {
                string secretPass = t[0] + "<SESSION_SALT>" + brivetorComm.MacAddr + brivetorComm.LocalAddr;
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                // SHA-256 over the ASCII bytes of the combined string, Base64-encoded. The session
                // is valid only if this equals t[1] exactly.
                string ret = Convert.ToBase64String(sha256.ComputeHash(System.Text.Encoding.ASCII.GetBytes(secretPass)));
                if (ret == t[1])
                {
                    isValid = true;
                }
            }

            return isValid;
        }

        //接收3，連線驗證結果
        private void BrivetorCommMgr_ZenveVoReadEvent(object sender, BytesEventArgs e)
        {
            // Ignores data arriving when there is no Application, since no dispatcher is
            // available.
            if (System.Windows.Application.Current == null)
                return;

            System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Action(
                    () =>
                    {
                        BrivetorComm brivetorComm = gDataObj.GetBrivetorComm(mBrivetorCommID);
                        if (brivetorComm != null)
                        {
                            mLogger.Info("Dump: " + (e.Data != null ? e.Data.Length : 0) + " bytes");
                            ResponseDataObj responseData = brivetorComm.DecodeResponseObj(e.Data);
                            // A missing or non-OK response and an invalid session both show
                            // AF_AuthorizeFail and request shutdown. Only a valid session is
                            // stored and starts the auto-login timer.
                            if (responseData != null &&
                                responseData.Code == ResponseDataObj.CODE_OK)
                            {
                                if (IsSessionIDValid(responseData.SessionID))
                                {
                                    mLogger.Info("Server authorize OK.");
                                    brivetorComm.SessionID = responseData.SessionID;
                                    mAutoLoginTimer.Start();
                                }
                                else
                                {
                                    mLogger.Error("Server authorize failed!");
                                    MessageBox.Show(R.getStr("AF_AuthorizeFail"));
                                    gIsShutdown = true;
                                }
                            }
                            else
                            {
                                mLogger.Error("Server authorize no response!");
                                MessageBox.Show(R.getStr("AF_AuthorizeFail"));
                                gIsShutdown = true;
                            }
                            //不管成功或失敗，驗證完就停止 Brivetor Cube
                            brivetorComm.NotifyStop();
                        }
                    }
                )
            );
        }

        /// <summary>
        /// Timers are stopped first so no Tick handler runs while teardown is in progress.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CloseTimers();

            if (mFindComPortWorker != null && mFindComPortWorker.IsBusy)
            {
                mFindComPortWorker.CancelAsync();
                // Blocks the UI thread until the current AutodetectArduinoPort call returns and
                // the loop sees the cancellation.
                mFindComPortWorkerFinishEvent.WaitOne();
            }

            if (gDataObj.ArduinoCommMgr != null)
            {
                // Unsubscribes this window's handlers from the shared objects, which remain in
                // gDataObj after the window closes.
                gDataObj.ArduinoCommMgr.AuthorizeResultEvent -= Mgr_AuthorizeResultEvent;
            }
            BrivetorComm brivetorComm = gDataObj.GetBrivetorComm(mBrivetorCommID);
            if (brivetorComm != null)
            {
                brivetorComm.ZenveVoReadEvent -= BrivetorCommMgr_ZenveVoReadEvent;
            }

            // Persists the host and port written by the selection handlers.
            Properties.Settings.Default.Save();
        }

        //跳至寫程式的主視窗
        private void ShowMainWindows()
        {
            MainWindow win = new MainWindow();
            // MainWindow is constructed before Close, which runs Window_Closing. The window is
            // then handed the ID under which the BrivetorComm is registered in gDataObj.
            Close();
            win.SetBrivetorCommID(mBrivetorCommID);
            win.Show();
        }

        private void mBtnLogin_Click(object sender, RoutedEventArgs e)
        {
            mLogger.Info("Start without login.");
            ShowMainWindows();
        }

        private void mServerConnect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ServerItem item = mServerConnect.SelectedItem as ServerItem;
            if (item != null)
            {
                Properties.Settings.Default.ServerHost = item.ServerHost;
            }
        }

        private void mServerPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = mServerPort.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                // The item's text becomes the saved port, with 80 passed to StringUtil.ParseInt32
                // as the default.
                Properties.Settings.Default.ServerPort = StringUtil.ParseInt32(item.Content.ToString(), 80);
            }
        }

		private class ServerItem
		{
            public string ServerHost;
            public int ID;

            public ServerItem(int id, string host)
            {
                ID = id;
                ServerHost = host;
            }

			public override string ToString()
			{
                // Zero-pads the ID to four digits, e.g. 12 becomes "0012"; this is the item's
                // default display text.
                return string.Format("{0:0000}", ID);
			}
		}
    }
}
