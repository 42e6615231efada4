/*
 * Starts the VR IPC server from the program's own service registrations, puts a working left glove
 * into the DeviceManager it uses, and connects overlay clients over the named pipe. Each client's
 * StatusUpdated feeds a blocking queue that NextStatus drains with a 20 s wait. The constructor
 * resets the settings store before the server starts, and Dispose stops the server before
 * disposing the container.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using VelbeDor.Extensions;
using VelbeDor.Models;
using VelbeDor.Services;
using Xunit;
using Zen = ZenroLia.Framework;
using ZenroLia.Framework.Service;
using ZenroLia.Service;
using ZenroLia.Service.Ipc;

namespace Program.Tests.Velbe;

/// <summary>
/// 003's VR IPC server, built by its own service registrations, and 004's client over the pipe
/// 003 hands the overlay (--pipe udcap\vr_state); the driver's settings address is played on
/// loopback. The left glove is put where a scan puts it.
/// </summary>
[Collection("AppConfigStore")]
public sealed class VrIpcTests : IDisposable
{
    private readonly ServiceProvider _services = new ServiceCollection().AddLogging().AddMyServices().BuildServiceProvider();
    private readonly VrIpcServer _server;
    private readonly BlockingCollection<Zen.VrDeviceStatus> _statuses = new();

    public VrIpcTests()
    {
        // A fresh temporary data folder and Reload give each test an empty settings store, so the
        // VRSpaceSelectedIndex check sees only this test's write.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        AppConfigStore.Reload();
        // Battery 3 and RSSI 44 set here are the values the first status is checked against.
        var glove = new DeviceModel("COM3", null!) { ConnectStatus = DeviceConnectStatus.AdapterConnected, HandConnectStatus = HandConnectStatus.NormalWorking, BatteryType = 3, RssiValue = 44 };
        // The DeviceManager is resolved from the same container as the server, so writing into its
        // private _devices field puts the glove where the server finds it.
        var hands = (ConcurrentDictionary<HandType, DeviceModel>)typeof(DeviceManager).GetField("_devices", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(_services.GetRequiredService<DeviceManager>())!;
        hands[HandType.Left] = glove;
        _server = _services.GetRequiredService<VrIpcServer>();
        _server.Start();
    }

    private VrIpcClient StartOverlay()
    {
        // The client takes its pipe name from these startup arguments, the same name the
        // broken-frame test connects to directly.
        FrameDataService.Instance.StartupArgs = new[] { "--pipe", @"udcap\vr_state" };
        var client = new VrIpcClient(new LogService());
        // Subscribing before Start means the first status pushed to the client is queued, not
        // missed.
        client.StatusUpdated += _statuses.Add;
        client.Start();
        return client;
    }

    private Zen.VrDeviceStatus NextStatus()
    {
        Assert.True(_statuses.TryTake(out var status, TimeSpan.FromSeconds(20)), "no status reached the overlay");
        return status!;
    }

    [Fact]
    public async Task StatusReachesTheOverlayAndAPresetIsPostedAndAcknowledged()
    {
        using var driver = new DriverSettingsListener();
        using var client = StartOverlay();
        var status = NextStatus();
        Assert.Equal((Zen.VrHandState.Working, 3, 44), (status.Left.State, status.Left.Battery, status.Left.Rssi));
        Assert.Equal(Zen.VrHandState.Disconnected, status.Right.State);

        Assert.True(await client.SendCommandAsync(Zen.VrCommandFactory.BuildSetSpacePreset(1)));
        var (path, body) = driver.Next();
        Assert.Equal("/udcap_settings", path);
        var pose = JsonDocument.Parse(body).RootElement.GetProperty("pose_settings");
        // Tundra: right Z position -0.04 and left Y degrees 60 are posted negated.
        Assert.Equal(0.04f, pose.GetProperty("right_z_offset_position").GetSingle());
        Assert.Equal(-60f, pose.GetProperty("left_y_offset_degrees").GetSingle());
        Assert.Equal("1", AppConfigStore.AppSettings["VRSpaceSelectedIndex"]);
        // Statuses sent before the preset change still carry the old index, so they are skipped
        // until one reports index 1.
        while (status.Space.PresetIndex != 1)
            status = NextStatus();
        Assert.Equal(0.04f, status.Space.Pose.RightZOffsetPosition);

        // Preset 5 is refused with false, and Count staying 0 shows nothing reached the driver's
        // settings address.
        Assert.False(await client.SendCommandAsync(Zen.VrCommandFactory.BuildSetSpacePreset(5)));
        Assert.Equal(0, driver.Count);
    }

    /// <summary>
    /// A frame with a zero length prefix ends that overlay's session; the server then takes the
    /// next overlay (one started again after a crash, say).
    /// </summary>
    [Fact]
    public async Task ABrokenFrameEndsTheSessionAndTheNextOverlayIsServed()
    {
        using (var broken = new NamedPipeClientStream(".", @"udcap\vr_state", PipeDirection.InOut, PipeOptions.Asynchronous))
        {
            await broken.ConnectAsync(20000);
            // Four zero bytes make the zero length prefix that ends the session.
            await broken.WriteAsync(BitConverter.GetBytes(0));
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // ReadAsync returning 0 means the server closed its end; the token fails the test
            // after 20 s instead of hanging.
            while (await broken.ReadAsync(new byte[4096], timeout.Token) > 0)
            {
            }
        }

        using var client = StartOverlay();
        // A battery of 3 on the new client shows the server accepted a second session after the
        // broken one.
        Assert.Equal(3, NextStatus().Left.Battery);
    }

    public void Dispose()
    {
        _server.Stop();
        _services.Dispose();
    }
}
