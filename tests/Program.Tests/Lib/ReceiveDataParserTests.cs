/*
 * Builds decoded receiver frames for one command each and checks what ReceiveDataParser reads from
 * them. It covers the serial and link flag, the info string, big-endian 16-bit samples, battery
 * and pairing values. Each getter gives an empty, false, null or zero result when the frame's
 * command is not the one it reads. The sum byte is left 0, and the getters still read the payload.
 */
using Xunit;
using ZenroLiaLib;

namespace Program.Tests.Lib;

public class ReceiveDataParserTests
{
    // A decoded frame: AA 55 addr cmd type len payload sum.
    static ReceiveDataParser Parse(ReceiveCommandType cmd, params byte[] payload) =>
        new([0xAA, 0x55, 0x01, (byte)cmd, 0x00, (byte)payload.Length, .. payload, 0x00]);

    [Fact]
    public void ReadsSerialAndLinkFromLinkStatus()
    {
        // Payload byte 0 is the link flag, and the serial ends at the first zero byte, so the
        // trailing 'x' is left out.
        var link = Parse(ReceiveCommandType.LINK_STATUS, 0x01, (byte)'U', (byte)'D', (byte)'7', 0x00, (byte)'x');
        Assert.Equal("UD7", link.GloveSerialNum());
        Assert.True(link.GloveLinkUp());
        // A link byte of 0 reads as link down.
        Assert.False(Parse(ReceiveCommandType.LINK_STATUS, 0x00, (byte)'U').GloveLinkUp());
    }

    [Fact]
    public void ReadsInfoSamplesBatteryAndPairing()
    {
        Assert.Equal("V1.2", Parse(ReceiveCommandType.GET_DEVICE_INFO_RESULT, 0x02, (byte)'V', (byte)'1', (byte)'.', (byte)'2').GloveDeviceInfo());
        var adc = Parse(ReceiveCommandType.ADC_IMU_16, 0x00, 0x64, 0xFF, 0x38);
        // Bytes pair up big-endian: 0x0064 is 100 and 0xFF38 is -200.
        Assert.Equal(new short[] { 100, -200 }, adc.ADC_IMU_DATA());
        Assert.Equal("100,-200", adc.ADC_IMU_DATA_STR().ToString());
        // 0x0F, 0xA0 give 4000, and the third byte read as signed gives -1.
        Assert.Equal(((short)4000, (sbyte)-1), Parse(ReceiveCommandType.BATTERY_VOLTAGE_DATA, 0x0F, 0xA0, 0xFF).GloveBattery());
        // Both pairing bytes return 1; 0x0A reads as paired and 0x0B as not paired.
        Assert.Equal(1, Parse(ReceiveCommandType.PAIRING_MODE, 0x0A).PairingMode(out var paired));
        Assert.True(paired);
        Assert.Equal(1, Parse(ReceiveCommandType.PAIRING_MODE, 0x0B).PairingMode(out paired));
        Assert.False(paired);
    }

    [Fact]
    public void FrameOfOtherCommandGivesEmptyValues()
    {
        // An RSSI frame asked for any other value gives the empty results.
        var rssi = Parse(ReceiveCommandType.RSSI, 0x01, 0x0A, 0x0F, 0xA0);
        Assert.Equal("", rssi.GloveSerialNum());
        Assert.False(rssi.GloveLinkUp());
        Assert.Equal("", rssi.GloveDeviceInfo());
        Assert.Null(rssi.ADC_IMU_DATA());
        Assert.Equal(((short)0, (sbyte)0), rssi.GloveBattery());
        Assert.Equal(0, rssi.PairingMode(out var paired));
        Assert.False(paired);
    }
}
