using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Setting;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// OSCManager as the program starts it (MainWindow: InitialSetup; the settings window's OSC box:
/// SetConnectParam and StartSend) sends through the CoreOSC stand-in to a UDP port on loopback.
/// Both gloves are calibrated (open 100, fist 1100, open) and then held open.
/// </summary>
[Collection("AppConfigStore")]
public class OscOutputTests
{
    /// <summary>Both gloves' frames reach a CalibrationManager; Send gives each glove a frame
    /// whose 12 sensors all read the value given.</summary>
    private static (CalibrationManager Calibration, Action<int> Send) Gloves()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        AppConfigStore.Reload();
        var devices = new DeviceManager(NullLogger<DeviceManager>.Instance);
        var gloves = new[] { HandType.Left, HandType.Right }.Select(hand => new DeviceModel("COM9", NullLogger<DeviceManager>.Instance) { HandType = hand }).ToList();
        gloves.ForEach(g => typeof(DeviceManager).GetMethod("SubscribeDevice", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(devices, new object[] { g }));
        var calibration = new CalibrationManager(NullLogger<CalibrationManager>.Instance, devices);
        return (calibration, sensors => gloves.ForEach(g => g.ReadData(string.Join(",", Enumerable.Repeat(sensors, 12).Concat(new int[18])), DateTime.Now, g.HandType)));
    }

    [Fact]
    public void AvatarParametersGoOutOnlyWhileCalibrationIsCompleted()
    {
        var (calibration, Send) = Gloves();
        using var avatar = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        avatar.Client.ReceiveTimeout = 10000;
        var osc = new OSCManager();
        osc.InitialSetup(calibration);
        osc.SetConnectParam(OSCManager.ConnectType.OSC, "127.0.0.1", ((IPEndPoint)avatar.Client.LocalEndPoint!).Port);
        osc.StartSend(OSCManager.ConnectType.OSC);
        try
        {
            int[] poses = { 100, 1100, 100 };
            for (int status = 0; status < 3; status++)
            {
                calibration.SetCalibrationStatus(status);
                Send(poses[status]);
            }
            Thread.Sleep(300);
            Assert.Equal(0, avatar.Available);

            calibration.SetCalibrationStatus(3);
            Send(100);
            // Thumb base pitch 0 encodes as 1/2 (bits 0010) on the left and 1/6 (0110) on the right;
            // addresses ending 1, 2, 4, 8 carry those bits as T/F, lowest first.
            var thumb = new Dictionary<string, char>();
            while (thumb.Count < 8)
            {
                var (address, tag) = Receive(avatar);
                if (address.Contains("Thumb1") && !address.Contains("spread"))
                    thumb[address.Substring("/avatar/parameters/".Length)] = tag;
            }
            string Bits(string hand) => string.Concat(new[] { 1, 2, 4, 8 }.Select(bit => thumb[$"{hand}Thumb1{bit}"]));
            Assert.Equal(("FTFF", "FTTF"), (Bits("Left"), Bits("Right")));

            // Back out of status 3 the stream stops: once drained, the next message is StopSend's.
            calibration.SetCalibrationStatus(-1);
            Thread.Sleep(100);
            while (avatar.Available > 0)
                Receive(avatar);
            osc.StopSend(OSCManager.ConnectType.OSC);
            Assert.Equal(("/avatar/parameters/HandTrack", 'F'), Receive(avatar));
        }
        finally
        {
            osc.Dispose();
        }
    }

    /// <summary>
    /// The VMC switch turned off while a tick is sending the bones (calibrated gloves, as above):
    /// the tick neither sends on the closed sender nor reads the cleared one, either of which
    /// would end the process from the timer's thread.
    /// </summary>
    [Fact]
    public void StoppingVmcWhileATickSendsLeavesTheTickWhole()
    {
        var (calibration, Send) = Gloves();
        using var vmc = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var osc = new OSCManager();
        osc.InitialSetup(calibration);
        foreach (var (status, sensors) in new[] { (0, 100), (1, 1100), (2, 100), (3, 100) })
        {
            calibration.SetCalibrationStatus(status);
            Send(sensors);
        }
        osc.SetConnectParam(OSCManager.ConnectType.VMC, "127.0.0.1", ((IPEndPoint)vmc.Client.LocalEndPoint!).Port);
        try
        {
            for (var until = DateTime.Now.AddSeconds(1); DateTime.Now < until;)
            {
                osc.StartSend(OSCManager.ConnectType.VMC);
                Thread.Sleep(Random.Shared.Next(10));
                osc.StopSend(OSCManager.ConnectType.VMC);
            }
            Assert.True(vmc.Available > 0);
        }
        finally
        {
            osc.Dispose();
        }
    }

    /// <summary>An OSC message's address and its first type tag.</summary>
    private static (string Address, char Tag) Receive(UdpClient client)
    {
        IPEndPoint? from = null;
        string text = Encoding.ASCII.GetString(client.Receive(ref from));
        string address = text.Substring(0, text.IndexOf('\0'));
        return (address, text[text.IndexOf(',') + 1]);
    }
}
