/*
 * Carries one integer with an event, readable only through Result.
 */
using System;

namespace ArduinoVP.Events
{
    public class IntEventArgs : EventArgs
    {
        public IntEventArgs(int value)
        {
            Result = value;
        }

        public int Result { get; private set; }
    }
}
