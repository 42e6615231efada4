/*
 * Queues method timings from any thread and appends them to a CSV file on one background thread,
 * but only when the process was started with a --log argument. Log fills the queue and wakes the
 * worker, which the first Log call starts. The worker opens the file once, writes each entry as a
 * row and flushes after every pass. On process exit it drains what is left before stopping. A
 * failure inside Log is swallowed; a failure in the worker shuts logging off.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace VelbeDor.Models
{
    /// <summary>
    /// 方法耗时记录，路径 test/Timing.csv。
    /// </summary>
    internal static class TimingCsvLogger
    {
        private const string CsvHeader = "TimestampUtc,Method,ElapsedMs,Context";

        /// <summary>
        /// Fixed at type initialization from the working directory at that moment, so a later
        /// directory change does not move the file.
        /// </summary>
        private static readonly string CsvPath = Path.Combine(Directory.GetCurrentDirectory(), "test", "Timing.csv");

        private static readonly ConcurrentQueue<LogEntry> Queue = new();
        private static readonly AutoResetEvent Signal = new(false);
        private static Thread? _worker;
        private static int _isWorkerStarted;
        private static int _isShutdown;

        internal static readonly bool IsLoggingEnabled = HasLogArgument();

        internal static void Log(string method, double elapsedMs, string context)
        {
            try
            {
                if (!IsLoggingEnabled) return;
                // After shutdown or a worker failure, entries are dropped instead of being queued
                // with no reader.
                if (Volatile.Read(ref _isShutdown) == 1) return;

                StartWorkerIfNeeded();
                Queue.Enqueue(new LogEntry
                {
                    TimestampUtc = DateTime.UtcNow,
                    Method = method ?? string.Empty,
                    ElapsedMs = elapsedMs,
                    Context = context ?? string.Empty
                });
                // Several Set calls before the worker waits wake it only once, which is enough
                // because each wake drains the whole queue.
                Signal.Set();
            }
            catch
            {
                // 记录失败不得影响业务
            }
        }

        private static void StartWorkerIfNeeded()
        {
            if (!IsLoggingEnabled) return;
            if (Interlocked.CompareExchange(ref _isWorkerStarted, 1, 0) != 0)
                return;

            _worker = new Thread(WorkerLoop)
            {
                IsBackground = true,
                Name = "TimingCsvLogger"
            };
            _worker.Start();

            AppDomain.CurrentDomain.ProcessExit += (_, _) => Shutdown();
            AppDomain.CurrentDomain.DomainUnload += (_, _) => Shutdown();
        }

        private static void Shutdown()
        {
            // Only the first call proceeds, although both ProcessExit and DomainUnload may call
            // it.
            if (Interlocked.Exchange(ref _isShutdown, 1) != 0) return;
            Signal.Set();
            // Waits at most 2000 ms for the last rows; the thread is a background thread and is
            // not waited for beyond that.
            if (_worker is { IsAlive: true })
                _worker.Join(2000);
        }

        private static void WorkerLoop()
        {
            try
            {
                var dir = Path.GetDirectoryName(CsvPath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);

                // Checked before Append mode creates the file, so the header is written once per
                // new file.
                var fileExists = File.Exists(CsvPath);
                using var stream = new FileStream(CsvPath, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var writer = new StreamWriter(stream, new UTF8Encoding(false));
                if (!fileExists)
                    writer.WriteLine(CsvHeader);

                // Wakes on a signal or every 500 ms, and stops only once shutdown is set and the
                // queue is empty, so entries queued before shutdown are still written.
                do
                {
                    Signal.WaitOne(500);
                    while (Queue.TryDequeue(out var entry))
                        WriteLine(writer, entry);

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

        private static void WriteLine(StreamWriter writer, LogEntry entry)
        {
            // The "O" format gives the round-trip ISO 8601 form, ending in Z because the value is
            // UTC.
            var ts = entry.TimestampUtc.ToString("O", CultureInfo.InvariantCulture);
            var method = EscapeCsvField(entry.Method);
            var context = EscapeCsvField(entry.Context);
            // Method and context are always quoted with inner quotes doubled, so commas stay
            // inside one cell; elapsed gets three decimals with a dot, so 12.5 gives 12.500.
            var line = string.Format(
                CultureInfo.InvariantCulture,
                "{0},\"{1}\",{2:F3},\"{3}\"{4}",
                ts, method, entry.ElapsedMs, context, Environment.NewLine);

            writer.Write(line);
        }

        private static string EscapeCsvField(string value)
        {
            return (value ?? string.Empty).Replace("\"", "\"\"");
        }

        private static bool HasLogArgument()
        {
            try
            {
                foreach (var arg in Environment.GetCommandLineArgs())
                {
                    // The first element is the executable path; only a whole argument equal to
                    // --log, in any case, counts.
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

        private struct LogEntry
        {
            public DateTime TimestampUtc;
            public string Method;
            public double ElapsedMs;
            public string Context;
        }
    }
}
