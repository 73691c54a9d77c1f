/*
 * Runs one serial debugging session with the board on a BackgroundWorker. Start hands the
 * configured CommSerialWorker to the worker thread, which first collects a 32-byte authorization
 * reply, decodes it into MyAuthorizData and, on success, sends the debug-init and variable-hash
 * packets. The worker then loops until cancelled, feeding received bytes to
 * ArduinoProtocol.PacketParser. Unclaimed bytes are raised as console text, and frames the parser
 * queues on the shared ArduinoStateObj are drained by HandleArduinoState. Outgoing commands are
 * framed by MakePacket, and debug commands go out only after MyAuthorizData is set; WaitStop
 * blocks until the worker finishes.
 */
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.Events;
using CommUtil;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

namespace ArduinoVP
{
    public class ArduinoCommManager
    {
        /// <summary>
        /// Shared singleton that supplies the variable hash and the variable lookup by index, and
        /// holds the variable-sync flag that Start clears.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        /// <summary>
        /// The reply must fill exactly this many bytes, because DecodeAuthorizData rejects any
        /// other length.
        /// </summary>
        private static readonly int AUTHORIZE_DATA_SIZE = 32;

        /// <summary>
        /// Port for the next session; Start copies it into mCommWorker, so replacing it while a
        /// session runs does not affect that session.
        /// </summary>
        public CommSerialWorker ArduinoCommWorker { get; set; }
        public string SerialCode { get; private set; }
        public string CourseName { get; private set; }

        /// <summary>
        /// Raised once per session on the worker thread, with 1 after a successful decode and 0
        /// otherwise.
        /// </summary>
        public event AuthorizeResultEventHandler AuthorizeResultEvent;
        /// <summary>
        /// Raised on the worker thread, both for raw console bytes from the board and for messages
        /// built by SendMsgToConsole.
        /// </summary>
        public event ArduinoReadEventHandler ArduinoReadEvent;

        /// <summary>
        /// Raised after a port error on the comm worker, once Stop has already requested
        /// cancellation.
        /// </summary>
        public event EventHandler CommErrorException;

        /// <summary>
        /// Stays null until a reply decodes successfully; the debug-command and console-input
        /// senders check it and send nothing while it is null.
        /// </summary>
        public AuthorizData MyAuthorizData { get; set; }
        private CommSerialWorker mCommWorker;
        /// <summary>
        /// Shared with mAP: the parser enqueues validated frames and sets the ack flag here, and
        /// HandleArduinoState dequeues them on the same worker thread.
        /// </summary>
        private ArduinoStateObj mArduinoStateObj;
        private ArduinoProtocol mAP;
        private BackgroundWorker mSerialWorker;

        // signalled while no session runs, so WaitStop returns at once
        private ManualResetEvent mSerialWorkerFinishEvent = new ManualResetEvent(true);
        /// <summary>
        /// Never set in this class, so each WaitOne on it behaves as a plain timed sleep in the
        /// worker loops.
        /// </summary>
        private ManualResetEvent mWaitEvent = new ManualResetEvent(false);

        /// <summary>
        /// Links the parser to the state object, so parsed frames land in the queue this class
        /// drains.
        /// </summary>
        public ArduinoCommManager()
        {
            mArduinoStateObj = new ArduinoStateObj();
            mAP = new ArduinoProtocol();
            mAP.mArduinoStateObj = mArduinoStateObj;
        }

        /// <summary>
        /// Returns an empty string before the first Start, because mCommWorker is only assigned
        /// there.
        /// </summary>
        public String GetSerialPort()
        {
            String result = "";

            if (mCommWorker != null)
            {
                result = mCommWorker.PortName;
            }

            return result;
        }

        /// <summary>
        /// Toggles the session. If a worker is still busy, this call cancels it instead of starting
        /// a new one. Otherwise, with a port configured, it clears the sync flag, subscribes to
        /// port errors and resets the finish event so WaitStop will block, then launches the
        /// worker. With no port set, it does nothing.
        /// </summary>
        public void Start()
        {
            if (mSerialWorker != null)
            {
                if (mSerialWorker.IsBusy)
                {
                    Stop();
                    return;
                }
            }
            else if (ArduinoCommWorker != null)
            {
                // Reset Sync  Falg
                gDataObj.IsArduinoVariableSync = false;
                mCommWorker = ArduinoCommWorker;
                mCommWorker.ComPortErrorException += MCommWorker_ComPortErrorException;
                mSerialWorkerFinishEvent.Reset();
                mSerialWorker = new BackgroundWorker();
                mSerialWorker.DoWork += MSerialWorker_DoWork;
                mSerialWorker.RunWorkerCompleted += MSerialWorker_RunWorkerCompleted;
                mSerialWorker.WorkerSupportsCancellation = true;
                mSerialWorker.RunWorkerAsync();
            }
        }

        private void MCommWorker_ComPortErrorException(object sender, EventArgs e)
        {
            Stop();
            if (CommErrorException != null)
            {
                CommErrorException(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clearing the reference lets the next Start create a new worker; until this runs, Start
        /// treats the old one as present.
        /// </summary>
        private void MSerialWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mSerialWorker = null;
        }

        /// <summary>
        /// Only requests cancellation. The receive loop checks the request, but the authorization
        /// wait does not, so a cancel made during that phase takes effect only after it ends. Use
        /// WaitStop to block until the worker has finished.
        /// </summary>
        public void Stop()
        {
            if (mSerialWorker != null)
            {
                mSerialWorker.CancelAsync();
            }
        }

        /// <summary>
        /// The payload is CMD_DEBUG_CHECK_VAR, a 0 byte, then the hash bytes; nothing is sent when
        /// the hash is null or empty.
        /// </summary>
        private void SendCheckVarPacket()
        {
            byte[] varHash = gDataObj.GetVariableHash();
            if (varHash != null && varHash.Length > 0)
            {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_CHECK_VAR);
                ms.WriteByte(0);
                ms.Write(varHash, 0, varHash.Length);
                SendPacket(ms.ToArray());
            }
        }

        /// <summary>
        /// The payload is CMD_DEBUG_TEXT_INPUT, a 1 byte, then the string's bytes; the input is
        /// dropped silently before authorization.
        /// </summary>
        public void SendConsoleInputPacket(String str)
        {
            if (MyAuthorizData != null)
            {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_TEXT_INPUT);
                ms.WriteByte(1);
                byte[] barr = StringUtil.StrToByteArray(str);
                ms.Write(barr, 0, barr.Length);
                SendPacket(ms.ToArray());
            }
        }

        /// <summary>
        /// Sends a two-byte CMD_DEBUG_MODE payload with the given sub-command and returns true, or
        /// returns false without sending while MyAuthorizData is null. For example, DoDebugStep
        /// sends payload 03 02, which is framed as F0 02 03 02 F7.
        /// </summary>
        public bool CommonDoDebugCmd(byte cmd)
        {
            bool hasCmd = false;
            if (MyAuthorizData != null)
            {
                SendPacket(new byte[] { ArduinoProtocol.CMD_DEBUG_MODE, cmd });
                hasCmd = true;
            }
            return hasCmd;
        }

        public bool DoDebugPlay()
        {
            return CommonDoDebugCmd(ArduinoProtocol.CMD_DBG_RUN);
        }

        public bool DoDebugReset()
        {
            return CommonDoDebugCmd(ArduinoProtocol.CMD_DBG_RESTART);
        }

        public bool DoDebugPause()
        {
            return CommonDoDebugCmd(ArduinoProtocol.CMD_DBG_PAUSE);
        }

        public bool DoDebugStep()
        {
            return CommonDoDebugCmd(ArduinoProtocol.CMD_DBG_STEP);
        }

        private void MSerialWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int waitAuthorizTimeout = 0;
            int authorizeIx = 0;
            int remain = AUTHORIZE_DATA_SIZE;
            byte[] authorizeResult = new byte[AUTHORIZE_DATA_SIZE];
            bool authorizSucc = false;
            try
            {
                mCommWorker.Start();
                //---------------
                // wait auth respinse
                while (authorizeIx < authorizeResult.Length)
                {
                    if (mCommWorker.HasResponseData())
                    {
                        byte[] barr = mCommWorker.GetResponseData();

                        int tc = barr.Length;
                        // When a chunk is longer than the space left, its extra bytes are
                        // discarded, and they never reach the parser.
                        if (tc > remain)
                        {
                            tc = remain;
                        }
                        Array.Copy(barr, 0, authorizeResult, authorizeIx, tc);
                        authorizeIx += tc;
                        remain -= tc;
                    }
                    else
                    {
                        // Each empty poll adds 100 ms, so the reply must complete within 50 empty
                        // polls (5000 ms); time spent while data keeps arriving is not counted.
                        mWaitEvent.WaitOne(100);
                        waitAuthorizTimeout += 100;
                        if (waitAuthorizTimeout >= 5000)
                        {
                            // timeout
                            break;
                        }
                    }
                }
                //---------------
                MyAuthorizData = DecodeAuthorizData(authorizeResult);

                // After a timeout, the partly filled buffer is still decoded, and it yields data
                // only if its check code matches.
                authorizSucc = (MyAuthorizData != null);
                if (authorizSucc)
                {
                    SendPacket(new byte[] { ArduinoProtocol.CMD_DEBUG_MODE, ArduinoProtocol.CMD_DBG_INIT });
                    SendCheckVarPacket();
                }
                // notify authorize result
                if (AuthorizeResultEvent != null)
                {
                    if (authorizSucc)
                    {
                        AuthorizeResultEvent(this, new IntEventArgs((int)1));
                    }
                    else
                    {
                        AuthorizeResultEvent(this, new IntEventArgs((int)0));
                    }
                }

                //---------------
                // main loop,for recevie response from Arduino after Authorize done
                if (authorizSucc)
                {
                    // Polls every 10 ms while idle, until Stop or a port error requests
                    // cancellation.
                    while (!worker.CancellationPending)
                    {
                        if (mCommWorker.HasResponseData())
                        {
                            byte[] barr = mCommWorker.GetResponseData();
                            MemoryStream ms = new MemoryStream();

                            for (int ix = 0; ix < barr.Length; ix++)
                            {
                                // PacketParser returns false only for bytes outside a frame that
                                // are not the ack byte; only those bytes are kept as console
                                // output.
                                if (mAP.PacketParser(barr[ix], mCommWorker) == false)
                                {
                                    ms.WriteByte(barr[ix]);
                                }
                            }

                            if (ms.Length > 0)
                            {
                                byte[] buf = ms.ToArray();
                                if (buf != null && buf.Length > 0)
                                {
                                    // Text is forwarded only when its first byte is below 0x80, so
                                    // a chunk that starts with a non-ASCII byte is dropped whole.
                                    if (buf[0] < 0x80)
                                    {
                                        if (ArduinoReadEvent != null)
                                        {
                                            ArduinoReadEvent.Invoke(this, new BytesEventArgs(buf));
                                        }
                                    }
                                }
                            }

                            // Frames queued during the byte loop above are handled after the same
                            // chunk's console text has been raised.
                            while (mArduinoStateObj.PacketQueue.Count > 0)
                            {
                                HandleArduinoState();
                            }
                        }
                        else
                        {
                            mWaitEvent.WaitOne(10);
                        }
                    }
                }
                // Reached both on cancellation and after a failed authorization, so the port is
                // stopped before the finish event is set.
                mCommWorker.Stop();
            }
            catch (Exception)
            {
                mCommWorker.Stop();
            }
            // Runs on every exit path, including after an exception, and releases any caller
            // blocked in WaitStop.
            mSerialWorkerFinishEvent.Set();
        }

        /// <summary>
        /// Handles one queued frame. Its layout is [0] start, [1] length, [2] command; for variable
        /// reads, [3] is the type flag, [4..5] is a little-endian variable index and [6..] is the
        /// value, followed by the checksum. Only the play-done and read-variable commands produce
        /// output, and both are written to the console.
        /// </summary>
        private void HandleArduinoState()
        {
            byte[] packet = null;
            if (mArduinoStateObj.PacketQueue.Count <= 0)
            {
                return;
            }

            packet = mArduinoStateObj.PacketQueue.Dequeue();
            int dataLen = packet[1];
            byte cmd = packet[2];

            if (cmd == ArduinoProtocol.CMD_DEBUG_PLAY_DONE)
            {
                SendMsgToConsole("*** Debug Play Finish. *** " + CommUtil.StringUtil.GetDatetimeStringEndSecond(DateTime.Now) + "\r\n");
            }
            else if (cmd == ArduinoProtocol.CMD_DEBUG_READ_VAR)
            {
                if (packet != null && packet.Length >= 6)
                {
                    // Little-endian index: with packet[4] = 0x02 and packet[5] = 0x01, varId is
                    // 0x0102, which is 258.
                    int varId = packet[5];
                    varId <<= 8;
                    varId += packet[4];
                    VariableObj vo = gDataObj.GetVariableByIx(varId);
                    if (vo != null)
                    {
                        string msg = vo.Name + " = ";
                        if (packet[3] == 1)
                        {
                            if (packet.Length >= 8)
                            {
                                // A signed little-endian 16-bit value: bytes 0xFE, 0xFF give
                                // 0xFFFE, and the cast turns that into -2.
                                short dataValue = (short)((packet[7] << 8) + packet[6]);
                                msg += dataValue.ToString();
                            }
                        }
                        else
                        {
                            // Reads from index 6 up to, but not including, the trailing checksum
                            // byte, so a 10-byte frame yields 3 characters.
                            string str = Encoding.ASCII.GetString(packet, 6, packet.Length - 7);
                            if (StringUtil.IsStrNull(str))
                            {
                                msg += "(NULL)";
                            }
                            else
                            {
                                msg += str;
                            }
                        }
                        SendMsgToConsole(msg + "\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Converts the message to ASCII so it shares the byte-based ArduinoReadEvent with raw
        /// board text; characters outside ASCII become '?'.
        /// </summary>
        public void SendMsgToConsole(string msg)
        {
            if (ArduinoReadEvent != null)
            {
                ArduinoReadEvent.Invoke(this, new BytesEventArgs(Encoding.ASCII.GetBytes(msg)));
            }
        }


        /// <summary>
        /// Returns at once when no session was started, since the event starts signalled. A handler
        /// of AuthorizeResultEvent or ArduinoReadEvent must not call it, because those handlers run
        /// on the worker thread that has to set the event.
        /// </summary>
        public void WaitStop()
        {
            Stop();
            mSerialWorkerFinishEvent.WaitOne();
        }


        /// <summary>
        /// Decodes the reply in place, which modifies the caller's array. It returns null on a
        /// wrong length or a check-code mismatch; otherwise it returns the course ID and an
        /// 18-character serial code.
        /// </summary>
        private AuthorizData DecodeAuthorizData(byte[] data)
        {
            AuthorizData ret = null;
            if (data == null || data.Length != 32)
            {
                return ret;
            }

            int key = 20170504;

            // The four key bytes are read before any XOR is applied, so the positions they come
            // from are themselves decoded afterwards like every other byte.
            byte[] keys = new byte[4];
            keys[0] = data[4];
            keys[1] = data[26];
            keys[2] = data[17];
            keys[3] = data[10];
            int dataIx = 0;
            // Each 4-byte group is XORed position by position with keys[3], keys[2], keys[1],
            // keys[0]: byte 0 of a group uses data[10], byte 1 uses data[17], byte 2 uses data[26]
            // and byte 3 uses data[4].
            for (int i = 0; i < 8; i++)
            {
                for (int j = 3; j >= 0; j--)
                {
                    data[dataIx++] ^= keys[j];
                }
            }

            byte[] resultBuf = new byte[18];
            int chkCode = 0;
            // Builds a little-endian int from decoded bytes 12..15, with byte 15 as the most
            // significant.
            for (int j = 3; j >= 0; j--)
            {
                chkCode <<= 8;
                chkCode += data[12 + j];
            }

            if (chkCode != key)
            { // check Key error
                return ret;
            }

            ret = new AuthorizData();
            // CourseID is little-endian from bytes 8 and 9: 0x02 and 0x00 give 2.
            ret.CourseID = data[9];
            ret.CourseID <<= 8;
            ret.CourseID += data[8];

            // The serial code is assembled from decoded bytes 0..3, 28..31, 20..23, 6..7, 18..19
            // and 24..25, in that order.
            for (int i = 0; i < 4; i++)
            {
                resultBuf[i] = data[i + 0];
                resultBuf[4 + i] = data[28 + i];
                resultBuf[8 + i] = data[20 + i];
            }
            for (int i = 0; i < 2; i++)
            {
                resultBuf[12 + i] = data[6 + i];
                resultBuf[14 + i] = data[18 + i];
                resultBuf[16 + i] = data[24 + i];
            }
            ret.SerialCode = Encoding.ASCII.GetString(resultBuf);
            // The first four characters form the product field and the next three form the age
            // field.
            ret.S_Product = ret.SerialCode.Substring(0, 4);
            ret.S_Age = ret.SerialCode.Substring(4, 3);

            return ret;
        }

        /// <summary>
        /// Frames the bytes as one packet with MakePacket; nothing is sent before the first Start
        /// assigns mCommWorker.
        /// </summary>
        public void SendPacket(params byte[] cmd)
        {
            if (mCommWorker != null)
            {
                mCommWorker.SendSerialData(ArduinoProtocol.MakePacket(cmd));
            }
        }
    }
}
