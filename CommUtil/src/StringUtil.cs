/*
 * Static helpers that validate, parse and format text for the rest of the program. The validators
 * and most parsers first pass their input through IsStrNull, so null, the empty string and a
 * single NUL character are all treated as missing. The number parsers catch parse failures and
 * return the caller's default instead of throwing. The byte-array routines come in pairs:
 * DumpByteArray and DumpArrayToDigitalString write comma-separated hex or decimal that
 * ParseHexString and ParseDigitalString read back. Get_GW_DatetimeString writes the fourteen-digit
 * layout that ParseDatetimeString reads.
 */
namespace CommUtil
{
  using System;
  using System.Text;
  using System.Windows.Forms;

  public class StringUtil
  {
    /// <summary>
    /// Private, so the class is used only through its static members.
    /// </summary>
    private StringUtil()
    {
    }
    /// <summary>
    /// A one-character string holding the character with code 0, which IsStrNull treats the same as
    /// null or empty.
    /// </summary>
    public static readonly String NULL_STRING = new String((char) 0, 1);
    /// <summary>
    /// Returns true for null, for NULL_STRING and for the empty string. Anything else is false,
    /// including whitespace such as " " and any non-string object.
    /// </summary>
    public static bool IsStrNull(Object str)
    {
      bool result;
      if ( str == null )
        result = true;
      else if ( str.Equals( NULL_STRING ) )
        result = true;
      else if ( str.Equals( "" ) )
        result = true;
      else
        result = false;

      return result;
    }

    public static bool IsASCII( string str )
    {
      // Null or empty input counts as not ASCII. Otherwise any character above 127 makes the
      // result false, so "abc" is true and "é" is false.
      bool retVal = !IsStrNull( str );
      if ( retVal )
      {
        char[] charList = str.ToCharArray();
        foreach ( char ch in charList )
        {
          if ( ch > 127 )
          {
            retVal = false;
            break;
          }
        }
      }
      return retVal;
    }

    public static bool IsDigit( string str )
    {
      bool retVal = !IsStrNull( str );
      if ( retVal )
      {
        for ( int i = 0; i < str.Length; i++ )
        {
          // Char.IsDigit accepts any Unicode decimal digit, so full-width or Arabic-Indic digits
          // also pass, not only 0 to 9.
          if ( !Char.IsDigit( str, i ) )
          {
            retVal = false;
            break;
          }
        }
      }
      return retVal;
    }

    public static bool IsHex( string str )
    {
      bool retVal = !IsStrNull( str );
      if ( retVal )
      {
        // Upper-casing first lets one range test cover a to f. Only 0-9 and A-F pass, so a "0x"
        // prefix, a sign or a space makes the result false.
        char[] charList = str.ToUpper().ToCharArray();
        foreach ( char ch in charList )
        {
          if ( ch < '0' || ch > 'F' || (ch > '9' && ch < 'A' ) )
          {
            retVal = false;
            break;
          }
        }
      }
      return retVal;
    }

    public static bool IsIPAddress( string str )
    {
      bool retVal = !IsStrNull( str );
      if ( retVal )
      {
        String[] tmpStrs = str.ToString().Split( '.' );
        // A wrong part count clears retVal but the loop still runs; the if (retVal) guard below
        // then skips the numeric parse.
        if ( tmpStrs.Length != 4 )
          retVal = false;
        for ( int i = 0; i < tmpStrs.Length; i++ )
        {
          if ( IsStrNull( tmpStrs[i] ) )
          {
            retVal = false;
            break;
          }

          char[] charList = tmpStrs[i].ToCharArray();
          foreach ( char ch in charList )
          {
            if ( ch < '0' || ch > '9' )
            {
              retVal = false;
              break;
            }
          }

          if ( retVal )
          {
            int num;
            if ( !int.TryParse( tmpStrs[i], out num ) || num < 0 || num > 255 )
            {
              retVal = false;
              break;
            }
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// The match ignores case. "true", "t", "1", "yes" and "y" give true; every other value,
    /// including null, gives false.
    /// </summary>
    public static bool ParseBool( String data )
    {
      bool result = false;
      if ( !IsStrNull( data ) )
      {
        data = data.ToLower();
        if ( data.Equals( "true" ) || data.Equals( "t" ) || data.Equals( "1" ) || data.Equals( "yes" ) || data.Equals( "y" ) )
          result = true;
      }
      return result;
    }

    /// <summary>
    /// The text must be bare hex digits with no "0x" prefix. "1F" gives 31, and "FFFFFFFF" gives -1
    /// because hex parsing fills the 32 bits as written. Null, empty or bad text returns
    /// defaultValue.
    /// </summary>
    public static Int32 ParseInt32Hex( String numStr, Int32 defaultValue )
    {
      Int32 result = defaultValue;
      try
      {
        result = int.Parse( numStr, System.Globalization.NumberStyles.AllowHexSpecifier );
      }
      catch
      { }

      return result;
    }

    public static Int64 ParseInt64Hex( String numStr, Int64 defaultValue )
    {
      Int64 result = defaultValue;
      try
      {
        result = long.Parse( numStr, System.Globalization.NumberStyles.AllowHexSpecifier );
      }
      catch
      { }

      return result;
    }

    public static Int32 ParseInt32Ex( String numStr, Int32 defaultValue )
    {
      Int32 result = defaultValue;
      if ( !IsStrNull( numStr ) )
      {
        // Only a lower-case "0x" switches to hex. "0x1F" gives 31, while "0X1F" is tried as
        // decimal and falls back to defaultValue.
        if ( numStr.StartsWith( "0x" ) )
        {
          result = ParseInt32Hex( numStr.Substring( 2 ), defaultValue );
        }
        else
        {
          try
          {
            result = int.Parse( numStr );
          }
          catch
          { }
        }
      }

      return result;
    }

    public static Int64 ParseInt64Ex( String numStr, Int64 defaultValue )
    {
      Int64 result = defaultValue;
      if ( !IsStrNull( numStr ) )
      {
        if ( numStr.StartsWith( "0x" ) )
        {
          result = ParseInt64Hex( numStr.Substring( 2 ), defaultValue );
        }
        else
        {
          try
          {
            result = long.Parse( numStr );
          }
          catch
          { }
        }
      }

      return result;
    }

    public static Int32 ParseInt32( String numStr, Int32 defaultValue )
    {
      // NumberStyles.Any under the current culture allows signs, group separators, currency
      // symbols and a decimal point. "12.0" therefore parses to 12, while "12.5" fails and yields
      // the default.
      return ParseInt32( numStr, System.Globalization.NumberStyles.Any, defaultValue );
    }

    public static Int32 ParseInt32( String numStr )
    {
      return ParseInt32( numStr, 0 );
    }

    /// <summary>
    /// On failure the box text is overwritten with defaultValue, so an empty or invalid entry is
    /// corrected in the UI as a side effect. The Int64 TextBox overload does the same.
    /// </summary>
    public static Int32 ParseInt32_Box( System.Windows.Forms.TextBox box, Int32 defaultValue )
    {
      int result = defaultValue;

      try
      {
        result = int.Parse( box.Text );
      }
      catch
      {
        box.Text = defaultValue.ToString();
      }
      return result;
    }

    public static Int32 ParseInt32( String numStr, System.Globalization.NumberStyles style, Int32 defaultValue )
    {
      int result = defaultValue;
      if ( IsStrNull( numStr ) )
        return result;
      // Everything from the first space on is dropped, so "12 kg" parses as 12. A leading space
      // sits at index 0 and is kept; styles that allow leading white space then skip it.
      int idx = numStr.IndexOf( ' ' );
      if ( idx > 0 )
        numStr = numStr.Substring( 0, idx );

      try
      {
        result = int.Parse( numStr, style );
      }
      catch
      {
      }

      return result;
    }

    /// <summary>
    /// This parser and the plain UInt32 and Int64 parsers below use the current culture, so
    /// separators depend on machine settings. Null or bad text returns defaultValue.
    /// </summary>
    public static double ParseDouble( String numStr, double defaultValue )
    {
      double result = defaultValue;

      try
      {
        result = double.Parse( numStr );
      }
      catch
      {
      }

      return result;
    }

    public static UInt32 ParseUInt32( String numStr, UInt32 defaultValue )
    {
      UInt32 result = defaultValue;

      try
      {
        result = UInt32.Parse( numStr );
      }
      catch
      {
      }

      return result;
    }
    public static Int64 ParseInt64( String numStr, Int64 defaultValue )
    {
      Int64 result = defaultValue;

      try
      {
        result = Int64.Parse( numStr );
      }
      catch
      {
      }

      return result;
    }

    public static Int64 ParseInt64( System.Windows.Forms.TextBox box, Int64 defaultValue )
    {
      Int64 result = defaultValue;

      try
      {
        result = Int64.Parse( box.Text );
      }
      catch
      {
        box.Text = defaultValue.ToString();
      }
      return result;
    }

    public static Int64 ParseInt64( String numStr, System.Globalization.NumberStyles style, Int64 defaultValue )
    {
      Int64 result = defaultValue;

      try
      {
        result = Int64.Parse( numStr, style );
      }
      catch
      {
      }

      return result;
    }

    public static byte[] StrToByteArray( String src )
    {
      // Encoding.Default is the system ANSI code page on .NET Framework, so the bytes depend on
      // the machine.
      return StrToByteArray( src, System.Text.Encoding.Default );
    }

    public static byte[] StrToByteArray( String src, System.Text.Encoding encoding )
    {
      return encoding.GetBytes( src );
    }

    /// <summary>
    /// Removes each "(&amp;X)" group first, then every remaining '&amp;' and every ':'.
    /// "Open(&amp;O)..." becomes "Open..." and "&amp;File:" becomes "File". Text without '&amp;' is
    /// returned unchanged, colons included.
    /// </summary>
    public static String RemoveHosKey( String origStr )
    {
      String result;

      if ( origStr.IndexOf( '&' ) >= 0 )
      {
        result = System.Text.RegularExpressions.Regex.Replace( origStr, "\\(&.\\)", "" ).Replace( "&", "" ).Replace( ":", "" );
      }
      else
      {
        result = origStr;
      }

      return result;
    }

    /// <summary>
    /// Pads origStr with fillChar up to fixLength. Longer text is returned as it is and is never
    /// cut.
    /// </summary>
    public static String FixLength( String origStr, int fixLength, char fillChar, TextAlignment alignment )
    {
      if ( fixLength < origStr.Length )
        return origStr;

      int fillSize = fixLength - origStr.Length;
      StringBuilder strBuilder = new StringBuilder();
      switch ( alignment )
      {
        case TextAlignment.Left:
          {
            strBuilder.Append( origStr );
            AppendFixLenChar( strBuilder, fillSize, fillChar );
            break;
          }
        case TextAlignment.Right:
          {
            AppendFixLenChar( strBuilder, fillSize, fillChar );
            strBuilder.Append( origStr );
            break;
          }
        case TextAlignment.Center:
          {
            // Center puts the smaller half of the padding on the left: "ab" in width 5 becomes one
            // fill char, then "ab", then two fill chars.
            AppendFixLenChar( strBuilder, fillSize / 2, fillChar );
            strBuilder.Append( origStr );
            AppendFixLenChar( strBuilder, fillSize - fillSize / 2, fillChar );
            break;
          }
      }

      return strBuilder.ToString();
    }

    private static void AppendFixLenChar( StringBuilder strBuilder, int len, char ch )
    {
      for ( int i = 0; i < len; i++ )
      {
        strBuilder.Append( ch );
      }
    }

    public static string FixNumberLength<T>( T num, int fixLength )
    {
      return FixLength( num.ToString(), fixLength, '0', TextAlignment.Right );
    }

    public static String FixInt32HexLength( Int32 num )
    {
      return FixInt32HexLength( num, 8 );
    }

    /// <summary>
    /// ToString("X") gives two's-complement digits for negative numbers. With the default width of
    /// 8, 255 becomes "000000FF" and -1 becomes "FFFFFFFF".
    /// </summary>
    public static String FixInt32HexLength( Int32 num, int fixSize )
    {
      return FixLength( num.ToString( "X" ), fixSize, '0', TextAlignment.Right );
    }

    public static String FixInt64HexLength( Int64 num )
    {
      return FixInt64HexLength( num, 16 );
    }

    public static String FixInt64HexLength( Int64 num, int fixSize )
    {
      return FixLength( num.ToString( "X" ), fixSize, '0', TextAlignment.Right );
    }

    /// <summary>
    /// Always returns exactly fixSize bytes. Shorter encodings are zero-padded, longer ones are cut
    /// at fixSize bytes, and null is encoded as empty, which gives all zeros.
    /// </summary>
    public static byte[] StrToFixByteArray( String src, System.Text.Encoding encoding, int fixSize )
    {
      byte[] result = new byte[fixSize];
      if ( src == null )
        src = "";
      byte[] tmpBin = encoding.GetBytes( src );
      int len = tmpBin.Length;
      if ( len > result.Length )
        len = result.Length;
      Array.Copy( tmpBin, result, len );

      return result;
    }

    /// <summary>
    /// Empty entries are kept, so splitting "a, ,b" on ',' gives "a", "" and "b".
    /// </summary>
    public static String[] TrimSplitStrByChar( String src, char separator )
    {
      String[] tmpStr = src.Split( separator );
      for ( int i = 0; i < tmpStr.Length; i++ )
      {
        tmpStr[i] = tmpStr[i].Trim();
      }

      return tmpStr;
    }

    public static bool IsCharInString( string src, char dest )
    {
      bool result = false;
      if ( !IsStrNull( src ) )
      {
        result = src.IndexOf( dest ) >= 0;
      }
      return result;
    }

    public static string ReplaceFileName( string origStr )
    {
      string result = "";
      if ( !IsStrNull( origStr ) )
      {
        // Deletes the nine characters that Windows forbids in file names rather than replacing
        // them, so "a/b:c" becomes "abc".
        result = origStr.Replace( @"\", "" ).Replace( "/", "" ).Replace( ":", "" ).Replace( "*", "" ).Replace( "?", "" ).Replace( "\"", "" ).Replace( ">", "" ).Replace( "<", "" ).Replace( "|", "" );
      }
      return result;
    }

    public static string GetProductVersion()
    {
      string strVerFull = Application.ProductVersion;
      int idx = strVerFull.IndexOf( '.' );
      if ( idx >= 0 )
      {
        idx = strVerFull.IndexOf( '.', ++idx );
      }
      return strVerFull.Substring( 0, idx );
    }

    /// <summary>
    /// Reads the yyyyMMddHHmmss layout: four digits of year, then two each for month, day, hour,
    /// minute and second. Characters after the fourteenth are ignored, and shorter or empty input
    /// returns DateTime.MinValue.
    /// </summary>
    public static DateTime ParseDatetimeString( string str )
    {
      DateTime retVal = DateTime.MinValue;

      if ( IsStrNull( str ) || str.Length < 14 )
        retVal = DateTime.MinValue;
      else
      {
        int year = 0;
        int month = 0;
        int day = 0;
        int hour = 0;
        int minute = 0;
        int second = 0;
        year = ParseInt32( str.Substring( 0, 4 ), 0 );
        month = ParseInt32( str.Substring( 4, 2 ), 0 );
        day = ParseInt32( str.Substring( 6, 2 ), 0 );
        hour = ParseInt32( str.Substring( 8, 2 ), 0 );
        minute = ParseInt32( str.Substring( 10, 2 ), 0 );
        second = ParseInt32( str.Substring( 12, 2 ), 0 );
        // A field that fails to parse becomes 0. Out-of-range fields, such as month 0, make this
        // constructor throw ArgumentOutOfRangeException.
        retVal = new DateTime( year, month, day, hour, minute, second );
      }
      return retVal;
    }

    public static String GetDatetimeString( DateTime time )
    {
      return time.ToString( "yyyy-MM-dd HH:mm:ss.fff" );
    }

    public static String GetDatetimeStringEndSecond( DateTime time )
    {
      return time.ToString( "yyyy-MM-dd HH:mm:ss" );
    }

    public static String Get_GW_DatetimeString( DateTime time )
    {
      return time.ToString( "yyyyMMddHHmmss" );
    }

    public static String GetDatetimeString()
    {
      return GetDatetimeString( DateTime.Now );
    }

    public static String GetTimeString( DateTime time )
    {
      return time.ToString( "HH:mm:ss" );
    }

    /// <summary>
    /// Folds hours into minutes and ignores the date, so a time of 1:05:09 gives "65:09".
    /// </summary>
    public static String GetTimeMinSecString( DateTime time )
    {
      int sec = time.Second;
      int min = time.Minute;
      if ( time.Hour > 0 )
      {
        min = min + time.Hour * 60;
      }
      return String.Format( "{0}:{1:00}", min, sec );

    }

    public static String GetTimeString2( DateTime time )
    {
      return time.ToString( "HH:mm:ss.f" );
    }

    public static String GetDateString( DateTime time )
    {
      return time.ToString( "yyyy-MM-dd" );
    }

    public static String GetTimeString()
    {
      return GetTimeString( DateTime.Now );
    }

    /// <summary>
    /// Splits a count of seconds into hours, minutes and seconds. Hours appear only when nonzero,
    /// so 125 gives "02:05" and 3725 gives "01:02:05".
    /// </summary>
    public static String GetTimeString( Int32 second )
    {
      String result = "";
      int ss = second % 60;
      int tmpVal = second / 60;
      int mm = tmpVal % 60;
      int hh = tmpVal / 60;
      if ( hh > 0 )
      {
        result = String.Format( "{0:00}:{1:00}:{2:00}", hh, mm, ss );
      }
      else
      {
        result = String.Format( "{0:00}:{1:00}", mm, ss );
      }

      return result;
    }

    public static String DumpArrayToDigitalString( byte[] datas )
    {
      if ( datas == null )
        return "";

      return StringUtil.DumpArrayToDigitalString( datas, 0, datas.Length );
    }

    public static String DumpArrayToDigitalString( byte[] datas, int startIx )
    {
      if ( datas == null || datas.Length == 0 )
        return "";

      // Passing datas.Length as dumpSize relies on the clamp below to stop at the end of the
      // array.
      return StringUtil.DumpArrayToDigitalString( datas, startIx, datas.Length );
    }

    /// <summary>
    /// Writes the bytes as comma-separated decimals, so {1, 2, 255} gives "1,2,255". dumpSize is
    /// cut back when it runs past the array, and a null array or a startIx at or past the end gives
    /// "".
    /// </summary>
    public static String DumpArrayToDigitalString( byte[] datas, int startIx, int dumpSize )
    {
      StringBuilder sb = new StringBuilder();
      if ( datas != null && datas.Length > startIx )
      {
        int endIx = startIx + dumpSize;
        if ( datas.Length < endIx )
        {
          endIx = datas.Length;
          dumpSize = endIx - startIx;
        }

        sb.Append( datas[startIx] );
        for ( int ix = startIx + 1; ix < endIx; ix++ )
        {
          sb.Append( ',' );
          sb.Append( datas[ix] );
        }
      }

      return sb.ToString();
    }

    public static byte[] ParseDigitalString( String str )
    {
      return ParseNumString( str, false );
    }

    public static byte[] ParseHexString( String str )
    {
      return StringUtil.ParseNumString( str, true );
    }

    public static byte[] ParseNumString( String str, bool isForceHex )
    {
      return ParseNumString( str, ',', isForceHex );
    }

    /// <summary>
    /// Splits on separator, trims each part, and parses a part as hex when isForceHex is set or the
    /// part starts with "0x"; other parts are parsed as numbers. "0x1F, 10" gives {31, 10}. Null or
    /// empty input returns null, not an empty array.
    /// </summary>
    public static byte[] ParseNumString( String str, char separator, bool isForceHex )
    {
      byte[] result = null;
      if ( !IsStrNull( str ) )
      {
        string[] strList = str.Split( separator );
        result = new byte[strList.Length];
        for ( int i = 0; i < result.Length; i++ )
        {
          strList[i] = strList[i].Trim();
          if ( isForceHex || strList[i].StartsWith( "0x" ) )
          {
            // The prefix is added only so that Substring(2) strips it again, so with hex forced
            // "1F" and "0x1F" parse alike.
            if ( !strList[i].StartsWith( "0x" ) )
              strList[i] = "0x" + strList[i];

            result[i] = ( byte ) ParseInt32Hex( strList[i].Substring( 2 ), 0 );
          }
          else
          {
            // Both casts keep only the low 8 bits, so 300 becomes 44. Unparseable parts become 0.
            result[i] = ( byte ) ParseInt32( strList[i], 0 );
          }
        }
      }

      return result;
    }
    /// <summary>
    /// Reads two hex digits per byte with no separators, so "1F0A" gives {0x1F, 0x0A}. A pair that
    /// is not hex becomes 0, and an odd last digit is ignored.
    /// </summary>
    public static byte[] ParseHexStringNoSeparator( String str )
    {
      byte[] result = null;
      if ( !IsStrNull( str ) )
      {
        int len = str.Length;
        result = new byte[len / 2];
        int resultIdx = 0;
        for ( int i = 0; i + 1 < len; i += 2 )
        {
          String s = str.Substring( i, 2 );
          result[resultIdx++] = ( byte ) ParseInt32Hex( s, 0 );
        }
      }

      return result;
    }

    public static String DumpByteArray( byte[] datas )
    {
      return StringUtil.DumpByteArray( datas, 0, datas.Length );
    }
    public static String DumpByteArray( byte[] datas, bool isAddOX )
    {
      return StringUtil.DumpByteArray( datas, 0, datas.Length, isAddOX );
    }

    public static String DumpByteArray( byte[] datas, int startIx, int dumpSize )
    {
      return DumpByteArray( datas, startIx, dumpSize, false );
    }
    /// <summary>
    /// Writes each byte as two upper-case hex digits separated by commas, with "0x" before each
    /// when isAddOX is set: {1, 255} gives "01,FF" or "0x01,0xFF". dumpSize is cut back to the end
    /// of the array, and nothing to dump gives "".
    /// </summary>
    public static String DumpByteArray( byte[] datas, int startIx, int dumpSize, bool isAddOX )
    {
      StringBuilder sb = new StringBuilder();

      if ( dumpSize + startIx > datas.Length )
      {
        dumpSize = datas.Length - startIx;
      }

      int endIx = startIx + dumpSize;
      if ( endIx <= startIx )
      {
        return "";
      }

      if ( isAddOX )
      {
        sb.Append( "0x" );
      }
      sb.Append( datas[startIx].ToString( "X2" ) );
      for ( int ix = startIx + 1; ix < endIx; ix++ )
      {
        sb.Append( ',' );
        if ( isAddOX )
        {
          sb.Append( "0x" );
        }
        sb.Append( datas[ix].ToString( "X2" ) );
      }

      return sb.ToString();
    }

    /// <summary>
    /// Returns len characters from the Base64 alphabet, so letters, digits, '+' and '/' can appear.
    /// A null random is replaced by a new Random.
    /// </summary>
    public static String GetFixRandomStr( int len, Random random )
    {
      // len * 4 / 3 + 3 bytes always encode to more than len Base64 characters, so the Substring
      // never runs short. For len 10, 16 bytes give 24 characters.
      byte[] invalidData = new byte[len * 4 / 3 + 3];

      if ( random == null )
        random = new Random();
      random.NextBytes( invalidData );
      return Convert.ToBase64String( invalidData ).Substring( 0, len );
    }

    /// <summary>
    /// Removes only trailing NUL characters, such as the zero padding StrToFixByteArray adds once
    /// it is decoded. Leading NULs and whitespace stay, so "ab\0\0" gives "ab".
    /// </summary>
    public static String Trim( String str )
    {
      char[] tmpBuf = str.ToCharArray();
      int lastIx = 0;
      lastIx = tmpBuf.Length - 1;
      for ( ; lastIx >= 0; lastIx-- )
      {
        if ( tmpBuf[lastIx] != 0 )
          break;
      }

      return new String( tmpBuf, 0, lastIx + 1 );
    }

    /// <summary>
    /// The result starts with a space. A count of 3 or 4 selects that many version parts, any other
    /// count gives two, and any exception yields "".
    /// </summary>
    public static String GetVersionStr( System.Reflection.Assembly prog, int count )
    {
      String versionstr = "";
      try
      {
        Version version = prog.GetName().Version;
        if ( count == 3 )
        {
          versionstr = String.Format( " {0}.{1}.{2}", version.Major, version.Minor, version.Build );
        }
        else if ( count == 4 )
        {
          versionstr = String.Format( " {0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision );
        }
        else
        {
          versionstr = String.Format( " {0}.{1}", version.Major, version.Minor );
        }
      }
      catch ( Exception )
      {
      }

      return versionstr;
    }
  }
}
