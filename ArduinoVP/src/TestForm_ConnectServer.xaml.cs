/*
 * A WPF window that works as a test client for a build server. Start creates mBrivetorComm, sends
 * a login, and waits for the reply. Replies arrive on ZenveVoReadEvent and are marshalled to the
 * UI thread. There, mConnectState moves from 0 (awaiting authorization) to 1 once the session ID
 * checks out. While the state is 1, a one-second timer sends heart beats and build requests and
 * records their round-trip times. The window loaded with MyID 0 spawns the numbered instances
 * through its start button, closes them when it closes, and each window logs its averages on
 * closing.
 */
using ArduinoVP.Events;
using ArduinoVP.Zenvevo;
using CommUtil;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;

namespace ArduinoVP
{
    public partial class TestForm_ConnectServer : Window
    {
        /// <summary>
        /// Counts of one-second timer ticks. A heart beat goes out every 3rd tick and a build every
        /// 5th, counted only while mConnectState is 1.
        /// </summary>
        private static readonly int DEFAULT_HEART_BEAT_TICK = 3;
        private static readonly int DEFAULT_BUILD_TICK = 5;
        private static readonly int TEST_INSTANCE = 1;

        /// <summary>
        /// Shared by every instance of this window because the field is static.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
        private static List<String> gSerialList = null;

        private static Logger mLogger = LogManager.GetCurrentClassLogger();

        private bool gIsShutdown = false;

        private System.Windows.Forms.Timer mHeartBeatTimer = null;
        private int mHeartBeatTick = DEFAULT_HEART_BEAT_TICK;
        private int mBuildTick = DEFAULT_BUILD_TICK;
        /// <summary>
        /// 0 means the next OK response is read as the login reply and checked by IsSessionIDValid;
        /// 1 means authorized, so the timer sends traffic.
        /// </summary>
        private int mConnectState = 0;
        private BrivetorComm mBrivetorComm = null;
        private int build_id = 1;

        private List<TestForm_ConnectServer> mFormList = null;

        /// <summary>
        /// DateTime ticks (100 ns each) when the last build or beat was sent. The matching response
        /// subtracts it and divides by 10000 to get milliseconds: a 25,000,000-tick gap adds 2500
        /// ms.
        /// </summary>
        private long mStartBuildTick = 0;
        private long mStartBeatTick = 0;
        private long mTotalBuildTick = 0;
        private long mTotalBuildCount = 0;
        private long mTotalBeatTick = 0;
        private long mTotalBeatCount = 0;
        /// <summary>
        /// The _All counters count requests sent, while mTotalBuildCount and mTotalBeatCount count
        /// only the successful replies.
        /// </summary>
        private long mTotalBuildCount_All = 0;
        private long mTotalBeatCount_All = 0;
        private long mWindowStartTick = 0;

        public int MyID { get; set; }

        public TestForm_ConnectServer()
        {
            InitializeComponent();
        }

        public string GetSerialCode(int id)
        {
            // For id 0 or below the result is empty. Otherwise the index wraps, so id 7 with three
            // serials picks entry 1.
            string serial_code = "";
            if (id > 0)
            {
                serial_code = gSerialList[id % gSerialList.Count];
            }
            return serial_code;
        }

        private void ShowStatistics()
        {
            // Both counts must be nonzero because they are the divisors of the averages below. A
            // window with no successful beat and build logs nothing.
            if (mTotalBeatCount != 0 && mTotalBuildCount != 0)
            {
                // Each pair shows successful replies against requests sent, for example "(4/5)".
                // The elapsed time divides ticks by 10,000,000 to get whole seconds.
                string msg = string.Format("ID:{0},Beat:{1} ms({3}/{6}),Build:{2} ms({4}/{7}),Time:{5} Secs",
                        MyID,
                        mTotalBeatTick / mTotalBeatCount,
                        mTotalBuildTick / mTotalBuildCount,
                        mTotalBeatCount,
                        mTotalBuildCount,
                        (DateTime.Now.Ticks - mWindowStartTick) / (10000 * 1000),
                        mTotalBeatCount_All,
                        mTotalBuildCount_All);
                mLogger.Info(msg);
            }
        }

        private void AppendMessage(string msg)
        {
            // Invoke runs the action synchronously on the UI thread, because mTxtMsg may only be
            // touched there. It also works when called from the UI thread itself, as the read
            // handler does.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                int ID = 0;
                if (mBrivetorComm != null)
                {
                    ID = mBrivetorComm.UID;
                }
                string fmt = string.Format("{0},ID:{1}, {2}", StringUtil.GetDatetimeString(), ID, msg);
                mLogger.Info(fmt);
                mTxtMsg.AppendText(fmt + "\r\n");
            }));
        }

        public void Start()
        {
            gIsShutdown = false;

            // The comm object and its event subscription are created only once, so calling Start
            // again reuses them and only refreshes the serial code and resends the login.
            if (mBrivetorComm == null)
            {
                mBrivetorComm = new BrivetorComm();
                mBrivetorComm.ZenveVoReadEvent += BrivetorCommMgr_ZenveVoReadEvent;
            }
            mBrivetorComm.SerialCode = GetSerialCode(mBrivetorComm.UID);

            if (!gIsShutdown)
            {
                AppendMessage("Send Login.");
                mBrivetorComm.SendCmdLogin();
            }
        }

        private void mBtnStart_Click(object sender, RoutedEventArgs e)
        {
            // Only the window loaded with MyID 0 gets a list in Window_Loaded, so spawned
            // instances never spawn further windows.
            if (mFormList == null)
            {
                return;
            }
            int instance_id = StringUtil.ParseInt32(mTxtCount.Text, 0);
            // With TEST_INSTANCE at 1, each click opens one window whose MyID is the number in the
            // text box, then bumps that number. A value of 0 or less opens nothing.
            if (TEST_INSTANCE == 1)
            {
                if (instance_id > 0)
                {
                    mTxtCount.Text = (instance_id + 1).ToString();

                    TestForm_ConnectServer dlg = new TestForm_ConnectServer();
                    mFormList.Add(dlg);
                    dlg.MyID = instance_id;
                    dlg.Show();
                    dlg.Start();
                }
            }
            else
            {
                if (instance_id <= 0)
                {
                    instance_id = 1;
                }
                for (int i = 0; i < instance_id; ++i)
                {
                    TestForm_ConnectServer dlg = new TestForm_ConnectServer();
                    mFormList.Add(dlg);
                    dlg.MyID = i + 1;
                    dlg.Show();
                    dlg.Start();
                    // Sleeps on the UI thread between spawns, so the spawns are spread out in
                    // time, but this window stays unresponsive until the loop ends.
                    Thread.Sleep(1177);
                }
                mTxtCount.Text = (instance_id + 1).ToString();
            }
        }

        private void BrivetorCommMgr_ZenveVoReadEvent(object sender, BytesEventArgs e)
        {
            // Application.Current can be null while the application is shutting down; without this
            // check, the Dispatcher access below would fail.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (mBrivetorComm == null)
                {
                    return;
                }
                ResponseDataObj resObj = mBrivetorComm.DecodeResponseObj(e.Data);
                // A null result or a non-OK code falls to the else branch below, which marks the
                // window shut down and returns it to state 0.
                if (resObj != null && resObj.Code == ResponseDataObj.CODE_OK)
                {
                    if (mConnectState == 0)
                    {
                        // A failed check sets gIsShutdown but leaves mConnectState at 0, so the
                        // timer still sends nothing.
                        if (IsSessionIDValid(resObj.SessionID))
                        {
                            AppendMessage("Server authorize OK.");
                            mBrivetorComm.SessionID = resObj.SessionID;
                            mConnectState = 1;
                        }
                        else
                        {
                            AppendMessage("Server authorize failed!");
                            gIsShutdown = true;
                        }
                    }
                    else
                    {
                        bool IsOK = (resObj.Code == ResponseDataObj.CODE_OK);

                        if (!IsOK)
                        {
                            mBrivetorComm.NotifyStop();
                        }

                        if (resObj.Cmd == BrivetorCommnadDataObj.JOB_BEAT)
                        {
                            // The elapsed time is measured from the most recent send. A late reply
                            // that overlaps a newer beat is therefore measured from the newer
                            // send.
                            mTotalBeatTick += (DateTime.Now.Ticks - mStartBeatTick) / 10000;
                            mTotalBeatCount++;
                            mBrivetorComm.NotifyStop();
                            AppendMessage("Server heart beat OK.");
                        }
                        else if (resObj.Cmd == BrivetorCommnadDataObj.JOB_BUILD)
                        {
                            AppendMessage(string.Format("Server build response: {0}", IsOK));
                            if (IsOK && !StringUtil.IsStrNull(resObj.HexFile))
                            {
                                mTotalBuildCount++;
                                mTotalBuildTick += (DateTime.Now.Ticks - mStartBuildTick) / 10000;

                                // The build result is Base64 of GZip data. It is decompressed in 8
                                // KB chunks only to count its size, and the bytes are discarded.
                                byte[] res_bytes = Convert.FromBase64String(resObj.HexFile);
                                GZipStream zipstream = null;
                                MemoryStream memstream = null;
                                byte[] bytesbuf = new byte[8192];
                                int len = 0;
                                int total = 0;
                                try
                                {
                                    memstream = new MemoryStream(res_bytes);
                                    zipstream = new GZipStream(memstream, CompressionMode.Decompress);
                                    while ((len = zipstream.Read(bytesbuf, 0, bytesbuf.Length)) > 0)
                                    {
                                        total += len;
                                    }
                                }
                                catch (Exception e1)
                                {
                                    // A decompression error is logged, and total keeps whatever
                                    // was counted before it, so a broken stream usually ends in
                                    // the size check below.
                                    mLogger.Error(string.Format("ID:{0},{1}", MyID, e1.ToString()));
                                }
                                IOUtil.CloseQuietly(memstream);
                                IOUtil.CloseQuietly(zipstream);

                                AppendMessage(string.Format("Hex size: {0}", total));

                                // Output of 1000 bytes or less counts as a failed build. Dropping
                                // to state 0 stops the timer's beats and builds, and the next OK
                                // reply is again treated as a login reply.
                                if (total <= 1000)
                                {
                                    AppendMessage("Server build failed! Size too samll.");
                                    mConnectState = 0;
                                }
                            }
                            else
                            {
                                AppendMessage("Server build failed!");
                                mConnectState = 0;
                            }
                            mBrivetorComm.NotifyStop();
                        }
                    }
                }
                else
                {
                    // e.Data may be null, so it is replaced by an empty array before decoding for
                    // the log line.
                    AppendMessage("Server authorize no response! --> " + Encoding.UTF8.GetString(e.Data ?? new byte[0]));
                    gIsShutdown = true;
                    mConnectState = 0;
                }
                mBrivetorComm.NotifyStop();
            }));
        }

        private bool IsSessionIDValid(string session)
        {
            bool res = false;
            // The session must have the form "key-hash": tokens after the second are ignored, and
            // fewer than two tokens fail.
            string[] tok_arr = session.Split('-');
            if (tok_arr != null && tok_arr.Length >= 2)
            {
                // The key, a fixed string, and this machine's MAC and local addresses are hashed
                // with SHA-256 and Base64-encoded. The session is accepted only if the result
                // equals the second token exactly, so it is bound to this client's addresses.
                string sessionkey = tok_arr[0] + "SESSION_SALT_PLACEHOLDER" + mBrivetorComm.MacAddr + mBrivetorComm.LocalAddr;
                SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
                string hashecode = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(sessionkey)));
                if (hashecode == tok_arr[1])
                {
                    res = true;
                }
            }
            return res;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mWindowStartTick = DateTime.Now.Ticks;

            // A Windows Forms timer raises Tick on the thread that created it, here the UI thread.
            // It therefore shares fields with the dispatcher-marshalled read handler without
            // running concurrently.
            mHeartBeatTimer = new System.Windows.Forms.Timer();
            mHeartBeatTimer.Interval = 1000;
            mHeartBeatTimer.Tick += MHeartBeatTimer_Tick;
            mHeartBeatTimer.Start();

            // Spawned windows get MyID before Show, so they display their ID and disable spawning.
            // The window with MyID 0 becomes the spawner.
            if (MyID != 0)
            {
                mTxtCount.Text = MyID.ToString();
                mTxtCount.IsEnabled = false;
                mBtnStart.IsEnabled = false;
            }
            else
            {
                mTxtCount.Text = "1";
                mFormList = new List<TestForm_ConnectServer>();
            }
        }

        private void MHeartBeatTimer_Tick(object sender, EventArgs e)
        {
            if (mConnectState == 1)
            {
                // The beat and build countdowns run independently. Starting from 3 and 5, beats go
                // out at seconds 3, 6, 9 and builds at 5, 10, 15 after authorization.
                mHeartBeatTick--;
                if (mHeartBeatTick <= 0)
                {
                    mHeartBeatTick = DEFAULT_HEART_BEAT_TICK;
                    if (mBrivetorComm != null)
                    {
                        mStartBeatTick = DateTime.Now.Ticks;
                        mTotalBeatCount_All++;
                        mBrivetorComm.SendCmdHeartBeat();
                        AppendMessage("Send heart beat to server.");
                    }
                }
                mBuildTick--;
                if (mBuildTick <= 0)
                {
                    mBuildTick = DEFAULT_BUILD_TICK;
                    if (mBrivetorComm != null)
                    {
                        // build_mod cycles 1, 2, 3, 1 and so on, selecting zenvevo-g1.c to g3.c
                        // in turn.
                        int build_mod = build_id++;
                        if (build_id > 3)
                        {
                            build_id = 1;
                        }

                        mStartBuildTick = DateTime.Now.Ticks;
                        mTotalBuildCount_All++;
                        mBrivetorComm.SendCmdBuild(string.Format(".\\code\\zenvevo-g{0}.c", build_mod));
                        AppendMessage("Start Build.");
                    }
                }
            }
        }

        private void StopConnection()
        {
            // The timer is stopped before logout, so no new beat or build is sent after the logout
            // request.
            if (mHeartBeatTimer != null)
            {
                mHeartBeatTimer.Stop();
            }
            if (mBrivetorComm != null)
            {
                AppendMessage("Server Logout.");
                mBrivetorComm.Do_Logout();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopConnection();
            if (mFormList != null)
            {
                // Closing each spawned window runs its own Window_Closing, so every instance logs
                // out and logs its own statistics before this window logs its own.
                foreach (TestForm_ConnectServer dlg in mFormList)
                {
                    dlg.Close();
                }
            }
            ShowStatistics();
        }

        private void mBtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // The log text is copied to the clipboard and then cleared, so each copy holds only
            // the messages since the previous copy.
            Clipboard.SetText(mTxtMsg.Text);
            mTxtMsg.Clear();
        }
    }
}
