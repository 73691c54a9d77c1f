/*
 * Defines the byte framing shared with the board and parses incoming frames. A frame is
 * START_BYTE, a length byte counting the payload, the payload with the command byte first, and an
 * 8-bit checksum equal to the wrapping sum of all earlier bytes. MakePacket builds frames and
 * checkPacket validates them. PacketParser is a per-byte state machine that assembles frames in
 * mPacketBuf, acknowledges each valid one with ACK_BYTE, queues a copy on the linked
 * ArduinoStateObj, and reports which bytes it consumed so the caller can treat the rest as console
 * text.
 */
using CommUtil;
using System;
using System.IO;
using System.Linq;

namespace ArduinoVP
{
    public class ArduinoProtocol
    {
        /// <summary>
        /// START_BYTE opens every frame in both directions; ACK_BYTE is a lone byte sent to
        /// acknowledge a valid frame.
        /// </summary>
        public static readonly byte START_BYTE = 0xf0;
        public static readonly byte ACK_BYTE = 0xa5;

        /// <summary>
        /// Command codes, sent as the first payload byte.
        /// </summary>
        public static readonly byte CMD_DEBUG_PLAY = 1;
        public static readonly byte CMD_DEBUG_PLAY_DONE = 2;
        public static readonly byte CMD_DEBUG_MODE = 3;
        public static readonly byte CMD_DEBUG_READ_VAR = 4;
        public static readonly byte CMD_DEBUG_CHECK_VAR = 5;
        public static readonly byte CMD_DEBUG_TEXT_INPUT = 6;


        /// <summary>
        /// Sub-commands, sent as the second payload byte of a CMD_DEBUG_MODE frame.
        /// </summary>
        public static readonly byte CMD_DBG_INIT = 1;
        public static readonly byte CMD_DBG_STEP = 2;
        public static readonly byte CMD_DBG_RUN = 3;
        public static readonly byte CMD_DBG_PAUSE = 4;
        public static readonly byte CMD_DBG_RESTART = 5;


        public static readonly byte DBG_PLAY_CONSOLE = 1;
        public static readonly byte DBG_PLAY_BLUETOOTH = 2;
        public static readonly byte DBG_PLAY_DCMOTOR = 3;
        public static readonly byte DBG_PLAY_DELAY = 4;
        public static readonly byte DBG_PLAY_DISTANCE = 5;
        public static readonly byte DBG_PLAY_LED = 6;
        public static readonly byte DBG_PLAY_DIGITAL_PULSE = 7;
        public static readonly byte DBG_PLAY_DIGITAL_READ = 8;
        public static readonly byte DBG_PLAY_IR_DISTANCE = 9;
        public static readonly byte DBG_PLAY_READ_PS2_GAMEPAD = 10;
        public static readonly byte DBG_PLAY_HEAD_LIGHT = 11;
        public static readonly byte DBG_PLAY_ROBOTIC_ARM = 12;
        public static readonly byte DBG_PLAY_ANALOG_DIGITAL_READ = 13;
        public static readonly byte DBG_PLAY_ANALOG_WRITE_PULSE = 14;
        public static readonly byte DBG_PLAY_WS2812_LED = 15;
        public static readonly byte DBG_PLAY_DIGITAL_WRITE = 16;
        public static readonly byte DBG_PLAY_DH11_READ = 17;
        public static readonly byte DBG_PLAY_TONE = 18;


        /// <summary>
        /// One-byte reply that PacketParser sends after each frame that passes its checksum.
        /// </summary>
        public static readonly byte[] ACK_DATA = new byte[] { ACK_BYTE };
        public static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        /// <summary>
        /// Parser states in frame order: header, length, payload, then checksum.
        /// </summary>
        private static readonly int PS_WAIT_HEADER = 0;
        private static readonly int PS_GET_LENGTH = 1;
        private static readonly int PS_RECEIVE_DATA = 2;
        private static readonly int PS_CHECK_SUM = 3;

        /// <summary>
        /// Bounds both buffers and the accepted length byte.
        /// </summary>
        private static readonly int MAX_PACKET_BUFFER_SIZE = 128;
        private static readonly long PACKET_PARSER_TIMEOUT = 1000000 * 2 + 500000; // 0.25 second time out (in ticks)

        /// <summary>
        /// Must be linked for frames to be queued and acks recorded; while it is null, valid frames
        /// are still acknowledged but then discarded.
        /// </summary>
        public ArduinoStateObj mArduinoStateObj = null;

        //for Packet Parser
        private int mPP_State = PS_WAIT_HEADER;
        /// <summary>
        /// Payload bytes still expected in the receive-data state.
        /// </summary>
        private int mPP_Remain;
        /// <summary>
        /// Next write position in mPacketBuf, which equals the frame size once the checksum byte is
        /// stored.
        /// </summary>
        private int mPP_Ix;
        private byte[] mPacketBuf = new byte[MAX_PACKET_BUFFER_SIZE];
        private byte[] mSendPacketBuf = new byte[MAX_PACKET_BUFFER_SIZE];
        /// <summary>
        /// Set when a start byte arrives; used to abandon a frame that takes longer than
        /// PACKET_PARSER_TIMEOUT.
        /// </summary>
        private long mPacketParseStartTick;
        /// <summary>
        /// Sums bytes 0 through len+1, the start, length and payload bytes, wrapping modulo 256. It
        /// returns 0 for a null buffer, a size under 3, a missing start byte, or a size too small
        /// for the stated length.
        /// </summary>
        public static byte getChecksum(byte[] packet, int size)
        {
            byte result = 0;

            // get Length first
            if (packet == null || (size < 3))
            {
                return result;
            }

            if (packet[0] != START_BYTE)
            {
                return result;
            }

            int len = packet[1];
            if (size < len + 2)
            {
                return result;
            }
            // calculate Checksum = Start + Length + Com + Para ~ Para
            for (int i = len + 1; i >= 0; i--)
            {
                result += packet[i];
            }

            return result;
        }

        /// <summary>
        /// Stores the checksum at index len+2, which requires room for start, length, payload and
        /// checksum (len+3 bytes); it returns false without writing when those checks fail.
        /// </summary>
        public static bool writeChecksum(byte[] packet, int size)
        {
            bool result = false;
            // get Length first
            if (packet == null || (size < 4))
            {
                return result;
            }

            if (packet[0] != START_BYTE)
            {
                return result;
            }

            int len = packet[1];
            if (size < len + 3)
            {
                return result;
            }

            packet[len + 2] = getChecksum(packet, size);
            result = true;
            return result;
        }


        /// <summary>
        /// True only when the buffer holds a full frame of len+3 bytes and its last byte equals the
        /// recomputed sum.
        /// </summary>
        public static bool checkPacket(byte[] packet, int size)
        {
            bool result = false;
            // get Length first
            if (packet == null || (size < 4))
            {
                return result;
            }

            if (packet[0] != START_BYTE)
            {
                return result;
            }

            int len = packet[1];
            if (size < len + 3)
            {
                return result;
            }

            result = (packet[len + 2] == getChecksum(packet, size));

            return result;
        }

        /// <summary>
        /// Returns true when the byte belongs to the protocol: a byte inside a frame, a start byte,
        /// or an ack byte. Returns false only for other bytes outside a frame. An incoming ack sets
        /// mIsGotAck on the state object.
        /// </summary>
        public bool PacketParser(byte data, CommSerialWorker csw)
        {
            bool result = (mPP_State != PS_WAIT_HEADER);

            if (mPP_State != PS_WAIT_HEADER)
            {
                // If more than 0.25 s has passed since the start byte, the frame is dropped and
                // this byte is examined as a possible new header; it still counts as consumed.
                long tickDiff = DateTime.Now.Ticks - mPacketParseStartTick;
                if (tickDiff > PACKET_PARSER_TIMEOUT)
                {
                    mPP_State = PS_WAIT_HEADER;
                }
            }

            if (mPP_State == PS_WAIT_HEADER)
            {
                if (data == START_BYTE)
                {
                    mPP_State = PS_GET_LENGTH;
                    mPacketParseStartTick = DateTime.Now.Ticks;
                    mPacketBuf[0] = START_BYTE;
                }
                else if (data == ACK_BYTE)
                {
                    if (mArduinoStateObj != null)
                    {
                        mArduinoStateObj.mIsGotAck = true;
                    }
                }
            }
            else if (mPP_State == PS_GET_LENGTH)
            {
                // check range
                if (data > 0 && data < MAX_PACKET_BUFFER_SIZE - 3)
                {
                    // Accepted lengths are 1 to 124, so the largest frame, 2 header bytes plus 124
                    // payload bytes plus 1 checksum, is 127 bytes and fits the 128-byte buffer. A
                    // length of 0 or one above the range resets to header search.
                    mPP_Remain = data;
                    mPP_State = PS_RECEIVE_DATA;
                    mPacketBuf[1] = data;
                    mPP_Ix = 2;
                }
                else
                {
                    mPP_State = PS_WAIT_HEADER;
                }
            }
            else if (mPP_State == PS_RECEIVE_DATA)
            {
                mPacketBuf[mPP_Ix++] = data;
                mPP_Remain--;
                if (mPP_Remain == 0)
                {
                    mPP_State = PS_CHECK_SUM;
                }
            }
            else if (mPP_State == PS_CHECK_SUM)
            {
                // collect checkSum Data
                mPacketBuf[mPP_Ix++] = data;

                // At this point mPP_Ix equals len+3, the full frame size; a frame that fails the
                // check gets no ack and is discarded.
                if (checkPacket(mPacketBuf, mPP_Ix))
                {
                    // send ack to arduino
                    csw.SendSerialData(ACK_DATA);
                    // push packetBuf to queue
                    if (mArduinoStateObj != null)
                    {
                        // Copied because mPacketBuf is reused for the next frame.
                        byte[] dataBytes = new byte[mPP_Ix];
                        Array.Copy(mPacketBuf, dataBytes, mPP_Ix);
                        mArduinoStateObj.PacketQueue.Enqueue(dataBytes);
                    }
                }
                // Returns to header search after every checksum byte, whether the frame passed or
                // not.
                mPP_State = PS_WAIT_HEADER;
            }

            // This covers bytes that arrived while waiting for a header: a start byte moves the
            // state out of header search, so it counts as consumed, and an ack byte always counts
            // as consumed.
            if (result == false)
            {
                if (data == ACK_BYTE)
                {
                    result = true;
                }
                else
                {
                    result = (mPP_State != PS_WAIT_HEADER);
                }
            }


            return result;
        }

        private void HandlePacket(byte[] packet)
        {
            int datalen = packet[1];
            byte cmd = packet[2];

            if (datalen == 0 || mArduinoStateObj == null)
            {
                return;
            }

            datalen--;
        }

        /// <summary>
        /// Example: MakePacket(3, 1) yields F0 02 03 01 F6, since 0xF0 + 2 + 3 + 1 = 0xF6.
        /// </summary>
        public static byte[] MakePacket(params byte[] datas)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(START_BYTE);
            ms.WriteByte((byte)(datas.Length)); // Total param size
            ms.Write(datas, 0, datas.Length);
            ms.WriteByte(0); // Chk Sum Place Holder
            byte[] results = ms.ToArray();
            // The checksum slot holds 0 while the sum is computed, but getChecksum stops before
            // that slot anyway.
            results[results.Length - 1] = getChecksum(results, results.Length);
            return results;
        }
    }
}
