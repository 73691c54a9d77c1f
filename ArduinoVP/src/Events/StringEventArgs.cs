/*
 * Carries one string with an event, exposed read-only as Message.
 */
using System;

namespace ArduinoVP.Events
{
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Message = value;
        }

        public string Message { get; private set; }
    }
}
