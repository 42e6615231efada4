/*
 * Turns bytes pushed through FeedAsync into whole frames on a background thread started by the
 * constructor. The thread blocks on each pipe read and passes the buffered bytes to the
 * OnDataReceived handlers, by default the AA 55 checker. When a frame is accepted, the thread
 * copies it, passes AA-headed frames to CrcHelper.Decrypt and raises OnFrameReceived. The frame
 * range a handler returns also sets how much input is consumed. Dispose completes the pipe writer
 * and waits for the thread to end.
 */
using System.Diagnostics;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipelines;
using System.Buffers;
using System.Buffers.Binary;

namespace ZenroLiaLib
{
    public class PipelineFrameParser : IFrameParser
    {
        private Pipe _pipe;
        Thread _read;
        volatile int _cacheLen;
        // 单次执行时间
        volatile float _pulseDelayMicroseconds;
        // 平均执行时间
        volatile float _avgPulseDelayMicroseconds;
        volatile int _packageCounts = 0;
        private readonly object _disposeLock = new object();
        private bool _disposed = false;
        public bool IsDisposed
        {
            get
            {
                lock (_disposeLock)
                {
                    return _disposed;
                }
            }
        }
        public event OnFrameReceivedHandler OnFrameReceived;
        public event OnDataReceivedHandler OnDataReceived;

        public int CacheLen => _cacheLen;
        public float PulseDelayMicroseconds => _pulseDelayMicroseconds;
        public float AvgPulseDelayMicroseconds => _avgPulseDelayMicroseconds;

        private Stopwatch _watcher = new Stopwatch();

        public PipelineFrameParser()
        {
            _pipe = new Pipe();
            // Handlers added later run after this one on the same buffer, and only the last one's
            // return value and frame range are used.
            OnDataReceived += DefaultOnDataReceived;
            _read = new Thread(ReadDataDelegate) { IsBackground = true };
            _read.Start();
        }

        /// <summary>
        /// Accepts AA 55 frames made of 6 header bytes, len payload bytes and one checksum byte,
        /// where len is the byte at offset 5. On false, the start of the returned range sets how
        /// far input is dropped, and returning the whole buffer means keep everything and wait.
        /// </summary>
        public bool DefaultOnDataReceived(ref ReadOnlySequence<byte> buffer, ref ReadResult result, out ReadOnlySequence<byte> frame)
        {
            frame = buffer;
            const byte header = 0xaa;
            const byte header2 = 0x55;
            // 至少8个字节
            if (buffer.Length < 8)
                return false;
            var global = buffer.PositionOf(header);
            // With no AA byte, up to 256 buffered bytes are kept in case one arrives; beyond that,
            // all are dropped.
            if (global == null)
            {
                // 如果缓冲区太大，丢弃
                if (frame.Length > 256)
                    frame = frame.Slice(frame.End, frame.End);
                return false;
            }
            {
                var p = buffer.GetPosition(1, global.Value);
                // 检查第二个包头字节
                var header_temp = buffer.Slice(p, buffer.End);
                if (header_temp.Length >= 1)
                {
                    if (header_temp.FirstSpan[0] != header2)
                    {
                        // An empty range just after the AA drops everything up to and including
                        // that AA, so the scan resumes at the next byte.
                        frame = header_temp.Slice(0, 0);
                        return false;
                    }
                }
                else
                {
                    frame = buffer.Slice(global.Value, buffer.End);
                    return false;
                }
            }
            // 检查帧长度
            var len_pos = buffer.GetPosition(2, global.Value);
            var len_buffer = buffer.Slice(len_pos, buffer.End);
            if (len_buffer.Length < 5)
            {
                // 后面的长度还不够，等待
                frame = buffer.Slice(global.Value, buffer.End);
                return false;
            }
            var len = len_buffer.Slice(3, 1).FirstSpan[0];
            var data_pos = buffer.GetPosition(6L, global.Value);
            var data_buffer = buffer.Slice(data_pos, buffer.End);
            // With len 4, offsets 6 to 9 are payload and offset 10 is the checksum, giving an
            // 11-byte frame.
            if (data_buffer.Length < len + 1)
            {
                // 后续数据还不够，等待
                frame = buffer.Slice(global.Value, buffer.End);
                return false;
            }

            data_buffer = buffer.Slice(global.Value, 6 + len + 1);

            frame = data_buffer;
            var crc = CrcHelper.CRC_frameCheckB(frame);
            if (crc != frame.Slice(6 + len, 1).FirstSpan[0])
            {
                // 不合法数据，丢弃至校验位
                var c = frame.GetPosition(6 + len);
                // A bad checksum drops the bytes before the checksum byte; that byte stays
                // buffered and is scanned again.
                frame = buffer.Slice(c, 1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts A6 frames made of a big-endian length at offsets 1 and 2, two more bytes, a body
        /// of that length minus 2, a little-endian CRC16 and a 6A tail. It is public, so it can be
        /// added as an OnDataReceived handler.
        /// </summary>
        public bool JoyV2OnDataReceived(ref ReadOnlySequence<byte> buffer, ref ReadResult result, out ReadOnlySequence<byte> frame)
        {
            frame = buffer;
            const byte header = 0xa6;
            const byte tail = 0x6a;
            // frame data is less than min data
            // minimize data size : a6(1) lenght(2) crc(2) 6a(1) = 7
            if (buffer.Length < 8)
                return false;
            var position = buffer.PositionOf(header);
            
            // 如果找不到包头则丢弃
            if (position == null)
            {
                frame = frame.Slice(frame.End, frame.End);
                return false;
            }
            // Returns that wait for more data leave frame as the whole buffer, so bytes before the
            // A6 stay buffered until a full frame arrives.
            short _len;
            {
                var len_pos = buffer.GetPosition(1, position.Value);
                var len_buffer = buffer.Slice(len_pos, buffer.End);
                // collect more data
                if (len_buffer.Length < 7)
                    return false;
                // length = address(4) + command(4) + body[]...
                // data = address + command + length + bodys + crc;
                // 1 is (0x6a tail) sizeof(byte); address + command + body = data.len - 2(crc) - 1;
                var _reader = new SequenceReader<byte>(len_buffer.Slice(0, 2));
                if (!_reader.TryReadBigEndian(out _len))
                {
                    frame = frame.Slice(frame.End, frame.End);
                    return false;
                }
                // 认为超过2048就是错误的帧
                if (_len > 2048 || _len < 0)
                {
                    // 略过包头
                    frame = frame.Slice(len_pos, frame.End);
                    return false;
                }
                // A length field of 0x0005 leaves a 3-byte body, so the frame is 11 bytes: body at
                // 5 to 7, CRC at 8 and 9, tail at 10. Length fields of 0 to 2 give an empty body.
                _len -= 2;
                _len = _len < 0 ? (short)0 : _len;
                // collect more data
                if (len_buffer.Length < 7 + _len)
                    return false;
                // len          = 2
                // addr, cmd    = 1
                // bodys        = (bodys.len)
                // crc          = 2
                // tail         = 1
                // total        = len + addr + cmd + crc + tail = len + 6
                // Frame span is 8 plus the adjusted length, ending with the 6A byte; a different
                // last byte drops the whole buffer.
                var data = buffer.Slice(position.Value, 8L + _len);
                var _reader_tail = new SequenceReader<byte>(data.Slice(data.Length - 1, 1));
                if (!_reader_tail.TryRead(out var last) || last != tail)
                {
                    frame = frame.Slice(frame.End, frame.End);
                    return false;
                }
                frame = data;
            }
            // crc check
            var sp = new byte[_len];
            frame.Slice(5, _len).CopyTo(sp);
            // The CRC covers only the body, not the header, the length or the two bytes before the
            // body.
            var crc16 = CrcHelper.CRC16_Modbus(sp, (ushort)_len);
            // The CRC follows the body, low byte first; a frame whose body does not match it is dropped.
            if (crc16 != BinaryPrimitives.ReadUInt16LittleEndian(frame.Slice(5 + _len, 2).ToArray()))
            {
                frame = frame.Slice(frame.End, frame.End);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Awaits the flush before returning. Calls must not overlap, because the pipe's writer
        /// takes one caller at a time.
        /// </summary>
        public async Task FeedAsync(byte[] data)
        {
            var mem = _pipe.Writer.GetMemory(data.Length);
            data.CopyTo(mem);
            _pipe.Writer.Advance(data.Length);
            await _pipe.Writer.FlushAsync();
        }

        /// <summary>
        /// Runs on the background thread until a read reports the writer completed; that last read
        /// is still passed to the handlers once.
        /// </summary>
        private void ReadDataDelegate()
        {
            var reader = _pipe.Reader;
            ReadResult ret;
            do
            {
                var task_read = reader.ReadAsync().AsTask();
                task_read.Wait();
                ret = task_read.Result;
                var buffer = ret.Buffer;
                _cacheLen = (int)buffer.Length;
                // The watcher is stopped at the end of each pass, so it restarts every time and
                // the timing covers only handling, not waiting.
                if (!_watcher.IsRunning)
                    _watcher.Restart();
                // 加入单次判断时间
                var frame = buffer;
                var accepted = OnDataReceived?.Invoke(ref buffer, ref ret, out frame) ?? false;
                // Accepting consumes through the frame end, including any bytes before the frame.
                // Rejecting consumes up to the start of the range and marks through its end as
                // examined, so the next read waits for new bytes.
                if (accepted)
                {
                    // The whole frame is copied, also when it spans pipe segments.
                    var data = frame.ToArray();
                    // 解密数据
                    // Only the AA 55 frames' payload is coded; an A6 joystick frame is handed on as received.
                    if (data[0] == 0xaa)
                        CrcHelper.Decrypt(data, 6, (ushort)(data.Length - 1));
                    // 触发收到新数据事件
                    OnFrameReceived?.Invoke(data);
                    // 标记为已处理
                    reader.AdvanceTo(frame.End, frame.End);
                }
                else
                {
                    // 标记除了已消费的部分，其余作为有用的缓存
                    reader.AdvanceTo(frame.Start, frame.End);
                }
                _watcher.Stop();
                // Gives whole microseconds, truncated by long division: 25 ticks at 10 MHz give 2.
                _pulseDelayMicroseconds = _watcher.ElapsedTicks * 1_000_000L / Stopwatch.Frequency;
                _packageCounts++;
                // Keeps a running mean. The count is capped only after it is used, so from the
                // 501st read on each new sample weighs 1/501. Every read counts, whether accepted
                // or not.
                _avgPulseDelayMicroseconds += (_pulseDelayMicroseconds - _avgPulseDelayMicroseconds) / _packageCounts ;
                if (_packageCounts > 500)
                    _packageCounts = 500;
            } while (!ret.IsCompleted);
        }

        /// <summary>
        /// Completing the writer lets the read loop see IsCompleted and exit, and Join waits for
        /// it. So this must not be called from an OnFrameReceived handler, which runs on that
        /// thread. Repeat calls return without effect.
        /// </summary>
        public void Dispose()
        {
            // 防止多次尝试释放资源
            if (!_disposed)
            {
                lock (_disposeLock)
                {
                    if (_disposed)
                        return;
                    // complete pip reader thread
                    _pipe.Writer.Complete();
                    // dispose pipe read thread
                    _read.Join();
                    _disposed = true;
                }
            }
        }
    }
}
