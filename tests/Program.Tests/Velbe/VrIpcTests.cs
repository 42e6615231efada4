using System.Collections.Concurrent;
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
public class VrIpcTests
{
    public VrIpcTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        AppConfigStore.Reload();
    }

    [Fact]
    public async Task StatusReachesTheOverlayAndAPresetIsPostedAndAcknowledged()
    {
        using var driver = new DriverSettingsListener();
        using var services = new ServiceCollection().AddLogging().AddMyServices().BuildServiceProvider();
        var glove = new DeviceModel("COM3", null!) { ConnectStatus = DeviceConnectStatus.AdapterConnected, HandConnectStatus = HandConnectStatus.NormalWorking, BatteryType = 3, RssiValue = 44 };
        var hands = (ConcurrentDictionary<HandType, DeviceModel>)typeof(DeviceManager).GetField("_devices", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(services.GetRequiredService<DeviceManager>())!;
        hands[HandType.Left] = glove;
        var server = services.GetRequiredService<VrIpcServer>();
        server.Start();
        FrameDataService.Instance.StartupArgs = new[] { "--pipe", @"udcap\vr_state" };
        using var client = new VrIpcClient(new LogService());
        var statuses = new BlockingCollection<Zen.VrDeviceStatus>();
        client.StatusUpdated += statuses.Add;
        client.Start();
        try
        {
            Assert.True(statuses.TryTake(out var status, TimeSpan.FromSeconds(20)));
            Assert.Equal((Zen.VrHandState.Working, 3, 44), (status!.Left.State, status.Left.Battery, status.Left.Rssi));
            Assert.Equal(Zen.VrHandState.Disconnected, status.Right.State);

            Assert.True(await client.SendCommandAsync(Zen.VrCommandFactory.BuildSetSpacePreset(1)));
            var (path, body) = driver.Next();
            Assert.Equal("/udcap_settings", path);
            var pose = JsonDocument.Parse(body).RootElement.GetProperty("pose_settings");
            // Tundra: right Z position -0.04 and left Y degrees 60 are posted negated.
            Assert.Equal(0.04f, pose.GetProperty("right_z_offset_position").GetSingle());
            Assert.Equal(-60f, pose.GetProperty("left_y_offset_degrees").GetSingle());
            Assert.Equal("1", AppConfigStore.AppSettings["VRSpaceSelectedIndex"]);

            Assert.False(await client.SendCommandAsync(Zen.VrCommandFactory.BuildSetSpacePreset(5)));
            Assert.Equal(0, driver.Count);
        }
        finally
        {
            client.Stop();
            server.Stop();
        }
    }
}
