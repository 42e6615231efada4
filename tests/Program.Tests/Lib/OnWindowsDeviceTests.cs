using System.Diagnostics;
using ZenroLiaHost;
using Xunit;
using ZenroLiaLib;

namespace Program.Tests.Lib;

public class OnWindowsDeviceTests
{
    static Process Start(string file, string args) =>
        Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true })!;

    static void Until(Func<bool> done)
    {
        var end = DateTime.Now.AddSeconds(30);
        while (!done() && DateTime.Now < end)
            Thread.Sleep(50);
        Assert.True(done());
    }

    [Fact]
    public void ReadsSerialAndAnglesFromGloveStandIn()
    {
        // socat (Debian package socat) makes the pseudo-terminal pair; .ci/run installs it.
        var dir = Directory.CreateTempSubdirectory().FullName;
        var socat = Start("socat", $"pty,raw,echo=0,link={dir}/host pty,raw,echo=0,link={dir}/glove");
        Process? glove = null;
        try
        {
            Until(() => File.Exists($"{dir}/host") && File.Exists($"{dir}/glove"));
            glove = Start("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "GloveDevice.dll")} {dir}/glove UD0001234L 1.2.3.4 100 -200 300");
            var device = new OnWindowsDevice($"{dir}/host");
            Assert.Equal(DeviceState.Connected, device.Connect());
            // The first frame draws the stop command, link-status frames give SN and the start command, then angles flow.
            Until(() => device.SN == "UD0001234L" && device.LatestADC.ToString() == "100,-200,300");
            Assert.Equal(DeviceState.Reading, device.State);
            Assert.Equal(DeviceState.Disconnected, device.Disconnect());
        }
        finally
        {
            glove?.Kill();
            socat.Kill();
            Directory.Delete(dir, true);
        }
        // The stand-in logs the commands it got: the stop command came before the start command.
        var log = glove!.StandardOutput.ReadToEnd();
        Assert.InRange(log.IndexOf("stop"), 0, log.IndexOf("start"));
    }
}
