/*
 * Part of the code-behind for a WPF settings window. Its fields track sub-windows, timers, the
 * latest left and right glove readings, per-hand position and rotation offsets, channel numbers
 * and serial ports. Its handlers switch between three setting panels by toggling Visibility, close
 * the window, and show the hand-setting window. It also has helpers that check numeric text and
 * compare a big-endian byte sequence with an integer. UI work that may come from another thread is
 * routed through Application.Current.Dispatcher.Invoke, which blocks the caller until the UI
 * thread has run it.
 */
using AutoUpdaterDotNET;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Threading;
using System.IO.Ports;
using System.Timers;
using System.Management;
using System.Runtime.CompilerServices;
using System.IO;
using System.Drawing;
using System.Threading.Channels;
using System.Text.Json;
using VelbeDor.Setting;
using VelbeDor.Services;
using VelbeDor.Models;
using VelbeDor.Views.Setting;

using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Shapes = System.Windows.Shapes;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Threading.Timer;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// ControllerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ControllerWindow : System.Windows.Window
    {
        private ControllerCalibrationWindow? _ControllerCalibrationWindow;
        private CalibrationManager? _CalibrationManager;
        private IDeviceManager? _DeviceManager;
        private Timer? _gloveDataTimer = null;
        private Timer? _vibrationfeedbackTimer = null;

        private bool _isInitializing = false;

        /// <summary>Min period between non‑critical UI refreshes (path + indicators).</summary>
        private const int SlowUiIntervalMs = 50;

        /// <summary>
        /// Marked volatile so a write made on one thread is seen by reads on other threads without
        /// taking a lock.
        /// </summary>
        private volatile bool _gloveUiEnabled = true;
        private int _uiUpdateScheduled;
        private int _slowUiPending;
        private int _lastSlowUiTick;

        private GloveSnapshot _latestLeft;
        private GloveSnapshot _latestRight;
        private float[] _latestLeftCalib = Array.Empty<float>();
        private float[] _latestRightCalib = Array.Empty<float>();
        private bool _latestThumbLeft;
        private bool _latestThumbRight;
        private bool _lastThumbQuickUiLeft = true;
        private bool _lastThumbQuickUiRight = true;
        private string _latestControllerVersionLeft = "--";
        private string _latestControllerVersionRight = "--";
        private string _controllerTitleText = "";

        /// <summary>
        /// Opacity pair: 1.0 draws the element fully opaque, and 0.45 dims it so about half of what
        /// lies behind shows through.
        /// </summary>
        private const double QuickDisableEnabledOpacity = 1.0;
        private const double QuickDisableDisabledOpacity = 0.45;

        private ILogger<ControllerWindow> _logger;
        private readonly VrIpcServer? _vrIpcServer;
        private bool _suppressOverlayNotify;

        /// <summary>
        /// These start at -1, the same value Compare4Digits returns when the byte value is below
        /// its target.
        /// </summary>
        int comparisonResult_Left = -1;
        int comparisonResult_Right = -1;
        int comparisonResult_Joystick_L = -1;
        int comparisonResult_Joystick_R = -1;

        private bool _syncingSkeletonOnly;

        TextBox CurrentBox;
        private AboutUs? _aboutUs;

        private HandSettingWindow? _HandSettingWindow;

        private bool _isPlanSelectionInitializing;

        private float Right_x_offset_position;
        private float Right_y_offset_position;
        private float Right_z_offset_position;
        private float Right_x_offset_degrees;
        private float Right_y_offset_degrees;
        private float Right_z_offset_degrees;
        private float Left_x_offset_position;
        private float Left_y_offset_position;
        private float Left_z_offset_position;
        private float Left_x_offset_degrees;
        private float Left_y_offset_degrees;
        private float Left_z_offset_degrees;

        /// <summary>
        /// Uses the default string comparer, so keys are case-sensitive: "COM3" and "com3" would be
        /// separate entries.
        /// </summary>
        private Dictionary<string, SerialPort> GlovePort = new Dictionary<string, SerialPort>();
        private FirmwareUpdateSubWindow? _FirmwareUpdateSubWindow;
        private IList<DeviceModel>? _deviceModels;
        private ChannelSettingWindow? _ChannelSettingWindow;
        private PairingWindow1To2? _PairingWindow1To2;
        private ChannelChangeWindow? _ChannelChangeWindow;
        private Timer? _deviceInfoTimer;
        private short Glove_Channel_1;
        private short Glove_Channel_2;
        private string? Glove_Port_Name_L;
        private string? Glove_Port_Name_R;
        private int _deviceInfoRefreshInProgress;
        private bool _isRightChannelProgrammaticallyChanged;
        private bool _isLeftChannelProgrammaticallyChanged;
        private bool _isReceiverChannelProgrammaticallyChanged;
        private bool _isLeftGloveWiredConnected;
        private bool _isRightGloveWiredConnected;
        private const int GloveDisplayIdSuffixLength = 7;
        private Version? targetVersion_Receiver_1to2;
        private bool hasWiredLeftGlove;
        private bool hasWiredRightGlove;
        private bool _rv2wbtnUsing;
        private bool _lv2wbtnUsing;
        private bool _rv2sbtnUsing;
        private bool _lv2sbtnUsing;

        private TextBox? Current;

        // ---------- 通用 / 拖拽 ----------
        private void Text_DragEnter(object sender, DragEventArgs e) { }


        // ---------- Настройки Steam → HandSetting ----------
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner before Show keeps the hand-setting window above this one and lets it
            // minimize and close along with it.
            _HandSettingWindow.Owner = this;
            _HandSettingWindow.Show();
        }


        private void Start_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a big-endian integer from at most the first four bytes, then compares it with
        /// targetNum. It returns -1 if the value is below the target, 1 if above and 0 if equal.
        /// For example, {0x01, 0x02} gives 258, so it returns -1 against a target of 300. An empty
        /// array gives 0.
        /// </summary>
        public int Compare4Digits(byte[] bytes, int targetNum)
        {
            // bytes array length is limited to max 4 bytes (first 4 elements)
            // Target integer with first 4 elements of bytes
            int bytesNum = 0;

            // Four or more bytes fills all 32 bits. A first byte of 0x80 or more sets the sign
            // bit, so the assembled value comes out negative.
            if (bytes.Length >= 4)
            {
                bytesNum = (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
            }
            else if (bytes.Length == 3)
            {
                bytesNum = (bytes[0] << 16) | (bytes[1] << 8) | bytes[2];
            }
            else if (bytes.Length == 2)
            {
                bytesNum = (bytes[0] << 8) | bytes[1];
            }
            else if (bytes.Length == 1)
            {
                bytesNum = bytes[0];
            }
            // Ranged compare
            if (bytesNum < targetNum)
            {
                return -1;
            }
            else if (bytesNum > targetNum)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        // ---------- 返回 ----------
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Removes the last length characters. For example, "ABCDEFGHIJ" with 7 gives "ABC". A
        /// string no longer than length, such as "ABCDEFG" with 7, is returned unchanged, and null
        /// or empty input is returned as is.
        /// </summary>
        public static string TruncateSuffix(string str, int length)
        {
            if (string.IsNullOrEmpty(str)) return str;
            return str.Length <= length ? str : str.Substring(0, str.Length - length);
        }




        // ---------- 滑块右键 ----------
        private int Identify_Long_Q(string text)
        {
            // Returns 1 only when the text parses as an int of zero or more. Surrounding spaces
            // and a leading sign are accepted, so "+5" and "-0" pass, while "-3", "1.5" and
            // numbers above int.MaxValue return 0.
            bool isParseable = int.TryParse(text, out int value);
            if (isParseable && value >= 0) return 1;
            return 0;
        }
        /// <summary>
        /// Returns 0 for acceptable decimal text and 2 otherwise, the reverse of Identify_Long_Q's
        /// success value. Both the whole part and any fraction part must pass Identify_Long_Q. So
        /// "12" and "3.25" give 0, and "12." also gives 0 because an empty fraction is allowed.
        /// ".5" gives 2 because the empty whole part fails, and "1.2.3" gives 2 because of its
        /// three parts.
        /// </summary>
        private int Identify_Doubel_Q(string text)
        {
            var str = text.Split('.');
            if (str.Length == 0) return 2;
            if (str.Length == 1)
            {
                if (string.IsNullOrEmpty(str[0])) return 2;
                if (Identify_Long_Q(str[0]) == 0) return 2;
                return 0;
            }
            if (str.Length == 2)
            {
                if (Identify_Long_Q(str[0]) == 0) return 2;
                if (!string.IsNullOrEmpty(str[1]))
                {
                    if (Identify_Long_Q(str[1]) == 0) return 2;
                }
                return 0;
            }
            return 2;
        }

        private void VR_Setting_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The check compares object references, so only the VR setting item triggers a reload.
            // When this runs on the UI thread, Invoke executes the delegate inline.
            if (NavBar.SelectedItem == Item_VRSetting)
                Application.Current.Dispatcher.Invoke(() => { ReloadVRSettingDisplay(); });
        }

        private void GeneralSettingPanel(object sender, RoutedEventArgs? e)
        {
            // Only one of the three panels is visible at a time; the other two are Collapsed so
            // they take up no layout space.
            GeneralSetting.Visibility = System.Windows.Visibility.Visible;
            FirmwareSetting.Visibility = System.Windows.Visibility.Collapsed;
            VRSetting.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void VRSettingPanel(object sender, RoutedEventArgs e)
        {
            GeneralSetting.Visibility = System.Windows.Visibility.Collapsed;
            FirmwareSetting.Visibility = System.Windows.Visibility.Collapsed;
            VRSetting.Visibility = System.Windows.Visibility.Visible;
            // The reload comes after the Visibility changes, so the values are refreshed while the
            // VR panel is already shown.
            Application.Current.Dispatcher.Invoke(() => { ReloadVRSettingDisplay(); });
        }

        /// <summary>
        /// Can be called from another window or thread. Invoke marshals the update onto the UI
        /// thread; the combo box's own handler then saves the mode.
        /// </summary>
        internal void ApplySteamSelectionFromHandSettingWindow(int mode) =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Setting the index that is already selected changes nothing, so no
                // SelectionChanged event is raised.
                SteamSelection.SelectedIndex = mode;
            });

        private void LockAxisState_Closed(object sender, EventArgs e) { }
        private void LeftHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) { }
        private void RightHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) { }
    }
}
