/*
 * Checks the battery reports sent to the driver's settings address. The first report after Start
 * carries both hands, with the absent right glove at 0. Later ReportOnce calls send only a level
 * that changed, or nothing at all.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using VelbeDor.Models;
using VelbeDor.Services;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// The reporter posts to the driver's settings address, played here on loopback, so it runs in the
/// collection of the other tests that use that port.
/// </summary>
[Collection("AppConfigStore")]
public class SteamVrBatteryReporterTests
{
    [Fact]
    public void TheFirstReportSendsBothHandsThenOnlyAChange()
    {
        using var driver = new DriverSettingsListener();
        var devices = new DeviceManager(NullLogger<DeviceManager>.Instance);
        var left = new DeviceModel("COM3", null!) { BatteryType = 4 };
        // Places the left glove directly in the manager's private hand table, so no port scan is
        // needed; the right hand stays absent.
        var hands = (ConcurrentDictionary<HandType, DeviceModel>)typeof(DeviceManager).GetField("_devices", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(devices)!;
        hands[HandType.Left] = left;
        using var reporter = new SteamVrBatteryReporter(devices, NullLogger<SteamVrBatteryReporter>.Instance);
        var report = typeof(SteamVrBatteryReporter).GetMethod("ReportOnce", BindingFlags.NonPublic | BindingFlags.Instance)!;

        reporter.Start();
        var (path, body) = driver.Next();
        Assert.Equal("/lorritra_settings", path);
        // Level 4 is sent as 80.0, and the absent right hand as 0.0.
        Assert.True(JToken.DeepEquals(JObject.Parse("{ driver_LORRITRA: { left_battery_level: 80.0, right_battery_level: 0.0 } }"), JObject.Parse(body)));

        // Nothing has changed, so this call sends nothing. The next body carries only the left
        // level, 2 as 40.0, and no message is left over.
        report.Invoke(reporter, null);
        left.BatteryType = 2;
        report.Invoke(reporter, null);
        Assert.Equal("{\"driver_LORRITRA\":{\"left_battery_level\":40.0}}", driver.Next().Body);
        Assert.Equal(0, driver.Count);
    }
}
