using System.Buffers;

namespace ZenroLiaLib
{
    /// <summary>
    /// Check values and payload coding of the glove's serial frames.
    /// </summary>
    public static class CrcHelper
    {
        /// <summary>
        /// One-byte sum of data[start] up to, not including, data[end].
        /// </summary>
        public static byte CRC_sumCheck(byte[] data, int start, int end)
        {
            byte sum = 0;
            for (int i = start; i < end; i++)
            {
                sum += data[i];
            }
            return sum;
        }

        /// <summary>
        /// Sum check of a received AA 55 frame: bytes from index 2 up to its last (check) byte.
        /// </summary>
        public static byte CRC_frameCheckB(ReadOnlySequence<byte> frame)
        {
            var bytes = frame.ToArray();
            return CRC_sumCheck(bytes, 2, bytes.Length - 1);
        }

        /// <summary>
        /// Decodes data[start] up to, not including, data[end] in place (XOR 0x81).
        /// </summary>
        public static void Decrypt(byte[] data, int start, ushort end)
        {
            for (int i = start; i < end; i++)
            {
                data[i] ^= 0x81;
            }
        }

        /// <summary>
        /// CRC-16/MODBUS (polynomial 0xA001 reflected, start 0xFFFF) of the first len bytes.
        /// </summary>
        public static ushort CRC16_Modbus(byte[] data, ushort len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
