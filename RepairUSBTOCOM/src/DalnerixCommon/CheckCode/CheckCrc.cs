namespace DalnerixCommon.CheckCode
{
    /// <summary>
    /// Check codes of the download and update packets.
    /// </summary>
    public static class CheckCrc
    {
        /// <summary>
        /// CRC-16/XMODEM (polynomial 0x1021, start 0, not reflected) over the first length bytes,
        /// as YModem uses it.
        /// </summary>
        public static ushort GetCrc16_1(byte[] data, ushort length)
        {
            ushort crc = 0;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// CRC-32 (reflected polynomial 0xEDB88320, start and final xor 0xFFFFFFFF) over length
        /// bytes from offset.
        /// </summary>
        public static uint GetCrc32_1(byte[] data, int offset, uint length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// Sum of length bytes from offset.
        /// </summary>
        public static int GetCheckSum(byte[] data, int offset, int length)
        {
            int sum = 0;
            for (int i = offset; i < offset + length; i++)
            {
                sum += data[i];
            }
            return sum;
        }
    }
}
