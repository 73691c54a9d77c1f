/*
 * Reads the PNG list once, when the control is built, and keeps it sorted by full path. An Image
 * fills the space between the two docked buttons, and each button calls Show one index away, so
 * browsing wraps around.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ArduinoVP.BrivetorControl
{
    /// <summary>
    /// Shows the kit's hardware pictures (the PNG files of the work directory's hardware folder)
    /// one at a time, with buttons to go back and forth.
    /// </summary>
    public class SlideImageViewCtrl : DockPanel
    {
        public static readonly string IMAGE_DIR = CommonDataObj.WORK_DIR + "\\hardware";

        private readonly string[] mFiles;
        private readonly Image mImage = new Image { Stretch = Stretch.Uniform };
        private int mIndex;

        public SlideImageViewCtrl()
        {
            // A missing folder gives an empty list. Files added after construction are not shown.
            mFiles = Directory.Exists(IMAGE_DIR) ? Directory.GetFiles(IMAGE_DIR, "*.png").OrderBy(f => f).ToArray() : new string[0];
            Button prev = new Button { Content = "<", Width = 32 };
            Button next = new Button { Content = ">", Width = 32 };
            prev.Click += (s, e) => Show(mIndex - 1);
            next.Click += (s, e) => Show(mIndex + 1);
            SetDock(prev, Dock.Left);
            SetDock(next, Dock.Right);
            Children.Add(prev);
            Children.Add(next);
            Children.Add(mImage);
            Show(0);
        }

        private void Show(int index)
        {
            // With no files the image stays blank and mIndex stays 0.
            if (mFiles.Length == 0)
            {
                return;
            }
            // Adding the length first keeps -1 from going negative. With 5 files, -1 becomes
            // (−1+5)%5 = 4, and 5 becomes 0.
            mIndex = (index + mFiles.Length) % mFiles.Length;
            mImage.Source = new BitmapImage(new Uri(mFiles[mIndex]));
        }
    }
}
