/*
 * Builds outgoing command frames laid out as 55 AA, address, command, length, payload and a final
 * checksum byte. The shorter BuildMessage overloads fill in the length from the payload, the
 * address 0x01 or the enum cast to a byte. The helpers return ready-made start, stop and joystick
 * info requests.
 */
namespace ZenroLiaLib
{
    public static class CommandDataBuilder
    {
        // 协议头
        public static readonly byte[] CommandHeader = { 0x55, 0xAA };
        /// <summary>
        /// The len byte is written as given and need not match data.Length, because the array size
        /// comes from data alone. With 3 payload bytes the message is 9 bytes: payload at offsets 5
        /// to 7 and checksum at 8.
        /// </summary>
        public static byte[] BuildMessage(byte[] data, byte address, byte commandType, byte len)
        {
            byte[] message = new byte[5 + data.Length + 1];
            message[0] = CommandHeader[0];
            message[1] = CommandHeader[1];
            message[2] = address;
            message[3] = commandType;
            message[4] = len;
            var index = 5;
            foreach (var item in data)
            {
                message[index] = item;
                index++;
            }
            var checksum = CrcHelper.CRC_sumCheck(message, 2, message.Length - 1);
            message[message.Length - 1] = checksum;
            return message;
        }
        public static byte[] BuildMessage(byte[] data, byte address, byte commandType)
        {
            // A payload over 255 bytes wraps the length byte, so a 256-byte payload gives a length
            // byte of 0.
            return BuildMessage(data, address, commandType, (byte)data.Length);
        }
        public static byte[] BuildMessage(byte[] data, byte commandType)
        {
            return BuildMessage(data, 0x01, commandType);
        }
        public static byte[] BuildMessage(byte[] data, SendCommandType type)
        {
            return BuildMessage(data, (byte)type);
        }
        public static byte[] BuildMessage(byte[] data, byte address, SendCommandType type)
        {
            return BuildMessage(data, address, (byte)type);
        }

        public static byte[] StartReceiveCmd()
        {
            return BuildMessage([0x01, 0x41, 0x43], SendCommandType.StartDataReceive);
        }
        public static byte[] StopReceiveCmd()
        {
            return BuildMessage([0x01], SendCommandType.StopDataReceive);
        }

        public static byte[] GetDeviceInfo_Joystick()
        {
            return [0xA6, 0x01, 0x01, 0x01, 0x00, 0x00, 0x20, 0x6A];
        }
    }
}
