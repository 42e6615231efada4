/*
 * Drives one serial-attached receiver: OpenDevice opens the port, starts a 10 ms timer that pulls
 * waiting bytes, and starts a two-second timer that keeps asking for firmware versions, the
 * channel and joystick presence until the answers arrive. Every incoming byte goes through two
 * framers side by side: one for frames starting 0xAA 0x55, which ReadBuffAnalysis checks, decrypts
 * and dispatches by command, and one for frames starting 0xA6, which carry the joystick firmware
 * version. Angle frames become comma-joined text raised through OnDeviceRead, while link, battery,
 * RSSI, channel and pairing replies update fields or raise the other events. Outgoing commands are
 * framed by SendMessage and written under the port lock. StartReadLoop provides a second reader, a
 * blocking read loop with backoff and a delayed close-and-reopen after read errors, which feeds
 * the same parser.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VelbeDor.Events;
using VelbeDor.Services;
using System.Buffers;

namespace VelbeDor.Models
{
    /// <summary>
    /// Several threads touch this state: the read timer's pool threads, the device-info timer and
    /// any read-loop task. Frame assembly, parsing and event raising run under _readParseLock.
    /// Writes and the open, close and status helpers take _serialPortLock.
    /// </summary>
    public class DeviceModel : ModelBase
    {
        /// <summary>
        /// The constructor subscribes DefaultDataReadHandler first, so ReadEvents keeps a history
        /// whatever other handlers do.
        /// </summary>
        public event DeviceReadEventHandler? OnDeviceRead;
        /// <summary>
        /// This event and the others are raised from ReadBuffAnalysis on the reading thread while
        /// _readParseLock is held. A slow handler therefore delays parsing of every later byte.
        /// </summary>
        public event PairingResultEventHandler? OnPairingResult;
        public event ChannelSwitchResultEventHandler? OnChannelSwitchResult;

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged. ReadBuffAnalysis
        /// writes several backing fields directly (status, battery, channel, firmware versions),
        /// and those writes raise no notification.
        /// </summary>
        public string DeviceIdentifier
        {
            get => _deviceIdentifier;
            set
            {
                _deviceIdentifier = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeviceIdentifier)));
            }
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeviceName)));
            }
        }

        public DeviceConnectStatus ConnectStatus
        {
            get => _connectStatus;
            set
            {
                _connectStatus = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConnectStatus)));
            }
        }

        public HandConnectStatus HandConnectStatus
        {
            get => _handConnectStatus;
            set
            {
                _handConnectStatus = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HandConnectStatus)));
            }
        }

        public int BatteryType
        {
            get => _batteryType;
            set
            {
                _batteryType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BatteryType)));
            }
        }

        public sbyte RssiValue
        {
            get => _rssiValue;
            set
            {
                _rssiValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RssiValue)));
            }
        }

        public string SerialNum
        {
            get => serialNum;
            set
            {
                serialNum = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SerialNum)));
            }
        }

        public string FirmwareVersion
        {
            get => firmwareVersion;
            set
            {
                firmwareVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FirmwareVersion)));
            }
        }

        public string FirmwareVersionGlove
        {
            get
            {
                // 如果未获取固件版本，固件版本为99.99.99
                if (string.IsNullOrEmpty(firmwareVersion_Glove)) return "99.99.99";
                else return firmwareVersion_Glove;
            }

            set
            {
                firmwareVersion_Glove = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FirmwareVersionGlove)));
            }
        }

        public string FirmwareVersionJoystick
        {
            get => firmwareVersion_Joystick;
            set
            {
                firmwareVersion_Joystick = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FirmwareVersionJoystick)));
            }
        }

        /// <summary>
        /// Changed only by the device-info timer in OpenDevice. It has no setter and raises no
        /// PropertyChanged.
        /// </summary>
        public bool IsJoystickConnected => _isJoystickConnected;

        public ReceiverType ReceiverType
        {
            get => _receiverType;
            set
            {
                _receiverType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReceiverType)));
            }
        }

        public string DongleSerialNum { get => dongleSerialNum; set { dongleSerialNum = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(DongleSerialNum))); } }

        public HandType HandType { get => _handType; set { _handType = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(HandType))); } }

        /// <summary>
        /// A GET_CHANNEL reply writes the backing field directly, so listeners see no change from
        /// that path.
        /// </summary>
        public short Channel { get => channel; set { channel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Channel))); } }
        
        public DateTime FirstScanTime { get; set; }
        public DateTime LastScanTime { get; set; }
        public DateTime LastReadTime { get; set; }
        /// <summary>
        /// Set true once OpenDevice has opened the port and false in Dispose. It is not updated
        /// when the port is later closed and reopened by the readers.
        /// </summary>
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Filled by DefaultDataReadHandler; CheckReadEventsLength trims it from 900 entries back
        /// to the newest 600.
        /// </summary>
        public readonly List<DeviceReadEventArgs> ReadEvents = new List<DeviceReadEventArgs>();

        private readonly ILogger<DeviceManager> _logger;
        private DeviceConnectStatus _connectStatus;
        private int _batteryType;
        private sbyte _rssiValue;
        private string serialNum;
        private string firmwareVersion;
        private string firmwareVersion_Glove;
        private string firmwareVersion_Joystick;
        private bool _isJoystickConnected;

        private string _deviceIdentifier = "";
        private string _deviceName = "";
        /// <summary>
        /// A joystick counts as present while angle frames flagged as controller frames arrived
        /// within this many seconds.
        /// </summary>
        private const double JoystickPresenceTimeoutSeconds = 5;

        private HandConnectStatus _handConnectStatus = HandConnectStatus.HandDisconnected;
        private DateTime _lastJoystickDataTime = DateTime.MinValue;
        private string dongleSerialNum = string.Empty;
        private ReceiverType _receiverType = ReceiverType.Unknown;
        private HandType _handType = HandType.Left;
        private short channel;
        /// <summary>
        /// Pc2Mcu_GetDeviceInfo_Joystick writes these bytes as they are, outside SendMessage's
        /// framing and checksum.
        /// </summary>
        private static readonly byte[] JoystickFirmwareVersionCommand = new byte[] { 0xA6, 0x01, 0x01, 0x01, 0x00, 0x00, 0x20, 0x6A };
        /// <summary>
        /// Stays null until OpenDevice runs, and the read paths return early while it is null.
        /// </summary>
        public SerialPort? serialPort;
        private System.Timers.Timer? readTimer;
        private readonly object _serialPortLock = new object();
        /// <summary>
        /// Size of the buffer that StartReadLoop rents from the shared ArrayPool for each blocking
        /// read.
        /// </summary>
        private const int SerialReadBufferSize = 4096;
        private const int SerialReadTimeoutMs = 200;
        private const int SerialOpenRetryDelayMs = 50;
        /// <summary>
        /// Retry delay after a failed open. It starts at SerialOpenRetryDelayMs and doubles up to
        /// this cap: 50, 100, 200, 400, 800, then 1000 ms.
        /// </summary>
        private const int SerialReadBackoffMaxMs = 1000;
        private const int SerialReadErrorLogIntervalMs = 2000;
        /// <summary>
        /// After a read error the loop waits this long before closing the port, then waits
        /// SerialReadRecoveryReopenDelayMs before trying to open it again.
        /// </summary>
        private const int SerialReadRecoveryCloseDelayMs = 1500;
        private const int SerialReadRecoveryReopenDelayMs = 500;
        /// <summary>
        /// Owned by StartReadLoop, which cancels and waits for any earlier loop before creating new
        /// ones. Dispose cancels, waits and clears them.
        /// </summary>
        private CancellationTokenSource? _readCts;
        private Task? _readTask;
        private DateTime _lastReadErrorLogTime = DateTime.MinValue;
        /// <summary>
        /// Counts failures since the last successful read, and only a successful read resets it.
        /// LogReadLoopExceptionThrottled uses it to log the first failure of a run at once.
        /// </summary>
        private int _consecutiveReadErrors;
        /// <summary>
        /// Two-phase recovery state: while the flag is set, the port is closed at the close
        /// deadline. The reopen deadline then holds off reopening.
        /// </summary>
        private bool _pendingSerialRecoveryClose;
        private DateTime _serialRecoveryCloseAtUtc = DateTime.MinValue;
        private DateTime _serialRecoveryReopenAtUtc = DateTime.MinValue;
        /// <summary>
        /// While true, reads, opens and sends are skipped. SendMessage still reports success.
        /// </summary>
        public bool isLock = false;
        /// <summary>
        /// Recomputed from every angle frame. The info timer uses it to request the joystick
        /// firmware and to judge joystick presence.
        /// </summary>
        public bool isController20 = false;

        /// <summary>
        /// Raised for PAIRING_MODE and PAIRING_MODE_1TO2 replies: true for result byte 0x0A, false
        /// for 0x0B. Other values raise nothing.
        /// </summary>
        public class PairingResultEventArgs : EventArgs
        {
            public bool IsSuccess { get; private set; }

            public PairingResultEventArgs(bool isSuccess)
            {
                IsSuccess = isSuccess;
            }
        }

        /// <summary>
        /// IsSuccess is true only for status 0x02; StatusCode carries the raw byte from data[1] of
        /// the SET_CHANNEL reply.
        /// </summary>
        public class ChannelSwitchResultEventArgs : EventArgs
        {
            public bool IsSuccess { get; private set; }
            public byte StatusCode { get; private set; }

            public ChannelSwitchResultEventArgs(bool isSuccess, byte statusCode)
            {
                IsSuccess = isSuccess;
                StatusCode = statusCode;
            }
        }

        public delegate void PairingResultEventHandler(object sender, PairingResultEventArgs e);
        public delegate void ChannelSwitchResultEventHandler(object sender, ChannelSwitchResultEventArgs e);

        /// <summary>
        /// Collects the bytes of the 0xAA 0x55 frame being assembled across calls, because a frame
        /// may be split over several reads.
        /// </summary>
        List<byte> one_buff = new List<byte>(600);
        private readonly object _readParseLock = new object();
        /// <summary>
        /// Int32.MaxValue means the length byte has not been seen yet, so the completion check in
        /// OnRead cannot fire before byte 5 of the frame arrives.
        /// </summary>
        int buff_len = Int32.MaxValue;
        private readonly List<byte> joystickFrameBuffer = new List<byte>(128);
        /// <summary>
        /// -1 means the two length bytes of the current 0xA6 frame are not complete, so no size
        /// check applies yet.
        /// </summary>
        private int joystickFrameDataLength = -1;
        private const int ReceiverSerialLength = 16;
        /// <summary>
        /// A LINK_STATUS payload longer than 17 bytes marks a one-to-two receiver: one status byte,
        /// then 16 bytes of hand serial, then the dongle serial.
        /// </summary>
        private const int ReceiverTypeThresholdLength = 17;
        private const int JoystickFrameMaxLength = 512;

        /// <summary>
        /// With profiling on, any OnRead call slower than this many milliseconds is written to
        /// TimingCsvLogger.
        /// </summary>
        private const double SlowOnReadThresholdMs = 5;
        /// <summary>
        /// True only while OnRead(byte[], int) runs. ReadDataInternal assigns frame IDs only then,
        /// so frames raised through ReadData get ID 0.
        /// </summary>
        private bool _isReading;
        private long _currentReadStartMs;
        private long _currentReadStartTick;
        /// <summary>
        /// Frame IDs started during the current OnRead call; the finally block marks each one's
        /// read end and then clears the list.
        /// </summary>
        private readonly List<long> _currentReadFrameIds = new List<long>(32);

        /// <summary>
        /// Set by Dispose. Once true, readers and senders stop, and read-loop exceptions end the
        /// loop instead of scheduling recovery.
        /// </summary>
        bool is_closing = false;
        DateTime checkTime = DateTime.Now;
        /// <summary>
        /// Position of the next byte within the 0xAA 0x55 frame, counted from 0 at the first header
        /// byte.
        /// </summary>
        int index = 0;
        /// <summary>
        /// Battery level from the previous report, for the hysteresis in ReadBuffAnalysis. A
        /// LINK_STATUS frame sets it back to 0.
        /// </summary>
        int last_battery = 0;
        /// <summary>
        /// Set by a LINK_STATUS reply with state 0x01; CheckReadTime clears it.
        /// </summary>
        public bool getLinkStatus = false;

        /// <summary>
        /// Only stores settings and subscribes the default handler. Nothing is opened until
        /// OpenDevice.
        /// </summary>
        public DeviceModel(string deviceIdentifier, ILogger<DeviceManager> logger)
        {
            _logger = logger;
            OnDeviceRead += DefaultDataReadHandler;
            _deviceName = string.Empty;
            _deviceIdentifier = deviceIdentifier;
            IsOpen = false;
            is_closing = false;
            stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Tears down in an order that matters: the stop command is sent first, then readers and
        /// timers are halted, the port is closed, the read task gets up to 500 ms to finish, and
        /// the port object is disposed last.
        /// </summary>
        public void Dispose()
        {
            // This must run before is_closing is set, because SendMessage returns without writing
            // once is_closing is true.
            Pc2Mcu_StopReceive();
            is_closing = true;
            IsOpen = false;
            readTimer?.Close();
            readTimer?.Dispose();
            _getDeviceInfoTimer?.Dispose();
            _readCts?.Cancel();
            TryCloseSerialPort(suppressErrors: true);
            try
            {
                // Closing the port first lets a blocking Read in the loop fail and exit.
                // Exceptions from that exit are swallowed here.
                _readTask?.Wait(millisecondsTimeout: 500);
            }
            catch (AggregateException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            _readTask = null;
            _readCts?.Dispose();
            _readCts = null;
            lock (_serialPortLock)
            {
                if (serialPort != null)
                {
                    try
                    {
                        serialPort.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reports false when there is no port or when reading IsOpen throws, so callers can use it
        /// during teardown without a try block.
        /// </summary>
        private bool IsSerialPortOpen()
        {
            lock (_serialPortLock)
            {
                if (serialPort == null) return false;

                try
                {
                    return serialPort.IsOpen;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Timer-driven reader that runs every 10 ms on a pool thread. It takes only the bytes
        /// already waiting, so it never blocks on the port, and passes them to the byte parser.
        /// </summary>
        void OnRead()
        {
            try
            {
                if (is_closing || isLock)
                    return;

                // A tick that fires while the last one still reads or parses returns at once and
                // leaves the bytes in the port for the next tick, so they are read and parsed in
                // the order they arrived and no pool thread waits here.
                if (!Monitor.TryEnter(_readParseLock))
                    return;
                try
                {
                    if (serialPort == null)
                        return;

                    // A closed port is reopened here on the next tick, and the hand status drops
                    // to disconnected until link frames raise it again.
                    if (!serialPort.IsOpen)
                    {
                        _handConnectStatus = HandConnectStatus.HandDisconnected;
                        serialPort.Open();
                    }

                    // Only the bytes counted at this moment are read. Bytes arriving later wait
                    // for the next tick.
                    int len = serialPort.BytesToRead;
                    if (len <= 0)
                        return;

                    byte[] buffer = new byte[len];
                    serialPort.Read(buffer, 0, len);
                    // The callee takes _readParseLock again. Monitor is reentrant for the owning
                    // thread, so this nested lock succeeds.
                    OnRead(buffer, len);
                }
                finally
                {
                    Monitor.Exit(_readParseLock);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }

        }

        /// <summary>
        /// Opens the port if needed and reports whether it is open. It returns false without trying
        /// while there is no port, or while closing or locked. Failures go to the throttled logger
        /// under stage "open".
        /// </summary>
        private bool TryOpenSerialPort()
        {
            lock (_serialPortLock)
            {
                if (serialPort == null || is_closing || isLock)
                    return false;

                try
                {
                    if (!serialPort.IsOpen)
                    {
                        serialPort.Open();
                    }

                    return serialPort.IsOpen;
                }
                catch (Exception ex)
                {
                    LogReadLoopExceptionThrottled(ex, "open");
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes an open port under the port lock. suppressErrors is used during teardown and
        /// recovery, where a failing Close is expected and not worth logging.
        /// </summary>
        private void TryCloseSerialPort(bool suppressErrors = false)
        {
            lock (_serialPortLock)
            {
                if (serialPort == null)
                    return;

                try
                {
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                }
                catch (Exception ex)
                {
                    if (!suppressErrors)
                    {
                        _logger.LogError(
                            ex,
                            "Close serial port failed. DeviceIdentifier={DeviceIdentifier}",
                            _deviceIdentifier);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the first error of a run at once, then at most once per 2000 ms. For example,
        /// failures at 0, 500, 1000 and 2100 ms are logged at 0 and 2100 ms only. The counter keeps
        /// growing between logs.
        /// </summary>
        private void LogReadLoopExceptionThrottled(Exception ex, string stage)
        {
            _consecutiveReadErrors++;
            var now = DateTime.UtcNow;
            if (_consecutiveReadErrors == 1 ||
                (now - _lastReadErrorLogTime).TotalMilliseconds >= SerialReadErrorLogIntervalMs)
            {
                _lastReadErrorLogTime = now;
                _logger.LogError(
                    ex,
                    "Serial {Stage} failed. DeviceIdentifier={DeviceIdentifier}, ConsecutiveErrors={ConsecutiveErrors}, PortOpen={PortOpen}, IsClosing={IsClosing}, IsLock={IsLock}",
                    stage,
                    _deviceIdentifier,
                    _consecutiveReadErrors,
                    IsSerialPortOpen(),
                    is_closing,
                    isLock);
            }
        }

        /// <summary>
        /// Starts recovery: the port is closed 1500 ms from now, and any reopen deadline from an
        /// earlier recovery is cleared.
        /// </summary>
        private void ScheduleSerialRecovery()
        {
            var now = DateTime.UtcNow;
            _pendingSerialRecoveryClose = true;
            _serialRecoveryCloseAtUtc = now.AddMilliseconds(SerialReadRecoveryCloseDelayMs);
            _serialRecoveryReopenAtUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Called after each successful read, so a recovery that was scheduled but not applied yet
        /// is dropped.
        /// </summary>
        private void ResetSerialRecoveryState()
        {
            _pendingSerialRecoveryClose = false;
            _serialRecoveryCloseAtUtc = DateTime.MinValue;
            _serialRecoveryReopenAtUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Returns how long the read loop must still sleep, first for the pending close and then
        /// for the reopen hold-off; 0 means proceed. Ceiling and Max(1) keep a fraction such as 0.3
        /// ms from rounding to 0 and spinning.
        /// </summary>
        private int GetSerialRecoveryDelayMs()
        {
            var now = DateTime.UtcNow;
            if (_pendingSerialRecoveryClose && now < _serialRecoveryCloseAtUtc)
            {
                return Math.Max(1, (int)Math.Ceiling((_serialRecoveryCloseAtUtc - now).TotalMilliseconds));
            }

            if (_serialRecoveryReopenAtUtc != DateTime.MinValue && now < _serialRecoveryReopenAtUtc)
            {
                return Math.Max(1, (int)Math.Ceiling((_serialRecoveryReopenAtUtc - now).TotalMilliseconds));
            }

            return 0;
        }

        /// <summary>
        /// Performs the scheduled close once its deadline has passed, then sets the reopen deadline
        /// 500 ms ahead. For example, a read failure at t=0 closes the port at about 1500 ms, and
        /// TryOpenSerialPort runs at about 2000 ms.
        /// </summary>
        private bool TryApplyPendingSerialRecoveryClose()
        {
            if (!_pendingSerialRecoveryClose || DateTime.UtcNow < _serialRecoveryCloseAtUtc)
            {
                return false;
            }

            TryCloseSerialPort(suppressErrors: true);
            _pendingSerialRecoveryClose = false;
            _serialRecoveryCloseAtUtc = DateTime.MinValue;
            _serialRecoveryReopenAtUtc = DateTime.UtcNow.AddMilliseconds(SerialReadRecoveryReopenDelayMs);
            return true;
        }

        /// <summary>
        /// Byte parser shared by both readers. It feeds each byte to the joystick framer and to the
        /// 0xAA 0x55 state machine, and hands each complete frame to ReadBuffAnalysis. With
        /// profiling on, it records timing for every angle frame produced during the call.
        /// </summary>
        void OnRead(byte[] readBuffer, int bytesRead)
        {
            long totalStartTick = Stopwatch.GetTimestamp();
            bool profilingEnabled = FrameTimingCsvLogger.IsLoggingEnabled;

            if (profilingEnabled)
            {
                _currentReadStartTick = totalStartTick;
                _currentReadStartMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                _currentReadFrameIds.Clear();
            }

            _isReading = true;
            int packetCount = 0;
            try
            {
                if (is_closing || isLock)
                    return;

                // The open check comes before the length check, so even an empty call can reopen a
                // closed port.
                if (!IsSerialPortOpen())
                {
                    _handConnectStatus = HandConnectStatus.HandDisconnected;
                    if (!TryOpenSerialPort())
                        return;
                }

                if (bytesRead <= 0)
                    return;

                lock (_readParseLock)
                {
                    for (int i = 0; i < bytesRead; i++)
                    {
                        byte read = readBuffer[i];
                        // Every byte reaches the joystick framer, including bytes that also belong
                        // to a 0xAA 0x55 frame, so each framer finds its own frames in the shared
                        // stream.
                        ProcessJoystickFrameByte(read);

                        // Bytes are dropped until 0xAA starts a frame. If 0x55 does not follow,
                        // the partial frame is discarded.
                        if (index == 0 && read != 0xaa)
                            continue;

                        if (index == 1 && read != 0x55)
                        {
                            one_buff.Clear();
                            index = 0;
                            continue;
                        }

                        one_buff.Add(read);
                        // Byte 5 is the payload length, and the frame is the header byte pair,
                        // address, command, data type, length, payload and a trailing checksum.
                        if (index == 5)
                        {
                            buff_len = read;
                        }

                        // With a length byte of 3, the frame completes at index 9, giving 10
                        // bytes, which is 3 + 7 and matches the size ReadBuffAnalysis expects.
                        if (index >= buff_len + 6 && buff_len != Int32.MaxValue)
                        {
                            index = 0;
                            buff_len = Int32.MaxValue;

                            byte[] read_buff = one_buff.ToArray();
                            one_buff.Clear();

                            packetCount++;
                            ReadBuffAnalysis(read_buff);
                        }
                        else
                        {
                            index++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
            finally
            {
                // The end time is stamped on every frame ID collected while this call parsed, then
                // the list is emptied for the next call.
                if (profilingEnabled)
                {
                    long readEndTick = Stopwatch.GetTimestamp();
                    long readEndMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                    if (_currentReadFrameIds.Count > 0)
                    {
                        foreach (var frameId in _currentReadFrameIds)
                        {
                            FrameTimingCsvLogger.MarkOnReadEnd(frameId, readEndMs, readEndTick);
                        }
                    }
                    
                    _currentReadFrameIds.Clear();
                }

                _isReading = false;

                if (profilingEnabled)
                {
                    double totalElapsedMs = (Stopwatch.GetTimestamp() - totalStartTick) * 1000.0 / Stopwatch.Frequency;
                    // Elapsed ticks become milliseconds through Stopwatch.Frequency. For example,
                    // 50,000 ticks at 10,000,000 per second is 5 ms, which does not exceed the
                    // threshold and is not logged.
                    if (totalElapsedMs > SlowOnReadThresholdMs)
                    {
                        string kv = $"DeviceIdentifier={_deviceIdentifier};BytesToRead={bytesRead};Packets={packetCount};IsClosing={is_closing};IsLock={isLock}";
                        TimingCsvLogger.Log("OnRead.Total", totalElapsedMs, kv);
                    }
                }
            }
        }

        /// <summary>
        /// Assembles frames that start with 0xA6. Bytes 1 and 2 give a big-endian length L, and a
        /// frame is accepted only when its size reaches exactly L + 6 bytes and that last byte is
        /// 0x6A.
        /// </summary>
        private void ProcessJoystickFrameByte(byte value)
        {
            if (joystickFrameBuffer.Count == 0)
            {
                if (value != 0xA6)
                    return;

                joystickFrameBuffer.Add(value);
                return;
            }

            joystickFrameBuffer.Add(value);
            if (joystickFrameBuffer.Count == 3)
            {
                // For example, bytes 0x00 0x04 give L = 4, so a 10-byte frame is expected. Any
                // value above 512 drops the partial frame and the search restarts at the next
                // 0xA6.
                joystickFrameDataLength = (joystickFrameBuffer[1] << 8) | joystickFrameBuffer[2];
                if (joystickFrameDataLength < 0 || joystickFrameDataLength > JoystickFrameMaxLength)
                {
                    joystickFrameBuffer.Clear();
                    joystickFrameDataLength = -1;
                }
                return;
            }

            // The frame grew past L + 6 bytes without ending on 0x6A at exactly that size, so it
            // is abandoned.
            if (joystickFrameDataLength >= 0 && joystickFrameBuffer.Count > joystickFrameDataLength + 6)
            {
                joystickFrameBuffer.Clear();
                joystickFrameDataLength = -1;
                return;
            }

            if (value == 0x6A && joystickFrameDataLength >= 0 && joystickFrameBuffer.Count >= joystickFrameDataLength + 6)
            {
                byte[] frame = joystickFrameBuffer.ToArray();
                joystickFrameBuffer.Clear();
                joystickFrameDataLength = -1;
                HandleJoystickFrame(frame);
            }
        }

        /// <summary>
        /// Frames shorter than 10 bytes, which means L below 4, are ignored, as are frames whose
        /// byte 3 is not 0x01 or whose byte 5 is zero.
        /// </summary>
        private void HandleJoystickFrame(byte[] frame)
        {
            if (frame.Length < 10)
                return;

            byte cmd = frame[3];
            byte result = frame[5];

            if (cmd != 0x01 || result == 0x00)
                return;

            // Bytes 6 through 9 become a dotted four-part version, and setting the flag stops the
            // info timer from asking again.
            FirmwareVersionJoystick = $"{frame[6]}.{frame[7]}.{frame[8]}.{frame[9]}";
            IsGetJoystickInfo = true;
        }

        /// <summary>
        /// Once more than 5 s pass since checkTime, the time is restarted if the hand is
        /// calibrating or working. Otherwise getLinkStatus is cleared. checkTime moves only in the
        /// first case.
        /// </summary>
        void CheckReadTime()
        {
            // 设备5s没有读取到数据使设备连通状态改为异常
            if (checkTime.AddSeconds(5) < DateTime.Now)
            {
                if (_handConnectStatus == HandConnectStatus.PendingCalibration ||
                    _handConnectStatus == HandConnectStatus.NormalWorking)
                {
                    checkTime = DateTime.Now;//重置时间
                }
                else
                {
                    if (getLinkStatus)
                    {
                        getLinkStatus = false;
                    }
                }
            }
        }
        /// <summary>
        /// Validates one assembled frame (minimum size, declared length, checksum, header),
        /// decrypts its payload and dispatches on the command byte. Several command blocks are
        /// independent ifs, and each one can return early.
        /// </summary>
        void ReadBuffAnalysis(byte[] read_buff)
        {
            if (read_buff == null || read_buff.Length < 7)
                return;

            StringBuilder angleText = new StringBuilder();
            Mcu2PcProto mcu2PcProto = new Mcu2PcProto();

            // The declared length byte plus 7 framing bytes. A shorter buffer is ignored.
            int expectedLength = read_buff[5] + 7;
            if (read_buff.Length < expectedLength)
                return;

            mcu2PcProto.crc = read_buff[read_buff.Length - 1];
            // The last byte must equal Pc2McuProto.check_num over the whole frame, or the frame is
            // dropped silently.
            if (mcu2PcProto.crc != Pc2McuProto.check_num(read_buff, read_buff.Length))
                return;
            if (read_buff[0] != 0xaa) { Console.WriteLine("DeviceID 1 is Error!!"); return; }
            if (read_buff[1] != 0x55) { Console.WriteLine("DeviceID 2 is Error!!"); return; }
            mcu2PcProto.Address = read_buff[2];
            mcu2PcProto.CommandType = read_buff[3];
            mcu2PcProto.DataType = read_buff[4];
            mcu2PcProto.DataLength = read_buff[5];
            byte[] data = new byte[mcu2PcProto.DataLength];
            Array.Copy(read_buff, 6, data, 0, data.Length);
            // The payload is decoded in place. Every branch below reads the decoded bytes.
            decrypt(data, (short)data.Length);

            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.GET_DEVICE_INFO)//接收固件版本
            {
                if (mcu2PcProto.DataType == 0x01)
                {
                    // data[0] holds the requested info type and is skipped, and the rest is the
                    // ASCII version. Writing the field directly raises no PropertyChanged.
                    firmwareVersion = Encoding.ASCII.GetString(data, 1, data.Length - 1);

                    IsGetDongleInfo = true;
                }

                if (mcu2PcProto.DataType == 0x02)
                {
                    firmwareVersion_Glove = Encoding.ASCII.GetString(data, 1, data.Length - 1);

                    IsGetGloveInfo = true;
                }

            }


            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.GET_CHANNEL)//获取信道
            {
                if (data != null && data.Length > 0)
                {
                    IsGetChannel = true;
                    // Setting IsGetChannel stops the info timer from polling the channel until a
                    // SET_CHANNEL or pairing action clears it.
                    channel = data[0];
                    }
            }

            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.SET_CHANNEL)//设置信道
            {
                if (data != null && data.Length > 1 && OnChannelSwitchResult != null)
                {
                    byte rfStatus = data[1];
                    // A SET_CHANNEL reply needs at least two payload bytes before it raises the
                    // event. The channel is then re-read either way, so Channel reflects the
                    // device.
                    OnChannelSwitchResult.Invoke(this, new ChannelSwitchResultEventArgs(rfStatus == 0x02, rfStatus));
                }

                // 设置后重新获取
                Pc2Mcu_GetChannel();
            }

            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.LINK_STATUS)//获取链接状态
            {
                // Clearing these flags makes the info timer request every version and the channel
                // again after each link report.
                IsGetDongleInfo = false;
                IsGetGloveInfo = false;
                IsGetChannel = false;
                IsGetJoystickInfo = false;

                var connectState = data[0];
                switch (connectState)
                {
                    case 0x00://没有链接
                        _handConnectStatus = HandConnectStatus.HandDisconnected;
                        packet_loss = 0;
                        break;
                    case 0x01://正常链接走起！
                        getLinkStatus = true;
                        _handConnectStatus = HandConnectStatus.HandConnected;
                        // The status passes through HandConnected and lands on DataConnecting.
                        // Angle frames later move it to PendingCalibration.
                        Pc2Mcu_StartReceive(mcu2PcProto.Address);

                        //防止dongle和手套，没有获取到数据
                        _handConnectStatus = HandConnectStatus.DataConnecting;
                        break;
                }

                // The serial checks that follow read the serial number parsed from this same
                // payload.
                UpdateReceiverInfoFromLinkStatus(data);

                // An empty serial, or one containing neither "UD" nor "AC", leaves the status at
                // SerialNumError and skips naming.
                if (string.IsNullOrEmpty(SerialNum))
                {
                    _handConnectStatus = HandConnectStatus.SerialNumError;
                    return;
                }

                if (!SerialNum.Contains("UD") && !SerialNum.Contains("AC"))
                {
                    _handConnectStatus = HandConnectStatus.SerialNumError;
                    return;
                }
                // The name is "UDST" plus the last seven serial characters; for a serial ending in
                // "000012L" it becomes "UDST000012L" and the hand is Left. Any other final
                // character means Right.
                var serial = serialNum.Substring(serialNum.Length - 7, 7);
                DeviceName = "UDST" + serial;

                if (DeviceName.Last() == 'L')
                {
                    _handType = HandType.Left;
                }
                else
                {
                    _handType = HandType.Right;
                }
                // Resetting to 0 makes the next battery report use the raised thresholds, because
                // any level is then above the previous one.
                last_battery = 0;
            }

            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.PAIRING_MODE)//配对功能
            {
                IsGetChannel = false;
                byte pairingResult = data[0];

                // The channel is re-read after a pairing reply whatever the result byte was.
                if (pairingResult == 0x0A && OnPairingResult != null)
                {
                    //Dongle配对成功
                    OnPairingResult.Invoke(this, new PairingResultEventArgs(true));
                }
                else if (pairingResult == 0x0B && OnPairingResult != null)
                {
                    //Dongle配对失败
                    OnPairingResult.Invoke(this, new PairingResultEventArgs(false));
                }

                // 配对操作后主动复查当前信道
                Pc2Mcu_GetChannel();
            }

            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.PAIRING_MODE_1TO2)//1转2配对指令
            {
                IsGetChannel = false;
                // Unlike the single pairing branch, an empty payload here returns without raising
                // anything.
                if (data == null || data.Length == 0)
                    return;

                byte pairingResult = data[0];

                if (pairingResult == 0x0A && OnPairingResult != null)
                {
                    //Dongle配对成功
                    OnPairingResult.Invoke(this, new PairingResultEventArgs(true));
                }
                else if (pairingResult == 0x0B && OnPairingResult != null)
                {
                    //Dongle配对失败
                    OnPairingResult.Invoke(this, new PairingResultEventArgs(false));
                }
            }

            if (mcu2PcProto.CommandType == Pc2McuProto.CommandType.BATTERY_VOLTAGE_DATA)//获取设备电量，与信号
            {
                // The first two payload bytes become the raw battery reading. The conversion swaps
                // only those two bytes in data, so data[2] and data[3], used for RSSI, are
                // untouched.
                Int16[] batteryReading = new Int16[1];
                ConvertByte2Int16Aarry(data, 0, 1, out batteryReading);

                const byte VALID_RSSI = 0xD4;           // 有效压力值固定为 -44
                const sbyte DEFAULT_RSSI = -50;         // 无配对模式默认值
                const sbyte DEFAULT_RSSI_POOR = -100;   // 无配对模式默认且含较差频段时的RSSI
                const byte PAIRING_GOOD_FHSS = 0x0F;    // 配对模式 & 16个信道都良好
                const byte POOR_FHSS = 0xF0;            // 含较差频段(频段中有3个及以下良好、有差频段或无线链路异常)
                const byte MODE_PAIRING = 0x01;         // 链路模式为配对模式

                // The RSSI byte and channel byte are read only when the payload has at least 4
                // bytes. Otherwise the previous RssiValue stays.
                if (data.Length >= 4)
                {
                    byte rssiByte = data[2];
                    byte channelByte = data[3];
                    byte linkMode = (byte)(channelByte & 0x0F);   // 低4位为链路指示
                    byte fhssQuality = (byte)(channelByte & 0xF0); // 高4位为频道质量
                    RssiValue = (sbyte)rssiByte;

                    // 取反，正数不需要
                    if (fhssQuality != 0)
                    {
                        // Only the high nibble survives the mask, so inverting it always yields a
                        // nonzero byte ending in 0xF. For example, 0xF0 becomes 0x0F and 0x30
                        // becomes 0xCF.
                        fhssQuality = (byte)~fhssQuality;
                    }

                    // 配对模式 & 16信道均良好 & 数据为固定值 -> 取实际值
                    if (linkMode == MODE_PAIRING && rssiByte == VALID_RSSI
                        && fhssQuality == PAIRING_GOOD_FHSS)
                    {
                        // Only link mode 1, RSSI byte 0xD4 and a channel byte with high nibble 0xF
                        // all together reach this branch, for example channel byte 0xF1.
                        // (sbyte)0xD4 is -44, so RssiValue becomes 44.
                        RssiValue = (sbyte)-(sbyte)rssiByte;
                    }
                    else
                    {
                        // 默认RSSI值：含较差频段(fhssQuality != 0)则为-100，否则为-50（保存其绝对值）
                        // RssiValue keeps the magnitude (44 for -44 dBm): the views print it as
                        // "-{RssiValue}dBm" and grade it with < 45 and < 60.
                        RssiValue = (sbyte)-(fhssQuality != 0 ? DEFAULT_RSSI_POOR : DEFAULT_RSSI);
                    }
                }

                //电量
                int battery_level = 0;

                //先确定一次性电量，判断需要的温度补偿
                if (batteryReading[0] <= 2180) battery_level = 1; //低电量
                else if (batteryReading[0] <= 2290) battery_level = 2; //电量一格
                else if (batteryReading[0] <= 2350) battery_level = 3; //电量两格
                else if (batteryReading[0] <= 2500) battery_level = 4; //电量三格
                else battery_level = 5;     //满电量

                //根据最近一次变化，进行补偿
                if (battery_level > last_battery)//大于最近一次的电量时
                {
                    // Rising needs higher thresholds than falling. A reading of 2200 first rates
                    // level 2; with a previous level of 1, 2 is higher, so this table applies and
                    // 2200 ≤ 2220 gives 1. Only a reading above 2220 reaches level 2.
                    if (batteryReading[0] <= 2220) battery_level = 1; //低电量
                    else if (batteryReading[0] <= 2330) battery_level = 2; //一格
                    else if (batteryReading[0] <= 2390) battery_level = 3; //两格
                    else if (batteryReading[0] <= 2540) battery_level = 4; //三格
                    else battery_level = 5;     //满电量
                }

                last_battery = battery_level;
                //设置回传值
                _batteryType = battery_level;
            }
            //获取陀螺仪姿态数据
            if (mcu2PcProto.CommandType == 0x01)//获取方向数据
            {
                // The stopwatch runs from one angle frame to the next, and a gap over 30 ms counts
                // as one lost packet. The first frame sees 0 ms because the stopwatch has not been
                // started yet.
                stopwatch.Stop();
                if (stopwatch.ElapsedMilliseconds > 30)
                {
                    packet_loss++;
                }
                // Angle data before a serial number is known stops the stream and returns, without
                // updating LastReadTime.
                if (string.IsNullOrEmpty(serialNum))
                {
                    Pc2Mcu_StopReceive();
                    return;
                }
                if (mcu2PcProto.DataLength > 0)
                {
                    // Raises only statuses ordered below PendingCalibration in the enum, so later
                    // statuses such as NormalWorking are kept.
                    if (_handConnectStatus < HandConnectStatus.PendingCalibration)
                        _handConnectStatus = HandConnectStatus.PendingCalibration;
                    // The payload is read as DataLength / 2 values, and an odd trailing byte is
                    // ignored. For example, 30 bytes give 15 values.
                    ConvertByte2Int16Aarry(data, 0, mcu2PcProto.DataLength / 2, out mcu2PcProto.AngleDatas);
                    for (int i = 0; i < mcu2PcProto.AngleDatas.Length; i++)
                    {
                        angleText.Append(mcu2PcProto.AngleDatas[i]);
                        if (i != mcu2PcProto.AngleDatas.Length - 1)
                            angleText.Append(',');
                    }

                    // The flag needs at least 15 values. The 15th value must be 128 or more; 127
                    // gives false.
                    isController20 = mcu2PcProto.AngleDatas.Length > 14 ? (mcu2PcProto.AngleDatas[14] >= 128) : false;
                    if (isController20)
                        _lastJoystickDataTime = DateTime.Now;
                    count++;
                    // last_time starts at DateTime.MinValue, so the first frame sets Transfer_freq
                    // to 1. After that it holds the number of frames counted in each window of
                    // just over a second, including the frame that closes the window.
                    if (DateTime.Now - last_time > TimeSpan.FromSeconds(1))
                    {
                        Transfer_freq = count;
                        count = 0;
                        last_time = DateTime.Now;
                        packet_loss = 0;
                    }
                    // A new stopwatch starts here, just before the event is raised, so handler
                    // time counts toward the next gap.
                    stopwatch = Stopwatch.StartNew();
                    ReadDataInternal(angleText.ToString(), DateTime.Now, _handType);
                }
            }
            LastReadTime = DateTime.Now;
        }

        /// <summary>
        /// Angle frames since the last one-second window closed, published as Transfer_freq.
        /// </summary>
        int count;
        public int Transfer_freq;
        DateTime last_time;
        Stopwatch stopwatch = new Stopwatch();
        int packet_loss = 0;
        /// <summary>
        /// Created in OpenDevice and disposed in Dispose.
        /// </summary>
        private System.Threading.Timer? _getDeviceInfoTimer = null;
        /// <summary>
        /// Each flag is set when its reply is parsed. The info timer keeps re-sending a request
        /// while its flag is false, and a LINK_STATUS frame clears all four.
        /// </summary>
        bool IsGetGloveInfo = false; //获取手套固件版本号
        bool IsGetDongleInfo = false; //获取Dongle固件版本号
        bool IsGetChannel = false;  //获取信道号
        bool IsGetJoystickInfo = false;    //获取摇杆/按压手套固件版本号

        /// <summary>
        /// 数据解密
        /// </summary>
        void decrypt(byte[] arr, short len)
        {
            // Each byte is XORed with 1 and then with 128, which flips bits 0 and 7 (0x81 in
            // total). For example, 0x80 becomes 0x01, and applying the loop again restores the
            // input.
            for (int i = 0; i < len; i++)
            {
                arr[i] ^= 1;
                arr[i] ^= 128;
            }
        }

        /// <summary>
        /// Reverses each byte pair in place before BitConverter reads it, so on a little-endian
        /// machine the pairs are read big-endian. For example, bytes 0x08 0x98 give 0x0898, which
        /// is 2200. The caller's buffer is left with the swapped bytes.
        /// </summary>
        public void ConvertByte2Int16Aarry(byte[] buff, int byte_index, int int_length, out Int16[] data)
        {
            data = new Int16[int_length];
            for (int int_index = 0; int_index < int_length; int_index++)
            {
                Array.Reverse(buff, byte_index, 2);
                data[int_index] = BitConverter.ToInt16(buff, byte_index);
                byte_index += 2;
            }
        }

        /// <summary>
        /// Reads at most length ASCII bytes from startIndex, clipped to the array end, cuts at the
        /// first NUL and trims. For example, start 17 and length 20 on a 33-byte array read only 16
        /// bytes. Bad arguments give an empty string.
        /// </summary>
        private static string DecodeAsciiField(byte[] data, int startIndex, int length)
        {
            if (data == null || startIndex < 0 || startIndex >= data.Length || length <= 0)
                return string.Empty;

            int safeLength = Math.Min(length, data.Length - startIndex);
            var value = Encoding.ASCII.GetString(data, startIndex, safeLength);
            var terminatorIndex = value.IndexOf('\0');
            if (terminatorIndex >= 0)
            {
                value = value.Substring(0, terminatorIndex);
            }

            return value.Trim();
        }

        /// <summary>
        /// Fills ReceiverType and both serials from a decoded LINK_STATUS payload. A length of 1 or
        /// less gives Unknown and empty serials. A length of 17 gives OneToOne with the hand serial
        /// in bytes 1–16. A length of 33 gives OneToTwo, with the dongle serial in bytes 17–32.
        /// </summary>
        private void UpdateReceiverInfoFromLinkStatus(byte[] decryptData)
        {
            if (decryptData == null || decryptData.Length <= 1)
            {
                ReceiverType = ReceiverType.Unknown;
                SerialNum = string.Empty;
                DongleSerialNum = string.Empty;
                return;
            }

            ReceiverType = decryptData.Length > ReceiverTypeThresholdLength
                ? ReceiverType.OneToTwo
                : ReceiverType.OneToOne;

            int serialLength = Math.Min(ReceiverSerialLength, decryptData.Length - 1);
            var handSerial = Encoding.ASCII.GetString(decryptData, 1, serialLength);
            var terminatorIndex = handSerial.IndexOf('\0');
            SerialNum = (terminatorIndex >= 0 ? handSerial.Substring(0, terminatorIndex) : handSerial).Trim();

            DongleSerialNum = ReceiverType == ReceiverType.OneToTwo && decryptData.Length > ReceiverTypeThresholdLength
                ? DecodeAsciiField(decryptData, ReceiverTypeThresholdLength, decryptData.Length - 1 - ReceiverSerialLength)
                : string.Empty;
        }

        /// <summary>
        /// Must run before any reading or sending, since it creates the port. Open throws if the
        /// port cannot be opened, and then no timers are started.
        /// </summary>
        public void OpenDevice()
        {
            serialPort = new SerialPort(_deviceIdentifier)
            {
                BaudRate = 115200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                NewLine = "\r\n",
                DtrEnable = true,
                ReadTimeout = 5000,
                ReadBufferSize = 65536
            };

            serialPort.Open();
            ConnectStatus = DeviceConnectStatus.AdapterConnected;
            IsOpen = true;

            // Elapsed handlers run on pool threads and may overlap, and OnRead's TryEnter turns
            // overlapping ticks into no-ops.
            readTimer = new System.Timers.Timer(10);
            readTimer.Elapsed += (object _, ElapsedEventArgs _) => OnRead();
            readTimer.Start();

            // Runs every 2000 ms, starting 2000 ms after opening, and skips while closing, locked
            // or disconnected. The 20 ms pauses space the requests out.
            _getDeviceInfoTimer = new System.Threading.Timer(
                _ =>
                {
                    if (is_closing || isLock || !IsSerialPortOpen())
                        return;

                    if (!IsGetDongleInfo)
                    {
                        //获取Dongle信息
                        Pc2Mcu_GetDeviceInfo_Dongle();
                        System.Threading.Thread.Sleep(20);
                    }
                    if (!IsGetGloveInfo)
                    {
                        //获取手套信息
                        Pc2Mcu_GetDeviceInfo_Glove();
                        System.Threading.Thread.Sleep(20);
                    }

                    if (isController20 && !IsGetJoystickInfo)
                    {
                        Pc2Mcu_GetDeviceInfo_Joystick();
                        System.Threading.Thread.Sleep(20);
                    }

                    if (!IsGetChannel)
                    {
                        Pc2Mcu_GetChannel();
                    }

                    // The joystick is present while the latest angle frame was flagged, or while
                    // flagged data arrived within the last 5 s. On losing it, the version is
                    // cleared and the flag reset so it is asked for again on return.
                    bool joystickConnected = isController20 || (DateTime.Now - _lastJoystickDataTime).TotalSeconds < JoystickPresenceTimeoutSeconds;
                    if (_isJoystickConnected != joystickConnected)
                    {
                        _isJoystickConnected = joystickConnected;
                        if (!joystickConnected)
                        {
                            FirmwareVersionJoystick = string.Empty;
                            IsGetJoystickInfo = false;
                        }
                    }
                },
                null,
                SerialReadErrorLogIntervalMs,
                SerialReadErrorLogIntervalMs);
        }


        /// <summary>
        /// 开始接收数据
        /// </summary>
        public ErrorCode Pc2Mcu_StartReceive(byte address)
        {
            // Always addressed to 0x01 with command 0x01, the same command value ReadBuffAnalysis
            // treats as angle data. The address argument is not used in the frame.
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//start or stop
            _tempData.Add((byte)0x41);//A
            _tempData.Add((byte)0x43);//C

            return SendMessage(0x01, 0x01, _tempData.ToArray());
        }

        //停止接收数据
        public ErrorCode Pc2Mcu_StopReceive(byte address = 1)
        {
            // The default address of 1 lets Dispose call this with no arguments.
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);

            return SendMessage(address, Pc2McuProto.CommandType.STOP_SEND_DATA_COMMAND, _tempData.ToArray());
        }

        //读取设备ID
        public ErrorCode Pc2Mcu_GetSerialNum(byte address)
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//start or stop

            return SendMessage(address, Pc2McuProto.CommandType.DEVICE_SERIAL_NUM, _tempData.ToArray());
        }

        //读取信道号
        public ErrorCode Pc2Mcu_GetChannel()
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//start or stop

            return SendMessage(0x01, Pc2McuProto.CommandType.GET_CHANNEL, _tempData.ToArray());
        }

        /// <summary>
        /// 配置信道号
        /// </summary>
        public ErrorCode Pc2Mcu_SetChannel(short channel)
        {
            // Clearing the flag makes the info timer read the channel back after the change. The
            // cast keeps only the low 8 bits, so 300 is sent as 44.
            IsGetChannel = false;
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)channel);//信道号
            return SendMessage(0x01, Pc2McuProto.CommandType.SET_CHANNEL, _tempData.ToArray());
        }

        //获取连接状态
        public ErrorCode Pc2Mcu_GetLinkStatus(byte address)
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//start or stop

            return SendMessage(address, Pc2McuProto.CommandType.LINK_STATUS, _tempData.ToArray());
        }

        //手套振动控制
        //time,1-2s
        //stren,128-255
        public ErrorCode Pc2Mcu_SendVibration(byte address, byte address1, byte time, byte stren)
        {
            // Four-byte payload: the second address, a zero byte, then time and strength in that
            // order.
            List<byte> _tempData = new List<byte>();
            _tempData.Add(address1);
            _tempData.Add((byte)0);
            _tempData.Add(time);
            _tempData.Add(stren);

            return SendMessage(address, Pc2McuProto.CommandType.SHAKE_CONTROLLER_COMMAND, _tempData.ToArray());
        }

        /// <summary>
        /// 振动（2.4G）
        /// </summary>
        public ErrorCode Pc2Mcu_SendVibration_V2(byte address, byte address1, short rate, short stren, short time)
        {
            // Eight-byte payload: 0x02, a zero byte, then strength, rate and time as two bytes
            // each in the machine's byte order. The field order differs from the parameter order.
            List<byte> _tempData = new List<byte>();
            _tempData.Add(0x02);
            _tempData.Add((byte)0);
            _tempData.AddRange(BitConverter.GetBytes(stren));
            _tempData.AddRange(BitConverter.GetBytes(rate));
            _tempData.AddRange(BitConverter.GetBytes(time));

            return SendMessage(address, Pc2McuProto.CommandType.SHAKE_CONTROLLER_COMMAND_V2, _tempData.ToArray());
        }

        //设备固件版本(获取手套，Dongle固件版本)
        public ErrorCode Pc2Mcu_GetDeviceInfo_Dongle()
        {
            // The payload byte selects the target; a reply with data type 0x01 fills the dongle
            // version and 0x02 the glove version.
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//Dongle

            return SendMessage(0x01, Pc2McuProto.CommandType.GET_DEVICE_INFO, _tempData.ToArray());
        }

        public ErrorCode Pc2Mcu_GetDeviceInfo_Glove()
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)2);//手套

            return SendMessage(0x01, Pc2McuProto.CommandType.GET_DEVICE_INFO, _tempData.ToArray());
        }

        public ErrorCode Pc2Mcu_GetDeviceInfo_Joystick()
        {
            // Unlike SendMessage, this write checks no flags after the lock. The reply is found by
            // ProcessJoystickFrameByte rather than ReadBuffAnalysis.
            if (is_closing || isLock)
                return ErrorCode.UDE_ERROR_SUCCESS;

            lock (_serialPortLock)
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    try
                    {
                        serialPort.Write(JoystickFirmwareVersionCommand, 0, JoystickFirmwareVersionCommand.Length);
                        return ErrorCode.UDE_ERROR_SUCCESS;
                    }
                    catch (Exception)
                    {
                        return ErrorCode.UDE_ERROR_UNKNOW;
                    }
                }
            }

            return ErrorCode.UDE_ERROR_DEVICE_DISCONNECTED;
        }

        /// <summary>
        /// 进入配对状态
        /// </summary>
        public ErrorCode Pc2Mcu_EnterPairingMode()
        {
            // Entering uses payload 1 and exiting uses payload 2 on the same command. The result
            // arrives as a PAIRING_MODE reply that raises OnPairingResult.
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//1进入配对

            return SendMessage(0x01, Pc2McuProto.CommandType.PAIRING_MODE, _tempData.ToArray());
        }

        /// <summary>
        /// 进入1转2一步配对状态
        /// </summary>
        /// <param name="timeoutSeconds">配对超时时间(秒)</param>
        public ErrorCode Pc2Mcu_EnterPairingMode1To2(byte timeoutSeconds = 60)
        {
            // The second byte is the pairing timeout in seconds, so values run from 0 to 255.
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)1);//01进入配对
            _tempData.Add(timeoutSeconds);//配对时间，单位秒

            return SendMessage(0x01, Pc2McuProto.CommandType.PAIRING_MODE_1TO2, _tempData.ToArray());
        }

        /// <summary>
        /// 退出配对状态
        /// </summary>
        public ErrorCode Pc2Mcu_ExitPairingMode()
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)2);//2退出配对

            return SendMessage(0x01, Pc2McuProto.CommandType.PAIRING_MODE, _tempData.ToArray());
        }

        /// <summary>
        /// 退出1转2一步配对状态
        /// </summary>
        public ErrorCode Pc2Mcu_ExitPairingMode1To2()
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add((byte)2);//02退出配对
            _tempData.Add((byte)0);//退出配对时时间无意义置0

            return SendMessage(0x01, Pc2McuProto.CommandType.PAIRING_MODE_1TO2, _tempData.ToArray());
        }

        /// <summary>
        /// 控制器校准
        /// </summary>
        /// <param name="calibration_type">
        ///  0x01 开始校准
        ///  0x02 保存校准结果
        ///  0x03 退出校准
        /// </param>
        public ErrorCode Pc2Mcu_ControllerCalibration(byte calibration_type)
        {
            List<byte> _tempData = new List<byte>();
            _tempData.Add(calibration_type);//校准类型

            return SendMessage(0x01, Pc2McuProto.CommandType.CONTROLLER_CALIBRATION, _tempData.ToArray());
        }

        /********************************发送数据的基本函数***********************************/
        public ErrorCode SendMessage(byte humanAddress, byte commandType, byte[] data)
        {
            // Builds 55 AA, address, command, payload length, payload and checksum, which is 6 + n
            // bytes. While closing or locked it reports success without writing. GetChannel, for
            // example, sends 7 bytes.
            if (is_closing || isLock) return ErrorCode.UDE_ERROR_SUCCESS;
            byte[] allData = new byte[6 + data.Length];
            allData[0] = 0x55;
            allData[1] = 0xaa;
            allData[2] = humanAddress;
            allData[3] = commandType;
            allData[4] = (byte)data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                allData[5 + i] = data[i];
            }
            // check_num receives the whole array while its last byte is still zero; the result is
            // then stored in that byte.
            byte crc = Pc2McuProto.check_num(allData, allData.Length);
            allData[allData.Length - 1] = crc;
            if (is_closing) return ErrorCode.UDE_ERROR_UNKNOW;
            lock (_serialPortLock)
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    try
                    {
                        serialPort.Write(allData, 0, allData.Length);
                        return ErrorCode.UDE_ERROR_SUCCESS;
                    }
                    catch (Exception)
                    {
                        return ErrorCode.UDE_ERROR_UNKNOW;
                    }
                }
                else
                {
                    return ErrorCode.UDE_ERROR_DEVICE_DISCONNECTED;
                }
            }
        }


        //计算丢包
        public int GetPacketLoss()
        {
            // Gaps over 30 ms seen in the current one-second window. The count resets when a
            // window closes and on a disconnect link report.
            return packet_loss;
        }

        void DefaultDataReadHandler(object sender, DeviceReadEventArgs e)
        {
            // Runs on the reading thread for every angle frame, so ReadEvents grows as fast as
            // frames arrive.
            ReadEvents.Add(e);
            CheckReadEventsLength();
        }

        const int BufferLength = 600;
        void CheckReadEventsLength()
        {
            // Trimming starts only at 900 entries and then cuts back to the newest 600. For
            // example, 900 entries lose their 300 oldest, so the list ranges between 600 and 899
            // entries once it has filled.
            if (ReadEvents.Count < 900)
                return;
            var removeLength = ReadEvents.Count - BufferLength;
            ReadEvents.RemoveRange(0, removeLength);
        }

        public void ReadData(string data, DateTime read_time, HandType handType)
        {
            // Raises OnDeviceRead for text supplied from outside the serial parser. Since
            // _isReading is false here, such frames get frame ID 0.
            ReadDataInternal(data, read_time, handType);
        }

        /// <summary>
        /// Replaces any running read loop: the old one is canceled and given 200 ms to stop, and
        /// the new loop blocks on Read and passes bytes to OnRead(byte[], int), handling open
        /// backoff and error recovery.
        /// </summary>
        private void StartReadLoop()
        {
            _readCts?.Cancel();
            try
            {
                _readTask?.Wait(TimeSpan.FromMilliseconds(SerialReadTimeoutMs));
            }
            catch (AggregateException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            _readCts?.Dispose();
            _readCts = new CancellationTokenSource();
            var token = _readCts.Token;

            _readTask = Task.Run(async () =>
            {
                // The rented buffer may be larger than requested, and the loop reads up to its
                // full length. It is returned in the finally block whichever way the loop ends.
                var readBuffer = ArrayPool<byte>.Shared.Rent(SerialReadBufferSize);
                int backoffMs = SerialOpenRetryDelayMs;
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        if (is_closing || isLock)
                        {
                            await Task.Delay(5, token).ConfigureAwait(false);
                            continue;
                        }

                        // A pending recovery close or reopen hold-off is waited out before
                        // anything touches the port.
                        var recoveryDelayMs = GetSerialRecoveryDelayMs();
                        if (recoveryDelayMs > 0)
                        {
                            await Task.Delay(recoveryDelayMs, token).ConfigureAwait(false);
                            continue;
                        }

                        if (TryApplyPendingSerialRecoveryClose())
                        {
                            continue;
                        }

                        // A failed open waits with doubling backoff: 50, 100, 200 ms and on up to
                        // 1000 ms.
                        if (!TryOpenSerialPort())
                        {
                            _handConnectStatus = HandConnectStatus.HandDisconnected;
                            await Task.Delay(backoffMs, token).ConfigureAwait(false);
                            backoffMs = Math.Min(backoffMs * 2, SerialReadBackoffMaxMs);
                            continue;
                        }

                        int bytesRead;
                        try
                        {
                            // A successful read, even one returning 0 bytes, clears the error
                            // count, the backoff and any scheduled recovery.
                            bytesRead = serialPort!.Read(readBuffer, 0, readBuffer.Length);
                            _consecutiveReadErrors = 0;
                            backoffMs = SerialOpenRetryDelayMs;
                            ResetSerialRecoveryState();
                        }
                        catch (TimeoutException)
                        {
                            // A read timeout is normal when the device is silent and does not
                            // count as an error.
                            continue;
                        }
                        catch (ObjectDisposedException) when (token.IsCancellationRequested || is_closing)
                        {
                            break;
                        }
                        catch (OperationCanceledException) when (token.IsCancellationRequested || is_closing)
                        {
                            break;
                        }
                        catch (IOException ioEx) when ((token.IsCancellationRequested || is_closing) &&
                                                       (ioEx.Message?.IndexOf("aborted because of either a thread exit or an application request", StringComparison.OrdinalIgnoreCase) ?? -1) >= 0)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            if (token.IsCancellationRequested || is_closing)
                            {
                                break;
                            }

                            // Other read failures mark the hand disconnected, log with throttling
                            // and schedule the close-and-reopen. Backoff is raised to at least
                            // 1500 ms for later failed opens.
                            _handConnectStatus = HandConnectStatus.HandDisconnected;
                            LogReadLoopExceptionThrottled(ex, "read");
                            ScheduleSerialRecovery();
                            backoffMs = Math.Max(backoffMs, SerialReadRecoveryCloseDelayMs);
                            continue;
                        }

                        if (bytesRead > 0)
                        {
                            OnRead(readBuffer, bytesRead);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(readBuffer);
                }
            }, token);
        }

        /// <summary>
        /// Ties the frame to the current OnRead call's start time when profiling is on, so the
        /// call's finally block can stamp the end time. It then raises OnDeviceRead with the hand
        /// type and serial number.
        /// </summary>
        private void ReadDataInternal(string data, DateTime read_time, HandType handType)
        {
            LastReadTime = read_time;
            long frameId = 0;

            if (_isReading && FrameTimingCsvLogger.IsLoggingEnabled)
            {
                frameId = FrameTimingCsvLogger.NextFrameId();
                FrameTimingCsvLogger.StartFrame(frameId, _currentReadStartMs, _currentReadStartTick, handType, SerialNum, _deviceIdentifier);
                _currentReadFrameIds.Add(frameId);
            }
            
            var e = new DeviceReadEventArgs(data, read_time, handType, SerialNum, frameId);
            OnDeviceRead?.Invoke(this, e);
        }
    }
}
