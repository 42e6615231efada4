/*
 * Pushes glove battery levels to a local HTTP settings endpoint on a 30 second loop. Start
 * launches RunAsync on the thread pool. Each pass reads the two hand slots from DeviceManager,
 * maps their battery steps to percentages and posts only the sides whose value changed since the
 * last successful post. Stop and Dispose cancel the shared token, which ends the loop at its next
 * delay.
 */
using Microsoft.Extensions.Logging;
using VelbeDor.Models;

namespace VelbeDor.Services;

/// <summary>
/// 定时任务：每 30 秒向本地 SteamVR 驱动上报当前手套电量
/// 仅在值发生变化时发送，避免频繁请求
/// </summary>
public class SteamVrBatteryReporter : IDisposable
{
    private const string SettingsEndpoint = "http://127.0.0.1:53060/lorritra_settings";
    private static readonly TimeSpan ReportInterval = TimeSpan.FromSeconds(30);

    private readonly DeviceManager _deviceManager;
    private readonly ILogger<SteamVrBatteryReporter> _logger;
    private Task? _loopTask;
    /// <summary>
    /// Null until the first successful post, so the first pass always sends both sides. These are
    /// not updated when Post throws, so the same values are retried on the next pass.
    /// </summary>
    private double? _lastLeft;
    private double? _lastRight;

    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    public SteamVrBatteryReporter(DeviceManager deviceManager, ILogger<SteamVrBatteryReporter> logger)
    {
        _deviceManager = deviceManager;
        _logger = logger;
    }

    public void Start()
    {
        _loopTask = Task.Run(() => RunAsync(_cts.Token));
    }

    public void Stop()
    {
        _cts.Cancel();
    }

    private async Task RunAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // A failure in a single pass is logged at debug level and does not stop the
                    // loop.
                    ReportOnce();
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "SteamVR 电量上报失败");
                }

                // Cancellation during the delay throws OperationCanceledException, which the outer
                // catch turns into a normal exit.
                await Task.Delay(ReportInterval, ct);
            }
        }
        catch (OperationCanceledException)
        {
            // expected on shutdown
        }
    }

    private void ReportOnce()
    {
        var devices = _deviceManager.GetDevices();
        // Filters by the device's reported HandType rather than by list position, so a null slot
        // or a hand mismatch gives 0 for that side.
        var leftDev = devices.FirstOrDefault(d => d != null && d.HandType == HandType.Left);
        var rightDev = devices.FirstOrDefault(d => d != null && d.HandType == HandType.Right);

        // BatteryType 0-4 映射为 0,20,40,60,80
        double left = MapBatteryLevel(leftDev);
        double right = MapBatteryLevel(rightDev);

        var payload = new Dictionary<string, double>();
        if (left != _lastLeft) payload["left_battery_level"] = left;
        if (right != _lastRight) payload["right_battery_level"] = right;

        // Nothing changed since the last post, so no request is made.
        if (payload.Count == 0) return;

        // The resulting body is one driver key mapping to, for example, left_battery_level 60 when
        // only the left side changed.
        var body = new Dictionary<string, object>
        {
            ["driver_LORRITRA"] = payload
        };

        HttpRequestHelper.Post(SettingsEndpoint, body);

        _lastLeft = left;
        _lastRight = right;
        _logger.LogInformation("SteamVR 电量已上报: left={Left}, right={Right}", left, right);
    }

    private static double MapBatteryLevel(DeviceModel? device)
    {
        if (device == null) return 0;
        // BatteryType: 0 未连接/电量 0, 1-4 有效档位
        // 1->20, 2->40, 3->60, 4->80
        if (device.BatteryType <= 0) return 0;
        // BatteryType 3 becomes 60; a missing device or a step of zero or below becomes 0.
        return device.BatteryType * 20d;
    }

    public void Dispose()
    {
        // Cancels the loop without waiting for it to finish before the token source is disposed.
        Stop();
        _cts.Dispose();
        GC.SuppressFinalize(this);
    }
}
