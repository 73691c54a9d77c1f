/*
 * An event argument type that carries no data beyond EventArgs.
 */
using System;

namespace ArduinoVP
{
    public class AdornerEventArgs : EventArgs
    {
    }
}
