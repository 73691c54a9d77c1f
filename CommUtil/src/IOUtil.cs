using System;
using System.IO;

namespace CommUtil
{
    public class IOUtil
    {
        /// <summary>
        /// Closes a stream, reader or writer, ignoring null and any error on close.
        /// </summary>
        public static void CloseQuietly(IDisposable obj)
        {
            try
            {
                if (obj != null)
                {
                    obj.Dispose();
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        /// Creates the directory path (isDir) or the directory that holds the file path.
        /// </summary>
        public static void CreateDirector(String path, bool isDir)
        {
            String dir = isDir ? path : Path.GetDirectoryName(path);
            if (!StringUtil.IsStrNull(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
