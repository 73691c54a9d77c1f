using System.Drawing;
using System.IO;

namespace CommUtil.Properties
{
    /// <summary>
    /// The images that the track and range bars draw, embedded in the library
    /// (Resources/*.png, blank placeholders).
    /// </summary>
    public static class Resources
    {
        public static Bitmap arr_min
        {
            get { return LoadImage("arr_min"); }
        }

        public static Bitmap arr_max
        {
            get { return LoadImage("arr_max"); }
        }

        public static Bitmap knobs
        {
            get { return LoadImage("knobs"); }
        }

        private static Bitmap LoadImage(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("CommUtil.Resources." + name + ".png"))
            {
                using (Bitmap image = new Bitmap(stream))
                {
                    return new Bitmap(image);
                }
            }
        }
    }
}
