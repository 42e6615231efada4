using System.IO.Pipes;
using VelbeDor.Models;
using VelbeDor.Setting;
using Microsoft.Extensions.Logging;
using VelbeDor.Services;
using TouchSocket.Core;
using TouchSocket.Sockets;
using VelbeDor;
using Newtonsoft.Json;
using System.Text;
using System.Net;

namespace VelbeDor.libs
{
    public class GloveShowLink
    {
        private NamedPipeClientStream? pipe;
        private readonly CalibrationManager _CalibrationManager;
        private readonly ILogger _logger;
        private Timer? timer_connect;
        private Timer? timer_send;
        private UdpSession? _udpClient;
        private  string _ip = "127.0.0.1";

        private   int _port = 12138;
        public GloveShowLink(ILogger logger,CalibrationManager calibrationManager)
        {
            _logger = logger;
            _CalibrationManager = calibrationManager;
            _udpClient = new UdpSession();

            // The handler is assigned before Setup and Start, so it is in place once the session
            // starts listening.
            _udpClient.Received = ReceiveMsg;
            _udpClient.Setup(new TouchSocketConfig().SetBindIPHost(new IPHost(8920))
              .SetUdpDataHandlingAdapter(() => { return new NormalUdpDataHandlingAdapter(); }));
            _udpClient.Start();
            // Timer ticks run on thread-pool threads and are not serialized, so a send taking
            // longer than 10 ms can overlap the next tick.
            timer_send = new Timer(new TimerCallback(OnSend), null, 0, 10);
        }
        private Task ReceiveMsg(UdpSession client, UdpReceivedDataEventArgs e)
        {
            // Received data is discarded; the session is used only for sending.
            return Task.CompletedTask;
        }

        private void OnSend(object state)
        {
            SendData();
        }

        private void SendData()
        {
            ShowData showData = new ShowData
            {
                language = byte.Parse(OSCManager.LanguageIndex),
                LeftSerialNumber = _CalibrationManager.GetDeviceCalibrationData(HandType.Left)?.SerialNumber,
                RightSerialNumber = _CalibrationManager.GetDeviceCalibrationData(HandType.Right)?.SerialNumber,
                min_max_flag = OSCManager.UnityWin == "Min",
                left_offset_data = _CalibrationManager.GetCalibrationInfoOffset(HandType.Left),
                right_offset_data = _CalibrationManager.GetCalibrationInfoOffset(HandType.Right),
                left_angle_data = _CalibrationManager.GetCalibrationData1(HandType.Left),
                right_angle_data = _CalibrationManager.GetCalibrationData1(HandType.Right),
                left_min_data = _CalibrationManager.GetCalibrationInfoMin(HandType.Left),
                right_min_data = _CalibrationManager.GetCalibrationInfoMin(HandType.Right),
                left_max_data = _CalibrationManager.GetCalibrationInfoMax(HandType.Left),
                right_max_data = _CalibrationManager.GetCalibrationInfoMax(HandType.Right),
                left_runtime_data = _CalibrationManager.GetCalibrationInfoRuntime(HandType.Left),
                right_runtime_data = _CalibrationManager.GetCalibrationInfoRuntime(HandType.Right),
                left_version = _CalibrationManager.GetCalibrationVersion(HandType.Left),
                right_version = _CalibrationManager.GetCalibrationVersion(HandType.Right),
                left_glove_version=_CalibrationManager.GetGloveVersion(HandType.Left),
                right_glove_version=_CalibrationManager.GetGloveVersion(HandType.Right),
            };
            string jsonString = JsonConvert.SerializeObject(showData);
            byte[] buffer = Encoding.UTF8.GetBytes(jsonString);
            // The destination endpoint is rebuilt from _ip and _port on every tick.
            _udpClient?.Send(new IPEndPoint(IPAddress.Parse(_ip), _port), buffer);
        }
        /// <summary>
        /// The class does not implement IDisposable, so the owner must call this explicitly to stop
        /// the socket and timer. The timer is stopped first, and a tick still sending is waited
        /// for, so no tick sends on the stopped socket.
        /// </summary>
        public void Dispose()
        {
            using (var ticksDone = new ManualResetEvent(false))
            {
                // Timer.Dispose(WaitHandle) returns false if the timer was already disposed, and
                // in that case there is nothing to wait for.
                if (timer_send != null && timer_send.Dispose(ticksDone))
                    ticksDone.WaitOne();
            }
            _udpClient?.Stop();
            _udpClient?.Dispose();
        }
        
       
    }
}
