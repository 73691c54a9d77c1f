/*
 * Converts mailbox names to and from the IMAP modified UTF-7 form. encode leaves printable ASCII
 * as it is and writes '&' as "&-". Each run of other characters goes through the .NET UTF-7
 * encoder, after which the '+' shift becomes '&' and '/' becomes ','. decode reverses this block
 * by block, restoring '+' and '/' before calling the UTF-7 decoder.
 */
namespace CommUtil.Codec
{
  using System;
  using System.Text;

  public class UTF7_ImapCodec
  {
    public static String encode(String text)
    {
      // return text if there is no need to encode
      bool noNeedEncode = true;
      // Text made only of printable ASCII, with no '&', is returned as it is.
      for (int i = 0; noNeedEncode && i < text.Length; i++)
      {
        char c = text[i];
        noNeedEncode = isPrintable(c) && c != '&';
        if (!noNeedEncode)
          break;
      }

      if (noNeedEncode)
        return text;

      StringBuilder sb = new StringBuilder();
      StringBuilder unicodeSb = new StringBuilder();

      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        if (isPrintable(c))
        {
          // A printable character ends the current non-ASCII run, so the run is flushed as one
          // encoded block before the character is written.
          if (unicodeSb.Length > 0)
          {
            // Encode it in modified Base64, replace / with , as we are encoding & to &-
            sb.Append(Encoding.UTF8.GetString(Encoding.UTF7.GetBytes(unicodeSb.ToString())).Replace('/', ',').Replace('+', '&'));
            unicodeSb = new StringBuilder();
          }
          if (c == '&')
          {
            sb.Append("&-");
          }
          else
          {
            sb.Append(c);
          }
        }
        else
        {
          unicodeSb.Append(c);
        }
      }

      // Flushes a run that is still open at the end of the text.
      if (unicodeSb.Length > 0)
      {
        sb.Append(Encoding.UTF8.GetString(Encoding.UTF7.GetBytes(unicodeSb.ToString())).Replace('/', ',').Replace('+', '&'));
      }

      return sb.ToString();
    }

    public static String decode(String text)
    {
      int i = 0;
      int i1 = 0;

      // return text if there is no need to decode
      if (text.IndexOf('&') < 0)
        return text;

      StringBuilder sb = new StringBuilder();

      while ((i = text.IndexOf('&', i1)) >= 0)
      {
        sb.Append(text.Substring(i1, i - i1));
        // i now points just past the '&' and i1 at the next '-'. An immediate '-' is the escaped
        // ampersand, and a '&' with no later '-' throws.
        i1 = text.IndexOf('-', ++i);
        if (i1 == i)
        {
          sb.Append("&");
        }
        else if (i1 > 0)
        {
          // if & text is encoded, lets decode it.. 
          // IMAP4 encoding has replaced base64 '/' with ',' - fix it and decode
          String encodedBlock = ("+" + text.Substring(i, i1 - i + 1)).Replace(',', '/');
          // The block gets its '+' back and keeps its closing '-', so the standard UTF-7 decoder
          // can read it.
          sb.Append(Encoding.UTF7.GetString(Encoding.UTF8.GetBytes(encodedBlock)));  
        }
        else
        {
          throw new Exception("bad imap-utf-7 encoding");
        }
        // The next search starts after the closing '-'.
        i1 = i1 + 1;
      }

      sb.Append(text.Substring(i1));
      return sb.ToString();
    }

    private static bool isPrintable(char c)
    {
      //  all printable ASCII characters
      return c >= ' ' && c <= '~';
    }
  }
}
