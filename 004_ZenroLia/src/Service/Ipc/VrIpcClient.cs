/*
 * Keeps one client attached to a named pipe. Start runs RunAsync on the thread pool. RunAsync
 * connects, runs a read loop and a ping loop side by side, and when either stops it waits and
 * reconnects until Stop cancels the shared token. Every frame in both directions is a 4-byte
 * length prefix followed by UTF-8 JSON wrapped in VrMessage. The read loop caches status snapshots
 * and raises events. SendCommandAsync writes a command and waits for the next ack, which the read
 * loop hands over through the lock-guarded _ackTcs slot, while commands and pings share one write
 * gate so their frames never interleave.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ZenroLia.Framework;
using ZenroLia.Framework.Service;

namespace ZenroLia.Service.Ipc;

/// <summary>
/// VR 状态 IPC 客户端。
/// 作为 LORRITRA 主进程内的单例服务，连接 ReLorritraVrServer 的命名管道，
/// 持续接收设备状态推送，并发送配对/退出等命令。
///
/// 消息格式：4 字节长度前缀 + UTF-8 JSON。
/// 连接断开后自动等待并重连。
/// </summary>
[ServiceRegister(ParentType = typeof(IVrDeviceDataService), Lifetime = ServiceLifetime.Singleton)]
public sealed class VrIpcClient : IVrDeviceDataService, IDisposable
{
    /// <summary>
    /// Pause before each new connection attempt, used both after a lost connection and after a
    /// failed connect.
    /// </summary>
    private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Gap between ping frames; a failed ping write is what ends the heartbeat loop and so the
    /// connection.
    /// </summary>
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(3);
    /// <summary>
    /// How long SendCommandAsync waits for an ack once its frame is written; when this runs out it
    /// returns false.
    /// </summary>
    private static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(2);

    private readonly ILogService _log;
    private readonly String _pipeName;
    /// <summary>
    /// Cancelled only by Stop; its token drives every loop and is linked into each command send, so
    /// one cancel ends both the connection loop and any pending command.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Guards _ackTcs so SendCommandAsync and CompleteAck, which run on different threads, replace
    /// or take the slot as one step.
    /// </summary>
    private readonly Object _ackLock = new();
    /// <summary>
    /// Admits one frame writer at a time; without it a ping written during a command could land
    /// between a length prefix and its body.
    /// </summary>
    private readonly SemaphoreSlim _writeGate = new(1, 1);
    /// <summary>
    /// Lets only one command await an ack at a time, since an ack frame carries nothing that says
    /// which command it answers.
    /// </summary>
    private readonly SemaphoreSlim _commandGate = new(1, 1);
    /// <summary>
    /// The live pipe while connected and null otherwise; RunAsync sets it and each command reads it
    /// once.
    /// </summary>
    private NamedPipeClientStream? _stream;
    private Task? _loopTask;
    /// <summary>
    /// Completion source of the command now waiting for an ack, or null when none is waiting; a
    /// true result means the server answered with payload "1".
    /// </summary>
    private TaskCompletionSource<Boolean>? _ackTcs;
    /// <summary>
    /// Latest status snapshot, written by the read loop and read by callers on other threads; it is
    /// cleared on every disconnect, so a snapshot from a dead connection is not reported.
    /// </summary>
    private volatile VrDeviceStatus? _lastStatus;

    /// <summary>
    /// Resolves the pipe name once at construction; nothing connects until Start is called.
    /// </summary>
    public VrIpcClient(ILogService log)
    {
        _log = log;
        _pipeName = ParsePipeName();
    }

    /// <summary>
    /// 从 LORRITRA 启动参数解析管道名。
    /// </summary>
    private String ParsePipeName()
    {
        // Looks for a --pipe flag in any letter case followed by a non-blank value, and the first
        // such pair wins; for example, ["--PIPE", "vr2"] gives "vr2".
        var args = FrameDataService.Instance.StartupArgs;
        // The bound stops one short of the end so args[i + 1] always exists; a --pipe in last
        // position, or one followed by a blank value, is skipped.
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (String.Equals(args[i], "--pipe", StringComparison.OrdinalIgnoreCase)
                && !String.IsNullOrWhiteSpace(args[i + 1]))
            {
                return args[i + 1];
            }
        }
        // Fallback name used when no usable --pipe pair is present.
        return "lorritra\\vr_state";
    }

    /// <summary>
    /// 启动连接循环；应在应用启动时调用。
    /// </summary>
    public void Start()
    {
        // Runs the loop on the thread pool so Start returns at once; the task is kept in
        // _loopTask.
        _loopTask = Task.Run(() => RunAsync(_cts.Token));
    }

    /// <summary>
    /// 停止连接循环。
    /// </summary>
    public void Stop()
    {
        // Cancelling ends a pending connect, delay, read or ping, after which RunAsync leaves its
        // loop.
        _cts.Cancel();
    }

    /// <summary>
    /// Raised on the read loop's thread for each accepted status; handlers run inline, so a slow
    /// handler delays reading the next frame.
    /// </summary>
    public event Action<VrDeviceStatus>? StatusUpdated;

    /// <summary>
    /// Raised on the read loop's thread for each server_command message that parses to a non-null
    /// command.
    /// </summary>
    public event Action<VrServerCommand>? ServerCommandReceived;

    /// <summary>
    /// Returns the cached snapshot without contacting the server; this is null before the first
    /// status arrives and after a disconnect.
    /// </summary>
    public Task<VrDeviceStatus?> RequestStatusAsync()
        => Task.FromResult(_lastStatus);

    /// <summary>
    /// True from a successful connect until the teardown in RunAsync's finally block.
    /// </summary>
    public Boolean IsConnected { get; private set; }

    /// <summary>
    /// 发送命令并等待 ACK。
    /// </summary>
    public async Task<Boolean> SendCommandAsync(VrCommand command, CancellationToken cancellationToken = default)
    {
        // Captures the stream once, so a reconnect that replaces _stream cannot redirect this
        // command midway; the method returns false at once while offline.
        var stream = _stream;
        if (stream is null || !IsConnected)
        {
            return false;
        }

        // The ack slot is replaced under the same lock CompleteAck uses, so a reader thread never
        // sees a half-set source. An ack names no command, so commands take turns and only one
        // awaits an ack at a time. The source is also kept here, since an ack that arrives before
        // the write returns clears the slot.
        TaskCompletionSource<Boolean> ack;
        await _commandGate.WaitAsync();
        lock (_ackLock)
        {
            // RunContinuationsAsynchronously stops the waiting command's continuation from running
            // inline on the read loop's thread when CompleteAck sets the result.
            _ackTcs = ack = new TaskCompletionSource<Boolean>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        try
        {
            // The send is abandoned on either Stop or the caller's token.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, cancellationToken);
            var msg = new VrMessage { Type = "command", Payload = JsonSerializer.Serialize(command) };
            await WriteFrameAsync(stream, JsonSerializer.Serialize(msg), linked.Token);

            // The ack timer starts only after the write, so a slow write does not eat into the
            // two-second wait.
            using var timeout = new CancellationTokenSource(AckTimeout);
            using var ackCancel = CancellationTokenSource.CreateLinkedTokenSource(linked.Token, timeout.Token);
            // Completes with the server's answer, or with false if the read loop ends; on timeout
            // or cancellation it throws instead, and the catch turns that into false.
            return await ack.Task.WaitAsync(ackCancel.Token);
        }
        catch (Exception ex)
        {
            _log.Debug($"VR 命令发送失败: {command.Type}: {ex.Message}");
            return false;
        }
        finally
        {
            // Clears the slot even after a timeout, so an ack that arrives after this call ends,
            // and before the next command sets its own source, finds nothing to complete.
            lock (_ackLock)
            {
                _ackTcs = null;
            }
            // Released last, after the slot is cleared, so the next command starts with an empty
            // slot.
            _commandGate.Release();
        }
    }

    /// <summary>
    /// Handles one connection per iteration: it connects, runs both loops until either stops,
    /// resets state, waits ReconnectDelay, and repeats until cancelled.
    /// </summary>
    private async Task RunAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // "." means the local machine; leaving the try block disposes the stream, so the
                // loop that was still running loses its stream.
                using var stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                // Waits for the server's pipe until it appears, an error occurs or the token is
                // cancelled.
                await stream.ConnectAsync(ct);

                // SendCommandAsync needs both _stream and IsConnected set before it will write.
                _stream = stream;
                IsConnected = true;
                _log.Info($"VR IPC 已连接管道: {_pipeName}");

                // 读循环与心跳并行；任一结束即代表连接中断。
                await Task.WhenAny(ReadLoopAsync(stream, ct), HeartbeatLoopAsync(stream, ct));

                // Only an unexpected break is logged as a warning; an exit caused by Stop stays
                // quiet.
                if (!ct.IsCancellationRequested)
                {
                    _log.Warn("VR IPC 连接中断，准备重连");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the connect ends the whole client instead of retrying.
                break;
            }
            catch (Exception ex)
            {
                // Any other failure, such as an I/O error while connecting, is logged at debug
                // level and retried after the delay.
                _log.Debug($"VR IPC 连接失败: {ex.Message}");
            }
            finally
            {
                // Runs for every outcome, so callers never see a connected flag or a snapshot that
                // belongs to a closed pipe.
                IsConnected = false;
                _stream = null;
                _lastStatus = null;
            }

            try
            {
                // The delay also applies after an error, so a failing connect is retried at most
                // once every five seconds.
                await Task.Delay(ReconnectDelay, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Reads frames until the stream ends, a frame is refused or the token is cancelled; a message
    /// that fails to parse is skipped without closing the connection.
    /// </summary>
    private async Task ReadLoopAsync(Stream stream, CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var frame = await ReadFrameAsync(stream, ct);
                // null means end of stream or a rejected length prefix; either way the loop ends
                // and the connection counts as lost.
                if (frame is null)
                {
                    break;
                }

                VrMessage? msg;
                try
                {
                    msg = JsonSerializer.Deserialize<VrMessage>(frame);
                }
                catch (Exception ex)
                {
                    _log.Debug($"VR IPC 消息反序列化失败: {ex.Message}");
                    continue;
                }

                if (msg is null)
                {
                    continue;
                }

                // Message types not listed here are ignored silently.
                switch (msg.Type)
                {
                    // Pongs carry nothing; liveness is judged only by whether pings can still be
                    // written.
                    case "pong":
                        break;
                    case "status":
                        if (msg.Payload is null)
                        {
                            break;
                        }
                        VrDeviceStatus? status;
                        try
                        {
                            status = JsonSerializer.Deserialize<VrDeviceStatus>(msg.Payload);
                        }
                        catch (Exception ex)
                        {
                            _log.Debug($"VR IPC 状态反序列化失败: {ex.Message}");
                            break;
                        }
                        if (status is null)
                        {
                            break;
                        }
                        // A version mismatch only produces a warning; the snapshot is still cached
                        // and published.
                        if (status.ProtocolVersion != 4)
                        {
                            _log.Warn($"VR IPC 协议版本不匹配: 服务端 v{status.ProtocolVersion}，期望 v{4}");
                        }
                        // Cached before the event fires, so a handler that calls
                        // RequestStatusAsync already sees this snapshot.
                        _lastStatus = status;
                        _log.Debug($"收到 VR 状态快照: L={status.Left.State}/{status.Left.Battery}/{status.Left.Rssi} R={status.Right.State}/{status.Right.Battery}/{status.Right.Rssi} SPACE={status.Space?.PresetIndex ?? -1}");
                        StatusUpdated?.Invoke(status);
                        break;
                    case "server_command":
                        if (msg.Payload is null)
                        {
                            break;
                        }
                        VrServerCommand? serverCommand;
                        try
                        {
                            serverCommand = JsonSerializer.Deserialize<VrServerCommand>(msg.Payload);
                        }
                        catch (Exception ex)
                        {
                            _log.Debug($"VR IPC 服务端命令反序列化失败: {ex.Message}");
                            break;
                        }
                        if (serverCommand is null)
                        {
                            break;
                        }
                        // As with status, a mismatched version still lets the command be
                        // dispatched.
                        if (serverCommand.ProtocolVersion != 4)
                        {
                            _log.Warn($"VR IPC 服务端命令协议版本不匹配: 服务端 v{serverCommand.ProtocolVersion}，期望 v{4}");
                        }
                        _log.Debug($"收到 VR 服务端命令: {serverCommand.Type}");
                        ServerCommandReceived?.Invoke(serverCommand);
                        break;
                    case "ack":
                        // A payload of "1" means success; anything else, including a missing
                        // payload, completes the pending command with false.
                        CompleteAck(msg.Payload == "1");
                        break;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // 关停路径
        }
        catch (Exception ex)
        {
            _log.Debug($"VR IPC 读取循环异常: {ex.Message}");
        }
        finally
        {
            // Fails any waiting command as soon as reading stops, rather than leaving it to run
            // into the two-second timeout.
            CompleteAck(false);
        }
    }

    /// <summary>
    /// Writes a ping, then sleeps for HeartbeatInterval; any write failure, cancellation included,
    /// ends this loop and with it the connection through Task.WhenAny.
    /// </summary>
    private async Task HeartbeatLoopAsync(Stream stream, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var ping = new VrMessage { Type = "ping" };
                await WriteFrameAsync(stream, JsonSerializer.Serialize(ping), ct);
            }
            catch (Exception)
            {
                break;
            }

            try
            {
                await Task.Delay(HeartbeatInterval, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Takes and clears the slot under the lock, then completes it outside the lock; TrySetResult
    /// makes a second completion a no-op, for example when a real ack races the read loop's final
    /// false.
    /// </summary>
    private void CompleteAck(Boolean result)
    {
        TaskCompletionSource<Boolean>? tcs;
        lock (_ackLock)
        {
            tcs = _ackTcs;
            _ackTcs = null;
        }
        tcs?.TrySetResult(result);
    }

    /// <summary>
    /// 写入一帧（4 字节长度前缀 + UTF-8 JSON）。
    /// 经写入锁串行化，并与 SendCommandAsync / HeartbeatLoopAsync 互斥，避免帧交错。
    /// </summary>
    private async Task WriteFrameAsync(Stream stream, String json, CancellationToken ct)
    {
        // Waits on the gate with the caller's token, so a cancelled send gives up before writing
        // anything.
        await _writeGate.WaitAsync(ct);
        try
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            // The prefix holds the body's byte count, not its character count, in BitConverter's
            // machine byte order; for example, a 20-byte body gives 14 00 00 00 on a little-endian
            // host.
            var lengthBytes = BitConverter.GetBytes(bytes.Length);
            await stream.WriteAsync(lengthBytes, 0, lengthBytes.Length, ct);
            await stream.WriteAsync(bytes, 0, bytes.Length, ct);
            // Flushing before the gate is released pushes the whole frame out before another
            // writer can start.
            await stream.FlushAsync(ct);
        }
        finally
        {
            _writeGate.Release();
        }
    }

    /// <summary>
    /// 读取一帧；流结束时返回 null。
    /// </summary>
    private static async Task<String?> ReadFrameAsync(Stream stream, CancellationToken ct)
    {
        // Fills the 4-byte prefix first; ReadAsync may return fewer bytes than requested, so it
        // loops until all four have arrived.
        var lengthBuffer = new Byte[4];
        var read = 0;
        while (read < lengthBuffer.Length)
        {
            var n = await stream.ReadAsync(lengthBuffer, read, lengthBuffer.Length - read, ct);
            // Zero bytes means the other end closed the pipe, and this also covers a close in the
            // middle of a frame.
            if (n <= 0)
            {
                return null;
            }
            read += n;
        }

        var length = BitConverter.ToInt32(lengthBuffer, 0);
        // Lengths of zero or less, or above 1 MiB (1,048,576 bytes), are treated as end of stream,
        // which drops the connection instead of allocating the buffer.
        if (length <= 0 || length > 1 * 1024 * 1024)
        {
            return null;
        }

        // The body is read the same way until exactly length bytes are in; for example, a prefix
        // of 300 needs 300 bytes, however many reads that takes.
        var buffer = new Byte[length];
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
    /// Cancels the loops, then releases the token source, the write gate and the current stream.
    /// </summary>
    public void Dispose()
    {
        Stop();
        _cts.Dispose();
        _writeGate.Dispose();
        _stream?.Dispose();
        _stream = null;
        GC.SuppressFinalize(this);
    }
}
