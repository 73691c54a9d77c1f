/*
 * Finds the serial device for the board through a WMI query over Win32_PnPEntity restricted to one
 * device class, matching each entry's Description and returning the port name taken from its
 * Caption.
 */
using System;
using System.Management;

namespace ArduinoVP
{
    public class CommonUtils
    {
        /// <summary>
        /// Set only during a default-name search, to the description of the device that matched.
        /// </summary>
        public static String LastSearchMatchUsbDescription { get; set; }

        /*
         *取出在windows(7 Pro X86,X64)已接上Arduino對應到的COM port名稱。
         *主要是依據裝置說明是否含 Arduino 字樣來判斷。
         *會回傳第一個比對到的裝置 COM port 名稱, 例如 : "COM19"
         * searchDevName 為搜尋設備的名字
         *如果整個搜尋的過程都沒有找到任何可能為 Arduino 的裝置,函式就會回傳 'NULL'。
         */
        public static String AutodetectArduinoPort(String searchDevName)
        {
            ManagementScope connectionScope = new ManagementScope();
            // Only entries whose ClassGuid equals the GUID in this query are enumerated.
            SelectQuery serialQuery = new SelectQuery("SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, serialQuery);

            try
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    String desc = item["Description"].ToString();
                    item["DeviceID"].ToString();
                    bool isMatch = false;
                    // Without a search name, a description containing either of the two fixed
                    // substrings matches. With a name, the whole description must equal it
                    // exactly.
                    if (CommUtil.StringUtil.IsStrNull(searchDevName))
                    {
                        isMatch = (desc.Contains("Arduino") || desc.Contains("USB-SERIAL CH340"));
                        if (isMatch)
                        {
                            LastSearchMatchUsbDescription = desc;
                        }
                    }
                    else
                    {
                        isMatch = (searchDevName.Equals(desc));
                    }

                    if (isMatch)
                    {
                        // Takes the text between the last '(' and the last ')': "Board (COM19)"
                        // gives "COM19". With no parentheses, the whole caption is returned.
                        String caption = item["Caption"].ToString();
                        int pos1 = caption.LastIndexOf('(');
                        int pos2 = caption.LastIndexOf(')');
                        if (pos1 >= 0 && pos2 >= 0)
                        {
                            caption = caption.Substring(pos1 + 1, pos2 - pos1 - 1);
                        }
                        return caption;
                    }
                }
            }
            catch (ManagementException)
            { /* do nothing */ }
            finally
            {
                // Disposed on every path, including the early return from inside the loop.
                searcher.Dispose();
            }

            // Reached when nothing matched or a ManagementException ended the enumeration.
            return null;
        }

    }
}
