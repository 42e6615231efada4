/*
 * Hosts a single-instance named pipe for one VR client at a time. A background loop creates the
 * pipe and waits for a client, then runs a read loop and a one-second status push loop side by
 * side until either ends. It then disposes the pipe and waits a second before listening again.
 * Each message is a VrMessage serialized to JSON and sent as a 4-byte length followed by UTF-8
 * bytes, with commands and snapshots nested as JSON strings in its Payload. Reads answer pings
 * with pongs and commands with an ack of "1" or "0"; every write passes one gate, so the two loops
 * and SendServerCommand never interleave frames.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelbeDor.Models;

namespace VelbeDor.Services
{
    /// <summary>
    /// 驱动内置的命名管道服务端，供 VR 客户端连接。
    /// </summary>
    public class VrIpcServer : IDisposable
    {
        private const string PipeName = "udcap\\vr_state";
        /// <summary>
        /// An incoming frame declaring more than this, or a non-positive length, ends the session
        /// instead of being skipped.
        /// </summary>
        private const int MaxFrameSize = VrProtocol.MaxMessageSize;
        private static readonly TimeSpan PushInterval = TimeSpan.FromSeconds(1);

        private readonly VrSnapshotProvider _snapshotProvider;
        private readonly VrCommandHandler _commandHandler;
        private readonly ILogger<VrIpcServer> _logger;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// One writer at a time: each frame is two writes plus a flush, and without this gate a
        /// status push and an ack could mix their bytes on the pipe.
        /// </summary>
        private readonly SemaphoreSlim _writeGate = new SemaphoreSlim(1, 1);
        private Task _loopTask;
        /// <summary>
        /// Set as soon as a pipe is created, before any client connects, and cleared after each
        /// session; Stop and SendServerCommand read it from other threads.
        /// </summary>
        private NamedPipeServerStream _currentStream;

        public VrIpcServer(
            VrSnapshotProvider snapshotProvider,
            VrCommandHandler commandHandler,
            ILogger<VrIpcServer> logger)
        {
            _snapshotProvider = snapshotProvider;
            _commandHandler = commandHandler;
            _logger = logger;
        }

        /// <summary>
        /// 启动后台循环。
        /// </summary>
        public void Start()
        {
            // Start returns immediately; the loop keeps running on the thread pool until the token
            // is cancelled.
            _loopTask = Task.Run(() => RunAsync(_cts.Token));
        }

        /// <summary>
        /// 请求关闭服务。
        /// </summary>
        public void Stop()
        {
            // Cancelling ends the waits and delays that observe the token, and disposing the
            // current pipe also breaks any read or write in progress.
            _cts.Cancel();
            try
            {
                _currentStream?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "关闭 VR IPC 管道异常");
            }
        }

        /// <summary>
        /// 向当前已连接的 VR 客户端推送一条服务端命令（无客户端时静默丢弃）。
        /// </summary>
        public void SendServerCommand(VrServerCommandType type)
        {
            // The field is read once because the accept loop may dispose and clear it at any
            // moment; the send is fire-and-forget, and its errors only reach the debug log.
            var stream = _currentStream;
            if (stream == null)
            {
                _logger.LogDebug("VR IPC 无客户端连接，丢弃服务端命令: {Type}", type);
                return;
            }
            _ = SendServerCommandAsync(stream, type);
        }

        private async Task SendServerCommandAsync(Stream stream, VrServerCommandType type)
        {
            try
            {
                var cmd = new VrServerCommand { Type = type };
                // Payload holds the command as its own JSON string, so the client has to
                // deserialize twice.
                var msg = new VrMessage { Type = VrProtocol.ServerCommandMessageType, Payload = JsonSerializer.Serialize(cmd) };
                var json = JsonSerializer.Serialize(msg);
                await WriteFrameAsync(stream, json, _cts.Token);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "下发服务端命令失败: {Type}", type);
            }
        }

        private async Task RunAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // A fresh pipe for each session, in byte mode with asynchronous I/O and one
                    // allowed instance, so only one client is served at a time.
                    var stream = new NamedPipeServerStream(
                        PipeName,
                        PipeDirection.InOut,
                        1,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);

                    _currentStream = stream;
                    _logger.LogInformation("VR IPC 等待客户端连接: {Pipe}", PipeName);
                    // Cancellation while waiting raises OperationCanceledException, which leaves
                    // the loop for good.
                    await stream.WaitForConnectionAsync(ct);
                    _logger.LogInformation("VR IPC 客户端已连接");

                    using (stream)
                    {
                        await ServeAsync(stream, ct);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "VR IPC 服务端异常，1 秒后重试");
                }
                finally
                {
                    // A pipe that never got a client is disposed here too, so the one allowed
                    // instance is free for the next.
                    _currentStream?.Dispose();
                    _currentStream = null;
                }

                // Both a normal disconnect and an error wait one second before a new pipe is
                // created; cancellation during the wait ends the loop.
                try
                {
                    await Task.Delay(1000, ct);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns as soon as either loop finishes, for example when the client closed the pipe or
        /// a push failed. The caller then disposes the stream, which makes the other loop's next
        /// read or write fail and stop.
        /// </summary>
        private async Task ServeAsync(Stream stream, CancellationToken ct)
        {
            var readTask = ReadLoopAsync(stream, ct);
            var pushTask = PushLoopAsync(stream, ct);
            await Task.WhenAny(readTask, pushTask);
        }

        /// <summary>
        /// Malformed JSON or a null message is skipped and reading continues. Only a failed frame
        /// read, cancellation or an exception from a write ends the loop, and unknown message types
        /// get no reply.
        /// </summary>
        private async Task ReadLoopAsync(Stream stream, CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    var json = await ReadFrameAsync(stream, ct);
                    if (json == null)
                    {
                        break;
                    }

                    VrMessage message;
                    try
                    {
                        message = JsonSerializer.Deserialize<VrMessage>(json);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug(ex, "VR IPC 消息反序列化失败");
                        continue;
                    }

                    if (message == null)
                    {
                        continue;
                    }

                    switch (message.Type)
                    {
                        case "ping":
                            {
                                var pong = new VrMessage { Type = "pong" };
                                await WriteFrameAsync(stream, JsonSerializer.Serialize(pong), ct);
                                break;
                            }
                        case "command":
                            {
                                // A command message with no payload gets no ack at all, while an
                                // undecodable or failed command is acked with "0".
                                if (message.Payload == null)
                                {
                                    continue;
                                }

                                VrCommand command = null;
                                var success = false;
                                try
                                {
                                    command = JsonSerializer.Deserialize<VrCommand>(message.Payload);
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogDebug(ex, "VR IPC 命令反序列化失败");
                                }

                                if (command != null)
                                {
                                    // Handle runs inside this loop, so the next frame is not read
                                    // until the command has finished and its ack has been written.
                                    success = _commandHandler.Handle(command);
                                }

                                var ack = new VrMessage
                                {
                                    Type = "ack",
                                    Payload = success ? "1" : "0"
                                };
                                await WriteFrameAsync(stream, JsonSerializer.Serialize(ack), ct);
                                break;
                            }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "VR IPC 读取循环异常");
            }
        }

        /// <summary>
        /// Sends a fresh snapshot right after connecting and then once per PushInterval; any error
        /// from building or writing ends pushing for this session.
        /// </summary>
        private async Task PushLoopAsync(Stream stream, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var snapshot = _snapshotProvider.Build();
                    var message = new VrMessage
                    {
                        Type = "status",
                        Payload = JsonSerializer.Serialize(snapshot)
                    };
                    await WriteFrameAsync(stream, JsonSerializer.Serialize(message), ct);
                }
                catch (Exception)
                {
                    break;
                }

                try
                {
                    await Task.Delay(PushInterval, ct);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The length prefix comes from BitConverter, so it is in the machine's byte order, and
        /// ReadFrameAsync decodes it the same way. Example: a 37-byte body is preceded by the four
        /// bytes of the integer 37.
        /// </summary>
        private async Task WriteFrameAsync(Stream stream, string json, CancellationToken ct)
        {
            await _writeGate.WaitAsync(ct);
            try
            {
                var body = Encoding.UTF8.GetBytes(json);
                var len = BitConverter.GetBytes(body.Length);
                await stream.WriteAsync(len, 0, len.Length, ct);
                await stream.WriteAsync(body, 0, body.Length, ct);
                await stream.FlushAsync(ct);
            }
            finally
            {
                _writeGate.Release();
            }
        }

        /// <summary>
        /// Returns null when the stream ends mid-frame or the declared length is out of range, and
        /// the read loop treats both as the end of the session. Each part is read in a loop because
        /// one ReadAsync may return fewer bytes than requested.
        /// </summary>
        private static async Task<string> ReadFrameAsync(Stream stream, CancellationToken ct)
        {
            var lengthBuffer = new byte[4];
            var read = 0;
            while (read < lengthBuffer.Length)
            {
                var n = await stream.ReadAsync(lengthBuffer, read, lengthBuffer.Length - read, ct);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }

            var length = BitConverter.ToInt32(lengthBuffer, 0);
            if (length <= 0 || length > MaxFrameSize)
            {
                return null;
            }

            var buffer = new byte[length];
            read = 0;
            while (read < length)
            {
                var n = await stream.ReadAsync(buffer, read, length - read, ct);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }

            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Cancels and closes the pipe through Stop before disposing the token source and the write
        /// gate.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _cts.Dispose();
            _writeGate.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
