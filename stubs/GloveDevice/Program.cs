// Stands in for the glove receiver (a device): speaks its serial protocol on one end of a socat
// pseudo-terminal pair. Sends link-status frames with the serial number every 300 ms, stops on the
// stop command, streams angle (ADC/IMU) frames after the start command and answers the joystick
// info request with an A6 ... 6A frame.
// Usage: GloveDevice <port> <serial> <joystick version a.b.c.d> <angle> [<angle> ...]
using System.Buffers.Binary;
using System.IO.Ports;
using System.Text;
using ZenroLiaLib;

var serial = new byte[17];
serial[0] = 0x01; // link up, then the serial number, NUL-padded to 16 bytes
Encoding.ASCII.GetBytes(args[1]).CopyTo(serial, 1);
var version = args[2].Split('.').Select(byte.Parse).ToArray();
var angles = new byte[(args.Length - 3) * 2];
for (int i = 3; i < args.Length; i++)
    BinaryPrimitives.WriteInt16BigEndian(angles.AsSpan((i - 3) * 2), short.Parse(args[i]));

using var port = new SerialPort(args[0], 115200);
port.Open();
var received = new List<byte>();
var streaming = false;
var nextLink = DateTime.MinValue;
while (true)
{
    // A pseudo-terminal that went away reports a negative count: the receiver is unplugged.
    if (port.BytesToRead < 0)
        break;
    var chunk = new byte[port.BytesToRead];
    received.AddRange(chunk.Take(port.Read(chunk, 0, chunk.Length)));
    // Commands: 55 AA addr cmd len data sum, or the fixed joystick info request.
    var joy = CommandDataBuilder.GetDeviceInfo_Joystick();
    while (received.Count > 0)
    {
        // Each command is acted on once it is whole: the joystick request at its 8 bytes, the
        // others once their length byte (index 4) and what it counts have come.
        if (received.Count < (received[0] == joy[0] ? joy.Length : received[0] == 0x55 ? 5 : 1))
            break;
        if (received.Take(joy.Length).SequenceEqual(joy))
        {
            // Reply: A6, length (addr + cmd + body), addr, cmd, body (status, version), CRC-16, 6A.
            byte[] body = [0x01, .. version];
            var crc = CrcHelper.CRC16_Modbus(body, (ushort)body.Length);
            Console.WriteLine("joystick");
            Send([0xA6, 0x00, (byte)(body.Length + 2), 0x01, 0x01, .. body, (byte)crc, (byte)(crc >> 8), 0x6A]);
            received.RemoveRange(0, joy.Length);
            continue;
        }
        var length = received[0] == 0x55 && received[1] == 0xAA ? 6 + received[4] : 1;
        if (received.Count < length)
            break;
        if (length > 1 && received[3] == (byte)SendCommandType.StopDataReceive)
        {
            Console.WriteLine("stop");
            streaming = false;
            nextLink = DateTime.MinValue;
        }
        if (length > 1 && received[3] == (byte)SendCommandType.StartDataReceive)
        {
            Console.WriteLine("start");
            streaming = true;
        }
        received.RemoveRange(0, length);
    }
    if (DateTime.Now >= nextLink)
    {
        Send(Frame((byte)ReceiveCommandType.LINK_STATUS, 0x00, serial));
        nextLink = DateTime.Now.AddMilliseconds(300);
    }
    if (streaming)
        Send(Frame((byte)ReceiveCommandType.ADC_IMU_16, 0x01, angles));
    Thread.Sleep(20);
}

void Send(byte[] frame) => port.Write(frame, 0, frame.Length);

// AA 55 addr cmd type len payload sum; the payload is XOR 0x81 coded and the sum runs over bytes
// 2 up to the sum slot, both written here rather than taken from the library they test.
static byte[] Frame(byte cmd, byte type, byte[] payload)
{
    byte[] frame = [0xAA, 0x55, 0x01, cmd, type, (byte)payload.Length, .. payload, 0];
    for (int i = 6; i < frame.Length - 1; i++)
        frame[i] ^= 0x81;
    for (int i = 2; i < frame.Length - 1; i++)
        frame[^1] += frame[i];
    return frame;
}
