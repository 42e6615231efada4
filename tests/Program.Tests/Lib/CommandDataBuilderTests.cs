using Xunit;
using ZenroLiaLib;

namespace Program.Tests.Lib;

public class CommandDataBuilderTests
{
    [Fact]
    public void BuildsStartStopAndJoystickCommandsWithSumCheck()
    {
        // 55 AA addr cmd len data, then the sum of bytes 2 up to the check slot.
        Assert.Equal(new byte[] { 0x55, 0xAA, 0x01, 0x01, 0x03, 0x01, 0x41, 0x43, 0x8A }, CommandDataBuilder.StartReceiveCmd());
        Assert.Equal(new byte[] { 0x55, 0xAA, 0x01, 0xA0, 0x01, 0x01, 0xA3 }, CommandDataBuilder.StopReceiveCmd());
        Assert.Equal(new byte[] { 0xA6, 0x01, 0x01, 0x01, 0x00, 0x00, 0x20, 0x6A }, CommandDataBuilder.GetDeviceInfo_Joystick());
        // The sum wraps at one byte.
        Assert.Equal(new byte[] { 0x55, 0xAA, 0x02, 0x0B, 0x02, 0xF0, 0x10, 0x0F }, CommandDataBuilder.BuildMessage([0xF0, 0x10], 0x02, SendCommandType.GetDeviceInfo));
    }
}
