/*
 * Holds one MCU-to-PC packet: header bytes with default values, angle and abduce short arrays, and
 * a crc byte.
 */
namespace VelbeDor.Models
{
    class Mcu2PcProto
    {
        public byte DeviceID = 10;
        public byte Address = 1;
        public byte CommandType = 1;
        public byte DataType = 1;
        public byte DataLength = 60;     
        public short[] AngleDatas;
        public short[] AbduceDatas;
        public byte crc;
    }
}
