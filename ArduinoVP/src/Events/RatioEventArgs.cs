using System;

namespace ArduinoVP.Events
{
    /// <summary>
    /// A position on the program area as fractions of its width and height.
    /// </summary>
    public class RatioEventArgs : EventArgs
    {
        public RatioEventArgs(double ratioWidth, double ratioHeight)
        {
            RatioWidth = ratioWidth;
            RatioHeight = ratioHeight;
        }

        public double RatioWidth { get; private set; }

        public double RatioHeight { get; private set; }
    }
}
