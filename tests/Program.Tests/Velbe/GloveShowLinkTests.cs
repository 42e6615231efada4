/*
 * Registers a glove in a DeviceManager through its private SubscribeDevice and builds a
 * CalibrationManager over that manager. The glove then reads one left-hand frame of 30 zero
 * angles. Then GloveShowLink starts, and the test takes one UDP datagram on the viewer's port. The
 * record must come from port 8920 and carry the language, the left serial, a null right serial,
 * and angle and minimum arrays.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using VelbeDor.libs;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Setting;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// The hand viewer's stream: GloveShowLink sends the record of both hands as JSON from its port
/// 8920 to the viewer's 127.0.0.1:12138, where the test listens; the left glove has sent a frame.
/// </summary>
[Collection("AppConfigStore")]
public class GloveShowLinkTests
{
    [Fact]
    public void TheHandRecordArrivesAsJsonOnTheViewersPort()
    {
        // Fresh config folder, as in AppConfigStoreTests; the shared collection keeps the two
        // classes from running at the same time.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        AppConfigStore.Reload();
        // Bound before the link starts, so the first datagram sent is received rather than
        // dropped.
        using var viewer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 12138));
        // Receive throws after 10 s without data, which fails the test.
        viewer.Client.ReceiveTimeout = 10000;
        var devices = new DeviceManager(NullLogger<DeviceManager>.Instance);
        var glove = new DeviceModel("COM9", NullLogger<DeviceManager>.Instance) { SerialNum = "UD0001234L" };
        // SubscribeDevice is not public, so it is called by reflection.
        typeof(DeviceManager).GetMethod("SubscribeDevice", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(devices, new object[] { glove });
        var calibration = new CalibrationManager(NullLogger<CalibrationManager>.Instance, devices);
        // 30 zero angles arrive; the record's left_angle_data is expected to hold 31 entries.
        glove.ReadData(string.Join(",", new int[30]), DateTime.Now, HandType.Left);
        // Set as the string "1", and expected in the record as the number 1.
        OSCManager.LanguageIndex = "1";

        var link = new GloveShowLink(NullLogger.Instance, calibration);
        try
        {
            IPEndPoint? from = null;
            var record = JObject.Parse(Encoding.UTF8.GetString(viewer.Receive(ref from)));
            Assert.Equal(8920, from.Port);
            Assert.Equal(1, (int)record["language"]!);
            Assert.Equal("UD0001234L", (string?)record["LeftSerialNumber"]);
            Assert.Equal(JTokenType.Null, record["RightSerialNumber"]!.Type);
            Assert.Equal(31, record["left_angle_data"]!.Count());
            Assert.Equal(12, record["left_min_data"]!.Count());
        }
        finally
        {
            // Disposed in finally so the link shuts down even when an assertion fails.
            link.Dispose();
        }
    }
}
