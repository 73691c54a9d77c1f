/*
 * Carries a byte array with an event, stored as the given reference.
 */
using System;

namespace ArduinoVP.Events
{
    public class BytesEventArgs : EventArgs
    {
        public BytesEventArgs(byte[] value)
        {
            Data = value;
        }

        public byte[] Data { get; private set; }
    }
}
