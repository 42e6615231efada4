/*
 * Sends per-hand input frames to a local driver over an outbound named pipe and keeps that pipe
 * connected. The constructor may first post a JSON settings payload over HTTP, then builds the
 * pipe client and starts a 2-second timer whose callback calls Connect whenever the pipe reports
 * itself disconnected. Write marshals an InputData value to raw bytes and writes it only while
 * connected. Pipe errors in Write or Connect replace the stream through RecreatePipe, and the next
 * timer tick connects the new one. Dispose sets a flag that stops the timer path, then releases
 * the timer and the pipe.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VelbeDor.Models;
using VelbeDor.Services;

namespace GloveInputLib
{
    /// <summary>
    /// Each instance serves one hand, and its constructor starts a timer, so Dispose must be called
    /// to stop the reconnect loop.
    /// </summary>
    public class GloveInputLink
    {
        /// <summary>
        /// Set once in the constructor and reused for the initial stream, every recreated stream
        /// and the availability probe.
        /// </summary>
        private readonly String _pipeName;

        // Managed pipe
        private NamedPipeClientStream pipe;
        /// <summary>
        /// Serializes RecreatePipe between the timer thread and whatever thread calls Write.
        /// </summary>
        private readonly object _pipeLock = new object();
        /// <summary>
        /// Volatile so the timer thread sees the flag that Dispose sets on another thread.
        /// </summary>
        private volatile bool _disposed;

        private ILogger<GloveInputLink> _logger;
        private Timer timer;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WaitNamedPipe(string name, int timeout);

        /// <summary>
        /// WaitNamedPipe needs the full local pipe path, while NamedPipeClientStream takes only the
        /// bare name.
        /// </summary>
        private static string BuildPipePath(string pipeName) => @"\\.\pipe\" + pipeName;

        private bool IsPipeServerAvailable(int timeoutMs)
        {
            // P/Invoke WaitNamedPipe（短超时，避免阻塞）
            return WaitNamedPipe(BuildPipePath(_pipeName), timeoutMs);
        }

        /// <summary>
        /// A write and the timer's connect can both fail at once; the lock keeps them from
        /// disposing and replacing the pipe together and leaving a second, undisposed instance.
        /// </summary>
        private void RecreatePipe()
        {
            lock (_pipeLock)
            {
                try
                {
                    // Dispose errors are swallowed so that a broken stream can never block its
                    // replacement.
                    pipe?.Dispose();
                }
                catch { }

                try
                {
                    // The new stream is unconnected; only a later Connect call connects it.
                    pipe = new NamedPipeClientStream(
                        ".",
                        _pipeName,
                        PipeDirection.Out
                    );
                }
                catch
                {
                    // A null field reads as disconnected in CheckConnection, GetConnection and
                    // Write through their catch blocks.
                    pipe = null;
                }
            }
        }
        /// <summary>
        /// MinValue lets the first Connect call attempt immediately.
        /// </summary>
        private DateTime _nextConnectAttemptUtc = DateTime.MinValue;


        public GloveInputLink(HandType handType)
        {
            AppConfigStore.RefreshSection("appSettings");
            // The settings push runs only when VRDefault parses as false. A missing or unparsable
            // value skips it, and after a successful post VRDefault is saved as "true" so later
            // instances skip it too.
            if(bool.TryParse(AppConfigStore.AppSettings["VRDefault"],out bool vrDefault) && vrDefault == false)
            {
                CultureInfo culture = new CultureInfo("en-US");
                // The culture change stays on the calling thread after the constructor returns.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;

                // A missing or unparsable Controller_Priority leaves handpriority false.
                bool.TryParse(AppConfigStore.AppSettings["Controller_Priority"],out bool handpriority);
                // Anonymous-type property names become JSON keys exactly as written, giving a
                // lorritra object and a vibrationOutputMapping object.
                string payload = JsonConvert.SerializeObject(
            new
            {
                lorritra = new { enable = true },
                vibrationOutputMapping = new
                {
                    LT_fromFinger = 45.0f,
                    LT_toFinger = 0.1f,
                    LM_fromFinger = -90f,
                    LM_toFinger = 0.1f,
                    RT_fromFinger = 0.0f,
                    RT_toFinger = 0.05f,
                    RM_fromFinger = 45.0f,
                    RM_toFinger = -0.1f,
                    RI_fromFinger = 90f,
                    RI_toFinger = 0.1f,
                    RR_fromFinger = 0.0f,
                    RR_toFinger = 0.05f,
                    setHandPriority = handpriority
                }
            }
        );
                try
                {
                    HttpRequestHelper.Post("http://127.0.0.1:53060/lorritra_settings", payload);

                    AppConfigEditor config=AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
                    // Any exception from opening, setting or saving the config is swallowed by the
                    // same catch as a failed post.
                    config.AppSettings.Settings["VRDefault"].Value = "true";
                    config.Save();
                }
                catch (Exception)
                {
                    // 驱动未启动：VRDefault 保持 false，下一次创建连接时再推送
                }
            }
            // Every value other than Right maps to "left".
            string handname = handType == HandType.Right ? "right" : "left";

            // For the right hand the probe path becomes
            // \\.\pipe\vrapplication\input\lorritra\v2\right.
            _pipeName = @"vrapplication\input\lorritra\v2\" + handname;

            pipe = new NamedPipeClientStream(
            ".",
            _pipeName,
        PipeDirection.Out
        );

            // dueTime 0 runs the first OnConnect at once on a thread-pool thread, then every 2000
            // ms.
            timer = new Timer(OnConnect,
                             null,
                             dueTime: 0,
                             period: 2000);

        }
        /// <summary>
        /// The catch-all keeps an exception from escaping a timer callback, where it would be
        /// unhandled.
        /// </summary>
        private void OnConnect(object state)
        {
            try
            {
                if (_disposed) return;

                if (!CheckConnection())
                    Connect();
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "OpenGloves pipe connect callback failed.");
            }
        }

        /// <summary>
        /// Gives the same result as GetConnection: false when the stream is null, disposed or not
        /// connected.
        /// </summary>
        public bool CheckConnection()
        {
            try
            {
                return pipe.IsConnected;
            }
            catch
            {
                return false;
            }
        }

        public void Connect()
        {
            // 已经连上或已释放就直接返回
            if (_disposed || pipe.IsConnected)
                return;

            // 1) 节流：避免在 Timer 回调里频繁尝试 Connect
            var now = DateTime.UtcNow;
            // The throttle window is as long as the timer period, so a tick that arrives early is
            // skipped: after an attempt at 0 s, next is 2.000 s, and a tick at 1.999 s returns.
            if (now < _nextConnectAttemptUtc)
                return;
            _nextConnectAttemptUtc = now.AddSeconds(2);

            // 2) 先探测管道是否存在：不存在就直接返回（静默，不打日志）
            if (!IsPipeServerAvailable(timeoutMs: 0))
                return;

            // 3) 短超时 Connect + 精确异常处理（只处理管道相关异常）
            try
            {
                // A failed connect holds the timer thread for roughly 50 ms at most.
                pipe.Connect(timeout: 50);
            }
            catch (TimeoutException)
            {
                // 正常：50ms 内没连上
            }
            catch (IOException)
            {
                // A broken stream is replaced so that the next attempt works on a fresh instance.
                RecreatePipe();
            }
            catch (ObjectDisposedException)
            {
                // 释放中
            }
            catch (InvalidOperationException)
            {
                // 极端并发/状态冲突
                RecreatePipe();
            }
            catch (UnauthorizedAccessException)
            {
                // pipe ACL/权限不匹配：等更久再试
                _nextConnectAttemptUtc = now.AddSeconds(10);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "OpenGloves pipe connect failed silently.");
            }
        }

        /// <summary>
        /// Sends a default-valued InputData with no frame id, so it is dropped when disconnected
        /// and no timing is recorded.
        /// </summary>
        public void Relax()
        {
            Write(new InputData());
        }
        //发送
        public void Write(InputData input, long frameId = 0)
        {
            // Only a positive frameId turns on timing marks and the time stamp; 0 or negative
            // skips both.
            bool hasFrameId = frameId > 0;
            bool connected = false;

            if (hasFrameId)
            {
                try
                {
                    connected = pipe.IsConnected;
                }
                catch
                {
                    connected = false;
                }

                // The connection state and the start mark are logged even when the write is
                // skipped below.
                FrameTimingCsvLogger.MarkWriteConnection(frameId, connected);
                FrameTimingCsvLogger.MarkWriteStart(frameId);
                // Stamped in Unix milliseconds before marshalling, so the time travels inside the
                // written bytes.
                input.time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }

            try
            {
                // The timed path reuses its earlier reading, so the logged state matches the
                // decision to write.
                if (!hasFrameId)
                {
                    try
                    {
                        connected = pipe.IsConnected;
                    }
                    catch
                    {
                        connected = false;
                    }
                }

                if (!connected)
                    return;

                // The struct's unmanaged layout is copied into a byte array through temporary
                // unmanaged memory; its size follows InputData's layout.
                int size = Marshal.SizeOf(input);
                byte[] buffer = new byte[size];

                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(input, ptr, true);
                Marshal.Copy(ptr, buffer, 0, size);
                Marshal.FreeHGlobal(ptr);

                // Each frame is a single write of exactly size bytes.
                pipe.Write(buffer, 0, size);
            }
            catch (IOException)
            {
                // 服务器刚退出/管道模式不兼容
                RecreatePipe();
            }
            catch (ObjectDisposedException)
            {
                // 已释放，直接忽略
            }
            catch (InvalidOperationException)
            {
                // The current frame is lost; the next timer tick reconnects the replacement
                // stream.
                RecreatePipe();
            }
            finally
            {
                // The end mark runs on every exit path, including skipped and failed writes, so
                // each start has an end.
                if (hasFrameId)
                {
                    FrameTimingCsvLogger.MarkWriteEnd(frameId);
                }
            }
        }

        public bool GetConnection()
        {
            try
            {
                return pipe.IsConnected;
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            _disposed = true;          // 关键：先把状态置位，让任何并发路径立刻退出
            // Timer.Dispose without a wait handle does not wait for a callback already running;
            // the flag set first makes that callback return early.
            timer?.Dispose();
            timer = null;              // 避免后续误用已释放对象

            // 之后只负责释放管道资源
            try { pipe?.Dispose(); } catch { }
        }


    }
}
