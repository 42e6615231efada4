/*
 * Drives one serial-port device on Windows. The constructor points the base Connect, Disconnect
 * and SendMessage delegates at the serial methods and builds two frame parsers. Connecting opens
 * the port at 115200 baud and starts a background loop that reads 8-byte chunks under a shared
 * lock and feeds each chunk to both parsers. Frames from the default parser are routed by command
 * type, which sends stop and start commands, sets SN and stores ADC text; the V2 parser only keeps
 * its latest frame. Disconnecting disposes the parsers and the port and sets _disposed, which ends
 * the loop, and the next connect rebuilds both parsers.
 */
using ZenroLiaLib;
using System.IO.Ports;

namespace ZenroLiaHost
{
    public class OnWindowsDevice : DeviceBase
    {
        Thread? _dataThread;
        bool _disposed;
        private SerialPort? com;
        private IFrameParser _parser;
        private IFrameParser _v2parser;

        public override IFrameParser FrameParser => _parser;
        public override IFrameParser V2JoyFrameParser => _v2parser;
        private ReceiveDataParser _dataParser = new ReceiveDataParser(Array.Empty<byte>());
        private readonly object _lock = new();
        private DateTime _setupTime = DateTime.Now.AddMilliseconds(-1200);
        /// <summary>
        /// Starts at construction, so the first joystick info request goes out no earlier than 2 s
        /// after the device object is created.
        /// </summary>
        private DateTime _joyTestTime = DateTime.Now;
        public OnWindowsDevice(string port) : base(port)
        {
            // Set one second ahead, so the 1200 ms no-data check in DataLoop cannot disconnect
            // until about 2.2 s after construction.
            LastUpdate = DateTime.Now + TimeSpan.FromSeconds(1);
            Connect = SerialPortConnect;
            Disconnect = SerialPortDisconnect;
            SendMessage = SerialPortSendMessage;
            _parser = InitFrameParser();
            _v2parser = InitV2FrameParser();
        }

        IFrameParser InitFrameParser()
        {
            _setupTime = DateTime.Now;
            _parser = new PipelineFrameParser();
            _parser.OnFrameReceived += Parser_OnFrameReceived;
            return _parser;
        }
        IFrameParser InitV2FrameParser()
        {
            _setupTime = DateTime.Now;
            var parser = new PipelineFrameParser();
            // Swaps the default data handler for the JoyV2 one, so this parser frames the shared
            // byte stream differently from the default parser.
            parser.OnDataReceived -= parser.DefaultOnDataReceived;
            parser.OnDataReceived += parser.JoyV2OnDataReceived;
            parser.OnFrameReceived += V2Parser_OnFrameReceived;
            _v2parser = parser;
            return parser;
        }


        public DeviceState SerialPortConnect()
        {

            // A non-null port means a connect already succeeded, so the current state is returned
            // without opening the port again.
            if (com != null)
            {
                return State;
            }

            // After a disconnect the old read thread must finish before a new one starts, and both
            // parsers were disposed, so they are rebuilt.
            if (_disposed)
            {
                if (_dataThread != null && _dataThread.IsAlive)
                {
                    // The old loop exits only once it sees _disposed as true, so the flag is
                    // cleared after the join; clearing it first would leave the old thread reading
                    // alongside the new one.
                    _dataThread.Join();
                }


                _dataThread = null;
                _disposed = false;

                InitFrameParser(); 
                InitV2FrameParser();
            }

            // Created before the try but started only after the port opens, so a failed open never
            // leaves a loop running.
            _dataThread = new Thread(DataLoop);

            try
            {
                com = new SerialPort
                {
                    PortName = PortName,
                    BaudRate = 115200,
                };
                com.Open();
                State = DeviceState.Connected;
                _dataThread.Start();
            }
            catch
            {
                com?.Close();
                // Cleared so that the next connect opens the port again instead of taking it for open.
                com = null;
                _parser.Dispose();
                _v2parser.Dispose();
                State = DeviceState.Disconnected;
                // Marks the parsers as disposed, so the next connect rebuilds them; the unstarted
                // thread is not alive and needs no join.
                _disposed = true;
            }


            return State;
        }
        public DeviceState SerialPortDisconnect()
        {
            // Under the read loop's lock, so the port is not closed in the middle of a read.
            lock (_lock)
            {
                try
                {
                    _parser?.Dispose();
                    _v2parser?.Dispose();
                    com?.Close();
                    State = DeviceState.Disconnected;
                }
                catch
                {
                    State = DeviceState.Fault;
                }
                //通訊結束
                com?.Dispose();
                com = null;

                _disposed = true;
            }
            Console.WriteLine("设备已退出");
            return State;
        }

        /// <summary>
        /// Returns true whether or not a port exists; with no port nothing is written.
        /// </summary>
        public bool SerialPortSendMessage(byte[] data)
        {
            com?.Write(data, 0, data.Length);
            return true;
        }

        void DataLoop()
        {
            // Each read waits until at least 8 bytes are buffered, and the same buffer is reused
            // for every chunk.
            var length = 8;
            byte[] buffer = new byte[length];

            while (!_disposed)
            {
                // Disconnected or Fault only pauses the loop; it ends only when _disposed is set
                // or after a disconnect below.
                if (State == DeviceState.Disconnected || State == DeviceState.Fault)
                {
                    Thread.Sleep(150);
                    continue;
                }

                try
                {
                    // A disconnect on another thread closes and clears the port under this lock, so
                    // it cannot do so between the checks and the read; the waits let the lock go.
                    lock (_lock)
                    {
                        if (com?.IsOpen != true)
                        {
                            // With the port closed and no frame for over 1200 ms, the loop
                            // disconnects and exits. The call re-enters the lock this thread
                            // already holds.
                            if (DateTime.Now - LastUpdate > TimeSpan.FromMilliseconds(1200))
                            {
                                SerialPortDisconnect();
                                break;
                            }
                            Monitor.Wait(_lock, 150);
                            continue;
                        }
                        if (com == null || com.BytesToRead < length)
                        {
                            Monitor.Wait(_lock, 150);
                            continue;
                        }
                        com.ReadTimeout = 1200;
                        com.Read(buffer, 0, buffer.Length);
                    }
                    // Parsing runs outside the lock so a disconnect is not held up by frame
                    // handling. The V2 parser gets each chunk before the default one.
                    _v2parser.FeedAsync(buffer).GetAwaiter().GetResult();
                    _parser.FeedAsync(buffer).GetAwaiter().GetResult();
                }
                catch (TimeoutException)
                {
                    // A read timeout after 1200 ms only logs; the loop then tries again.
                    Console.WriteLine("警告：缓冲区等待时间过长");
                }
                catch (IOException)
                {
                    // An I/O error on the port tears the connection down and ends the loop.
                    SerialPortDisconnect();
                    break;
                }
                catch (InvalidOperationException)
                {
                    _ = _parser.IsDisposed ? true : _disposed;
                }
                catch (Exception)
                {
                    throw;
                }
            }

        }


        /// <summary>
        /// 解析單貞資料
        /// </summary>
        /// <param name="frame"></param>
        private void Parser_OnFrameReceived(byte[] frame)
        {
            // Asks for joystick device info at most once every 2 s, piggybacked on incoming
            // frames.
            if(DateTime.Now - _joyTestTime > TimeSpan.FromSeconds(2)){
                SendMessage?.Invoke(CommandDataBuilder.GetDeviceInfo_Joystick());
                _joyTestTime = DateTime.Now;
            }
            // Passes a copy, so the router and LatestFrame do not share the parser's array.
            FrameRouter(frame.ToArray());

            // Set after routing, so the first frame after connecting still sees Connected in
            // FrameRouter, and every later frame sees Reading.
            State = DeviceState.Reading;
            LastUpdate = DateTime.Now;
            LatestFrame = frame.ToArray();  
        }
        private void V2Parser_OnFrameReceived(byte[] frame)
        {
            LatestV2JoyFrame = frame.ToArray();
        }

        /// <summary>
        /// analysis各種封包
        /// </summary>
        /// <param name="frame"></param>
        private void FrameRouter(byte[] frame)
        {
            _dataParser.OriginFrame = frame;
            var header = _dataParser.ReceiveCommand;
            // Only the first frame after a connect gets here. Example: frame 1 sends the stop
            // command and returns, State becomes Reading, and frame 2, if it is LINK_STATUS,
            // reaches the branch below.
            if (State == DeviceState.Connected)
            {
                byte[] stopCmd = CommandDataBuilder.StopReceiveCmd();
                SendMessage?.Invoke(stopCmd);
                return;
            }
            if (header == ReceiveCommandType.LINK_STATUS)
            {
                SN = _dataParser.GloveSerialNum();
                // Rate-limits the start command to once per 1500 ms from the last parser build or
                // start. Example: parsers built at t=0, link status at t=1.0 s sends nothing, and
                // link status at t=1.6 s sends start and resets the timer.
                if (DateTime.Now - _setupTime > TimeSpan.FromMilliseconds(1500))
                {
                    _setupTime = DateTime.Now;
                    byte[] startCmd = CommandDataBuilder.StartReceiveCmd();
                    SendMessage?.Invoke(startCmd);
                }
            }
            if (header == ReceiveCommandType.ADC_IMU_16)
            {
                LatestADC = _dataParser.ADC_IMU_DATA_STR();
            }
        }
    }
}
