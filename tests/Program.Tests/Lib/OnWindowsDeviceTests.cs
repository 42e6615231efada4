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

    // socat (Debian package socat) makes the pseudo-terminal pair; .ci/run installs it.
    static Process Socat(string dir)
    {
        var socat = Start("socat", $"pty,raw,echo=0,link={dir}/host pty,raw,echo=0,link={dir}/glove");
        Until(() => File.Exists($"{dir}/host") && File.Exists($"{dir}/glove"));
        return socat;
    }

    [Fact]
    public void ReadsSerialAndAnglesFromGloveStandIn()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var socat = Socat(dir);
        Process? glove = null;
        try
        {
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

    [Fact]
    public void ConnectsAgainAfterAFailedOpen()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // No port at that path yet, so the first open fails.
        var device = new OnWindowsDevice($"{dir}/host");
        Assert.Equal(DeviceState.Disconnected, device.Connect());
        var socat = Socat(dir);
        try
        {
            Assert.Equal(DeviceState.Connected, device.Connect());
            Assert.Equal(DeviceState.Disconnected, device.Disconnect());
        }
        finally
        {
            socat.Kill();
            Directory.Delete(dir, true);
        }
    }
}
