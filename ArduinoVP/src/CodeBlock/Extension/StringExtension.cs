/*
 * Lets a string call StringUtil.IsStrNull directly, as str.IsStrNull().
 */
using CommUtil;

namespace ArduinoVP.CodeBlock.Extension
{
    public static class StringExtension
    {
        public static bool IsStrNull(this string str)
        {
            return StringUtil.IsStrNull(str);
        }
    }
}
