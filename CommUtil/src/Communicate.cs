/*
 * Sends HTTP requests to a device host and returns the whole response body, either as a
 * MemoryStream or decoded as ASCII text. Each stream method builds the request, buffers the full
 * body in memory, records the status in LastHttpStatusCode and swallows failures, returning a
 * stream with nothing left to read. The string wrappers drain that stream into a StringBuilder.
 * GetCmdValue and SetCmdValue call HttpGetPage against a /test/ CGI on Host and cut the value out
 * of replies that begin with "0200 ". Authorization is Basic from User and Pass or, in the ES
 * variant with encryption on, a token supplied by the caller.
 */
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CommUtil
{
    public class Communicate
    {
        /// <summary>
        /// Failures in the GET and JSON stream methods are logged here only when IsEnableLog is on
        /// and the debug level is enabled.
        /// </summary>
        private static NLog.ILogger mLogger = ESLog.GetLogger("INTERNET");
        private const int MAX_URL_LEN = 200;
        private const String URL_ARG_DELIMITER = "&";
        private const String LINE_DELIMITER = "\n";
        private String mBaseUrl;
        private int mBaseUrlLen;

        public bool IsEnableLog
        {
            get { return mIsEnableLog; }
            set { mIsEnableLog = value; }
        }

        /// <summary>
        /// 通信タイムアウト値(msec)
        /// </summary>
        public int Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        public String User
        {
            get { return mUser; }
            set { mUser = value; }
        }

        public String Pass
        {
            get { return mPass; }
            set { mPass = value; }
        }

        /// <summary>
        /// Updated by every stream call: the response status on success, the error response's
        /// status on an HTTP error, and default(HttpStatusCode), numeric 0, when no response came
        /// back.
        /// </summary>
        public HttpStatusCode LastHttpStatusCode
        {
            get
            {
                return mLastHttpStatusCode;
            }
        }

        /// <summary>
        /// Read only by HttpESGetPageStream, where it selects the token header over Basic
        /// credentials.
        /// </summary>
        public bool IsUseEncrypt
        {
            get { return mIsUseEncrypt; }
            set { mIsUseEncrypt = value; }
        }

        private String mUser;
        private String mPass;
        private HttpStatusCode mLastHttpStatusCode;
        private bool mIsUseEncrypt = false;
        private bool mIsEnableLog = true;
        private int mTimeout = 5000;
        private readonly int DELIMITER_LEN = URL_ARG_DELIMITER.Length;

        /// <summary>
        /// Leaves Host null, so GetCmdValue and SetCmdValue need Host set before use; the methods
        /// that take a full URL or host work without it.
        /// </summary>
        public Communicate(bool isUseEnc)
        {
            mIsUseEncrypt = isUseEnc;
        }

        private String mHost;
        public String Host
        {
            get { return mHost; }
            set { mHost = value; }
        }

        public Communicate(String host, bool isUseEnc)
        {
            mHost = host;
            mBaseUrl = "http://" + host;
            mBaseUrlLen = mBaseUrl.Length;
            mIsUseEncrypt = isUseEnc;
        }

        public String HttpGetPage(String url)
        {
            return HttpGetPage(url, true);
        }

        /// <summary>
        /// Decodes each 8 KB chunk as ASCII, so bytes above 127 become '?'. After a failed request
        /// the stream is empty or already at its end, so an empty string comes back;
        /// LastHttpStatusCode tells a failure apart from an empty body.
        /// </summary>
        public String HttpGetPage(String url, bool isUseAuth)
        {
            Stream pageStream = null;
            StreamReader sr = null;
            StringBuilder retStr = new StringBuilder();
            byte[] buf = new byte[8192];
            try
            {
                pageStream = HttpGetPageStream(url, isUseAuth);
                while (true)
                {
                    int bytesRead = pageStream.Read(buf, 0, 8192);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    retStr.Append(System.Text.Encoding.ASCII.GetString(buf, 0, bytesRead));
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                IOUtil.CloseQuietly(sr);
                IOUtil.CloseQuietly(pageStream);
            }

            return retStr.ToString();
        }

        public Stream HttpGetPageStream(String url, bool isUseAuth)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = mTimeout;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.Headers.Set("Cache-Control", "no-cache");

            // With no user name set, the stored password is overwritten before credentials are
            // built, so Pass changes as a side effect even when isUseAuth is false.
            if (StringUtil.IsStrNull(mUser))
            {
                mPass = "admin";
            }
            if (isUseAuth)
            {
                // Besides setting Credentials, the explicit Authorization header sends the Base64
                // of "user:pass" with the first request instead of waiting for a 401 challenge.
                request.PreAuthenticate = true;
                request.Credentials = new NetworkCredential(mUser, mPass);
                request.Headers.Set("Authorization", "Basic " + Convert.ToBase64String(StringUtil.StrToByteArray(mUser + ":" + mPass)));
            }

            // The whole body is copied into memory so the response can be closed in finally before
            // the caller reads anything.
            MemoryStream retStream = new MemoryStream();
            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (HttpWebResponse)request.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                byte[] buf = new byte[8192];
                int bytesRead = 0;
                while (true)
                {
                    bytesRead = responseStream.Read(buf, 0, 8192);
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    retStream.Write(buf, 0, bytesRead);
                }
                // Rewound only on success; on failure the stream is returned empty or positioned
                // at its end, so readers see no bytes.
                retStream.Position = 0;
                mLastHttpStatusCode = httpWebResponse.StatusCode;
            }
            catch (WebException e)
            {
                // HTTP errors such as 404 arrive as a WebException that carries the response, so
                // its status is kept; timeouts and connection failures carry no response and leave
                // the default value.
                HttpWebResponse errorRes = e.Response as HttpWebResponse;
                if (errorRes != null)
                {
                    mLastHttpStatusCode = errorRes.StatusCode;
                }
                else
                {
                    mLastHttpStatusCode = default(HttpStatusCode);
                }
                if (mIsEnableLog && mLogger.IsDebugEnabled) mLogger.Debug(e, "HttpGetPageStream failed.");
            }
            catch (Exception e2)
            {
                mLastHttpStatusCode = default(HttpStatusCode);
                if (mIsEnableLog && mLogger.IsDebugEnabled) mLogger.Debug(e2, "HttpGetPageStream failed.");
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
            return retStream;
        }

        public String HttpESGetPage(String url, String token)
        {
            Stream pageStream = null;
            StreamReader sr = null;
            StringBuilder retStr = new StringBuilder();
            byte[] buf = new byte[8192];
            try
            {
                pageStream = HttpESGetPageStream(url, token);
                while (true)
                {
                    int bytesRead = pageStream.Read(buf, 0, 8192);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    retStr.Append(System.Text.Encoding.ASCII.GetString(buf, 0, bytesRead));
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                IOUtil.CloseQuietly(sr);
                IOUtil.CloseQuietly(pageStream);
            }

            return retStr.ToString();
        }

        public Stream HttpESGetPageStream(String url, String token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = mTimeout;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.Headers.Set("Cache-Control", "no-cache");

            // With encryption on, the token goes out in an ESBasic header only when it is
            // non-empty, so an empty token sends no Authorization at all. With encryption off,
            // Basic credentials from User and Pass are always sent and the token is ignored.
            if (this.mIsUseEncrypt)
            {
                if (!StringUtil.IsStrNull(token))
                {
                    request.Headers.Set("Authorization", "ESBasic " + token);
                }
            }
            else
            {
                request.Headers.Set("Authorization", "Basic " + Convert.ToBase64String(StringUtil.StrToByteArray(String.Format("{0}:{1}", mUser, mPass))));
            }

            // Same buffering and status handling as HttpGetPageStream, but failures are not logged
            // here.
            MemoryStream retStream = new MemoryStream();
            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (HttpWebResponse)request.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                byte[] buf = new byte[8192];
                int bytesRead = 0;
                while (true)
                {
                    bytesRead = responseStream.Read(buf, 0, 8192);
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    retStream.Write(buf, 0, bytesRead);
                }
                retStream.Position = 0;
                mLastHttpStatusCode = httpWebResponse.StatusCode;
            }
            catch (WebException e)
            {
                HttpWebResponse errorRes = e.Response as HttpWebResponse;
                if (errorRes != null)
                {
                    mLastHttpStatusCode = errorRes.StatusCode;
                }
                else
                {
                    mLastHttpStatusCode = default(HttpStatusCode);
                }
            }
            catch (Exception)
            {
                mLastHttpStatusCode = default(HttpStatusCode);
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
            return retStream;
        }

        public String GetCmdValue(String cgi, String cmd)
        {
            String ret = "";
            String rsp = this.HttpGetPage(String.Format("http://{0}/test/{1}?{2}", this.mHost, cgi, cmd));
            // Only replies starting with "0200 " count; anything else, including a failed request,
            // yields an empty string.
            if (!StringUtil.IsStrNull(rsp) && rsp.StartsWith("0200 "))
            {
                int pos = rsp.IndexOf(cmd);
                if (pos >= 0)
                {
                    // The value starts right after cmd plus one '='. Example: reply "0200 temp=25"
                    // with cmd "temp" gives pos 5, bumped to 6, and the substring from 10 is "25";
                    // with cmd "temp=", pos stays 5 and 5+5 also gives "25".
                    if (!cmd.EndsWith("="))
                    {
                        pos++;  //skip the "=" when cmd does not end with it
                    }
                    ret = rsp.Trim().Substring(pos + cmd.Length);
                }
            }
            return ret;
        }

        public String SetCmdValue(String cgi, String cmd, String val)
        {
            String ret = "";
            // val is escaped with EscapeDataString, so spaces or '&' cannot split the query. The
            // reply is parsed as in GetCmdValue but always skips one '=' after cmd: reply "0200
            // mode=2" with cmd "mode" gives "2".
            String rsp = this.HttpGetPage(String.Format("http://{0}/test/{1}?{2}={3}", this.mHost, cgi, cmd, Uri.EscapeDataString(val)));
            if (!StringUtil.IsStrNull(rsp) && rsp.StartsWith("0200 "))
            {
                int pos = rsp.IndexOf(cmd);
                if (pos >= 0)
                {
                    pos++;
                    ret = rsp.Trim().Substring(pos + cmd.Length);
                }
            }
            return ret;
        }

        public Stream HttpGetJsonStream(String host, String queryJson)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format("http://{0}/sdk.cgi", host));
            request.Timeout = mTimeout;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.Headers.Set("Cache-Control", "no-cache");
            request.Method = "POST";
            String postData = "json=" + WebUtility.UrlEncode(queryJson);
            byte[] data = new System.Text.ASCIIEncoding().GetBytes(postData);
            request.ContentLength = data.Length;

            MemoryStream retStream = new MemoryStream();
            HttpWebResponse httpWebResponse = null;
            try
            {
                // The body must be written and its stream closed before GetResponse completes the
                // request.
                Stream stream = request.GetRequestStream();
                // Send the data.     
                stream.Write(data, 0, data.Length);
                stream.Close();

                httpWebResponse = (HttpWebResponse)request.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                byte[] buf = new byte[8192];
                int bytesRead = 0;
                while (true)
                {
                    bytesRead = responseStream.Read(buf, 0, 8192);
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    retStream.Write(buf, 0, bytesRead);
                }
                retStream.Position = 0;
                mLastHttpStatusCode = httpWebResponse.StatusCode;
            }
            catch (WebException e)
            {
                HttpWebResponse errorRes = e.Response as HttpWebResponse;
                if (errorRes != null)
                {
                    mLastHttpStatusCode = errorRes.StatusCode;
                }
                else
                {
                    mLastHttpStatusCode = default(HttpStatusCode);
                }
                if (mIsEnableLog && mLogger.IsDebugEnabled) mLogger.Debug(e, "HttpGetPageStream failed.");
            }
            catch (Exception e2)
            {
                mLastHttpStatusCode = default(HttpStatusCode);
                if (mIsEnableLog && mLogger.IsDebugEnabled) mLogger.Debug(e2, "HttpGetPageStream failed.");
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
            return retStream;
        }

        /// <summary>
        /// Text wrapper over HttpGetJsonStream that uses the host argument rather than Host, with
        /// the same ASCII decoding and empty result on failure as HttpGetPage.
        /// </summary>
        public String HttpGetJson(String host, String queryJson)
        {
            Stream pageStream = null;
            StreamReader sr = null;
            StringBuilder retStr = new StringBuilder();
            byte[] buf = new byte[8192];
            try
            {
                pageStream = HttpGetJsonStream(host, queryJson);
                while (true)
                {
                    int bytesRead = pageStream.Read(buf, 0, 8192);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    retStr.Append(System.Text.Encoding.ASCII.GetString(buf, 0, bytesRead));
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                IOUtil.CloseQuietly(sr);
                IOUtil.CloseQuietly(pageStream);
            }

            return retStr.ToString();
        }
    }
}
