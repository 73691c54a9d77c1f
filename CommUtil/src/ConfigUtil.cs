/*
 * Keeps string settings as key=value pairs that are loaded from and saved to a text file, with
 * optional per-line encryption. When an Encryptor or Decryptor is passed, SaveToFile puts
 * TRASH_HEADER random characters in front of each line before encrypting, and LoadFromFile strips
 * the same count after decrypting, so the two must be used as a pair. Typed getters read the
 * in-memory map and fall back to 0, false or the key itself when a key is missing.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CommUtil.Encrypt;

namespace CommUtil
{
    public class ConfigUtil
    {
        private const char SPLIT_ITEM_CHAR = '=';
        private const char COMMENT_CHAR = ';';
        /// <summary>
        /// Length of the random padding in characters; it must match between saving and loading.
        /// </summary>
        private const int TRASH_HEADER = 15;

        private IDictionary<String, String> mProperties = new Dictionary<String, String>();
        private ILogger mLogger = ESLog.GetLogger("SYSTEM");

        public ConfigUtil()
        {
        }

        public void LoadFromFile(String filename, Decryptor decrypt)
        {
            if (StringUtil.IsStrNull(filename))
            {
                return;
            }
            bool isDecrypt = decrypt != null;

            StreamReader sr = null;
            try
            {
                // The file is opened before the map is cleared, so a missing or locked file leaves
                // the current settings untouched; an exception later keeps the lines loaded so
                // far.
                sr = new StreamReader(new FileStream(filename, FileMode.Open), Encoding.UTF8);

                int delimiter;
                String key;
                String value;
                String line;

                if (mProperties != null)
                {
                    mProperties.Clear();
                }

                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    if (StringUtil.IsStrNull(line))
                    {
                        continue;
                    }
                    if (isDecrypt)
                    {
                        line = decrypt.DecryptString(line);
                        // Decrypted lines shorter than the padding are kept whole.
                        if (line.Length >= TRASH_HEADER)
                        {
                            line = line.Substring(TRASH_HEADER);
                        }
                    }

                    // The ';' comment check runs on the decrypted text.
                    if (line.IndexOf(COMMENT_CHAR) == 0)
                    {
                        continue; // comment row
                    }

                    delimiter = line.IndexOf(SPLIT_ITEM_CHAR);
                    // Skips lines with no '=' and lines that start with it, which would give an
                    // empty key. The split is at the first '=', so values may contain more: " url
                    // = a=b " gives key "url" and value "a=b". A repeated key overwrites the
                    // earlier value.
                    if (delimiter <= 0)
                    {
                        continue;
                    }
                    key = line.Substring(0, delimiter);
                    key = key.Trim();
                    delimiter++;
                    value = line.Substring(delimiter);
                    value = value.Trim();
                    mProperties[key] = value;
                }
            }
            catch (Exception)
            {
                //ignored
            }
            finally
            {
                IOUtil.CloseQuietly(sr);
            }
        }

        public void SaveToFile(String filename, Encryptor encryptor)
        {
            StreamWriter sw = null;
            bool isDecrypt = encryptor != null;
            try
            {
                // FileMode.Create truncates any existing file; comment and skipped lines read at
                // load time are not written back, and I/O errors reach the caller because there is
                // no catch.
                sw = new StreamWriter(new FileStream(filename, FileMode.Create));
                IEnumerator<KeyValuePair<String, String>> enu = mProperties.GetEnumerator();
                // One Random instance serves every line, so each line gets its own padding.
                Random rnd = new Random();
                while (enu.MoveNext())
                {
                    String line = enu.Current.Key + SPLIT_ITEM_CHAR + enu.Current.Value;
                    if (isDecrypt)
                    {
                        line = encryptor.EncryptString(StringUtil.GetFixRandomStr(TRASH_HEADER, rnd) + line);
                    }
                    sw.WriteLine(line);
                }
            }
            finally
            {
                IOUtil.CloseQuietly(sw);
            }
        }

        public String GetString(String inKey)
        {
            return GetString(inKey, null);
        }

        private String GetValueFromMap(String inKey)
        {
            String val = null;
            mProperties.TryGetValue(inKey, out val);
            return val;
        }

        public String GetString(String inKey, params String[] inParams)
        {
            if (StringUtil.IsStrNull(inKey))
            {
                return "";
            }

            // A missing or empty value returns the key itself. With parameters the value is a
            // format string: "Port {0} open" with "COM3" gives "Port COM3 open"; a bad format is
            // logged and the raw value returned.
            String retStr = inKey;
            String val = GetValueFromMap(inKey);
            if (!StringUtil.IsStrNull(val))
            {
                if (inParams != null && inParams.Length > 0)
                {
                    try
                    {
                        retStr = String.Format(val, inParams);
                    }
                    catch (Exception ee)
                    {
                        ESLog.LogException(mLogger, String.Format("Parse Parameter Error. val:{0} paramCount:{1}", val, inParams.Length), ee);
                        retStr = val;
                    }
                }
                else
                {
                    retStr = val;
                }
            }
            else
            {
                ESLog.LogDebug(mLogger, "Config key not found. -->" + retStr);
            }

            return retStr;
        }

        public void AddString(String inKey, String inValue)
        {
            mProperties[inKey] = inValue;
        }

        public bool GetBool(String inKey)
        {
            String val = GetValueFromMap(inKey);
            bool bRet = false;
            if (!StringUtil.IsStrNull(val))
            {
                val = val.ToLower();
                // Only values starting with t or T count as true: "True" and "t" do, "1" and "yes"
                // do not.
                bRet = val.StartsWith("t");
            }

            return bRet;
        }

        public bool GetBitBool(String inKey, int bitIndex)
        {
            int val = GetInt(inKey);
            bool bRet = false;
            if (bitIndex >= 0 && bitIndex < 32)
            {
                // Example: value 5 (binary 101) gives true for bits 0 and 2 and false for bit 1;
                // indices outside 0..31 return false.
                bRet = ((val >> bitIndex) & 0x1) > 0;
            }
            return bRet;
        }

        public int GetInt(String inKey)
        {
            String val = GetValueFromMap(inKey);
            int intRet = 0;
            // Missing or empty values give 0 without calling the parser.
            if (!StringUtil.IsStrNull(val))
            {
                intRet = StringUtil.ParseInt32(val, 0);
            }

            return intRet;
        }

        public int GetHex(String inKey)
        {
            String val = GetValueFromMap(inKey);
            int intRet = 0;
            // Same fallback as GetInt, but the text is parsed as hexadecimal.
            if (!StringUtil.IsStrNull(val))
            {
                intRet = StringUtil.ParseInt32Hex(val, 0);
            }

            return intRet;
        }

        public IEnumerator<KeyValuePair<String, String>> GetEnumerator()
        {
            // Enumerates the live map, so AddString or LoadFromFile during enumeration invalidates
            // the enumerator.
            return mProperties.GetEnumerator();
        }
    }
}
