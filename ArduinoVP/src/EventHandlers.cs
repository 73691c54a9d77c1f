/*
 * Delegates for Arduino reads carrying bytes and for authorization results carrying an integer.
 */
using ArduinoVP.Events;

namespace ArduinoVP
{
    public delegate void ArduinoReadEventHandler(object sender, BytesEventArgs e);

    public delegate void AuthorizeResultEventHandler(object sender, IntEventArgs e);


}
