using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ArduinoVP.Events;
using ArduinoVP.Properties;
using Newtonsoft.Json;

namespace ArduinoVP.Zenvevo
{
    /// <summary>
    /// The client of the login and build server at Settings.ServerHost:ServerPort. Each command
    /// is an HTTP POST of a JSON BrivetorCommnadDataObj, answered by a JSON ResponseDataObj that
    /// is handed to ZenveVoReadEvent as bytes, from a worker thread; when no answer comes the
    /// event gets null data.
    /// </summary>
    public class BrivetorComm
    {
        public int UID { get; set; }
        public string SerialCode { get; set; }
        public string SessionID { get; set; }
        public string MacAddr { get; private set; }
        public string LocalAddr { get; private set; }

        public event ZenveVoReadEventHandler ZenveVoReadEvent;

        // the commands in flight: each gets its own answer, until NotifyStop abandons them all
        private readonly List<HttpWebRequest> mRequests = new List<HttpWebRequest>();

        public BrivetorComm()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            MacAddr = nic == null ? "" : nic.GetPhysicalAddress().ToString();
            UnicastIPAddressInformation ip = nic == null ? null
                : nic.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            LocalAddr = ip == null ? IPAddress.Loopback.ToString() : ip.Address.ToString();
        }

        public void SendCmdLogin()
        {
            SendCommand(new BrivetorCommnadDataObj { Cmd = BrivetorCommnadDataObj.JOB_LOGIN, SerialCode = SerialCode, MacAddr = MacAddr, LocalAddr = LocalAddr });
        }

        public void SendCmdHeartBeat()
        {
            SendCommand(new BrivetorCommnadDataObj { Cmd = BrivetorCommnadDataObj.JOB_BEAT, SessionID = SessionID });
        }

        /// <summary>
        /// Sends the generated source file; it is read at once, so the caller may delete it.
        /// </summary>
        public void SendCmdBuild(string file)
        {
            SendCommand(new BrivetorCommnadDataObj { Cmd = BrivetorCommnadDataObj.JOB_BUILD, SessionID = SessionID, Source = File.ReadAllText(file) });
        }

        /// <summary>
        /// Ends the session; waits for the server briefly, as the program is closing.
        /// </summary>
        public void Do_Logout()
        {
            NotifyStop();
            Post(NewRequest(3000), new BrivetorCommnadDataObj { Cmd = BrivetorCommnadDataObj.JOB_LOGOUT, SessionID = SessionID });
            SessionID = null;
        }

        /// <summary>
        /// Abandons the commands in progress, if any; their answers are not reported.
        /// </summary>
        public void NotifyStop()
        {
            HttpWebRequest[] requests;
            lock (mRequests)
            {
                requests = mRequests.ToArray();
                mRequests.Clear();
            }
            foreach (HttpWebRequest request in requests)
            {
                request.Abort();
            }
        }

        public ResponseDataObj DecodeResponseObj(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<ResponseDataObj>(Encoding.UTF8.GetString(data));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private void SendCommand(BrivetorCommnadDataObj cmd)
        {
            HttpWebRequest request = NewRequest(CommonDataObj.DEFAULT_BRIVETOR_BUILD_TIMEOUT * 1000);
            lock (mRequests)
            {
                mRequests.Add(request);
            }
            new Thread(() =>
            {
                byte[] answer = Post(request, cmd);
                bool isStopped;
                lock (mRequests)
                {
                    isStopped = !mRequests.Remove(request);
                }
                // a command that was stopped meanwhile reports nothing
                if (!isStopped && ZenveVoReadEvent != null)
                {
                    ZenveVoReadEvent(this, new BytesEventArgs(answer));
                }
            }) { IsBackground = true }.Start();
        }

        private static HttpWebRequest NewRequest(int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/", Settings.Default.ServerHost, Settings.Default.ServerPort));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = timeout;
            request.Proxy = null;
            return request;
        }

        /// <summary>
        /// The server's answer, or null when none came.
        /// </summary>
        private static byte[] Post(HttpWebRequest request, BrivetorCommnadDataObj cmd)
        {
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cmd));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (MemoryStream ms = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
