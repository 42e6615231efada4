using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using Auto_Calibration;
using GloveInputLib;
using VelbeDor.Services;

namespace VelbeDor.Models
{
    /// <summary>
    /// One hand's glove data; CalibrationManager makes one on the hand's first frame. A frame is
    /// DeviceModel's comma-separated row of int16 values:
    ///   [0..11]   bend sensors, rising as the joint bends: thumb base pitch, thumb base yaw, thumb
    ///             middle, thumb tip, then the base and middle joint of index, middle, ring, pinky;
    ///   [12],[13] joystick x, y (-100..100 as the joystick calibrated on the device sends them);
    ///   [14]      keys: bit 0 A, 1 B, 2 joystick press, 3 menu, 4 power, 5 quick key (闪电键);
    ///             bit 7 is set when the joystick module is fitted (DeviceModel.isController20).
    /// The three calibration poses (status 0, 1, 2) record each sensor's lowest and highest
    /// reading, the first pose also its neutral one. Every frame maps the sensors between those
    /// of the last completed calibration (Auto_Cali), makes the joint angles and from them the
    /// InputData that goes to the hand's driver pipe.
    /// </summary>
    public class CalibrationDataModel
    {
        /// <summary>
        /// The int statuses CalibrationManager passes in: the calibration pages set 0, 1, 2 for
        /// their poses and 3 when done; MainWindow sets -1 (not calibrated) and -2 (a hand dropped
        /// out after calibration).
        /// </summary>
        public enum CalibrationStatus
        {
            Paused = -2,
            None = -1,
            Step1 = 0,
            Step2 = 1,
            Step3 = 2,
            Completed = 3
        }

        /// <summary>
        /// Each finger from the base joint (1) to the tip (3).
        /// </summary>
        public enum BoneType
        {
            Thumb1, Thumb2, Thumb3,
            Index1, Index2, Index3,
            Middle1, Middle2, Middle3,
            Ring1, Ring2, Ring3,
            Pinky1, Pinky2, Pinky3
        }

        public enum EulerType { Pitch, Yaw, Roll }

        public enum ParamType { Offset, Coefficient, Balance }

        private const int SensorCount = 12;
        // ShowData takes 31 angles a hand; the glove fills the first 21 (Joints).
        private const int AngleCount = 31;
        private const int KeyA = 1, KeyB = 2, KeyJoystick = 4, KeyMenu = 8, KeyPower = 16, KeyQuick = 32;

        /// <summary>
        /// The angles in output order: for each finger, thumb first, the tip, the middle joint, the
        /// base joint's pitch and its yaw; the thumb base's roll last. So OSCManager finds the
        /// index finger's base pitch at 6 and spread at 7, ControllerWindow the thumb tip at 0, the
        /// index middle joint at 5 and those of middle and ring at 9 and 13. An angle follows its
        /// sensor, mixed with the partner sensor by the joint's Balance, from its value with the
        /// hand open (From) to its value in a fist (To), in degrees: bending negative, spread
        /// positive. The middle finger is the spread reference, so only its Offset moves it.
        /// </summary>
        private static readonly (BoneType Bone, EulerType Euler, int Sensor, int Partner, float From, float To)[] Joints =
        {
            (BoneType.Thumb3, EulerType.Pitch, 3, 2, 0, -60),
            (BoneType.Thumb2, EulerType.Pitch, 2, 3, 0, -60),
            (BoneType.Thumb1, EulerType.Pitch, 0, 2, 0, -45),
            (BoneType.Thumb1, EulerType.Yaw, 1, 0, 0, -30),
            (BoneType.Index3, EulerType.Pitch, 5, 4, 0, -80),
            (BoneType.Index2, EulerType.Pitch, 5, 4, 0, -100),
            (BoneType.Index1, EulerType.Pitch, 4, 5, 0, -90),
            (BoneType.Index1, EulerType.Yaw, 4, 5, 15, 0),
            (BoneType.Middle3, EulerType.Pitch, 7, 6, 0, -80),
            (BoneType.Middle2, EulerType.Pitch, 7, 6, 0, -100),
            (BoneType.Middle1, EulerType.Pitch, 6, 7, 0, -90),
            (BoneType.Middle1, EulerType.Yaw, 6, 7, 0, 0),
            (BoneType.Ring3, EulerType.Pitch, 9, 8, 0, -80),
            (BoneType.Ring2, EulerType.Pitch, 9, 8, 0, -100),
            (BoneType.Ring1, EulerType.Pitch, 8, 9, 0, -90),
            (BoneType.Ring1, EulerType.Yaw, 8, 9, 10, 0),
            (BoneType.Pinky3, EulerType.Pitch, 11, 10, 0, -80),
            (BoneType.Pinky2, EulerType.Pitch, 11, 10, 0, -100),
            (BoneType.Pinky1, EulerType.Pitch, 10, 11, 0, -90),
            (BoneType.Pinky1, EulerType.Yaw, 10, 11, 20, 0),
            (BoneType.Thumb1, EulerType.Roll, 0, 1, 0, 30),
        };

        private readonly string _prefix;
        private readonly float[,,] _degree = new float[15, 3, 3];
        private double[] _offset = new double[SensorCount];
        private double[] _min = new double[SensorCount];
        private double[] _max = new double[SensorCount];
        // The calibration being taken; it replaces the three above when it completes.
        private double[] _newOffset = new double[SensorCount];
        private double[] _newMin = new double[SensorCount];
        private double[] _newMax = new double[SensorCount];
        private double[] _runtime = new double[SensorCount];
        private int _lastStatus = -1;
        private int _keys;
        private InputData _input;
        private string _gloveVersion = string.Empty;
        private bool _isController20;

        private GloveInputLink _link;
        private VrControllerButtons _requested;
        private long _requestedUntil;

        // The joystick as the glove sends it, and its centre and range (software calibration).
        private double[] _joystick = new double[2];
        private double[] _joystickCenter = new double[2];
        private double[] _joystickMin = { -100, -100 };
        private double[] _joystickMax = { 100, 100 };
        private bool _joystickRangeRunning;

        private float _deadZone, _triggerValue, _triggerValueMin, _grabValue, _grabValueMax, _trackpadValue, _trackpadValueMax;
        private bool _thumbOn, _triggerOn, _grabOn, _trackpadOn, _powerKey;
        private bool _thumbQuickEnabled = true;

        public HandType HandType { get; }
        public string SerialNumber { get; private set; } = string.Empty;
        /// <summary>
        /// The glove's firmware version.
        /// </summary>
        public string _Version { get; private set; } = string.Empty;

        /// <summary>
        /// The settings come from the hand's L_ or R_ keys, the ones CalibrationManager reads and
        /// writes while the hand has no model; the model keeps them there too. The link to the
        /// driver opens here, as nothing else opens it.
        /// </summary>
        public CalibrationDataModel(HandType handType)
        {
            HandType = handType;
            _prefix = handType == HandType.Left ? "L_" : "R_";
            _deadZone = ReadFloat("DeadZone");
            _thumbOn = ReadBool("ThumbOn");
            _triggerValue = ReadFloat("TriggerValue");
            _triggerValueMin = ReadFloat("TriggerValue_Min");
            _triggerOn = ReadBool("TriggerOn");
            _grabValue = ReadFloat("GrabValue");
            _grabValueMax = ReadFloat("GrabValue_Max");
            _grabOn = ReadBool("GrabOn");
            _trackpadValue = ReadFloat("TrackpadValue");
            _trackpadValueMax = ReadFloat("TrackpadValue_Max");
            _trackpadOn = ReadBool("TrackpadOn");
            foreach (var joint in Joints)
            {
                foreach (ParamType param in Enum.GetValues<ParamType>())
                {
                    _degree[(int)joint.Bone, (int)joint.Euler, (int)param] = ReadFloat(DegreeKey(joint.Bone, joint.Euler, param), DefaultDegree(param));
                }
            }
            ConnectGloveLink();
        }

        public CalibrationStatus DataParse(string csv, int calibStatus, string serialNum, DeviceModel device, long frameId)
        {
            FrameTimingCsvLogger.MarkDataParseStart(frameId);
            SerialNumber = serialNum;
            _Version = device.FirmwareVersionGlove;
            _gloveVersion = device.FirmwareVersionJoystick;
            _isController20 = device.isController20;

            short[] values = Array.ConvertAll(csv.Split(','), short.Parse);
            // A shorter frame reads as zeros for the sensors, joystick and keys it lacks.
            Array.Resize(ref values, Math.Max(values.Length, 15));
            double[] sensors = values.Take(SensorCount).Select(v => (double)v).ToArray();
            if (calibStatus == 0 && _lastStatus != 0)
            {
                // A new calibration starts from this frame's readings.
                _newMin = (double[])sensors.Clone();
                _newMax = (double[])sensors.Clone();
            }
            if (calibStatus >= 0 && calibStatus <= 2)
            {
                if (calibStatus == 0)
                    _newOffset = sensors;
                Widen(_newMin, _newMax, sensors);
            }
            // It is taken up when it completes, from its last pose (2) to 3; one left earlier, as
            // the pages' Exit buttons do, leaves the last completed calibration in force.
            if (calibStatus == 3 && _lastStatus == 2)
            {
                _offset = _newOffset;
                _min = _newMin;
                _max = _newMax;
            }
            _lastStatus = calibStatus;
            _runtime = Auto_Cali.AutoCali(sensors, _min, _max, 1);

            _joystick = new double[] { values[12], values[13] };
            if (_joystickRangeRunning)
                Widen(_joystickMin, _joystickMax, _joystick);

            // The power and quick keys act once per press, however long they are held.
            int pressed = values[14] & ~_keys;
            _keys = values[14];
            if ((pressed & KeyPower) != 0)
                _powerKey = true;
            if ((pressed & KeyQuick) != 0)
                _thumbQuickEnabled = !_thumbQuickEnabled;

            _input = BuildInput(GetEulerAngleData1(true));
            FrameTimingCsvLogger.MarkDataParseEnd(frameId);

            // While the poses are taken, CalibrationManager's zero pulse holds the driver's hand
            // still, so frames are not written.
            if (calibStatus < 0 || calibStatus > 2)
                _link?.Write(_input, frameId);
            return (CalibrationStatus)calibStatus;
        }

        private static void Widen(double[] min, double[] max, double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                min[i] = Math.Min(min[i], values[i]);
                max[i] = Math.Max(max[i], values[i]);
            }
        }

        private InputData BuildInput(float[] angles)
        {
            var input = new InputData { flexion = new float[20], splay = new float[5] };
            for (int finger = 0; finger < 5; finger++)
            {
                // The finger's angles start at 4 * finger: tip, middle joint, base pitch, base yaw.
                int first = finger * 4;
                input.flexion[first] = Bend(angles, first + 2);
                input.flexion[first + 1] = Bend(angles, first + 1);
                input.flexion[first + 2] = input.flexion[first + 3] = Bend(angles, first);
                input.splay[finger] = Bend(angles, first + 3);
            }

            int keys = _keys;
            input.aButton = (keys & KeyA) != 0;
            input.bButton = (keys & KeyB) != 0;
            input.menu = (keys & KeyMenu) != 0;
            if (_thumbOn && _thumbQuickEnabled)
            {
                input.joyX = Axis(0);
                input.joyY = Axis(1);
                if (Math.Sqrt(input.joyX * input.joyX + input.joyY * input.joyY) < _deadZone)
                    input.joyX = input.joyY = 0;
                input.joyButton = (keys & KeyJoystick) != 0;
            }

            // Each input's travel in percent, as ControllerWindow shows it against the two marks
            // of its range: from the lower mark it is touched (the trigger starts to move), from
            // the upper one pressed.
            if (_triggerOn)
            {
                float trigger = Math.Abs(angles[5]);
                input.trgValue = _triggerValue > _triggerValueMin ? Math.Clamp((trigger - _triggerValueMin) / (_triggerValue - _triggerValueMin), 0, 1) : trigger >= _triggerValue ? 1 : 0;
                input.trgButton = trigger >= _triggerValue;
            }
            if (_grabOn)
            {
                float grab = Math.Min(Math.Abs(angles[9]), Math.Abs(angles[13]));
                input.grabTouch = grab >= _grabValue;
                input.grab = grab >= _grabValueMax;
            }
            if (_trackpadOn)
                input.trackpad_touch = Math.Abs(angles[0]) / 60 * 100 >= _trackpadValue;

            // Buttons asked for through RequestControllerInput are held down until their time ends.
            if (Environment.TickCount64 < _requestedUntil)
            {
                VrControllerButtons buttons = _requested;
                input.menu |= buttons.HasFlag(VrControllerButtons.System);
                input.aButton |= buttons.HasFlag(VrControllerButtons.A);
                input.bButton |= buttons.HasFlag(VrControllerButtons.B);
                input.joyButton |= buttons.HasFlag(VrControllerButtons.Joystick);
                if (buttons.HasFlag(VrControllerButtons.Trigger))
                {
                    input.trgButton = true;
                    input.trgValue = 1;
                }
                if (buttons.HasFlag(VrControllerButtons.Grab))
                    input.grab = input.grabTouch = true;
                input.trackpad_touch |= buttons.HasFlag(VrControllerButtons.Trackpad);
                input.pinch |= buttons.HasFlag(VrControllerButtons.Pinch);
            }
            return input;
        }

        /// <summary>
        /// How far an angle has gone from its open-hand value to its fist value, 0 to 1.
        /// </summary>
        private static float Bend(float[] angles, int index)
        {
            var joint = Joints[index];
            return joint.To == joint.From ? 0 : Math.Clamp((angles[index] - joint.From) / (joint.To - joint.From), 0, 1);
        }

        /// <summary>
        /// -1..1 from the joystick's centre to the end of its range on that side.
        /// </summary>
        private float Axis(int axis)
        {
            double value = _joystick[axis] - _joystickCenter[axis];
            double span = value >= 0 ? _joystickMax[axis] - _joystickCenter[axis] : _joystickCenter[axis] - _joystickMin[axis];
            return span > 0 ? (float)Math.Clamp(value / span, -1, 1) : 0;
        }

        public InputData GetInputData() => _input;

        /// <summary>
        /// The angles of GetEulerAngleData1, comma-separated with a dot decimal point.
        /// </summary>
        public string GetEulerAngleData(bool withParameter)
        {
            return string.Join(",", GetEulerAngleData1(withParameter).Select(a => a.ToString("F2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The latest frame's joint angles in degrees, in the order of Joints. withParameter applies
        /// the hand settings' coefficient, offset and balance; without them an angle follows its
        /// own sensor from From to To.
        /// </summary>
        public float[] GetEulerAngleData1(bool withParameter)
        {
            float[] angles = new float[AngleCount];
            double[] runtime = _runtime;
            for (int i = 0; i < Joints.Length; i++)
            {
                var joint = Joints[i];
                float coefficient = 1, offset = 0, balance = 0;
                if (withParameter)
                {
                    coefficient = _degree[(int)joint.Bone, (int)joint.Euler, (int)ParamType.Coefficient];
                    offset = _degree[(int)joint.Bone, (int)joint.Euler, (int)ParamType.Offset];
                    balance = _degree[(int)joint.Bone, (int)joint.Euler, (int)ParamType.Balance];
                }
                double bend = (1 - balance) * runtime[joint.Sensor] + balance * runtime[joint.Partner];
                angles[i] = offset + coefficient * (joint.From + (joint.To - joint.From) * (float)bend);
            }
            return angles;
        }

        /// <summary>
        /// Each sensor's reading in the first pose.
        /// </summary>
        public double[] GetCalibrationInfoOffset() => _offset;
        public double[] GetCalibrationInfoMin() => _min;
        public double[] GetCalibrationInfoMax() => _max;
        /// <summary>
        /// Each sensor's latest reading between its min (0) and max (1).
        /// </summary>
        public double[] GetCalibrationInfoRuntime() => _runtime;

        /// <summary>
        /// The joystick module's firmware version.
        /// </summary>
        public string GetGloveVersion() => _gloveVersion;

        /// <summary>
        /// True for a glove with the joystick module (controller 2.0), which calibrates its
        /// joystick itself.
        /// </summary>
        public bool GetControllerVersion() => _isController20;

        /// <summary>
        /// Opens the link to the driver unless it is open; the link keeps reconnecting its pipe.
        /// </summary>
        public void ConnectGloveLink() => _link ??= new GloveInputLink(HandType);

        /// <summary>
        /// Closes the link; frames are no longer sent until ConnectGloveLink.
        /// </summary>
        public void DisconnectGloveLink()
        {
            _link?.Dispose();
            _link = null;
        }

        public bool GetGloveLinkStatus() => _link != null && _link.GetConnection();

        public void SendZeroInput() => _link?.Relax();

        public void RequestControllerInput(VrControllerButtons buttons, int holdMs)
        {
            _requested = buttons;
            _requestedUntil = Environment.TickCount64 + holdMs;
        }

        /// <summary>
        /// The joystick's position now becomes its centre.
        /// </summary>
        public void CalibrationCenterData() => _joystickCenter = (double[])_joystick.Clone();

        /// <summary>
        /// From now until StopCalibrationRangeData, the joystick's range is where it goes.
        /// </summary>
        public void StartCalibrationRangeData()
        {
            _joystickMin = (double[])_joystickCenter.Clone();
            _joystickMax = (double[])_joystickCenter.Clone();
            _joystickRangeRunning = true;
        }

        public void StopCalibrationRangeData() => _joystickRangeRunning = false;

        public void SetDeadZone(float dead_zone) => Save("DeadZone", _deadZone = dead_zone);
        public float GetDeadZone() => _deadZone;
        public void SetThumbOn(bool thumb_on) => Save("ThumbOn", _thumbOn = thumb_on);
        public bool GetThumbOn() => _thumbOn;
        /// <summary>
        /// The quick key turns this over on the glove; it is not kept in the settings.
        /// </summary>
        public void SetThumbQuickEnabled(bool isEnabled) => _thumbQuickEnabled = isEnabled;
        public bool GetThumbQuickEnabled() => _thumbQuickEnabled;
        public void SetTriggerValue(float trg_value) => Save("TriggerValue", _triggerValue = trg_value);
        public float GetTriggerValue() => _triggerValue;
        public void SetTriggerValueMin(float trg_value) => Save("TriggerValue_Min", _triggerValueMin = trg_value);
        public float GetTriggerValueMin() => _triggerValueMin;
        public void SetTriggerOn(bool trg_on) => Save("TriggerOn", _triggerOn = trg_on);
        public bool GetTriggerOn() => _triggerOn;
        public void SetGrabValue(float grab_value) => Save("GrabValue", _grabValue = grab_value);
        public float GetGrabValue() => _grabValue;
        public void SetGrabValueMax(float grab_value) => Save("GrabValue_Max", _grabValueMax = grab_value);
        public float GetGrabValueMax() => _grabValueMax;
        public void SetGrabOn(bool grab_on) => Save("GrabOn", _grabOn = grab_on);
        public bool GetGrabOn() => _grabOn;
        public void SetTrackpadValue(float tb_value) => Save("TrackpadValue", _trackpadValue = tb_value);
        public float GetTrackpadValue() => _trackpadValue;
        public void SetTrackpadValueMax(float tb_value) => Save("TrackpadValue_Max", _trackpadValueMax = tb_value);
        public float GetTrackpadValueMax() => _trackpadValueMax;
        public void SetTrackpadOn(bool tb_on) => Save("TrackpadOn", _trackpadOn = tb_on);
        public bool GetTrackpadOn() => _trackpadOn;

        /// <summary>
        /// Set by a press of the glove's power key, cleared by whoever acts on it.
        /// </summary>
        public bool GetPowerKey() => _powerKey;
        public void SetPowerKey(bool result) => _powerKey = result;

        public void SetDegreeParameter(float param, BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            param_type = MiddleYawParam(bone_type, euler_type, param_type);
            _degree[(int)bone_type, (int)euler_type, (int)param_type] = param;
            Save(DegreeKey(bone_type, euler_type, param_type), param.ToString(CultureInfo.InvariantCulture));
        }

        public float GetDegreeParameter(BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            param_type = MiddleYawParam(bone_type, euler_type, param_type);
            return _degree[(int)bone_type, (int)euler_type, (int)param_type];
        }

        /// <summary>
        /// The middle finger's yaw has no sensor, so the hand settings show its one slider (the
        /// coefficient row, titled offset) as its Offset.
        /// </summary>
        private static ParamType MiddleYawParam(BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            return bone_type == BoneType.Middle1 && euler_type == EulerType.Yaw && param_type == ParamType.Coefficient ? ParamType.Offset : param_type;
        }

        /// <summary>
        /// The value the hand settings' slider shows: the same one as GetDegreeParameter.
        /// </summary>
        public float GetDegreeParameter1(BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            return GetDegreeParameter(bone_type, euler_type, param_type);
        }

        /// <summary>
        /// Every joint back to coefficient 1, offset 0 and balance 0, saved at once.
        /// </summary>
        public void ResetDegreeParameter()
        {
            AppConfigEditor config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (var joint in Joints)
            {
                foreach (ParamType param in Enum.GetValues<ParamType>())
                {
                    _degree[(int)joint.Bone, (int)joint.Euler, (int)param] = DefaultDegree(param);
                    config.AppSettings.Settings[_prefix + DegreeKey(joint.Bone, joint.Euler, param)].Value = DefaultDegree(param).ToString(CultureInfo.InvariantCulture);
                }
            }
            config.Save();
        }

        private static float DefaultDegree(ParamType param) => param == ParamType.Coefficient ? 1 : 0;

        /// <summary>
        /// e.g. Output_Middle1_Yaw for an offset (AppConfigStore has its default),
        /// Output_Index1_Pitch_Coefficient for the others.
        /// </summary>
        private static string DegreeKey(BoneType bone_type, EulerType euler_type, ParamType param_type)
        {
            return $"Output_{bone_type}_{euler_type}" + (param_type == ParamType.Offset ? "" : "_" + param_type);
        }

        private float ReadFloat(string name, float fallback = 0)
        {
            return float.TryParse(AppConfigStore.AppSettings[_prefix + name], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;
        }

        private bool ReadBool(string name)
        {
            bool.TryParse(AppConfigStore.AppSettings[_prefix + name], out bool value);
            return value;
        }

        private void Save(string name, float value) => Save(name, value.ToString("F2", CultureInfo.InvariantCulture));

        private void Save(string name, bool value) => Save(name, value.ToString());

        private void Save(string name, string value)
        {
            AppConfigEditor config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings[_prefix + name].Value = value;
            config.Save();
        }
    }
}
