/*
 * Per-device state: an acknowledgement flag plus a first-in, first-out queue of byte-array
 * packets.
 */
using System.Collections.Generic;

namespace ArduinoVP
{
    public class ArduinoStateObj
    {
        public bool mIsGotAck = false;
        public Queue<byte[]> PacketQueue = new Queue<byte[]>();
    }
}
