using System;

namespace CommUtil
{
    public class BitConverterEx
    {
        private BitConverterEx()
        {
        }

        /**
     * Write the little endian bytes of a 4-byte int value into detArray.
     *
     * @param detArray destination array.
     * @param startIndex where to write in the destination array.
     * @param num value to write.
     * @throws IndexOutOfRangeException if the destination space is too small.
     */
        public static void PutNumToArray(byte[] detArray, int startIndex, int num)
        {
            PutNumToArray(detArray, startIndex, num, 4);
        }

        /**
     * Write the little endian bytes of a 2-byte short value into detArray.
     *
     * @param detArray destination array.
     * @param startIndex where to write in the destination array.
     * @param num value to write.
     * @throws IndexOutOfRangeException if the destination space is too small.
     */
        public static void PutNumToArray(byte[] detArray, int startIndex, Int16 num)
        {
            PutNumToArray(detArray, startIndex, num, 2);
        }

        /**
         * Write the little endian bytes of a count-byte value into detArray.
         *
         * @param detArray destination array.
         * @param startIndex where to write in the destination array.
         * @param num value to write.
         * @throws IndexOutOfRangeException if the destination space is too small.
         */
        private static void PutNumToArray(byte[] detArray, int startIndex, int num, int count)
        {
            if (startIndex + count > detArray.Length)
            {
                throw new System.IndexOutOfRangeException("Array length is too small for PutNumToArray().");
            }
            for (int ix = 0; ix < count; ix++)
            {
                detArray[startIndex + ix] = (byte)num;
                num >>= 8;
            }
        }

    }
}
