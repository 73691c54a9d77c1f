/*
 * Carries any single object with an event, exposed read-only as Obj.
 */
using System;

namespace ArduinoVP.Events
{
    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(object value)
        {
            Obj = value;
        }

        public object Obj { get; private set; }
    }
}
