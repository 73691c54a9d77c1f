/*
 * A delegate for read events that deliver their bytes through BytesEventArgs.
 */
using ArduinoVP.Events;

namespace ArduinoVP.Zenvevo
{
    public delegate void ZenveVoReadEventHandler(object sender, BytesEventArgs e);
}
