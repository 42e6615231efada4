/*
 * Sends anonymous usage reports, each appended as a CSV row to an appendable object in Aliyun OSS.
 * The first time both hands connect with a left glove serial number, it queues a first report and
 * starts a ten-minute timer that queues periodic reports while the hands stay connected. A
 * calibration status change to Completed queues a calibration report, and any device disconnect
 * stops the timer. Flags, the serial number and the timer are guarded by _syncRoot, while uploads
 * go through QueueUpload on the thread pool and pass one at a time through _uploadLock. Initialize
 * must run first to subscribe to device and calibration events; Shutdown and Dispose detach them.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aliyun.OSS;
using Microsoft.Extensions.Logging;
using VelbeDor.Events;
using VelbeDor.Models;

namespace VelbeDor.Services;

/// <summary>
/// 匿名统计服务
/// </summary>
public sealed partial class TelemetryService : IDisposable
{
    /// <summary>
    /// Used as both the first delay and the period, so the first periodic report comes ten minutes
    /// after the timer starts, not at once.
    /// </summary>
    private static readonly TimeSpan PeriodicInterval = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Limits how long one append is waited for; a slower append keeps running in the background.
    /// </summary>
    private static readonly TimeSpan UploadTimeout = TimeSpan.FromSeconds(5);

    private readonly ILogger<TelemetryService> _logger;
    private readonly IDeviceManager _deviceManager;
    private readonly CalibrationManager _calibrationManager;
    /// <summary>
    /// Lets only one upload read an object's length and append at a time. An OSS append must start
    /// at the object's current length, so two concurrent appends would pick the same position.
    /// </summary>
    private readonly SemaphoreSlim _uploadLock = new(1, 1);
    private readonly object _syncRoot = new();

    /// <summary>
    /// Filled by EnsureOssClientUnsafe; while it remains null, AppendTelemetryCsvCore returns
    /// without uploading.
    /// </summary>
    private OssClient? _ossClient;
    private Timer? _periodicTimer;
    private bool _isInitialized;
    private bool _isDisposed;
    private bool _isTimerRunning;
    /// <summary>
    /// Once set, it stays true for the life of the object, Shutdown included, so each instance
    /// sends at most one first report.
    /// </summary>
    private bool _hasFirstReported;
    private string? _leftGloveSn;
    private bool _areHandsConnected;
    /// <summary>
    /// Remembers the last calibration status seen, so repeated events with the same status are
    /// ignored.
    /// </summary>
    private CalibrationDataModel.CalibrationStatus _lastCalibrationStatus = CalibrationDataModel.CalibrationStatus.None;

    public TelemetryService(
        ILogger<TelemetryService> logger,
        IDeviceManager deviceManager,
        CalibrationManager calibrationManager)
    {
        _logger = logger;
        _deviceManager = deviceManager;
        _calibrationManager = calibrationManager;
    }

    public void Initialize()
    {
        lock (_syncRoot)
        {
            // Throws ObjectDisposedException after Dispose. A second call on a live instance
            // returns without subscribing again.
            ThrowIfDisposed();

            if (_isInitialized)
            {
                return;
            }

            _deviceManager.DeviceDisconnect += OnDeviceDisconnect;
            _calibrationManager.Calibration += OnCalibration;

            try
            {
                // A client that cannot be created here is only logged; each upload tries again
                // through AppendTelemetryCsvCore.
                EnsureOssClientUnsafe();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Telemetry OSS client initialization failed");
            }

            _isInitialized = true;
        }
    }

    public void Shutdown()
    {
        lock (_syncRoot)
        {
            // Stops the timer even if Initialize never ran, since OnBothHandsConnected can start
            // it without initialization.
            if (!_isInitialized)
            {
                StopPeriodicTimerUnsafe();
                return;
            }

            _deviceManager.DeviceDisconnect -= OnDeviceDisconnect;
            _calibrationManager.Calibration -= OnCalibration;

            StopPeriodicTimerUnsafe();
            _areHandsConnected = false;
            // The serial number and the first-report flag survive, so a later Initialize and
            // reconnect resume periodic reports without a new first report.
            _isInitialized = false;
        }
    }

    public void Dispose()
    {
        // Checked outside the lock. Shutdown runs before the timer is disposed, so events are
        // detached first.
        if (_isDisposed)
        {
            return;
        }

        Shutdown();

        lock (_syncRoot)
        {
            _periodicTimer?.Dispose();
            _periodicTimer = null;
            _ossClient = null;
            _isDisposed = true;
        }

        _uploadLock.Dispose();
        GC.SuppressFinalize(this);
    }

    public void OnBothHandsConnected(string leftGloveSn)
    {
        // A blank serial number leaves all state unchanged, so neither the first report nor the
        // timer can start.
        if (string.IsNullOrWhiteSpace(leftGloveSn))
        {
            _logger.LogDebug("Telemetry skipped first connection because left glove serial number is empty");
            return;
        }

        TelemetryData? firstReport = null;
        bool shouldStartTimer = false;

        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                return;
            }

            // Stored trimmed, so "  A12 " is reported and used in the object key as "A12".
            _leftGloveSn = leftGloveSn.Trim();
            _areHandsConnected = true;

            // 仅首次双手连接时生成首次上报，
            // 之后同启动周期内的断连/重连都不再上报。
            if (!_hasFirstReported)
            {
                _hasFirstReported = true;
                firstReport = TelemetryData.CreateFirstReport(_leftGloveSn);
                shouldStartTimer = true;
            }
            else if (!_isTimerRunning)
            {
                // On later connections the timer is restarted only if a disconnect stopped it; a
                // running timer keeps its schedule.
                shouldStartTimer = true;
            }
        }

        // Uploads are queued after the lock is released, so network work never runs while
        // _syncRoot is held.
        if (firstReport != null)
        {
            _logger.LogDebug("Telemetry first report queued for glove {GloveSn}", _leftGloveSn);
            QueueUpload(firstReport);
        }

        if (shouldStartTimer)
        {
            StartPeriodicTimer();
        }
    }

    /// <summary>
    /// 双手断开：仅停止周期性上报，不影响启动周期内的首次上报状态。
    /// 同激活周期内再次连接不会重发首次上报。
    /// </summary>
    public void OnHandDisconnected()
    {
        // Runs for any DeviceDisconnect, so losing a single receiver stops periodic reports until
        // a connect or reconnect call arrives.
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                return;
            }

            _areHandsConnected = false;
            StopPeriodicTimerUnsafe();
        }
    }

    public void OnBothHandsReconnected()
    {
        TelemetryData? firstReport = null;
        bool shouldRestartTimer = false;

        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                return;
            }

            // Marks the hands connected before the serial check, so a blank stored serial still
            // leaves the flag true.
            _areHandsConnected = true;

            if (string.IsNullOrWhiteSpace(_leftGloveSn))
            {
                _logger.LogDebug("Telemetry reconnect skipped because left glove serial number is empty");
                return;
            }

            if (!_hasFirstReported)
            {
                _hasFirstReported = true;
                firstReport = TelemetryData.CreateFirstReport(_leftGloveSn);
            }

            // After the block above, _hasFirstReported is always true here, so the timer is always
            // restarted.
            shouldRestartTimer = _hasFirstReported;
        }

        if (firstReport != null)
        {
            _logger.LogDebug("Telemetry reconnect created first report for glove {GloveSn}", _leftGloveSn);
            QueueUpload(firstReport);
        }

        if (shouldRestartTimer)
        {
            // Restarting resets the ten-minute countdown even if the timer was already running.
            RestartPeriodicTimer();
        }
    }

    public void StartPeriodicTimer()
    {
        lock (_syncRoot)
        {
            // A timer is started only after the first report exists and a serial number is known.
            if (_isDisposed || !_hasFirstReported || string.IsNullOrWhiteSpace(_leftGloveSn))
            {
                return;
            }

            if (_isTimerRunning)
            {
                return;
            }

            if (_periodicTimer == null)
            {
                // The timer is created once and later reused through Change, since
                // StopPeriodicTimerUnsafe only suspends it.
                _periodicTimer = new Timer(OnPeriodicTimerElapsed, null, PeriodicInterval, PeriodicInterval);
            }
            else
            {
                _periodicTimer.Change(PeriodicInterval, PeriodicInterval);
            }

            _isTimerRunning = true;
        }
    }

    public void StopPeriodicTimer()
    {
        lock (_syncRoot)
        {
            StopPeriodicTimerUnsafe();
        }
    }

    public void RestartPeriodicTimer()
    {
        lock (_syncRoot)
        {
            // Same guards as StartPeriodicTimer but without the running check, so calling it while
            // the timer runs pushes the next report a full interval out.
            if (_isDisposed || !_hasFirstReported || string.IsNullOrWhiteSpace(_leftGloveSn))
            {
                return;
            }

            if (_periodicTimer == null)
            {
                _periodicTimer = new Timer(OnPeriodicTimerElapsed, null, PeriodicInterval, PeriodicInterval);
            }
            else
            {
                _periodicTimer.Change(PeriodicInterval, PeriodicInterval);
            }

            _isTimerRunning = true;
        }
    }

    private void OnDeviceDisconnect(object? sender, DeviceDisconnectEventArgs e)
    {
        // The event arguments are ignored; every disconnect is treated as both hands being lost.
        OnHandDisconnected();
    }

    private void OnCalibration(object? sender, CalibrationEventArgs e)
    {
        bool shouldUploadCalibrationReport;
        string? gloveSn = null;

        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                return;
            }

            // Only a change of status counts. Two Completed events in a row yield one report,
            // while Completed, then another status, then Completed yields two.
            if (e.Status == _lastCalibrationStatus)
            {
                return;
            }

            _lastCalibrationStatus = e.Status;

            // A Completed status while the hands are disconnected still updates
            // _lastCalibrationStatus, so that completion is not reported later.
            shouldUploadCalibrationReport =
                e.Status == CalibrationDataModel.CalibrationStatus.Completed &&
                _areHandsConnected &&
                !string.IsNullOrWhiteSpace(_leftGloveSn);

            if (shouldUploadCalibrationReport)
            {
                gloveSn = _leftGloveSn;
            }
        }

        if (shouldUploadCalibrationReport && !string.IsNullOrWhiteSpace(gloveSn))
        {
            _logger.LogDebug("Telemetry calibration report queued for glove {GloveSn}", gloveSn);
            QueueUpload(TelemetryData.CreateCalibrationReport(gloveSn));
        }
    }

    private void OnPeriodicTimerElapsed(object? state)
    {
        string? gloveSn;

        lock (_syncRoot)
        {
            // Rechecked under the lock because a callback already queued when the timer was
            // stopped still runs; it then finds _isTimerRunning false and returns.
            if (_isDisposed || !_isTimerRunning || !_areHandsConnected || string.IsNullOrWhiteSpace(_leftGloveSn))
            {
                return;
            }

            gloveSn = _leftGloveSn;
        }

        if (!string.IsNullOrWhiteSpace(gloveSn))
        {
            _logger.LogDebug("Telemetry periodic report queued for glove {GloveSn}", gloveSn);
            QueueUpload(TelemetryData.CreatePeriodicReport(gloveSn));
        }
    }

    private void QueueUpload(TelemetryData data)
    {
        // The caller does not wait for this task, and any exception is logged rather than
        // rethrown.
        _ = Task.Run(async () =>
        {
            try
            {
                await UploadTelemetryAsync(data).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Telemetry upload failed for report {ReportId}", data.ReportId);
            }
        });
    }

    private async Task UploadTelemetryAsync(TelemetryData data)
    {
        await _uploadLock.WaitAsync().ConfigureAwait(false);

        try
        {
            // The OSS calls block, so the append runs on another thread-pool thread while the
            // upload lock is held.
            await Task.Run(() => AppendTelemetryCsvCore(data)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Telemetry upload failed for report {ReportId}", data.ReportId);
        }
        finally
        {
            // Released even when the append fails, so one failed upload does not block later ones.
            _uploadLock.Release();
        }
    }

    private void AppendTelemetryCsvCore(TelemetryData data)
    {
        // Called on every upload, so a client that failed during Initialize can still be created
        // later.
        EnsureOssClientUnsafe();

        if (_ossClient == null)
        {
            return;
        }

        string bucketName = OssClientInfo.OssClientInfo.GetBucketName();
        string objectKey = BuildObjectKey(data);

        bool objectExists = _ossClient.DoesObjectExist(bucketName, objectKey);

        long appendPosition = 0;
        bool shouldWriteHeader = true;

        // An existing object gets the append at its current length, with a header only if it is
        // still empty; a new object gets position 0 and a header. For example, an existing
        // 240-byte object gives position 240 and a payload that starts with a newline and has no
        // header.
        if (objectExists)
        {
            var metadata = _ossClient.GetSimplifiedObjectMetadata(new GetObjectMetadataRequest(bucketName, objectKey));
            appendPosition = metadata.ContentLength;
            shouldWriteHeader = metadata.ContentLength == 0;

            // An append is only possible on an appendable object; the exception is caught and
            // logged by UploadTelemetryAsync.
            if (!string.Equals(metadata.ObjectType, "Appendable", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"Telemetry target object is not appendable: oss://{bucketName}/{objectKey}");
            }
        }

        // Rows are written without a trailing newline, so each later append starts with one to
        // separate it from the previous row.
        string payload = BuildCsvPayload(data, shouldWriteHeader, prependNewLine: appendPosition > 0);
        var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(payload));

        var request = new AppendObjectRequest(bucketName, objectKey)
        {
            Position = appendPosition,
            Content = contentStream,
            ObjectMetadata = new ObjectMetadata
            {
                ContentType = "text/csv; charset=utf-8"
            }
        };

        _logger.LogDebug(
            "Appending telemetry report {ReportId} to oss://{BucketName}/{ObjectKey} at position {Position}",
            data.ReportId, bucketName, objectKey, appendPosition);

        // The append disposes the stream it reads when it ends, so a timeout that returns early
        // does not dispose it under the still-running append.
        var appendTask = Task.Run(() => { using (contentStream) return _ossClient.AppendObject(request); });
        var timeoutTask = Task.Delay(UploadTimeout);
        // Blocks this thread-pool thread for at most UploadTimeout.
        var completedTask = Task.WhenAny(appendTask, timeoutTask).GetAwaiter().GetResult();

        // On timeout, the method returns and the upload lock is released while the append may
        // still be running; the continuation logs its exception if it later fails.
        if (!ReferenceEquals(completedTask, appendTask))
        {
            _logger.LogDebug("Telemetry upload timed out for report {ReportId}", data.ReportId);
            _ = appendTask.ContinueWith(faultedTask =>
            {
                _logger.LogDebug(faultedTask.Exception, "Telemetry upload failed for report {ReportId}", data.ReportId);
            }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            return;
        }

        var result = appendTask.GetAwaiter().GetResult();
        _logger.LogDebug(
            "Telemetry append succeeded for report {ReportId} to oss://{BucketName}/{ObjectKey}, next position {NextAppendPosition}",
            data.ReportId, bucketName, objectKey, result.NextAppendPosition);
    }

    private string BuildObjectKey(TelemetryData data)
    {
        // One object per glove per report date, so every report type for that glove and date lands
        // in the same CSV.
        return $"telemetry/{data.Date}/{data.GloveSn}.csv";
    }

    private string BuildCsvPayload(TelemetryData data, bool includeHeader, bool prependNewLine)
    {
        // The order is an optional leading newline, an optional header line, then the row with no
        // line ending.
        var builder = new StringBuilder();

        if (prependNewLine)
        {
            builder.AppendLine();
        }

        if (includeHeader)
        {
            builder.AppendLine(TelemetryData.CsvHeader);
        }

        builder.Append(data.ToCsvRow());
        return builder.ToString();
    }

    private void StopPeriodicTimerUnsafe()
    {
        if (_periodicTimer != null)
        {
            // Suspends callbacks without disposing the timer, so StartPeriodicTimer and
            // RestartPeriodicTimer can reuse it.
            _periodicTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        _isTimerRunning = false;
    }

    private void ThrowIfDisposed()
    {
        if (_isDisposed)
        {
            throw new ObjectDisposedException(nameof(TelemetryService));
        }
    }
}
