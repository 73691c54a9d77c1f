/*
 * Runs a serial port on a BackgroundWorker that moves bytes between two locked queues. Callers
 * enqueue outgoing packets with SendSerialData, and the loop writes one packet at a time whenever
 * no input is waiting; otherwise it reads whatever has arrived and queues it for GetResponseData.
 * Start must come first, since it opens the port and launches the loop. Stop cancels the loop and
 * blocks on mSerialWorkerFinishEvent, which the loop sets as it ends. Input is served before
 * output, so a steady incoming stream delays sending. Unhandled failures inside the loop raise
 * ComPortErrorException instead of reaching callers.
 */
using CommUtil.Properties;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CommUtil
{
    public class CommSerialWorker
    {
        private static I18nUtil gI18nUtil = I18nUtil.GetInstance();
        private static Logger mLogger = LogManager.GetLogger("CommSerialWorker");
        private static Logger gRS232Dumper = LogManager.GetLogger("RS232Dumper");

        public String PortName
        {
            get { return mPortName; }
        }

        /// <summary>
        /// Read only by Start when it builds the port, so changing it later affects only the next
        /// port that Start opens.
        /// </summary>
        public bool DTREnable { get; set; }
        /// <summary>
        /// Selects the shorter sleeps in the worker loop: 1 ms instead of TIMEOUT when idle, no
        /// pause after a read, and no extra pause after a send while more packets are queued.
        /// </summary>
        public bool IsProcessPacketNoWait { get; set; }

        public Int32 BaudRate
        {
            get { return mBaudRate; }
        }

        /// <summary>
        /// Owner control for the error box shown when a write finds the port closed.
        /// </summary>
        public Control MsgCtrl
        {
            set { mMsgCtrl = value; }
        }

        /// <summary>
        /// Raised on the worker thread, not the UI thread, when the loop ends with an unhandled
        /// exception; the port is closed right after the handlers return.
        /// </summary>
        public event EventHandler ComPortErrorException;

        private BackgroundWorker mSerialWorker;

        private SerialPort mSerialPort;

        private Queue<Byte[]> mSendDataQueue;

        private Queue<Byte[]> mResponseDataQueue;

        /// <summary>
        /// Reset by Start and set at the end of every DoWork run, including its early exit; Stop
        /// waits on it so the loop has finished before Stop returns.
        /// </summary>
        private ManualResetEvent mSerialWorkerFinishEvent = new ManualResetEvent(false);

        private string mPortName;

        private int mBaudRate;

        /// <summary>
        /// Milliseconds; used both as the port read/write timeout and as the idle poll interval
        /// when IsProcessPacketNoWait is off.
        /// </summary>
        private const int TIMEOUT = 30;

        /// <summary>
        /// -1 means unset; Start only applies values above 4096, so anything smaller keeps the
        /// SerialPort default sizes.
        /// </summary>
        private Int32 mRxBufferSize = -1;
        private Int32 mTxBufferSize = -1;

        private bool isDumpIO;
        private Control mMsgCtrl;

        /// <summary>
        /// Size of the receive buffer in DoWork and the most bytes taken by one Read; each read
        /// becomes one queued chunk, so chunk boundaries follow read timing, not message
        /// boundaries.
        /// </summary>
        private const int RING_BUF_SIZE = 81920;

        public CommSerialWorker(String portName, int baudRate, bool isDump)
        {
            // Records the port in the application settings as soon as the worker is built, before
            // the port is ever opened.
            UtilSettings.Default.LastComPort = portName;

            // debug用途
            if (isDump)
            {
                isDumpIO = false;
            }
            else
            {
                isDumpIO = false;
            }

            mSendDataQueue = new Queue<Byte[]>();
            mResponseDataQueue = new Queue<Byte[]>();

            this.mPortName = portName;
            this.mBaudRate = baudRate;
        }

        public Int32 RxBufferSize
        {
            get { return mRxBufferSize; }
            set { mRxBufferSize = value; }
        }

        public Int32 TxBufferSize
        {
            get { return mTxBufferSize; }
            set { mTxBufferSize = value; }
        }

        /**
     * get all the comm ports
     *
     * @return
     */
        public static IList<String> GetAllSerialPort()
        {
            IList<String> retList = new List<String>();

            try
            {
                // Each value under SERIALCOMM maps a device to a port name, so the value data, not
                // the value names, is collected. A missing key makes OpenSubKey return null and
                // the resulting exception is swallowed, giving an empty list; an error part-way
                // returns the names gathered so far.
                RegistryKey baseKey = Registry.LocalMachine;
                RegistryKey serialKey = baseKey.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
                String[] valNames = serialKey.GetValueNames();
                foreach (String name in valNames)
                {
                    retList.Add(serialKey.GetValue(name).ToString());
                }
                serialKey.Close();
            }
            catch (Exception)
            {
                //ignore
            }
            return retList;
        }

        /**
     * stop serial sending process
     */
        public void Stop()
        {
            // If the worker has already stopped, nothing is awaited; clearing the field lets the
            // next Start create a fresh worker.
            if (mSerialWorker != null && mSerialWorker.IsBusy)
            {
                mSerialWorker.CancelAsync();
                mSerialWorkerFinishEvent.WaitOne();
            }
            mSerialWorker = null;
        }

        /**
     * start serial send process
     */
        public void Start()
        {
            // Reset before opening so a later Stop waits for this run's loop rather than seeing a
            // signal left from a previous run.
            mSerialWorkerFinishEvent.Reset();
            // An already open port leaves everything as is; otherwise a new SerialPort is built,
            // so settings made on an earlier port object, such as SetStopBitTwo, do not carry
            // over.
            if (mSerialPort == null || !mSerialPort.IsOpen)
            {
                try
                {
                    mSerialPort = new SerialPort(mPortName, mBaudRate);
                    mSerialPort.ReadTimeout = TIMEOUT;
                    mSerialPort.WriteTimeout = TIMEOUT;
                    mSerialPort.DtrEnable = this.DTREnable;
                    if (mRxBufferSize > 4096) mSerialPort.ReadBufferSize = mRxBufferSize;
                    if (mTxBufferSize > 4096) mSerialPort.WriteBufferSize = mTxBufferSize;
                    mSerialPort.Open();
                    if (mSerialWorker == null)
                    {
                        mSerialWorker = new BackgroundWorker();
                        mSerialWorker.DoWork += mSerialWorker_DoWork;
                        mSerialWorker.WorkerSupportsCancellation = true;
                        mSerialWorker.RunWorkerAsync();
                    }
                }
                catch (Exception e)
                {
                    // Open failures are only logged; no worker is started by this call and the
                    // caller is not told, so HasResponseData simply stays false.
                    ESLog.LogException(mLogger, e);
                }
            }
        }

        /// <summary>
        /// Each pass either reads waiting input or sends at most one queued packet, or sleeps when
        /// neither applies. The loop ends on cancellation, on a write to a closed port, or on any
        /// exception outside the write handler, and then closes the port.
        /// </summary>
        private void mSerialWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (null == worker)
            {
                mSerialWorkerFinishEvent.Set();
                return;
            }

            byte[] sendData = null;

            Int32 recvLen = 0;
            Byte[] responseData = new byte[RING_BUF_SIZE];

            try
            {
                while (!worker.CancellationPending)
                {
                    if (mSerialPort.BytesToRead <= 0)
                    {
                        // 送信待ちデータを取得
                        sendData = null;
                        // The queue is shared with SendSerialData on caller threads, so the
                        // dequeue is locked, while the write happens outside the lock so callers
                        // are not blocked during I/O.
                        lock (mSendDataQueue)
                        {
                            if (mSendDataQueue.Count > 0)
                            {
                                sendData = mSendDataQueue.Dequeue();
                            }
                        }

                        // 送信データがあれば送信
                        if (sendData != null)
                        {
                            try
                            {
                                mSerialPort.Write(sendData, 0, sendData.Length);
                                if (isDumpIO)
                                {
                                    gRS232Dumper.Debug(String.Format("+S+ len:{0} --> {1}", sendData.Length.ToString("000"), StringUtil.DumpByteArray(sendData)));
                                    if (mLogger.IsDebugEnabled) mLogger.Debug(StringUtil.GetDatetimeString(DateTime.Now) + " +S+: " + sendData.Length + " --> " + StringUtil.DumpByteArray(sendData));
                                }
                                Thread.Sleep(1);
                            }
                            catch (System.InvalidOperationException)
                            {
                                // SerialPort throws InvalidOperationException when the port is not
                                // open, so this tells the user and leaves the loop; the close and
                                // the finish event below still follow.
                                String errMsg = gI18nUtil.GetString("SERIAL_DISCONNECT");
                                if (mLogger.IsErrorEnabled) mLogger.Error(errMsg);
                                ControlUtil.ShowErrorMsgBox(mMsgCtrl, errMsg);
                                break;
                            }
                            catch (Exception t)
                            {
                                // Any other write error drops that packet, is logged, and backs
                                // off 500 ms before the loop resumes.
                                if (mLogger.IsErrorEnabled) mLogger.Error(t, "Serial IO error!");
                                Thread.Sleep(500);
                            }
                        
                            // 連続送信モード時は1ms休止
                            if (IsProcessPacketNoWait)
                            {
                                // In no-wait mode the second pause is skipped while packets
                                // remain, so a backlog drains with only the 1 ms sleep after each
                                // write.
                                if (mSendDataQueue.Count == 0) Thread.Sleep(1);
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }
                        }
                        else
                        {
                            if (IsProcessPacketNoWait)
                            {
                                Thread.Sleep(1);
                            }
                            else
                            {
                                // Idle wait: with nothing to read or send, the loop polls every
                                // TIMEOUT ms (30) unless no-wait mode asks for 1 ms.
                                Thread.Sleep(TIMEOUT);
                            }
                        }
                    }
                    else
                    {
                        // レスポンスを確認
                        recvLen = mSerialPort.Read(responseData, 0, RING_BUF_SIZE);
                        if (isDumpIO)
                        {
                            gRS232Dumper.Debug(String.Format("+R+ len:{0} --> {1}", recvLen.ToString("000"), StringUtil.DumpByteArray(responseData, 0, recvLen)));
                        }
                        if (recvLen > 0)
                        {
                            // Copy out exactly recvLen bytes, because responseData is reused by
                            // the next Read.
                            Byte[] recvData = new Byte[recvLen];
                            Array.Copy(responseData, recvData, recvLen);
                            lock (mResponseDataQueue)
                            {
                                mResponseDataQueue.Enqueue(recvData);
                            }
                        }
                        if (!IsProcessPacketNoWait) Thread.Sleep(1);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the loop other than those caught around the write lands here;
                // the port is then closed below.
                if (ComPortErrorException != null) ComPortErrorException(this, new EventArgs());
            }
            try
            {
                // Close errors are ignored so that a failing Close does not skip setting the
                // finish event that Stop waits on.
                mSerialPort.Close();
            }
            catch (Exception)
            {
            }
            mSerialWorkerFinishEvent.Set();
        }

        /**
     * serial packet sending mothed
     *
     * @param serialData
     */
        public void SendSerialData(Byte[] serialData)
        {
            lock (mSendDataQueue)
            {
                // Only queues the packet; the worker loop writes it later, and nothing is sent
                // unless Start has launched the loop.
                mSendDataQueue.Enqueue(serialData);
            }
        }

        /**
     * serial packet sending mothed
     *
     * @param serialData
     */
        public void SendDataImmediate(Byte[] serialData)
        {
            // Writes on the caller's thread, bypassing the queue and the worker loop. Nothing
            // happens before Start has created the port, and write errors, including timeouts
            // after TIMEOUT ms, are dropped without notice.
            if (serialData != null && mSerialPort != null)
            {
                try
                {
                    mSerialPort.Write(serialData, 0, serialData.Length);
                }
                catch (Exception)
                {

                }
            }
        }

        /**
     * read buffered serial response data
     *
     * @return
     */
        public Byte[] GetResponseData()
        {
            // Returns one received chunk in arrival order, or null when none is queued; chunks are
            // raw read results, so one message may span several calls.
            Byte[] retData = null;
            lock (mResponseDataQueue)
            {
                if (mResponseDataQueue.Count > 0)
                {
                    retData = mResponseDataQueue.Dequeue();
                }
            }
            return retData;
        }

        /**
     * check if any server response data rasied
     *
     * @return
     */
        public bool HasResponseData()
        {
            return mResponseDataQueue.Count > 0;
        }

        /**
     * Stop Bits setting
     */
        public void SetStopBitTwo()
        {
            // Affects only the port object that exists now; because Start builds a new SerialPort
            // whenever the port is closed, this must be called after Start to take effect.
            if (mSerialPort != null)
            {
                mSerialPort.StopBits = StopBits.Two;
            }
        }
    }
}
