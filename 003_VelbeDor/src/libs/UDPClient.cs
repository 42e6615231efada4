using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using TouchSocket.Core;
using TouchSocket.Sockets;
using VelbeDor.Services;
using static VelbeDor.Models.CalibrationDataModel;
using VelbeDor.Events;

namespace VelbeDor.libs
{
    public class UDPClient
    {
        string _ip = "127.0.0.1";
        /// <summary>
        /// Together with _ip, this is the destination of every outgoing JSON datagram.
        /// </summary>
        int _port = 5555;
        UdpSession? _udpClient;
        bool hasIMU = true;
        /// <summary>
        /// These fields are static, so every instance shares them; the calibration handler writes
        /// them and the timer thread reads them.
        /// </summary>
        static string LeftAngleData;
        static string RightAngleData;
        private readonly List<Models.DeviceModel[]> ConnectedDevices = new();
        private CalibrationManager _calibrationManager; // 保持私有字段
        System.Threading.Timer? timer = null;
        bool isBroadCast = false;
        MainWindow? _MainWindow;
        public UDPClient(MainWindow mainWindow, CalibrationManager calibrationManager)
        {
            _calibrationManager = calibrationManager; // 保持私有字段

            // The timer created next fires immediately, before _udpClient exists, which is why
            // SendMessage starts with a null check.
            _MainWindow = mainWindow;
            // 初始化并立即启动定时器
            timer = new System.Threading.Timer(SendMessage, null, 0, 10);
    //2.1 实例化对象
    _udpClient = new UdpSession();

            //2.2 加载配置
            //配置UDP  +TouchSocketConfig +使用UDP数据处理适配器=>TouchSocketConfigExtension 指定UDP数据处理适配器
            _udpClient.Setup(new TouchSocketConfig().SetBindIPHost(new IPHost(8921)).SetUdpDataHandlingAdapter(() =>
            {
                // The session binds local UDP port 8921; that port both receives the "CALI"
                // datagram and sends the angle messages.
                return new NormalUdpDataHandlingAdapter();
            }));

            //2.3 启动
            _udpClient.Start();
            RegisterCalibrationEvent();
            _udpClient.Received += ReceiveMsg;
        }


        /// <summary>
        /// Decodes the whole datagram as UTF-8 and acts only on an exact, case-sensitive "CALI",
        /// without trimming; any other payload is ignored. The handler does its work synchronously,
        /// so it returns an already completed task.
        /// </summary>
        private Task ReceiveMsg(object client, UdpReceivedDataEventArgs e)
        {
            string sign = Encoding.UTF8.GetString(e.ByteBlock.Buffer, 0, e.ByteBlock.Len);
            if (sign == "CALI")
            {
                _MainWindow.Calibated();
            }
            return Task.CompletedTask;
        }



        private void RegisterCalibrationEvent()
        {
            _calibrationManager.Calibration += OnCalibration;
        }


        /// <summary>
        /// Acts only when the sender is a CalibrationDataModel. A Left model calls GetInputData and
        /// then stores its angle string in LeftAngleData; any other hand type, including None,
        /// stores into RightAngleData.
        /// </summary>
        private void OnCalibration(object sender, CalibrationEventArgs e)
        {
            if (sender is Models.CalibrationDataModel calibrationDataModel)
            {
                if (calibrationDataModel.HandType == Models.HandType.Left)
                {
                    calibrationDataModel.GetInputData();
                    LeftAngleData = calibrationDataModel.GetEulerAngleData(true);
                }
                else
                {
                    RightAngleData = calibrationDataModel.GetEulerAngleData(true);
                }
            }
        }



        /// <summary>
        /// Runs on a thread-pool thread every 10 ms, with the first tick at once. It sends nothing
        /// unless both hands hold at least 21 comma-separated values.
        /// </summary>
        private void SendMessage(object? state)
        {
            if (_udpClient == null)
                return;

            JObject jsonObj = new JObject();

            JObject MSG = new JObject();

            JArray PracInfo = new JArray();

            JObject Head = new JObject();
            Head.Add("Name", "Head");
            Head.Add("Parent", 0);
            JArray Location = new JArray(new int[] { 0, 0, 0 });
            Head.Add("Location", Location);
            JArray Rotation = new JArray(new int[] { 0, 0, 0 });
            Head.Add("Rotation", Rotation);
            JArray Scale = new JArray(new int[] { 0, 0, 0 });
            Head.Add("Scale", Scale);
            JArray Bones = new JArray();
            Bones.Add(Head);

            MSG.Add("Bones", Bones);

            JObject data = new JObject();
            // Reads the static field once into a local, so the check and the split below see the
            // same string even if the handler replaces it meanwhile.
            string angleData = LeftAngleData;

            if (string.IsNullOrEmpty(angleData))
                return;

            string[] values = angleData.Split(',');

            // Fewer than 21 values skips this tick; extra values are all sent, so 31 values become
            // l0 through l30.
            if (values.Length < 21)
                return;

            float[] l = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Convert.ToSingle parses with the current culture, so whether "." reads as the
                // decimal point depends on that culture.
                l[i] = Convert.ToSingle(values[i]);
            }


            data.TryAdd("Name", "L_CalibrationStatus");
            data.TryAdd("Value", 3);

            PracInfo.Add(data);

            for (int i = 0; i < l.Length; i++)
            {
                JObject newItem = new JObject();
                newItem.Add("Name", $"l{i}");
                newItem.Add("Value", l[i]);
                PracInfo.Add(newItem);
            }
            // The right hand goes through the same checks; if it is missing, nothing is sent even
            // when the left data was ready.
            angleData = RightAngleData;

            if (string.IsNullOrEmpty(angleData))
                return;

            values = angleData.Split(',');

            if (values.Length < 21)
                return;

            float[] r = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                r[i] = Convert.ToSingle(values[i]);
            }

            data = new JObject();
            data.TryAdd("Name", "R_CalibrationStatus");
            data.TryAdd("Value", 3);

            PracInfo.Add(data);

            for (int i = 0; i < r.Length; i++)
            {
                JObject newItem = new JObject();
                newItem.Add("Name", $"r{i}");
                newItem.Add("Value", r[i]);
                PracInfo.Add(newItem);
            }

            // Result: {"lorritra":{"Bones":[Head],"Parameter":[L_CalibrationStatus, l0..,
            // R_CalibrationStatus, r0..]}}.
            MSG.Add("Parameter", PracInfo);

            jsonObj.Add("lorritra", MSG);

            // Copies the field to a local so the null check and the Send call use the same
            // session.
            var udpClient = _udpClient;
            if (udpClient == null)
                return;
            udpClient.Send(new IPEndPoint(IPAddress.Parse(_ip), _port), Encoding.UTF8.GetBytes(jsonObj.ToJsonString()));
        }

        public static bool IsIpAddress(string input)
        {
            // 正则表达式匹配 IP 地址
            var regex = new Regex(@"^([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// The finalizer runs the same cleanup as an explicit Destroy call.
        /// </summary>
        ~UDPClient()
        {
            Destroy();
        }

        /// <summary>
        /// Null-conditional calls let this run even if the session or timer was never created. The
        /// timer is stopped first, and a tick still sending is waited for, so no tick sends on the
        /// stopped session.
        /// </summary>
        public void Destroy()
        {
            // Dispose(WaitHandle) returns true when it will signal the event after the last
            // running callback ends; WaitOne then blocks until that happens.
            using (var ticksDone = new ManualResetEvent(false))
            {
                if (timer != null && timer.Dispose(ticksDone))
                    ticksDone.WaitOne();
            }
            // Unsubscribing stops calibration events from writing the static angle fields for this
            // instance.
            _calibrationManager.Calibration -= OnCalibration;
            _udpClient?.Stop();
            _udpClient?.Dispose();
        }
    }
}
