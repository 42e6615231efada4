/*
 * Keeps one calibration model per hand and routes device frames, calibration steps and controller
 * settings through it. A model is created on a hand's first read frame and removed when that
 * device disconnects. Each frame is parsed by the hand's model using the shared calibration
 * status, then raised again as a Calibration event and a GloveInputData event, with the model as
 * sender. The same status controls a one-second timer that sends zero input through every model
 * while the status is 0, 1 or 2. Per-hand getters and setters act on the live model when one
 * exists, and otherwise fall back to L_ and R_ keys in the application config.
 */
using System;
using System.IO.Ports;
using System.Collections.Concurrent;
using System.Management;
using System.Configuration;
using System.Globalization;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Forms;

using VelbeDor.Models;
using VelbeDor.Events;
using static VelbeDor.Models.CalibrationDataModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using AutoUpdaterDotNET;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using System.Net.Http;
using System.Runtime.InteropServices;

using Timer = System.Threading.Timer;
using System.Text.Json;
using GloveInputLib;

namespace VelbeDor.Services
{
    //
    //  负责管理设备校准的全生命周期。
    //  它通过监听设备数据事件，处理、解析和应用校准数据，
    //  并维护当前的校准状态。
    //
    public class CalibrationManager : ModelBase
    {
        private readonly Microsoft.Extensions.Logging.ILogger<CalibrationManager> _logger;
        /// <summary>
        /// Used here only to attach the DeviceRead and DeviceDisconnect handlers; nothing else in
        /// this class calls the device manager.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Maps each hand to its calibration model. An entry appears on the hand's first frame and
        /// is removed on its disconnect, so every per-hand method must handle a missing key: most
        /// getters then read the config or return a sentinel, and most setters write the config
        /// instead.
        /// </summary>
        private readonly ConcurrentDictionary<HandType, CalibrationDataModel> _deviceCalibrationDatas;
        /// <summary>
        /// Null while no zero pulse is running. StartZeroPulse's only guard against making a second
        /// timer is this null check, and StopZeroPulse sets it back to null.
        /// </summary>
        private Timer? _zeroPulseTimer;

        /// <summary>
        /// Cached quick-key switches for each hand, starting enabled. SetThumbQuickEnabled always
        /// updates them for Left and Right, and GetThumbQuickEnabled reads them only when that hand
        /// has no model.
        /// </summary>
        private bool _leftThumbQuickEnabled = true;
        private bool _rightThumbQuickEnabled = true;

        /// <summary>
        /// Calibration stage shared by both hands. It is passed into DataParse on every frame and
        /// read by the zero-pulse timer, which acts only for values 0 to 2. The starting value of
        /// -1 is outside that range, so no pulse is sent until a status is set.
        /// </summary>
        private int _calibrationStatus = -1;

        /// <summary>
        /// Becomes 3 the first time SetCalibrationStatus receives 3, and nothing in this class
        /// changes it back. It therefore records that stage 3 was reached at least once, even after
        /// the current status moves on.
        /// </summary>
        private int _lastCalibrationStatus = -1;

        /// <summary>
        /// Attaches the device handlers during construction, so frames that arrive as soon as the
        /// manager exists are already parsed.
        /// </summary>
        public CalibrationManager(
            Microsoft.Extensions.Logging.ILogger<CalibrationManager> logger,
            IDeviceManager deviceManager
        )
        {
            _logger = logger;
            _deviceManager = deviceManager;
            _deviceCalibrationDatas = new ConcurrentDictionary<HandType, CalibrationDataModel>();
            // Must stay after the dictionary is created, because a read event can arrive as soon
            // as the handlers are attached, and both handlers use the dictionary.
            RegisterDeviceReadEvent();
        }

        private void RegisterDeviceReadEvent()
        {
            _deviceManager.DeviceRead += OnDeviceRead!;
            _deviceManager.DeviceDisconnect += OnDeviceDisconnected!;
        }

        /// <summary>
        /// Looks up the entry by the sender device's HandType, while OnDeviceRead keys by the
        /// event's HandType, so the two must agree for the right model to be removed. Senders that
        /// are not a DeviceModel are ignored.
        /// </summary>
        private void OnDeviceDisconnected(object? sender, DeviceDisconnectEventArgs e)
        {
            if (sender is not DeviceModel device) return;
            if (!_deviceCalibrationDatas.ContainsKey(device.HandType)) return;
            // Removing the model before closing its link means the next frame from that hand
            // builds a fresh CalibrationDataModel instead of reusing this one. From then on,
            // setters for that hand write the config until a new frame arrives.
            if (_deviceCalibrationDatas.Remove(device.HandType, out var calibrationData))
                calibrationData.DisconnectGloveLink();
        }

        /// <summary>
        /// Runs once per device frame. It gets or creates the hand's model, parses the frame with
        /// the current calibration status, then raises Calibration and then GloveInputData. Nothing
        /// here catches exceptions, so an exception from DataParse or from a subscriber goes back
        /// to the code that raised DeviceRead.
        /// </summary>
        private void OnDeviceRead(
            object? sender,
            DeviceReadEventArgs e)
        {
            var data = e.Data;
            // Frames whose sender is not a DeviceModel are dropped before any model is created,
            // because DataParse is given the device itself.
            if (sender is not DeviceModel device) return;
            if (_deviceCalibrationDatas == null) return;
            CalibrationDataModel? calibrationData;
            // A hand's model is built on its first frame, keyed by the event's HandType, so Left
            // and Right each get their own instance. Until then, that hand's settings live only in
            // the config file.
            if (!_deviceCalibrationDatas.ContainsKey(e.HandType))
            {
                calibrationData = new CalibrationDataModel(e.HandType);
                _deviceCalibrationDatas.TryAdd(e.HandType, calibrationData);
            }
            else
            {
                calibrationData = _deviceCalibrationDatas[e.HandType];
            }
            // The timestamp is taken before parsing, so the event carries the time the frame was
            // handled, not the time parsing finished.
            var now = DateTime.Now;
            // DataParse receives the shared status as it is at this moment, along with the serial
            // number, device and frame id from the event. Whatever status it returns is what
            // Calibration subscribers receive.
            var status = calibrationData.DataParse(data,_calibrationStatus,e.SerialNum,device, e.FrameId);
            // The sender is the hand's model, not this manager, so a handler can tell which hand
            // produced the event from the model it receives.
            this.Calibration?.Invoke(calibrationData, new CalibrationEventArgs(status, now));

            // 手套输入
            InputData input = calibrationData.GetInputData();
            // Raised on every frame after the Calibration event, whatever status parsing returned.
            GloveInputData?.Invoke(calibrationData, new GloveInputLinkEventArgs(input));
        }

        /// <summary>
        /// Only stores the value; it takes effect on the next parsed frame and the next timer tick.
        /// For example, setting 1 lets the zero pulse send, and setting 3 stops the sends and also
        /// fixes _lastCalibrationStatus at 3.
        /// </summary>
        public void SetCalibrationStatus(int status)
        {
            _calibrationStatus = status;
            if (status == 3)
            {
                _lastCalibrationStatus = 3;
            }
        }

        /// <summary>
        /// A second call while a timer exists does nothing. The timer fires immediately and then
        /// every 1000 ms on thread-pool threads, so its callback can run at the same time as
        /// OnDeviceRead.
        /// </summary>
        public void StartZeroPulse()
        {
            if (_zeroPulseTimer != null) return;

            _zeroPulseTimer = new Timer(_ =>
            {
                // Statuses outside 0 to 2, including the initial -1 and 3, skip the tick but keep
                // the timer alive. Pulses resume automatically if the status returns to that
                // range.
                if (_calibrationStatus < 0 || _calibrationStatus > 2) return;

                // Enumerating a ConcurrentDictionary while frames add or remove hands does not
                // throw. A hand added during the loop may or may not receive this tick's pulse.
                foreach (var kv in _deviceCalibrationDatas)
                {
                    // Sends to every current model, whether or not its glove link is up; this loop
                    // only provides the one-second rhythm.
                    kv.Value.SendZeroInput();
                }
            }, null, 0, 1000); //立即开始，每1秒执行一次
        }

        /// <summary>
        /// Disposing and clearing the field lets a later StartZeroPulse create a new timer. A call
        /// with no timer running does nothing. A callback already running can still finish after
        /// Dispose returns.
        /// </summary>
        public void StopZeroPulse()
        {
            _zeroPulseTimer?.Dispose();
            _zeroPulseTimer = null;
        }

        public int GetCalibrationStatus()
        {
            return _calibrationStatus;
        }
        /// <summary>
        /// Returns -1 until status 3 has been set once, and 3 from then on.
        /// </summary>
        public int GetLastCalibrationStatus()
        {
            return _lastCalibrationStatus;
        }

        /// <summary>
        /// Raised from OnDeviceRead with the hand's model as sender. Handlers run on whatever
        /// thread raised DeviceRead.
        /// </summary>
        public event CalibrationEventHandler? Calibration;
        public event GloveInputLinkEventHandler? GloveInputData;

        /// <summary>
        /// Returns an empty string when the hand has no model, so callers cannot tell an absent
        /// hand from a model whose angle text is empty.
        /// </summary>
        public string GetCalibrationData(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetEulerAngleData(true)!;
            return "";
        }

        /// <summary>
        /// Numeric form of the same angle data, called with true. It returns null, not an empty
        /// array, for an absent hand, so callers must check for null.
        /// </summary>
        public float[] GetCalibrationData1(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetEulerAngleData1(true)!;
            return null;
        }

        /// <summary>
        /// Returns the live model itself, or null for a hand that has not sent a frame yet or has
        /// disconnected. Calls made through it bypass this manager's config fallback.
        /// </summary>
        public CalibrationDataModel GetDeviceCalibrationData(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType];
            return null;
        }

        /// <summary>
        /// 通过手套数据指令将输入事件注入控制器（供 Bridge 等外部模块使用）
        /// </summary>
        public bool InjectControllerInput(HandType handType, VrControllerButtons buttons, int holdMs)
        {
            // An empty button set is rejected before any lookup, so VrControllerButtons.None never
            // reaches a model.
            if (buttons == VrControllerButtons.None) return false;
            if (_deviceCalibrationDatas == null) return false;
            // TryGetValue reads the entry in one step. A hand that has never sent a frame, or has
            // disconnected, gives false.
            if (!_deviceCalibrationDatas.TryGetValue(handType, out var calibrationModel) || calibrationModel == null)
                return false;

            // 只有在手套已连接时才允许注入
            if (!calibrationModel.GetGloveLinkStatus()) return false;

            // Returns true once the request is passed to the model. It does not report whether the
            // buttons were actually pressed, and holdMs is passed through without a range check.
            calibrationModel.RequestControllerInput(buttons, holdMs);
            return true;
        }

        /// <summary>
        /// An absent hand gives the default InputData, the same value a caller would see for an
        /// all-default input, not an error.
        /// </summary>
        public InputData GetGloveInputData(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType].GetInputData();
            return default(InputData);
        }

        /// <summary>
        /// Null for an absent hand, as with the Min, Max and Runtime getters below; callers must
        /// check for null before indexing.
        /// </summary>
        public double[] GetCalibrationInfoOffset(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetCalibrationInfoOffset()!;
            return null;
        }

        /// <summary>
        /// Reads the model's _Version field directly. An empty string means that hand has no model.
        /// </summary>
        public string GetCalibrationVersion(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?._Version!;
            return string.Empty;
        }

        /// <summary>
        /// 获取手柄版本号
        /// </summary>
        /// <param name="handType"></param>
        /// <returns></returns>
        public string GetGloveVersion(HandType handType)
        {
            // Asks the model for the glove's version; an empty string means that hand has no
            // model.
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetGloveVersion()!;
            return string.Empty;
        }

        public double[] GetCalibrationInfoMin(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetCalibrationInfoMin()!;
            return null;
        }

        public double[] GetCalibrationInfoMax(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetCalibrationInfoMax()!;
            return null;
        }

        public double[] GetCalibrationInfoRuntime(HandType handType)
        {
            if (_deviceCalibrationDatas.ContainsKey(handType))
                return _deviceCalibrationDatas[handType]?.GetCalibrationInfoRuntime()!;
            return null;
        }

        /// <summary>
        /// Counts hands that currently have a model. For example, it is 0 before any frame, 2 while
        /// both gloves send, and 1 after one of them disconnects.
        /// </summary>
        public int GetCalibrationCount()
        {
            return _deviceCalibrationDatas?.Count ?? 0;
        }

        /// <summary>
        /// 建立手套与驱动的连接
        /// </summary>
        public void ConnectGloveInputLink()
        {
            // Only hands that already have a model are linked; a model opens its own link when it
            // is made.
            foreach (var r in _deviceCalibrationDatas)
                r.Value.ConnectGloveLink();
        }

        /// <summary>
        /// 断开手套与驱动的连接（等同于关闭手套）
        /// </summary>
        public void DisconnectGloveInputLink()
        {
            // Closes every current hand's link but keeps the models, so settings still go to them.
            // Only OnDeviceDisconnected removes a model, and ConnectGloveInputLink reopens links
            // on these same models.
            foreach (var r in _deviceCalibrationDatas)
                r.Value.DisconnectGloveLink();
        }

        /// <summary>
        /// 获取手套与驱动的连接状态
        /// </summary>
        /// <returns></returns>
        public bool GetGloveInputLinkStatus()
        {
            // True only when both Left and Right models exist and both report a live link. With
            // one glove connected the result is false, even if that glove's link is up.
            if (!_deviceCalibrationDatas.ContainsKey(HandType.Left) || !_deviceCalibrationDatas.ContainsKey(HandType.Right) || _deviceCalibrationDatas[HandType.Left] == null
                || _deviceCalibrationDatas[HandType.Left] == null)
                return false;

            return _deviceCalibrationDatas[HandType.Left]!.GetGloveLinkStatus() && _deviceCalibrationDatas[HandType.Right]!.GetGloveLinkStatus();
        }

        /// <summary>
        /// 中立值数据校准
        /// </summary>
        public void CalibrationCenterData()
        {
            // The both-hands form does nothing unless both Left and Right models exist. To centre
            // a single connected glove, use the per-hand overload.
            if (!_deviceCalibrationDatas.ContainsKey(HandType.Left) || !_deviceCalibrationDatas.ContainsKey(HandType.Right) || _deviceCalibrationDatas[HandType.Left] == null
                || _deviceCalibrationDatas[HandType.Left] == null)
                return;
            // Left is centred before Right, each on its own model's current data.
            _deviceCalibrationDatas[HandType.Left]?.CalibrationCenterData();
            _deviceCalibrationDatas[HandType.Right]?.CalibrationCenterData();
        }
        /// <summary>
        /// 中立值数据校准
        /// </summary>
        /// <param name="hand_type"></param>
        public void CalibrationCenterData(HandType hand_type)
        {
            // Does nothing for a hand without a model; no request is kept for later.
            if (!_deviceCalibrationDatas.ContainsKey(hand_type) || _deviceCalibrationDatas[hand_type] == null)
                return;
            _deviceCalibrationDatas[hand_type]?.CalibrationCenterData();
        }

        /// <summary>
        /// 运动范围校准
        /// </summary>
        public void StartCalibrationRangeData()
        {
            // Same rule as centring: both models must exist, otherwise neither hand starts range
            // capture.
            if (!_deviceCalibrationDatas.ContainsKey(HandType.Left) || !_deviceCalibrationDatas.ContainsKey(HandType.Right) || _deviceCalibrationDatas[HandType.Left] == null
                || _deviceCalibrationDatas[HandType.Left] == null)
                return;
            // Left starts before Right, so the two captures begin a moment apart.
            _deviceCalibrationDatas[HandType.Left]?.StartCalibrationRangeData();
            _deviceCalibrationDatas[HandType.Right]?.StartCalibrationRangeData();
        }
        /// <summary>
        /// 运动范围校准
        /// </summary>
        /// <param name="hand_type"></param>
        public void StartCalibrationRangeData(HandType hand_type)
        {
            // Starts capture on one hand only; an absent hand is skipped without any error.
            if (!_deviceCalibrationDatas.ContainsKey(hand_type) || _deviceCalibrationDatas[hand_type] == null)
                return;
            _deviceCalibrationDatas[hand_type]?.StartCalibrationRangeData();
        }

        /// <summary>
        /// 运动范围校准
        /// </summary>
        public void StopCalibrationRangeData()
        {
            // Stopping also requires both models. If one hand disconnects during capture, this
            // form returns without stopping the other hand, so the remaining hand must be stopped
            // through the per-hand overload.
            if (!_deviceCalibrationDatas.ContainsKey(HandType.Left) || !_deviceCalibrationDatas.ContainsKey(HandType.Right) || _deviceCalibrationDatas[HandType.Left] == null
                || _deviceCalibrationDatas[HandType.Left] == null)
                return;
            _deviceCalibrationDatas[HandType.Left]?.StopCalibrationRangeData();
            _deviceCalibrationDatas[HandType.Right]?.StopCalibrationRangeData();
        }
        /// <summary>
        /// 运动范围校准
        /// </summary>
        /// <param name="hand_type"></param>
        public void StopCalibrationRangeData(HandType hand_type)
        {
            // Stops one hand's capture; a hand without a model is ignored.
            if (!_deviceCalibrationDatas.ContainsKey(hand_type) || _deviceCalibrationDatas[hand_type] == null)
                return;
            _deviceCalibrationDatas[hand_type]?.StopCalibrationRangeData();
        }

        /// <summary>
        /// 功能设置：X/Y轴摇杆死区
        /// </summary>
        /// <param name="hand_type"></param>
        public bool SetDeadZone(HandType hand_type, float dead_zone)
        {
            // When the hand's model exists, the value goes to the model, which keeps it in the
            // config itself. The config is written here only while that hand has no model.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetDeadZone(dead_zone);
                return true;
            }

            // Without a model, only Left and Right have config keys; HandType.None falls through
            // to the false result.
            if (hand_type == HandType.Left)
            {
                // Each call opens, edits and saves the config on its own, so every setter call in
                // the fallback path causes one config save.
                AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
                // F2 with the invariant culture writes two decimals with a dot: for example, 0.15f
                // is written as "0.15" and 1.5f as "1.50". GetDeadZone parses the value back with
                // the same culture.
                _config.AppSettings.Settings["L_DeadZone"].Value = dead_zone.ToString("F2", CultureInfo.InvariantCulture);
                _config.Save();
                return true;
            }
            else if (hand_type == HandType.Right)
            {
                AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
                _config.AppSettings.Settings["R_DeadZone"].Value = dead_zone.ToString("F2", CultureInfo.InvariantCulture);
                _config.Save();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 功能设置：X/Y轴摇杆功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        public bool SetThumbOn(HandType hand_type, bool thumb_on)
        {
            // Unlike SetDeadZone, a hand other than Left or Right still opens and saves the config
            // without changing any key, and the result is true.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetThumbOn(thumb_on);
                return true;
            }

            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (hand_type == HandType.Left)
            {
                // bool.ToString writes "True" or "False", which bool.TryParse in GetThumOn reads
                // back without regard to case.
                _config.AppSettings.Settings["L_ThumbOn"].Value = thumb_on.ToString();
            }
            else if (hand_type == HandType.Right)
            {
                _config.AppSettings.Settings["R_ThumbOn"].Value = thumb_on.ToString();
            }

            _config.Save();
            return true;
        }
        /// <summary>
        /// 获取手套协议版本
        /// </summary>
        public bool GetControllerVersion(HandType hand_type)
        {
            // Returns false both when the hand has no model and when the model reports false, so
            // callers cannot tell these two cases apart.
            if (!_deviceCalibrationDatas.ContainsKey(hand_type))
                return false;
            return _deviceCalibrationDatas[hand_type].GetControllerVersion();
        }
        /// <summary>
        /// 功能设置：X/Y轴摇杆死区
        /// </summary>
        /// <param name="hand_type"></param>
        public float GetDeadZone(HandType hand_type)
        {
            // The live model takes priority; the config is read only while this hand has no model.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetDeadZone();

            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    // A missing or malformed entry leaves x at 0, so a hand with no model and no
                    // usable entry reads as a zero dead zone.
                    float.TryParse(AppConfigStore.AppSettings["L_DeadZone"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_DeadZone"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 功能设置：X/Y轴摇杆功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        public bool GetThumOn(HandType hand_type)
        {
            // Fallbacks differ by case. None gives true, but a Left or Right entry that is missing
            // or not a boolean parses to false.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetThumbOn();

            switch (hand_type)
            {
                case HandType.None:
                    return true;
                case HandType.Left:
                    bool.TryParse(AppConfigStore.AppSettings["L_ThumbOn"], out bool x);
                    return x;
                case HandType.Right:
                    bool.TryParse(AppConfigStore.AppSettings["R_ThumbOn"], out bool y);
                    return y;
            }

            return true;
        }

        /// <summary>
        /// 设置是否启用摇杆快捷键模式（X:左快捷键，A:右快捷键）
        /// </summary>
        public bool SetThumbQuickEnabled(HandType hand_type, bool isEnabled)
        {
            // The value goes to the model, when one exists, and also to the cached field. It stays
            // visible through GetThumbQuickEnabled after that hand's model is removed. Nothing
            // here writes the config, so the setting is not kept after the process ends.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetThumbQuickEnabled(isEnabled);
            }

            switch (hand_type)
            {
                case HandType.Left:
                    _leftThumbQuickEnabled = isEnabled;
                    break;
                case HandType.Right:
                    _rightThumbQuickEnabled = isEnabled;
                    break;
                default:
                    // Any other hand type returns false, but only after a model stored under it
                    // has already been updated above.
                    return false;
            }

            return true;
        }


        /// <summary>
        /// 获取摇杆快捷键是否启用
        /// </summary>
        public bool GetThumbQuickEnabled(HandType hand_type)
        {
            // The model's value takes priority. The cached field is used only when the hand has no
            // model, and unknown hand types read as enabled.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                return _deviceCalibrationDatas[hand_type].GetThumbQuickEnabled();
            }

            return hand_type switch
            {
                HandType.Left => _leftThumbQuickEnabled,
                HandType.Right => _rightThumbQuickEnabled,
                _ => true
            };
        }

        /// <summary>
        /// 中指扣板触发阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <param name="trg_value"></param>
        /// <returns></returns>
        public bool SetTriggerValue(HandType hand_type, float trg_value)
        {
            // In the config path, any hand other than Left, including HandType.None, writes the R_
            // key. SetDeadZone rejects None instead.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetTriggerValue(trg_value);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                // The value is written with two decimals, so 47.256f becomes "47.26", and
                // GetTriggerValue later returns 47.26.
                _config.AppSettings.Settings["L_TriggerValue"].Value
                    = trg_value.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
                _config.AppSettings.Settings["R_TriggerValue"].Value
                             = trg_value.ToString("F2", CultureInfo.InvariantCulture);
            }

            // True is returned whenever this save is reached.
            _config.Save();
            return true;
        }


        /// <summary>
        /// 中指扣板触发最小阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <param name="trg_value"></param>
        /// <returns></returns>
        public bool SetTriggerValueMin(HandType hand_type, float trg_value)
        {
            // Stores the minimum separately from SetTriggerValue. In the config path, neither
            // setter compares the minimum with the threshold.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetTriggerValueMin(trg_value);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_TriggerValue_Min"].Value
                             = trg_value.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
                _config.AppSettings.Settings["R_TriggerValue_Min"].Value
                             = trg_value.ToString("F2", CultureInfo.InvariantCulture);
            }

            _config.Save();
            return true;
        }

        /// <summary>
        /// 中指扣板功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public bool SetTriggerOn(HandType hand_type, bool trg_on)
        {
            // Same routing as the threshold setters: model first, otherwise any non-Left hand
            // writes R_TriggerOn.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetTriggerOn(trg_on);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_TriggerOn"].Value
                             = trg_on.ToString();
            }
            else
            {
                _config.AppSettings.Settings["R_TriggerOn"].Value
                              = trg_on.ToString();
            }

            _config.Save();
            return true;
        }

        /// <summary>
        /// 中指扣板触发阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public float GetTriggerValue(HandType hand_type)
        {
            // Model first, then the config. None and unparsable or missing entries give 0.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetTriggerValue();
            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    float.TryParse(AppConfigStore.AppSettings["L_TriggerValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_TriggerValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 中指扣板触发阈值Min
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public float GetTriggerValueMin(HandType hand_type)
        {
            // Model first, then the minimum from the config. A missing entry reads as 0, below the
            // default of 20 set by ResetControllerValue.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetTriggerValueMin();
            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    float.TryParse(AppConfigStore.AppSettings["L_TriggerValue_Min"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_TriggerValue_Min"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 中指扣板功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public bool GetTriggerOn(HandType hand_type)
        {
            // None and the final fallback give true, while a missing or malformed Left or Right
            // entry gives false.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetTriggerOn();
            switch (hand_type)
            {
                case HandType.None:
                    return true;
                case HandType.Left:
                    bool.TryParse(AppConfigStore.AppSettings["L_TriggerOn"], out bool x);
                    return x;
                case HandType.Right:
                    bool.TryParse(AppConfigStore.AppSettings["R_TriggerOn"], out bool y);
                    return y;
            }

            return true;
        }

        /// <summary>
        /// 食指扣板触发阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <param name="grab_value"></param>
        /// <returns></returns>
        public bool SetGrabValue(HandType hand_type, float grab_value)
        {
            // Same pattern as the trigger setters: model if present, otherwise L_GrabValue for
            // Left and R_GrabValue for every other hand.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetGrabValue(grab_value);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_GrabValue"].Value
                             = grab_value.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
                _config.AppSettings.Settings["R_GrabValue"].Value
                             = grab_value.ToString("F2", CultureInfo.InvariantCulture);
            }

            _config.Save();
            return true;
        }


        /// <summary>
        /// 食指扣板触发最大阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <param name="grab_value"></param>
        /// <returns></returns>
        public bool SetGrabValueMax(HandType hand_type, float grab_value)
        {
            // Stores the maximum separately from the threshold; in the config path the two values
            // are not checked against each other.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetGrabValueMax(grab_value);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_GrabValue_Max"].Value
                             = grab_value.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
                _config.AppSettings.Settings["R_GrabValue_Max"].Value
                             = grab_value.ToString("F2", CultureInfo.InvariantCulture);
            }

            _config.Save();
            return true;
        }

        /// <summary>
        /// 食指扣板功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public bool SetGrabOn(HandType hand_type, bool grab_on)
        {
            // Writes "True" or "False" to the config when the hand has no model, so GetGrabOn can
            // read it back.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetGrabOn(grab_on);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_GrabOn"].Value
                             = grab_on.ToString();
            }
            else
            {
                _config.AppSettings.Settings["R_GrabOn"].Value
                              = grab_on.ToString();
            }

            _config.Save();
            return true;
        }


        /// <summary>
        /// 食指扣板触发阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public float GetGrabValue(HandType hand_type)
        {
            // The config value is read only when no model exists; None and bad entries give 0.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetGrabValue();
            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    float.TryParse(AppConfigStore.AppSettings["L_GrabValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_GrabValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 食指扣板触发最大阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public float GetGrabValueMax(HandType hand_type)
        {
            // The config maximum reads as 0 if missing, not the default of 100 set by
            // ResetControllerValue.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetGrabValueMax();
            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    float.TryParse(AppConfigStore.AppSettings["L_GrabValue_Max"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_GrabValue_Max"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 食指扣板功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public bool GetGrabOn(HandType hand_type)
        {
            // A missing or malformed Left or Right entry reads as off; None reads as on.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetGrabOn();
            switch (hand_type)
            {
                case HandType.None:
                    return true;
                case HandType.Left:
                    bool.TryParse(AppConfigStore.AppSettings["L_GrabOn"], out bool x);
                    return x;
                case HandType.Right:
                    bool.TryParse(AppConfigStore.AppSettings["R_GrabOn"], out bool y);
                    return y;
            }

            return true;
        }

        /// <summary>
        /// 拇指扣板触发阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <param name="tb_value"></param>
        /// <returns></returns>
        public bool SetTrackpadValue(HandType hand_type, float tb_value)
        {
            // Model first, otherwise a two-decimal string under L_TrackpadValue for Left or
            // R_TrackpadValue for every other hand.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetTrackpadValue(tb_value);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_TrackpadValue"].Value
                             = tb_value.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
                _config.AppSettings.Settings["R_TrackpadValue"].Value
                             = tb_value.ToString("F2", CultureInfo.InvariantCulture);
            }

            _config.Save();
            return true;
        }

        /// <summary>
        /// 拇指扣板触发最大阈值
        /// </summary>
        /// <param name="hand_type"></param>
        /// <param name="tb_value"></param>
        /// <returns></returns>
        public bool SetTrackpadValueMax(HandType hand_type, float tb_value)
        {
            // Same routing for the trackpad maximum; a value of 100f is written as "100.00".
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetTrackpadValueMax(tb_value);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_TrackpadValue_Max"].Value
                             = tb_value.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
                _config.AppSettings.Settings["R_TrackpadValue_Max"].Value
                             = tb_value.ToString("F2", CultureInfo.InvariantCulture);
            }

            _config.Save();
            return true;
        }

        /// <summary>
        /// 拇指扣板功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        /// <returns></returns>
        public bool SetTrackpadOn(HandType hand_type, bool tb_on)
        {
            // Any non-Left hand without a model writes R_TrackpadOn.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
            {
                _deviceCalibrationDatas[hand_type].SetTrackpadOn(tb_on);
                return true;
            }
            AppConfigEditor _config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (hand_type == HandType.Left)
            {
                _config.AppSettings.Settings["L_TrackpadOn"].Value
                             = tb_on.ToString();
            }
            else
            {
                _config.AppSettings.Settings["R_TrackpadOn"].Value
                              = tb_on.ToString();
            }

            _config.Save();
            return true;
        }

        /// <summary>
        /// Needs both models, so with one glove connected the result is false even if that glove's
        /// power key is on. With both present, either hand being on is enough.
        /// </summary>
        public bool GetPowerKeyOn()
        {
            if (!_deviceCalibrationDatas.ContainsKey(HandType.Left) || !_deviceCalibrationDatas.ContainsKey(HandType.Right))
                return false;

            return _deviceCalibrationDatas[HandType.Left].GetPowerKey() || _deviceCalibrationDatas[HandType.Right].GetPowerKey();
        }

        /// <summary>
        /// All or nothing: both hands are written only when both models exist. There is no config
        /// fallback, so a call made before both gloves send frames changes nothing and returns
        /// false.
        /// </summary>
        public bool SetPowerKeyOn(bool result)
        {
            if(_deviceCalibrationDatas.ContainsKey(HandType.Left) && _deviceCalibrationDatas.ContainsKey(HandType.Right))
            {
                _deviceCalibrationDatas[HandType.Left].SetPowerKey(result);
                _deviceCalibrationDatas[HandType.Right].SetPowerKey(result);
                return true;
            }                
            return false;
        }

        /// <summary>
        /// 功能设置：拇指扣板触发阈值
        /// </summary>
        /// <param name="hand_type"></param>
        public float GetTrackpadValue(HandType hand_type)
        {
            // Model first, then the config; None and unparsable entries give 0.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetTrackpadValue();

            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    float.TryParse(AppConfigStore.AppSettings["L_TrackpadValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_TrackpadValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 功能设置：拇指扣板触发最大阈值
        /// </summary>
        /// <param name="hand_type"></param>
        public float GetTrackpadValueMax(HandType hand_type)
        {
            // The config maximum is parsed with the invariant culture to match the two-decimal
            // strings the setters write.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetTrackpadValueMax();

            switch (hand_type)
            {
                case HandType.None:
                    break;
                case HandType.Left:
                    float.TryParse(AppConfigStore.AppSettings["L_TrackpadValue_Max"], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                    return x;
                case HandType.Right:
                    float.TryParse(AppConfigStore.AppSettings["R_TrackpadValue_Max"], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                    return y;
            }

            return 0;
        }

        /// <summary>
        /// 功能设置：拇指扣板功能开关
        /// </summary>
        /// <param name="hand_type"></param>
        public bool GetTrackpadOn(HandType hand_type)
        {
            // A missing or malformed Left or Right entry reads as off; None and the final fallback
            // read as on.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetTrackpadOn();

            switch (hand_type)
            {
                case HandType.None:
                    return true;
                case HandType.Left:
                    bool.TryParse(AppConfigStore.AppSettings["L_TrackpadOn"], out bool x);
                    return x;
                case HandType.Right:
                    bool.TryParse(AppConfigStore.AppSettings["R_TrackpadOn"], out bool y);
                    return y;
            }

            return true;
        }

        /// <summary>
        /// 功能设置：控制器参数恢复默认
        /// </summary>
        public void ResetControllerValue()
        {
            // Restores eleven settings per hand through the public setters, so each hand's values
            // go to its model if present and to the config otherwise. With no model for either
            // hand, the config is opened and saved twenty-two times. The power key, the quick-key
            // switches and the degree parameters are not changed.
            float _fDeadZone = 0.15f;       //死区默认0.15
            bool _bThumbOn = true;          //摇杆开关默认开
            bool _bTrackpadOn = true;       //拇指扣板开关默认开
            float _fTrackpadValue = 50;     //拇指扣板触发阈值默认50
            float _fTrackpadValue_Max = 100;    //拇指扣板触发最大阈值默认100
            bool _bTriggerOn = true;        //中指扣板开关默认开
            float _fTriggerValue = 50;      //中指扣板触发阈值匹配50
            float _fTriggerValue_Min = 20;  //中指扣板触发最小阈值匹配20
            bool _bGrabOn = true;           //食指扣板开关默认开
            float _fGrabValue = 50;         //食指扣板触发阈值默认50
            float _fGrabValue_Max = 100;    //食指扣板触发最大阈值默认100

            // Left is fully reset before Right. If a setter throws partway through, later settings
            // for both hands are left unchanged.
            SetDeadZone(HandType.Left, _fDeadZone);                 //死区默认0.15

            SetThumbOn(HandType.Left, _bThumbOn);                   //摇杆开关默认开

            SetTrackpadOn(HandType.Left, _bTrackpadOn);             //拇指扣板开关默认开
            SetTrackpadValue(HandType.Left, _fTrackpadValue);       //拇指扣板触发阈值默认50
            SetTrackpadValueMax(HandType.Left, _fTrackpadValue_Max);//拇指扣板触发最大阈值默认100

            SetTriggerOn(HandType.Left, _bTriggerOn);               //中指扣板开关默认开
            SetTriggerValue(HandType.Left, _fTriggerValue);         //中指扣板触发阈值匹配50
            SetTriggerValueMin(HandType.Left, _fTriggerValue_Min);  //中指扣板触发最小阈值匹配20

            SetGrabOn(HandType.Left, _bGrabOn);                     //食指扣板开关默认开
            SetGrabValue(HandType.Left, _fGrabValue);               //食指扣板触发阈值默认50
            SetGrabValueMax(HandType.Left, _fGrabValue_Max);        //食指扣板触发最大阈值默认100

            // Right receives the same values as Left, so after the reset the two hands match.
            SetDeadZone(HandType.Right, _fDeadZone);                //死区默认0.15

            SetThumbOn(HandType.Right, _bThumbOn);                  //摇杆开关默认开

            SetTrackpadOn(HandType.Right, _bTrackpadOn);            //拇指扣板开关默认开
            SetTrackpadValue(HandType.Right, _fTrackpadValue);      //拇指扣板触发阈值默认50
            SetTrackpadValueMax(HandType.Right, _fTrackpadValue_Max);//拇指扣板触发最大阈值默认100

            SetTriggerOn(HandType.Right, _bTriggerOn);              //中指扣板开关默认开
            SetTriggerValue(HandType.Right, _fTriggerValue);        //中指扣板触发阈值匹配50
            SetTriggerValueMin(HandType.Right, _fTriggerValue_Min); //中指扣板触发最小阈值匹配20

            SetGrabOn(HandType.Right, _bGrabOn);                    //食指扣板开关默认开
            SetGrabValue(HandType.Right, _fGrabValue);              //食指扣板触发阈值默认50
            SetGrabValueMax(HandType.Right, _fGrabValue_Max);       //食指扣板触发最大阈值默认100
        }

        /// <summary>
        /// 获取/录制度数参数
        /// </summary>
        /// <param name="euler_type"></param>
        public void SetDegreeParameter(HandType hand_type, float param, BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            // Ignored when the hand has no model; unlike the controller settings, degree
            // parameters have no config fallback here.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                _deviceCalibrationDatas[hand_type].SetDegreeParameter(param, bone_type, euler_type, param_type);
        }

        /// <summary>
        /// 获取/录制度数参数
        /// </summary>
        /// <param name="euler_type"></param>
        public float GetDegreeParameter(HandType hand_type, BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            // -1 marks a hand with no model, so callers must not treat that value as a real angle.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetDegreeParameter(bone_type, euler_type, param_type);

            return -1f;
        }

        /// <summary>
        /// 获取/录制度数参数
        /// </summary>
        /// <param name="euler_type"></param>
        public float GetDegreeParameter1(HandType hand_type, BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            // Same lookup as GetDegreeParameter, through the model's second getter; it also
            // returns -1 for an absent hand.
            if (_deviceCalibrationDatas.ContainsKey(hand_type))
                return _deviceCalibrationDatas[hand_type].GetDegreeParameter1(bone_type, euler_type, param_type);

            return -1f;
        }

        /// <summary>
        /// Resets only hands that currently have a model. A glove that connects later starts with
        /// whatever its newly built model holds.
        /// </summary>
        public void ResetDegreeParameter()
        {
            foreach (var r in _deviceCalibrationDatas)
                r.Value.ResetDegreeParameter();
        }

    }

}
