/*
 * Wraps a received frame and decodes its payload by command type, reading offsets through an
 * OriginDataParser that shares the same array. Every decoder first checks ReceiveCommand and
 * returns an empty string, false, null or zeros for any other command, so callers can try any
 * decoder on any frame.
 */
using System.Buffers.Binary;
using System.Text;

namespace ZenroLiaLib
{
    public class ReceiveDataParser
    {
        // original data
        private byte[] _frame;
        private OriginDataParser _originDataParser;
        public byte[] OriginFrame
        {
            get
            {
                return _frame;
            }
            set
            {
                // Updates both references, keeping ReceiveCommand and the decoders on the same
                // frame.
                _frame = value;
                _originDataParser.OriginFrame = value;
            }
        }
        public OriginDataParser OriginDataParser
        {
            get
            {
                return _originDataParser;
            }
        }
        public ReceiveDataParser(byte[] frame)
        {
            _frame = frame;
            _originDataParser = new OriginDataParser(frame);
        }
        public ReceiveCommandType ReceiveCommand
        {
            get { return (ReceiveCommandType)_originDataParser.GetCommandType(); }
        }
        public string GloveSerialNum()
        {
            var serial = string.Empty;
            if (ReceiveCommand != ReceiveCommandType.LINK_STATUS)
                return serial;
            var buffer = OriginDataParser.GetData();
            // Skips the first payload byte, which GloveLinkUp reads as the link flag, and takes at
            // most 16 bytes. A 20-byte payload yields bytes 1 to 16, and a 1-byte payload gives an
            // empty string. The payload must not be empty.
            var len = Math.Min(16, buffer.Length - 1);
            serial = Encoding.ASCII.GetString(buffer, 1, len);
            // 防止过长的数据和尾部的乱码
            var _idx = serial.IndexOf('\0');
            serial = _idx >= 0 ? serial.Substring(0, _idx) : serial;
            serial = serial.Trim();
            return serial;
        }

        public bool GloveLinkUp()
        {
            if (ReceiveCommand != ReceiveCommandType.LINK_STATUS)
                return false;
            var data = OriginDataParser.GetData();
            if (data == null)
                return false;
            if (data.Length == 0)
                return false;
            // Any non-zero first byte means the link is up.
            if (data[0] == 0x00)
                return false;
            return true;
        }
        public string GloveDeviceInfo()
        {
            var info = string.Empty;
            if (ReceiveCommand != ReceiveCommandType.GET_DEVICE_INFO_RESULT)
                return info;
            var buffer = OriginDataParser.GetData();
            // Decodes everything after the first byte. Unlike GloveSerialNum, there is no length
            // cap and no cut at NUL, since Trim removes only whitespace.
            info = Encoding.ASCII.GetString(buffer, 1, buffer.Length - 1);
            info = info.Trim();
            return info;
        }

        public short[]? ADC_IMU_DATA()
        {
            if (ReceiveCommand != ReceiveCommandType.ADC_IMU_16)
                return null;
            return ConvertByteArrayToShortArray(_originDataParser.GetData());
        }

        public (short, sbyte) GloveBattery()
        {
            if (ReceiveCommand != ReceiveCommandType.BATTERY_VOLTAGE_DATA)
                return (0, 0);
            var raw = this.OriginDataParser.GetData();
            if (raw.Length < 2)
                return (0, 0);
            // A payload of 0F A0 5A gives (4000, 90); with only two bytes, the second value is 0.
            var voltage = BinaryPrimitives.ReadInt16BigEndian(raw.AsSpan(0, 2));
            sbyte quantity = 0;
            if(raw.Length >= 3)
                quantity = (sbyte)raw[2];
            return (voltage, quantity);
        }

        public StringBuilder ADC_IMU_DATA_STR()
        {
            var data = ADC_IMU_DATA();
            if (data == null)
                return new StringBuilder();
            var sb = new StringBuilder();
            foreach (var item in data)
            {
                sb.Append(item).Append(',');
            }
            // Drops the trailing comma, so [258, -2] gives "258,-2".
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb;
        }
        public int PairingMode(out bool result)
        {
            result = false;
            int index = 0;
            if (ReceiveCommand != ReceiveCommandType.PAIRING_MODE)
                return index;
            // Requires a non-empty payload. Only 0x0A sets result to true, and 0x0B or any other
            // byte leaves it false. The return value is 1 to show the frame was a pairing reply.
            var status = OriginDataParser.GetData()[0];
            index = 1;
            if (status == 0x0A)
                result = true;
            if (status == 0x0B)
                result = false;
            return index;
        }

        public static short[] ConvertByteArrayToShortArray(byte[] data)
        {
            // Reads big-endian pairs, so 01 02 FF FE gives [258, -2]. The length must be even,
            // since an odd final byte makes the last two-byte slice run past the end.
            short[] array = new short[data.Length / 2];
            var sp = data.AsSpan();
            for (int i = 0; i < data.Length; i += 2)
            {
                var value = BinaryPrimitives.ReadInt16BigEndian(sp.Slice(i, 2));
                array[i / 2] = value;
            }
            return array;
        }
    }
}
