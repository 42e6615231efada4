/*
 * Records per-frame pipeline timings and appends them as CSV rows on a background thread, but only
 * when the process was started with a --log argument. A caller takes an id from NextFrameId, opens
 * the frame with StartFrame, stamps the parse and write stages with the Mark methods from any
 * thread, and closes the frame with MarkOnReadEnd. MarkOnReadEnd moves the record from the
 * open-frame dictionary to the write queue. The worker thread is started by the first StartFrame
 * and drains the queue into the file until shutdown is flagged and the queue is empty. Mark calls
 * for an id that was never started, or has already ended, do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace VelbeDor.Models
{
    /// <summary>
    /// 单帧链路耗时 CSV（test\FramePipelineTiming.csv）。
    /// 与性能计时 CSV <c>test\Timing.csv</c> 区分；写入由专用 BackgroundThread 完成。
    /// </summary>
    internal static class FrameTimingCsvLogger
    {
        /// <summary>
        /// The column order here must match the argument order in WriteLine; both have fourteen
        /// columns.
        /// </summary>
        private const string CsvHeader = "FrameId,HandType,SerialNum,DeviceIdentifier,OnReadStartMs,OnReadEndMs,OnReadElapsedMs,DataParseStartMs,DataParseEndMs,DataParseElapsedMs,WritePipeConnected,WriteStartMs,WriteEndMs,WriteElapsedMs";

        /// <summary>
        /// Resolved once, at type initialization, under the directory that GetRootPath finds.
        /// </summary>
        private static readonly string CsvPath = Path.Combine(GetRootPath(), "test", "FramePipelineTiming.csv");

        /// <summary>
        /// Holds frames that have started but not yet ended, keyed by frame id; a record leaves
        /// only through EnqueueRecord.
        /// </summary>
        private static readonly ConcurrentDictionary<long, FrameTimingRecord> Records = new();
        /// <summary>
        /// Holds ended records waiting for the worker. Several Signal.Set calls before a wait wake
        /// the worker only once, which is enough because each wake drains the whole queue.
        /// </summary>
        private static readonly ConcurrentQueue<FrameTimingRecord> Queue = new();
        private static readonly AutoResetEvent Signal = new(false);
        private static Thread _worker;
        /// <summary>
        /// Flipped from 0 to 1 with CompareExchange, so only one worker thread is created.
        /// </summary>
        private static int _isWorkerStarted;
        /// <summary>
        /// Set to 1 by Shutdown or by a failed worker and never reset; once it is set, ended frames
        /// are no longer queued.
        /// </summary>
        private static int _isShutdown;
        /// <summary>
        /// Starts at 0 and is incremented before use, so the first id is 1. Ids of 0 or below mean
        /// "no frame" to StartFrame and TryGetRecord.
        /// </summary>
        private static long _nextFrameId;

        /// <summary>
        /// Read once at type initialization; without --log, no thread, file or record is ever
        /// created.
        /// </summary>
        internal static readonly bool IsLoggingEnabled = HasLogArgument();

        /// <summary>
        /// Mutable per-frame state, which the Mark methods update while holding a lock on the
        /// record itself. The Ms fields are Unix milliseconds written to the CSV; the Tick fields
        /// are Stopwatch timestamps used only to compute the elapsed values.
        /// </summary>
        private sealed class FrameTimingRecord
        {
            public long    FrameId;
            public HandType HandType;
            public string  SerialNum;
            public string  DeviceIdentifier;

            public long    OnReadStartMs;
            public long    OnReadEndMs;
            public double  OnReadElapsedMs;
            public long    OnReadStartTick;

            public long    DataParseStartMs;
            public long    DataParseEndMs;
            public double  DataParseElapsedMs;
            public long    DataParseStartTick;

            /// <summary>
            /// Null until MarkWriteConnection runs, which leaves the CSV cell empty.
            /// </summary>
            public bool?   WritePipeConnected;
            public long    WriteStartMs;
            public long    WriteEndMs;
            public double  WriteElapsedMs;
            public long    WriteStartTick;
        }

        internal static long NextFrameId()
        {
            return Interlocked.Increment(ref _nextFrameId);
        }

        /// <summary>
        /// onReadStartTick must come from Stopwatch.GetTimestamp, because MarkOnReadEnd subtracts
        /// it from the end tick and divides by Stopwatch.Frequency. Calling this again with the
        /// same id replaces the open record and drops the stamps made so far.
        /// </summary>
        internal static void StartFrame(long frameId, long onReadStartMs, long onReadStartTick,
            HandType handType, string serialNum, string deviceIdentifier)
        {
            if (!IsLoggingEnabled || frameId <= 0) return;

            // The worker is started here, so the thread exists only once a frame is actually
            // timed.
            StartWorkerIfNeeded();
            var record = new FrameTimingRecord
            {
                FrameId          = frameId,
                HandType         = handType,
                SerialNum        = serialNum ?? string.Empty,
                DeviceIdentifier = deviceIdentifier ?? string.Empty,
                OnReadStartMs    = onReadStartMs,
                OnReadStartTick  = onReadStartTick,
            };
            Records[frameId] = record;
        }

        internal static void MarkDataParseStart(long frameId)
        {
            if (!IsLoggingEnabled) return;

            if (!TryGetRecord(frameId, out var record)) return;

            // Wall-clock milliseconds go to the CSV, while the monotonic Stopwatch tick feeds the
            // elapsed time.
            var ms   = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var tick = Stopwatch.GetTimestamp();
            lock (record)
            {
                record.DataParseStartMs   = ms;
                record.DataParseStartTick = tick;
            }
        }

        internal static void MarkDataParseEnd(long frameId)
        {
            if (!IsLoggingEnabled) return;

            if (!TryGetRecord(frameId, out var record)) return;

            var ms   = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var tick = Stopwatch.GetTimestamp();
            lock (record)
            {
                record.DataParseEndMs = ms;
                // A start tick of 0 means MarkDataParseStart never ran, so no elapsed is computed
                // and the cell stays empty. Otherwise, with a Frequency of 10,000,000 and a tick
                // difference of 25,000, the elapsed is 25,000 × 1000 / 10,000,000 = 2.5 ms.
                if (record.DataParseStartTick > 0)
                    record.DataParseElapsedMs = (tick - record.DataParseStartTick) * 1000.0 / Stopwatch.Frequency;
            }
        }

        internal static void MarkWriteStart(long frameId)
        {
            if (!IsLoggingEnabled) return;

            if (!TryGetRecord(frameId, out var record)) return;

            var ms   = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var tick = Stopwatch.GetTimestamp();
            lock (record)
            {
                record.WriteStartMs   = ms;
                record.WriteStartTick = tick;
            }
        }

        internal static void MarkWriteConnection(long frameId, bool isConnected)
        {
            if (!IsLoggingEnabled) return;

            if (!TryGetRecord(frameId, out var record)) return;

            lock (record)
            {
                record.WritePipeConnected = isConnected;
            }
        }

        internal static void MarkWriteEnd(long frameId)
        {
            if (!IsLoggingEnabled) return;

            if (!TryGetRecord(frameId, out var record)) return;

            var ms   = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var tick = Stopwatch.GetTimestamp();
            lock (record)
            {
                record.WriteEndMs = ms;
                // Without a MarkWriteStart the elapsed stays 0, which is written as an empty cell.
                if (record.WriteStartTick > 0)
                    record.WriteElapsedMs = (tick - record.WriteStartTick) * 1000.0 / Stopwatch.Frequency;
            }
        }

        /// <summary>
        /// Ends the frame; onReadEndTick must be a Stopwatch timestamp like the start tick. Any
        /// stage stamps must be made before this call, because afterwards the record is no longer
        /// found.
        /// </summary>
        internal static void MarkOnReadEnd(long frameId, long onReadEndMs, long onReadEndTick)
        {
            if (!IsLoggingEnabled) return;

            if (!TryGetRecord(frameId, out var record)) return;

            lock (record)
            {
                record.OnReadEndMs = onReadEndMs;
                if (record.OnReadStartTick > 0)
                    record.OnReadElapsedMs = (onReadEndTick - record.OnReadStartTick) * 1000.0 / Stopwatch.Frequency;
            }

            EnqueueRecord(frameId, record);
        }

        private static bool TryGetRecord(long frameId, out FrameTimingRecord record)
        {
            record = null;
            return frameId > 0 && Records.TryGetValue(frameId, out record);
        }

        private static void EnqueueRecord(long frameId, FrameTimingRecord record)
        {
            // Only the caller that actually removes the entry queues it, so a second MarkOnReadEnd
            // for the same id writes no second row.
            if (!Records.TryRemove(frameId, out _)) return;
            // A frame ended after shutdown, or after the writer failed, is dropped.
            if (Volatile.Read(ref _isShutdown) == 1) return;

            Queue.Enqueue(record);
            Signal.Set();
        }

        private static void StartWorkerIfNeeded()
        {
            if (!IsLoggingEnabled) return;
            if (Interlocked.CompareExchange(ref _isWorkerStarted, 1, 0) != 0)
                return;

            _worker = new Thread(WorkerLoop)
            {
                IsBackground = true,
                Name         = "FrameTimingCsvLogger",
            };
            _worker.Start();

            // The worker is a background thread, so these hooks give it a chance to drain and
            // flush before the process ends.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Shutdown();
            AppDomain.CurrentDomain.DomainUnload += (_, _) => Shutdown();
        }

        private static void Shutdown()
        {
            // Only the first call proceeds, even though both events may fire.
            if (Interlocked.Exchange(ref _isShutdown, 1) != 0) return;
            Signal.Set();
            // Waits at most 2000 ms for the final drain; rows still unwritten after that are lost
            // when the process ends.
            if (_worker != null && _worker.IsAlive)
                _worker.Join(2000);
        }

        private static void WorkerLoop()
        {
            try
            {
                var dir = Path.GetDirectoryName(CsvPath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);

                // Checked before opening, because Append mode creates the file; the header is
                // written only for a new file, so later runs share one header.
                var fileExists = File.Exists(CsvPath);
                // FileShare.Read lets other programs read the CSV while this stream stays open for
                // the life of the worker.
                using var stream = new FileStream(CsvPath, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var writer = new StreamWriter(stream, new UTF8Encoding(false));
                if (!fileExists)
                    writer.WriteLine(CsvHeader);

                // The loop ends only after shutdown is flagged and a pass finds the queue empty,
                // so rows queued before shutdown are still written.
                do
                {
                    // Wakes on a signal or every 500 ms, so the shutdown flag is noticed even when
                    // no signal arrives.
                    Signal.WaitOne(500);
                    while (Queue.TryDequeue(out var record))
                        WriteLine(writer, record);

                    // Flushing on every pass makes new rows visible to readers within about half a
                    // second.
                    writer.Flush();
                }
                while (Volatile.Read(ref _isShutdown) != 1 || !Queue.IsEmpty);
            }
            catch
            {
                // 写线程异常不得影响上层业务
                // With the writer gone, the logger is shut down so that nothing more is queued,
                // and what is queued is let go.
                Volatile.Write(ref _isShutdown, 1);
                Queue.Clear();
            }
        }

        private static void WriteLine(StreamWriter writer, FrameTimingRecord record)
        {
            // Serial number and device identifier are always quoted, with any inner quotes
            // doubled; numbers use the invariant culture, so decimals use a dot.
            var line = string.Format(
                CultureInfo.InvariantCulture,
                "{0},{1},\"{2}\",\"{3}\",{4},{5},{6},{7},{8},{9},{10},{11},{12},{13}{14}",
                record.FrameId,
                record.HandType,
                EscapeCsvField(record.SerialNum),
                EscapeCsvField(record.DeviceIdentifier),
                FormatMs(record.OnReadStartMs),
                FormatMs(record.OnReadEndMs),
                FormatElapsed(record.OnReadElapsedMs),
                FormatMs(record.DataParseStartMs),
                FormatMs(record.DataParseEndMs),
                FormatElapsed(record.DataParseElapsedMs),
                FormatBool(record.WritePipeConnected),
                FormatMs(record.WriteStartMs),
                FormatMs(record.WriteEndMs),
                FormatElapsed(record.WriteElapsedMs),
                Environment.NewLine);

            writer.Write(line);
        }

        private static string FormatMs(long value)
        {
            // A value of 0 marks a stage that never ran, and it appears as an empty cell rather
            // than 0.
            return value <= 0 ? string.Empty : value.ToString(CultureInfo.InvariantCulture);
        }

        private static string FormatElapsed(double value)
        {
            // Writes three decimals, so 2.5 gives "2.500"; a value of 0 or less gives an empty
            // cell.
            return value > 0 ? value.ToString("F3", CultureInfo.InvariantCulture) : string.Empty;
        }

        private static string EscapeCsvField(string value)
        {
            // Only doubles the quotes; the format string adds the surrounding quotes.
            return (value ?? string.Empty).Replace("\"", "\"\"");
        }

        private static string FormatBool(bool? value)
        {
            if (value == null) return string.Empty;
            return value.Value ? "true" : "false";
        }

        private static bool HasLogArgument()
        {
            try
            {
                // The first element is the executable path. A match must be the whole argument, in
                // any case, so "--logs" does not count.
                foreach (var arg in Environment.GetCommandLineArgs())
                {
                    if (string.Equals(arg, "--log", StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch
            {
                // 获取命令行参数失败时按不记录处理
            }

            return false;
        }

        private static string GetRootPath()
        {
            try
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Checks the base directory and at most five of its parents, six directories in
                // all; a base directory three levels below the project folder finds the marker on
                // the fourth step.
                for (int i = 0; i < 6 && dir != null; i++, dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "VelbeDor.csproj")) ||
                        File.Exists(Path.Combine(dir.FullName, "VR Driver.sln")))
                        return dir.FullName;
                }
            }
            catch
            {
                // 探测失败时走兜底
            }

            // Used when no marker file is found within six levels, or when probing throws.
            return Directory.GetCurrentDirectory();
        }
    }
}
