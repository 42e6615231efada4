/*
 * Turns the glove's joint angles into UDP messages for two kinds of receiver. InitialSetup
 * subscribes to the calibration manager and loads connection settings through DataRead. It then
 * starts a timer that runs SendMessage every 8 ms. Each tick pulls two comma-separated angle
 * strings and two input records, one of each per hand, and parses 23 angles per hand. From them it
 * sends 4-bit boolean avatar parameters through the OSC sender, and bone rotations and blend
 * values on /VMC/Ext addresses through the VMC sender, but only to a sender that StartSend has
 * created. The senders, addresses and flags are static fields shared by the timer thread and UI
 * callers; StopSend and DataWrite close or save them.
 */
using VelbeDor.Events;
using VelbeDor.Models;
using CoreOSC;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Timers;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Windows;
using Quaternion = System.Numerics.Quaternion;
using GloveInputLib;
using System.Globalization;
using System.Threading;
using VelbeDor.Services;

namespace VelbeDor.Setting
{
    /// <summary>
    /// All state lives in static fields, so every instance shares the same senders, addresses,
    /// timer and angle strings; the Instance property is the usual way in.
    /// </summary>
    public class OSCManager
    {
        private static OSCManager instance = null;
        /// <summary>
        /// The singleton is created on first access with ??=, and nothing runs until InitialSetup
        /// is called on it.
        /// </summary>
        public static OSCManager Instance => instance ??= new OSCManager();
        /// <summary>
        /// The timer is disposed first, so that no new tick starts while both outputs are being
        /// stopped. For OSC, StopSend sends a last HandTrack=false before it closes. The class does
        /// not implement IDisposable, so callers must call this method themselves.
        /// </summary>
        public void Dispose()
        {
            SendTimer?.Dispose();
            StopSend(ConnectType.OSC);
            StopSend(ConnectType.VMC);
        }
        /// <summary>
        /// Picks which sender, address and flag StartSend, StopSend and SetConnectParam work on.
        /// </summary>
        public enum ConnectType { OSC, VMC, Driver}

        private CalibrationManager _CalibrationManager;
        /// <summary>
        /// Comma-separated angle strings, one per hand. OnCalibration writes them when a
        /// calibration event arrives, and SendMessage overwrites them on every tick once the
        /// calibration status is 3.
        /// </summary>
        private static string LeftAngleData, RightAngleData;
        /// <summary>
        /// Joystick and button state per hand, read again each tick and used only for the VMC blend
        /// values.
        /// </summary>
        private static InputData LeftInputData, RightInputData;

        public static bool SendOffset = false;
        public static string LanguageIndex;
        public static int StreamIndex = 0;

        private static JObject JsonObj;
        /// <summary>
        /// Built from the application base directory, not the working directory, so it points next
        /// to the executable.
        /// </summary>
        private static readonly string JsonFile = AppDomain.CurrentDomain.BaseDirectory + "Shape.json";
        public static string UnityWin;

        /// <summary>
        /// Created in InitialSetup and kept in a static field, so the timer stays reachable and
        /// keeps firing until Dispose.
        /// </summary>
        private static System.Threading.Timer SendTimer;
        /// <summary>
        /// Each sender is null until StartSend creates it. StopSend closes it and sets it back to
        /// null, and SendMessage checks both the flag and the sender before sending anything.
        /// </summary>
        private static UDPSender OSC_Sender, VMC_Sender, DriverSender;
        /// <summary>
        /// Taken both by the VMC block of SendMessage and by StopSend for VMC, so that the sender
        /// cannot be swapped out halfway through a frame.
        /// </summary>
        private static readonly object VmcSenderLock = new object();

        /// <summary>
        /// DataRead fills the addresses and ports from the app config, and SetConnectParam
        /// overwrites them; StartSend reads them when it builds a sender.
        /// </summary>
        public static string OSC_IP { get; private set; }
        public static string VMC_IP { get; private set; }
        /// <summary>
        /// A port stays 0 when the config value is missing or not a number, because int.TryParse
        /// outputs 0 on failure.
        /// </summary>
        public static int OSC_PORT { get; private set; } = 0;
        public static int VMC_PORT { get; private set; }
        /// <summary>
        /// True only while sending is wanted. DataRead can set these flags from the config without
        /// creating a sender, so sending still waits for StartSend.
        /// </summary>
        public static bool OSC_State { get; private set; } = false;
        public static bool VMC_State { get; private set; }

        /// <summary>
        /// 30 bone names: 15 for the left hand, then 15 for the right, in thumb, index, middle,
        /// ring, little order. SendMessage pairs name i with AllRotations[i], so the count and
        /// order here must match that list.
        /// </summary>
        private static readonly List<string> NameOfFingerBones = new List<string> { "LeftThumbProximal", "LeftThumbIntermediate", "LeftThumbDistal",
                                                                                    "LeftIndexProximal", "LeftIndexIntermediate", "LeftIndexDistal",
                                                                                    "LeftMiddleProximal", "LeftMiddleIntermediate", "LeftMiddleDistal",
                                                                                    "LeftRingProximal", "LeftRingIntermediate", "LeftRingDistal",
                                                                                    "LeftLittleProximal", "LeftLittleIntermediate", "LeftLittleDistal",
                                                                                    "RightThumbProximal", "RightThumbIntermediate", "RightThumbDistal",
                                                                                    "RightIndexProximal", "RightIndexIntermediate", "RightIndexDistal",
                                                                                    "RightMiddleProximal", "RightMiddleIntermediate", "RightMiddleDistal",
                                                                                    "RightRingProximal", "RightRingIntermediate", "RightRingDistal",
                                                                                    "RightLittleProximal", "RightLittleIntermediate", "RightLittleDistal",};
        /// <summary>
        /// Five body bones, each sent every VMC tick with zero position and identity rotation (0,
        /// 0, 0, 1).
        /// </summary>
        private static readonly List<string> NameOfOtherBones = new List<string> { "Hips", "Spine", "Chest",
                                                                                    "Neck", "Head"};
        /// <summary>
        /// 16 blend names, 8 per hand. Each index is paired with the input value sent at the same
        /// position in SendMessage; for example, index 4 carries aButton and index 7 carries menu.
        /// </summary>
        private static readonly List<string> BlendShape_Input = new List<string> {  "LeftJoy_Right", "LeftJoy_Left", "LeftJoy_Up", "LeftJoy_Down",
                                                                                    "LeftJoy_Button", "LeftJoy_Press", "LeftMenu", "LeftClick",

                                                                                    "RightJoy_Right", "RightJoy_Left", "RightJoy_Up", "RightJoy_Down",
                                                                                    "RightJoy_Button", "RightJoy_Press", "RightMenu", "RightClick"
                                                                        };
        /// <summary>
        /// Rebuilt on every VMC tick with exactly 30 rotations, matched by index to
        /// NameOfFingerBones.
        /// </summary>
        private List<Quaternion> AllRotations;
        /// <summary>
        /// Stores the manager and subscribes before the timer exists, so the first tick always
        /// finds _CalibrationManager set. DataRead runs before the timer is created, so the
        /// settings and culture are in place first.
        /// </summary>
        public void InitialSetup(CalibrationManager calibrationManager)
        {
            _CalibrationManager = calibrationManager;
            _CalibrationManager.Calibration += OnCalibration;
            DataRead();
            // A due time of 0 and a period of 8 ms start the first tick at once on a thread-pool
            // thread. System.Threading.Timer does not wait for a tick to finish, so a tick that
            // runs longer than 8 ms can overlap the next one.
            SendTimer = new System.Threading.Timer(SendMessage, null, 0, 8);
            System.GC.KeepAlive(SendTimer);
        }
        /// <summary>
        /// Ignores any sender that is not a CalibrationDataModel. Whatever it writes here lasts
        /// only until the next tick with status 3, which reloads both strings from the manager.
        /// </summary>
        private void OnCalibration(object sender, CalibrationEventArgs e)
        {
            CalibrationDataModel model = sender as CalibrationDataModel;
            if (model == null)
            {
                return;
            }

            // Any hand type other than Left is treated as the right hand.
            if (model.HandType == HandType.Left)
            {
                model.GetInputData();
                LeftAngleData = model.GetEulerAngleData(true);
            }
            else
            {
                RightAngleData = model.GetEulerAngleData(true);
            }
        }
        /// <summary>
        /// Runs on the timer thread. It parses both hands into named floats, then fills the OSC
        /// block and the VMC block independently from those floats. The right-hand fields use the
        /// same 23 positions as the left.
        /// </summary>
        private void SendMessage(object state)
        {
            // Any status other than 3 skips the whole tick, the VMC output included, so receivers
            // get nothing until calibration reports 3.
            if (_CalibrationManager.GetCalibrationStatus() != 3)
                return;

            LeftAngleData = _CalibrationManager.GetCalibrationData(HandType.Left);
            RightAngleData = _CalibrationManager.GetCalibrationData(HandType.Right);
            LeftInputData = _CalibrationManager.GetGloveInputData(HandType.Left);
            RightInputData = _CalibrationManager.GetGloveInputData(HandType.Right);

            // If either hand has no data, the tick is dropped, so a single calibrated hand sends
            // nothing.
            if (string.IsNullOrEmpty(LeftAngleData) || string.IsNullOrEmpty(RightAngleData)) return;
            string[] LAdata = LeftAngleData.Split(',');
            // Parsing runs outside the try block. A string with fewer than 23 fields, or a field
            // that is not a number, throws out of the timer callback instead of being logged.
            string[] RAdata = RightAngleData.Split(',');
            // Convert.ToSingle parses with the en-US culture that DataRead set just before
            // InitialSetup created the timer: the timer carries it to every tick.
            float LThumbMetacarpal_pitch = Convert.ToSingle(LAdata[0]);
            float LThumbProximal_yaw = Convert.ToSingle(LAdata[1]);
            float LThumbProximal_pitch = Convert.ToSingle(LAdata[2]);
            float LThumbIntermediate_pitch = Convert.ToSingle(LAdata[3]);
            float LThumbProximal_roll = Convert.ToSingle(LAdata[4]);
            float LThumbIntermediate_roll = Convert.ToSingle(LAdata[5]);
            float LIndexProximal_pitch = Convert.ToSingle(LAdata[6]);
            float LIndexProximal_roll = Convert.ToSingle(LAdata[7]);
            float LIndexIntermediate_pitch = Convert.ToSingle(LAdata[8]);
            float LIndexIntermediate_roll = Convert.ToSingle(LAdata[9]);
            float LIndexDistal_pitch = Convert.ToSingle(LAdata[10]);
            float LMiddleProximal_pitch = Convert.ToSingle(LAdata[11]);
            float LMiddleProximal_roll = Convert.ToSingle(LAdata[12]);
            float LMiddleIntermediate_pitch = Convert.ToSingle(LAdata[13]);
            float LMiddleIntermediate_roll = Convert.ToSingle(LAdata[14]);
            float LMiddleDistal_pitch = Convert.ToSingle(LAdata[15]);
            float LRingProximal_pitch = Convert.ToSingle(LAdata[16]);
            float LRingProximal_roll = Convert.ToSingle(LAdata[17]);
            float LRingIntermediate_pitch = Convert.ToSingle(LAdata[18]);
            float LRingIntermediate_roll = Convert.ToSingle(LAdata[19]);
            float LRingDistal_pitch = Convert.ToSingle(LAdata[20]);
            float LLittleProximal_pitch = Convert.ToSingle(LAdata[21]);
            float LLittleProximal_roll = Convert.ToSingle(LAdata[22]);
            float RThumbMetacarpal_pitch = Convert.ToSingle(RAdata[0]);
            float RThumbProximal_yaw = Convert.ToSingle(RAdata[1]);
            float RThumbProximal_pitch = Convert.ToSingle(RAdata[2]);
            float RThumbIntermediate_pitch = Convert.ToSingle(RAdata[3]);
            float RThumbProximal_roll = Convert.ToSingle(RAdata[4]);
            float RThumbIntermediate_roll = Convert.ToSingle(RAdata[5]);
            float RIndexProximal_pitch = Convert.ToSingle(RAdata[6]);
            float RIndexProximal_roll = Convert.ToSingle(RAdata[7]);
            float RIndexIntermediate_pitch = Convert.ToSingle(RAdata[8]);
            float RIndexIntermediate_roll = Convert.ToSingle(RAdata[9]);
            float RIndexDistal_pitch = Convert.ToSingle(RAdata[10]);
            float RMiddleProximal_pitch = Convert.ToSingle(RAdata[11]);
            float RMiddleProximal_roll = Convert.ToSingle(RAdata[12]);
            float RMiddleIntermediate_pitch = Convert.ToSingle(RAdata[13]);
            float RMiddleIntermediate_roll = Convert.ToSingle(RAdata[14]);
            float RMiddleDistal_pitch = Convert.ToSingle(RAdata[15]);
            float RRingProximal_pitch = Convert.ToSingle(RAdata[16]);
            float RRingProximal_roll = Convert.ToSingle(RAdata[17]);
            float RRingIntermediate_pitch = Convert.ToSingle(RAdata[18]);
            float RRingIntermediate_roll = Convert.ToSingle(RAdata[19]);
            float RRingDistal_pitch = Convert.ToSingle(RAdata[20]);
            float RLittleProximal_pitch = Convert.ToSingle(RAdata[21]);
            float RLittleProximal_roll = Convert.ToSingle(RAdata[22]);
            // This block is not under a lock. Each parameter family is quantised by
            // GetBoolParamaters into four bools and sent as four addresses. The address suffix is
            // the bit weight: ...1 gets array element 3, and ...8 gets element 0.
            if (OSC_State && OSC_Sender != null)
            {
         
                try
                {
                    // The variables named _L read right-hand fields and go to Right* addresses.
                    // Example: RThumbProximal_pitch = 0 gives 80/80 - 0.82 = 0.18, and the nearest
                    // 1/i is 1/6 (distance 0.013). 6 is 0110, so RightThumb12 and RightThumb14 are
                    // true.
                    bool[] ThumbPitch_L = GetBoolParamaters((RThumbProximal_pitch + 80) / 80 - 0.82f);
                    // Example: yaw 10 gives 40/40 = 1, so code 1 and only RightThumb21 is true.
                    // Yaw -10 gives 0.5, so code 2 and only RightThumb22 is true.
                    bool[] ThumbRoll_L = GetBoolParamaters((RThumbProximal_yaw + 30f) / 40f);
                    bool[] ThumbSpread_L = GetBoolParamaters((RThumbMetacarpal_pitch + 80f) / 65f);
                    // Which parsed field feeds each family is fixed here; for example, the thumb
                    // bend reads position 20 of the string. (x + 45) / 60 equals 1 at x = 15,
                    // which gives code 1.
                    bool[] ThumbBend_L = GetBoolParamaters((RRingDistal_pitch + 45f) / 60f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb11", ThumbPitch_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb12", ThumbPitch_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb14", ThumbPitch_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb18", ThumbPitch_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb21", ThumbRoll_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb22", ThumbRoll_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb24", ThumbRoll_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb28", ThumbRoll_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb31", ThumbSpread_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb32", ThumbSpread_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb34", ThumbSpread_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb38", ThumbSpread_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb1spread1", ThumbBend_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb1spread2", ThumbBend_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb1spread4", ThumbBend_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightThumb1spread8", ThumbBend_L[0]));

                    // The same mapping as for the right thumb, but with 0.5 subtracted instead of
                    // 0.82. At pitch 0 the value is 0.5, so the code is 2 and only LeftThumb12 is
                    // true.
                    bool[] ThumbPitch_R = GetBoolParamaters((LThumbProximal_pitch + 80) / 80 - 0.5f);
                    bool[] ThumbRoll_R = GetBoolParamaters((LThumbProximal_yaw + 30f) / 40f);
                    bool[] ThumbSpread_R = GetBoolParamaters((LThumbMetacarpal_pitch + 80f) / 65f);
                    bool[] ThumbBend_R = GetBoolParamaters((LRingDistal_pitch + 45f) / 60f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb11", ThumbPitch_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb12", ThumbPitch_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb14", ThumbPitch_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb18", ThumbPitch_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb21", ThumbRoll_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb22", ThumbRoll_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb24", ThumbRoll_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb28", ThumbRoll_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb31", ThumbSpread_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb32", ThumbSpread_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb34", ThumbSpread_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb38", ThumbSpread_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb1spread1", ThumbBend_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb1spread2", ThumbBend_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb1spread4", ThumbBend_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftThumb1spread8", ThumbBend_R[0]));

                    // Dividing by 90 instead of 80 means a pitch of 10 reaches exactly 1, which is
                    // code 1.
                    bool[] IndexPitch_L = GetBoolParamaters((RIndexProximal_pitch + 80) / 90f);
                    // The (x + 87) / 87 form maps 0 to 1 (code 1) and -43.5 to 0.5 (code 2). It is
                    // reused for several roll and pitch families below.
                    bool[] IndexRoll_L = GetBoolParamaters((RThumbIntermediate_roll + 87) / 87);
                    // This value has no offset. A roll of 10 gives 0.5, which is code 2, while a
                    // roll of 0 or any negative roll comes nearest to 1/15, which is code 15 with
                    // all four bits on.
                    bool[] IndexSpread_L = GetBoolParamaters(RIndexProximal_roll / 20f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex11", IndexPitch_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex12", IndexPitch_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex14", IndexPitch_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex18", IndexPitch_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex21", IndexRoll_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex22", IndexRoll_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex24", IndexRoll_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex28", IndexRoll_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex1spread1", IndexSpread_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex1spread2", IndexSpread_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex1spread4", IndexSpread_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightIndex1spread8", IndexSpread_L[0]));

                    bool[] IndexPitch_R = GetBoolParamaters((LIndexProximal_pitch + 80) / 90f);
                    bool[] IndexRoll_R = GetBoolParamaters((LThumbIntermediate_roll + 87) / 87);
                    bool[] IndexSpread_R = GetBoolParamaters(LIndexProximal_roll / 20f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex11", IndexPitch_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex12", IndexPitch_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex14", IndexPitch_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex18", IndexPitch_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex21", IndexRoll_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex22", IndexRoll_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex24", IndexRoll_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex28", IndexRoll_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex1spread1", IndexSpread_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex1spread2", IndexSpread_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex1spread4", IndexSpread_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftIndex1spread8", IndexSpread_R[0]));

                    // Example: x = -60 gives 20/80 = 0.25, so code 4, and only RightMiddle14 is
                    // true.
                    bool[] MiddlePitch_L = GetBoolParamaters((RIndexDistal_pitch + 80) / 80);
                    bool[] MiddleRoll_L = GetBoolParamaters((RIndexIntermediate_roll + 87) / 87);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle11", MiddlePitch_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle12", MiddlePitch_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle14", MiddlePitch_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle18", MiddlePitch_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle21", MiddleRoll_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle22", MiddleRoll_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle24", MiddleRoll_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightMiddle28", MiddleRoll_L[0]));

                    bool[] MiddlePitch_R = GetBoolParamaters((LIndexDistal_pitch + 80) / 80);
                    bool[] MiddleRoll_R = GetBoolParamaters((LIndexIntermediate_roll + 87) / 87);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle11", MiddlePitch_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle12", MiddlePitch_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle14", MiddlePitch_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle18", MiddlePitch_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle21", MiddleRoll_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle22", MiddleRoll_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle24", MiddleRoll_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftMiddle28", MiddleRoll_R[0]));

                    bool[] RingPitch_L = GetBoolParamaters((RMiddleIntermediate_roll + 87) / 87);
                    bool[] RingRoll_L = GetBoolParamaters((RMiddleIntermediate_pitch + 87) / 87);
                    // Dividing by 12: 6 gives 0.5 (code 2) and 4 gives 0.333 (code 3). Values of
                    // 36 or more make the value 3 or more, which leaves the code at 0.
                    bool[] RingSpread_L = GetBoolParamaters(RMiddleDistal_pitch / 12f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing11", RingPitch_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing12", RingPitch_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing14", RingPitch_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing18", RingPitch_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing21", RingRoll_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing22", RingRoll_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing24", RingRoll_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing28", RingRoll_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing1spread1", RingSpread_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing1spread2", RingSpread_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing1spread4", RingSpread_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightRing1spread8", RingSpread_L[0]));


                    bool[] RingPitch_R = GetBoolParamaters((LMiddleIntermediate_roll + 87) / 87);
                    bool[] RingRoll_R = GetBoolParamaters((LMiddleIntermediate_pitch + 87) / 87);
                    bool[] RingSpread_R = GetBoolParamaters(LMiddleDistal_pitch / 12f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing11", RingPitch_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing12", RingPitch_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing14", RingPitch_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing18", RingPitch_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing21", RingRoll_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing22", RingRoll_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing24", RingRoll_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing28", RingRoll_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing1spread1", RingSpread_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing1spread2", RingSpread_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing1spread4", RingSpread_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftRing1spread8", RingSpread_R[0]));

                    // Example: x = -50 gives 25/75 = 0.333, the nearest 1/i is 1/3, and code 3
                    // sets Pinky11 and Pinky12.
                    bool[] PinkyPitch_L = GetBoolParamaters((RRingIntermediate_pitch + 75) / 75);
                    bool[] PinkyRoll_L = GetBoolParamaters((RRingProximal_roll + 90) / 90);
                    // A roll of 20 gives 0.5, which is code 2; a roll of 0 gives code 15.
                    bool[] PinkySpread_L = GetBoolParamaters(RRingIntermediate_roll / 40f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky11", PinkyPitch_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky12", PinkyPitch_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky14", PinkyPitch_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky18", PinkyPitch_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky21", PinkyRoll_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky22", PinkyRoll_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky24", PinkyRoll_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky28", PinkyRoll_L[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky1spread1", PinkySpread_L[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky1spread2", PinkySpread_L[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky1spread4", PinkySpread_L[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/RightPinky1spread8", PinkySpread_L[0]));


                    bool[] PinkyPitch_R = GetBoolParamaters((LRingIntermediate_pitch + 75) / 75);
                    bool[] PinkyRoll_R = GetBoolParamaters((LRingProximal_roll + 90) / 90);
                    bool[] PinkySpread_R = GetBoolParamaters(LRingIntermediate_roll / 40f);
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky11", PinkyPitch_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky12", PinkyPitch_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky14", PinkyPitch_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky18", PinkyPitch_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky21", PinkyRoll_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky22", PinkyRoll_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky24", PinkyRoll_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky28", PinkyRoll_R[0]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky1spread1", PinkySpread_R[3]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky1spread2", PinkySpread_R[2]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky1spread4", PinkySpread_R[1]));
                    OSC_Sender.Send(new OscMessage("/avatar/parameters/LeftPinky1spread8", PinkySpread_R[0]));
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so the timer keeps running. The OSC
                    // messages left in this tick are skipped, but the VMC block below still runs.
                    Console.WriteLine(e);
                }
            }

            // StopSend closes and clears the VMC sender under the same lock, so it cannot do so
            // while this block sends.
            lock (VmcSenderLock)
            {
                // Needs both the flag and a live sender. Because StopSend clears both under this
                // lock, a frame is either sent whole or not started.
                if(VMC_State && VMC_Sender != null)
                {
                    foreach(string Name in NameOfOtherBones)
                    {
                        // The arguments are the bone name, the position x, y, z and the rotation
                        // x, y, z, w.
                        OscMessage messageToSend = new OscMessage("/VMC/Ext/Bone/Pos", Name, 0f, 0f, 0f, 0f, 0f, 0f, 1f);
                        VMC_Sender.Send(messageToSend);
                    }
                    // Entry i is sent under NameOfFingerBones[i], so entry 0 becomes
                    // LeftThumbProximal whatever fields build it. Left entries mostly negate the
                    // angle they place on the third axis, and right entries mostly keep it
                    // positive; the thumb entries scale some angles by 1.2 or 0.3.
                    AllRotations = new List<Quaternion>
                    {
                        /*Left*/
                        EulerToQuaternion(LLittleProximal_pitch, LIndexProximal_roll, -LIndexProximal_pitch),
                        EulerToQuaternion(0, 0, -LThumbIntermediate_roll),
                        EulerToQuaternion(0, 0, -LThumbProximal_roll),
                        EulerToQuaternion(0, LMiddleProximal_pitch, -LIndexDistal_pitch),
                        EulerToQuaternion(0, 0, -LIndexIntermediate_roll),
                        EulerToQuaternion(0, 0, -LIndexIntermediate_pitch),
                        EulerToQuaternion(0, -LMiddleDistal_pitch, -LMiddleIntermediate_roll),
                        EulerToQuaternion(0, 0, -LMiddleIntermediate_pitch),
                        EulerToQuaternion(0, 0, -LMiddleProximal_roll),
                        EulerToQuaternion(LLittleProximal_roll, -LRingIntermediate_roll, -LRingIntermediate_pitch),
                        EulerToQuaternion(0, 0, -LRingProximal_roll),
                        EulerToQuaternion(0, 0, -LRingProximal_pitch),
                        EulerToQuaternion(LThumbIntermediate_pitch * 1.2f, LThumbProximal_pitch * 0.3f, -LRingDistal_pitch * 0.3f),
                        EulerToQuaternion(0, LThumbProximal_yaw, 0),
                        EulerToQuaternion(0, LThumbMetacarpal_pitch, 0),
                        /*Right*/
                        EulerToQuaternion(RLittleProximal_pitch, -RIndexProximal_roll, RIndexProximal_pitch),
                        EulerToQuaternion(0, 0, RThumbIntermediate_roll),
                        EulerToQuaternion(0, 0, RThumbProximal_roll),
                        EulerToQuaternion(0, RMiddleProximal_pitch, RIndexDistal_pitch),
                        EulerToQuaternion(0, 0, RIndexIntermediate_roll),
                        EulerToQuaternion(0, 0, RIndexIntermediate_pitch),
                        EulerToQuaternion(0, RMiddleDistal_pitch, RMiddleIntermediate_roll),
                        EulerToQuaternion(0, 0, RMiddleIntermediate_pitch),
                        EulerToQuaternion(0, 0, RMiddleProximal_roll),
                        EulerToQuaternion(RLittleProximal_roll, RRingIntermediate_roll, RRingIntermediate_pitch),
                        EulerToQuaternion(0, 0, RRingProximal_roll),
                        EulerToQuaternion(0, 0, RRingProximal_pitch),
                        EulerToQuaternion(RThumbIntermediate_pitch * 1.2f, -RThumbProximal_pitch * 0.3f, RRingDistal_pitch * 0.3f),
                        EulerToQuaternion(0, -RThumbProximal_yaw, 0),
                        EulerToQuaternion(0, -RThumbMetacarpal_pitch, 0)
                    };
                    // The count comes from NameOfFingerBones. AllRotations must have at least as
                    // many entries, or indexing throws inside the lock.
                    for (int i = 0; i < NameOfFingerBones.Count; i++)  
                    {
                        Quaternion rotation = AllRotations[i];
                        OscMessage messageToSend = new OscMessage("/VMC/Ext/Bone/Pos", NameOfFingerBones[i],
                            0f, 0f, 0f, (float)rotation.X, (float)rotation.Y, (float)rotation.Z, (float)rotation.W);
                        VMC_Sender.Send(messageToSend);
                    
                    }
                    // Each joystick axis is split into two blend values that are never negative.
                    // Example: joyX = -0.4 sends 0 for LeftJoy_Right and 0.4 for LeftJoy_Left.
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[0], LeftInputData.joyX >= 0 ? LeftInputData.joyX : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[1], LeftInputData.joyX < 0 ? -LeftInputData.joyX : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[2], LeftInputData.joyY >= 0 ? LeftInputData.joyY : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[3], LeftInputData.joyY < 0 ? -LeftInputData.joyY : 0f));
                    // Buttons become blend weights of exactly 1 or 0.
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[4], LeftInputData.aButton ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[5], LeftInputData.bButton ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[6], LeftInputData.joyButton ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[7], LeftInputData.menu ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[8], RightInputData.joyX >= 0 ? RightInputData.joyX : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[9], RightInputData.joyX < 0 ? -RightInputData.joyX : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[10], RightInputData.joyY >= 0 ? RightInputData.joyY : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[11], RightInputData.joyY < 0 ? -RightInputData.joyY : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[12], RightInputData.aButton ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[13], RightInputData.bButton ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[14], RightInputData.joyButton ? 1f : 0f));
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Val", BlendShape_Input[15], RightInputData.menu ? 1f : 0f));
                    // Sent after all 16 values, so that the receiver applies the whole set of
                    // blend values for this frame together.
                    VMC_Sender.Send(new OscMessage("/VMC/Ext/Blend/Apply"));
                }
            }
        }
        /// <summary>
        /// Builds the sender from whatever IP and port DataRead or SetConnectParam stored last. The
        /// flag is set only after the sender exists, and SendMessage requires both.
        /// </summary>
        public void StartSend(ConnectType type)
        {
            if (type == ConnectType.OSC)
            {
                OSC_Sender = new UDPSender(OSC_IP, OSC_PORT);
                OSC_State = true;
                return;
            }
            if (type == ConnectType.VMC)
            {
                VMC_Sender = new UDPSender(VMC_IP, VMC_PORT);
                VMC_State = true;
            }
        }
        /// <summary>
        /// For OSC, the flag is cleared first so that later ticks skip the OSC block. A final
        /// HandTrack=false is sent, and then the sender is closed and dropped.
        /// </summary>
        public void StopSend(ConnectType type)
        {
            if(type == ConnectType.OSC)
            {
                OSC_State = false;
                OSC_Sender?.Send(new OscMessage("/avatar/parameters/HandTrack", false));
                OSC_Sender?.Close();
                OSC_Sender = null;
                return;
            }
            if(type == ConnectType.VMC)
            {
                // The same lock as the VMC send block, so closing waits for any frame that is
                // being sent.
                lock (VmcSenderLock)
                {
                    VMC_State = false;
                    VMC_Sender?.Close();
                    VMC_Sender = null;
                }
            }
        }
        /// <summary>
        /// Only stores the values, without validation (see IsValidIP). A sender that is already
        /// running keeps its old target until StopSend and StartSend are called.
        /// </summary>
        public void SetConnectParam(ConnectType type, string ip, int port)
        {
            if(type == ConnectType.OSC)
            {
                OSC_IP = ip;
                OSC_PORT = port;
                return;
            }
            if(type == ConnectType.VMC)
            {
                VMC_IP = ip;
                VMC_PORT = port;
            }
        }
        public bool IsValidIP(string ip)
        {
            var pattern = @"^([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])$";
            var regex = new Regex(pattern);
            return regex.IsMatch(ip);
        }
        /// <summary>
        /// Takes angles in degrees about X, Y and Z and returns a unit quaternion for the rotation
        /// Z·Y·X, where X is applied first. Example: (0, 0, 90) gives (0, 0, 0.7071, 0.7071), and
        /// (0, 0, 0) gives the identity (0, 0, 0, 1).
        /// </summary>
        public Quaternion EulerToQuaternion(double x, double y, double z)
        {
            Quaternion outQuaternion = new Quaternion();
            // The half-angle sines and cosines are computed in double and cast to float only when
            // stored.
            double toRadian = Math.PI / 180d;
            double cosX = Math.Cos(x * 0.5d * toRadian);
            double sinX = Math.Sin(x * 0.5d * toRadian);
            double cosY = Math.Cos(y * 0.5d * toRadian);
            double sinY = Math.Sin(y * 0.5d * toRadian);
            double cosZ = Math.Cos(z * 0.5d * toRadian);
            double sinZ = Math.Sin(z * 0.5d * toRadian);
            outQuaternion.X = (float)(sinX * cosY * cosZ - cosX * sinY * sinZ);
            outQuaternion.Y = (float)(cosX * sinY * cosZ + sinX * cosY * sinZ);
            outQuaternion.Z = (float)(cosX * cosY * sinZ - sinX * sinY * cosZ);
            outQuaternion.W = (float)(cosX * cosY * cosZ + sinX * sinY * sinZ);
            return outQuaternion;
        }
        /// <summary>
        /// Maps a value to the i from 1 to 15 whose 1/i is nearest, and returns i as four bits with
        /// the most significant first. Example: 0.3 is nearest 1/3, so code 3 becomes [false,
        /// false, true, true].
        /// </summary>
        private bool[] GetBoolParamaters(float value)
        {
            int closest = 0;
            // The starting distance of 2 means a value at least 2 away from every 1/i, that is 3
            // or more or about -1.93 or less, keeps code 0. NaN also gives 0, because its
            // comparisons are false.
            float closestDistance = 2;
            // Because the comparison is strict, a tie keeps the smaller i. Values near 0 or below
            // 0 end at 15, since 1/15 is the smallest target.
            for(int i = 1; i <= 15; i++)
            {
                float delta = Math.Abs(value - 1f / i);
                if(delta < closestDistance)
                {
                    closest = i;
                    closestDistance = delta;
                    // An exact hit such as 1, 0.5 or 0.25 stops the search early, because nothing
                    // can come closer.
                    if (closestDistance == 0)
                        break;
                }
            }
            StringBuilder bits = new StringBuilder();
            // The code is at most 15, so the binary string is one to four characters long, and it
            // is padded with zeros up to four.
            bits.Append(Convert.ToString(closest, 2));
            while (bits.Length < 4)
                bits.Insert(0, "0");
            bool[] paramaters = new bool[4];
            for(int i = 0; i < 4; i++)
            {
                // Element 0 is the weight-8 bit and element 3 is the weight-1 bit.
                paramaters[i] = (bits[i] != '0');
            }
            return paramaters;
        }
        /// <summary>
        /// Loads both targets and their on/off flags, but does not create senders. SendMessage
        /// sends nothing while a sender is null, even if its flag reads true.
        /// </summary>
        public void DataRead()
        {
            // The culture is set on the thread that calls this method, and flows to timers and
            // tasks it starts afterwards, such as the send timer of InitialSetup.
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;
            // The appSettings section is refreshed first, so that values saved by DataWrite during
            // this run are read back.
            AppConfigStore.RefreshSection("appSettings");
            // A missing or unreadable flag becomes false, because TryParse outputs false on
            // failure.
            bool.TryParse(AppConfigStore.AppSettings["VMC_State"], out bool vmc_State);
            VMC_State = vmc_State;
            bool.TryParse(AppConfigStore.AppSettings["OSC_State"], out bool osc_State);
            OSC_State = osc_State;
            VMC_IP = AppConfigStore.AppSettings["VMC_IP"];
            OSC_IP = AppConfigStore.AppSettings["OSC_IP"];
            int.TryParse(AppConfigStore.AppSettings["VMC_PORT"], out int vmc_port);
            VMC_PORT = vmc_port;
            int.TryParse(AppConfigStore.AppSettings["OSC_PORT"], out int osc_port);
            OSC_PORT = osc_port;
        }
        /// <summary>
        /// Replaces the values of six keys that must already exist in appSettings, then saves once.
        /// </summary>
        public void DataWrite()
        {
            var con = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            // bool.ToString writes True or False, which bool.TryParse in DataRead reads back.
            con.AppSettings.Settings["VMC_State"].Value = VMC_State.ToString();
            con.AppSettings.Settings["OSC_State"].Value = OSC_State.ToString();
            con.AppSettings.Settings["VMC_IP"].Value = VMC_IP;
            con.AppSettings.Settings["OSC_IP"].Value = OSC_IP;
            con.AppSettings.Settings["VMC_PORT"].Value = VMC_PORT.ToString();
            con.AppSettings.Settings["OSC_PORT"].Value = OSC_PORT.ToString();
            con.Save();
        }
    }
}
