/*
 * Sends a GET request and returns the whole response body decoded as UTF-8, whatever charset the
 * response declares. Network and HTTP errors surface to the caller as exceptions.
 */
using System;
using System.Net;
using System.IO;

namespace CommUtil
{
  public class HttpUtil
  {

    public static String HttpGet(String url)
    {
      String result = "";

      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
      request.Method = "GET";

      using (WebResponse wr = request.GetResponse())
      {
        using (StreamReader sr = new StreamReader(wr.GetResponseStream(), System.Text.Encoding.UTF8))
        {
          result = sr.ReadToEnd();
        }
      }

      return result;
    }
  }
}
