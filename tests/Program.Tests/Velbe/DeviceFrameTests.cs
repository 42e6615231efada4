using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeDor.Events;
using VelbeDor.Models;
using VelbeDor.Services;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// Receiver frames as the port delivers them (AA 55 addr cmd type len payload sum, the payload
/// XOR 0x81, the sum over addr..payload) go to DeviceModel's frame analysis, the step OnRead takes
/// for each whole frame; the port itself is not opened (a pseudo-terminal refuses DtrEnable).
/// </summary>
public class DeviceFrameTests
{
    private readonly DeviceModel _glove = new DeviceModel("COM9", NullLogger<DeviceManager>.Instance);
    private readonly List<DeviceReadEventArgs> _reads = new();

    public DeviceFrameTests()
    {
        _glove.OnDeviceRead += (_, e) => _reads.Add(e);
    }

    private static byte[] Frame(byte cmd, byte type, params byte[] payload)
    {
        var frame = new byte[] { 0xAA, 0x55, 0x01, cmd, type, (byte)payload.Length }
            .Concat(payload.Select(b => (byte)(b ^ 0x81))).Append((byte)0).ToArray();
        frame[^1] = (byte)frame.Skip(2).SkipLast(1).Sum(b => b);
        return frame;
    }

    private void Receive(byte[] frame) =>
        typeof(DeviceModel).GetMethod("ReadBuffAnalysis", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(_glove, new object[] { frame });

    private static byte[] Ascii(byte first, string text, int length) =>
        new[] { first }.Concat(Encoding.ASCII.GetBytes(text.PadRight(length, '\0'))).ToArray();

    [Fact]
    public void FramesGiveSerialAnglesBatteryRssiAndFirmware_ABadSumIsSkipped()
    {
        Receive(Frame(0x07, 0x01, Ascii(0x01, "UD0001234L", 16)));
        Assert.Equal(("UD0001234L", "UDST001234L", HandType.Left), (_glove.SerialNum, _glove.DeviceName, _glove.HandType));
        Assert.Equal(ReceiverType.OneToOne, _glove.ReceiverType);
        Assert.Equal(HandConnectStatus.DataConnecting, _glove.HandConnectStatus);

        // 30 big-endian int16 angles: 0, 100, 200, ... and -1 last.
        short[] angles = Enumerable.Range(0, 30).Select(i => (short)(i == 29 ? -1 : i * 100)).ToArray();
        Receive(Frame(0x01, 0x01, angles.SelectMany(a => new[] { (byte)(a >> 8), (byte)a }).ToArray()));
        Assert.Equal(string.Join(",", angles), Assert.Single(_reads).Data);
        Assert.Equal("UD0001234L", _reads[0].SerialNum);
        Assert.Equal(HandConnectStatus.PendingCalibration, _glove.HandConnectStatus);

        // Battery 2400 (three bars), RSSI 0xD4 in pairing mode with every channel good: 44.
        Receive(Frame(0x05, 0x01, 0x09, 0x60, 0xD4, 0xF1));
        Assert.Equal((4, (sbyte)44), (_glove.BatteryType, _glove.RssiValue));

        byte[] firmware = Frame(0x0B, 0x01, Ascii(0x01, "1.2.3", 5));
        firmware[^1]++;
        Receive(firmware);
        Assert.Null(_glove.FirmwareVersion);
        Receive(Frame(0x0B, 0x01, Ascii(0x01, "1.2.3", 5)));
        Receive(Frame(0x0B, 0x02, Ascii(0x02, "2.0.1", 5)));
        Assert.Equal(("1.2.3", "2.0.1"), (_glove.FirmwareVersion, _glove.FirmwareVersionGlove));
    }

    /// <summary>
    /// Angles from a hand the receiver has not named are not passed on; a frame shorter than its
    /// length byte says is dropped; a serial that is not the maker's marks the hand, unnamed.
    /// </summary>
    [Fact]
    public void FramesWithoutAUsableHandOrWholeLengthAreRefused()
    {
        Receive(Frame(0x01, 0x01, new byte[60]));
        Assert.Empty(_reads);

        byte[] cut = Frame(0x07, 0x01, Ascii(0x01, "UD0001234L", 16));
        cut[5]++;
        cut[^1]++;
        Receive(cut);
        Assert.Null(_glove.SerialNum);

        Receive(Frame(0x07, 0x01, Ascii(0x01, "XX0001234R", 16)));
        Assert.Equal((HandConnectStatus.SerialNumError, "", HandType.Left), (_glove.HandConnectStatus, _glove.DeviceName, _glove.HandType));
    }
}
