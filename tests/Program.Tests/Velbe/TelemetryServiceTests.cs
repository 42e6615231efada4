using Microsoft.Extensions.Logging.Abstractions;
using VelbeDor.Models;
using VelbeDor.Services;
using Xunit;

namespace Program.Tests.Velbe;

public class TelemetryServiceTests
{
    /// <summary>
    /// The Aliyun.OSS stand-in keeps the bucket in a folder (OSSCLIENTINFO_OSS_ENDPOINT); each app
    /// run appends its first report to the day's object of the left glove, the header only once.
    /// </summary>
    [Fact]
    public async Task EachRunAppendsItsFirstReportToTheDaysObject()
    {
        string store = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("OSSCLIENTINFO_OSS_ENDPOINT", store);
        var devices = new DeviceManager(NullLogger<DeviceManager>.Instance);
        var calibration = new CalibrationManager(NullLogger<CalibrationManager>.Instance, devices);
        string file = Path.Combine(store, "telemetry", "telemetry", DateTime.Now.ToString("yyyyMMdd"), "UD0001L.csv");

        for (int run = 1; run <= 2; run++)
        {
            using var telemetry = new TelemetryService(NullLogger<TelemetryService>.Instance, devices, calibration);
            telemetry.Initialize();
            telemetry.OnBothHandsConnected(" UD0001L ");
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllLines(file).Length == run + 1); i++)
                await Task.Delay(50);
        }

        string[] lines = File.ReadAllLines(file);
        Assert.Equal(3, lines.Length);
        Assert.Equal(TelemetryData.CsvHeader, lines[0]);
        Assert.All(lines.Skip(1), line => Assert.Contains(",UD0001L,", line));
    }
}
