using AutoUpdaterDotNET;
using CoreOSC;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OssClientInfo.Contracts;
using OssClientInfo.Core.Auth;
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
using VelbeDor.Communication;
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
using VelbeDor.Tools;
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
        private Timer? timer_ = null;
        private Timer? _vibrationfeedbackTimer = null;

        private bool _isInitializing = false;

        /// <summary>Min period between non‑critical UI refreshes (path + indicators).</summary>
        private const int SlowUiIntervalMs = 50;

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

        readonly BitmapImage JoyActiveImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_joystick.png", UriKind.Relative));

        readonly BitmapImage ABtnActiveImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_1.png", UriKind.Relative));
        readonly BitmapImage BBtnActiveImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_2.png", UriKind.Relative));
        readonly BitmapImage BtnActiveImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_3.png", UriKind.Relative));
        readonly BitmapImage SystemBtnActiveImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_4.png", UriKind.Relative));

        readonly BitmapImage JoyDefaultImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_joystick.png", UriKind.Relative));

        readonly BitmapImage ABtnDefaultImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_1.png", UriKind.Relative));
        readonly BitmapImage BBtnDefaultImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_2.png", UriKind.Relative));
        readonly BitmapImage BtnDefaultImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_3.png", UriKind.Relative));
        readonly BitmapImage SystemBtnDefaultImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_button_4.png", UriKind.Relative));

        readonly BitmapImage BtnPressImg = new BitmapImage(new Uri("/VelbeDor;component/Resource/dynamic_img_trigger_grip.png", UriKind.Relative));

        readonly SolidColorBrush ActiveColor = new SolidColorBrush(Color.FromRgb((byte)38, (byte)84, (byte)124));
        readonly SolidColorBrush DefaultColor = new SolidColorBrush(Color.FromRgb((byte)169, (byte)169, (byte)169));

        private const double QuickDisableEnabledOpacity = 1.0;
        private const double QuickDisableDisabledOpacity = 0.45;

        private ILogger<ControllerWindow> _logger;
        private readonly VrIpcServer? _vrIpcServer;
        private bool _suppressOverlayNotify;

        int comparisonResult_Left = -1;
        int comparisonResult_Right = -1;
        int comparisonResult_Joystick_L = -1;
        int comparisonResult_Joystick_R = -1;

        private Timer? timer;

        private bool _syncingSkeletonOnly;

        TextBox CurrentBox;
        private AboutUs? _aboutUs;

        private HandSettingWindow? _HandSettingWindow;

        private List<ResourceDictionary>? DictionaryList;
        private readonly List<float> VivePlan = new List<float> { 0f, 0f, 0f };
        private readonly List<float> TundraPlan = new List<float> { 0f, 0f, 0f };
        private readonly List<float> QuestPlan = new List<float> { 0f, 0f, 0f };
        private readonly List<float> UTKPlan = new List<float> { 0f, 0f, 0f };
        private List<float> Custom = new List<float>();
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

        private Dictionary<string, SerialPort> GlovePort = new Dictionary<string, SerialPort>();
        private FirmwareUpdateSubWindow? _FirmwareUpdateSubWindow;
        private IList<DeviceModel>? _deviceModels;
        private ChannelSettingWindow? _ChannelSettingWindow;
        private PairingWindow1To2? _PairingWindow1To2;
        private ChannelChangeWindow? _ChannelChangeWindow;
        private Timer? _Timer;
        private short Glove_Channel_1;
        private short Glove_Channel_2;
        private string? Glove_Port_Name_L;
        private string? Glove_Port_Name_R;
        private DateTime _lastVersionCheck;
        private const int VERSION_CHECK_INTERVAL = 3600;
        private int _deviceInfoRefreshInProgress;
        private bool _isRightChannelProgrammaticallyChanged;
        private bool _isLeftChannelProgrammaticallyChanged;
        private bool _isReceiverChannelProgrammaticallyChanged;
        private bool _isLeftGloveWiredConnected;
        private bool _isRightGloveWiredConnected;
        private const int GloveDisplayIdSuffixLength = 7;
        private Version? targetVersion_Receiver;
        private Version? targetVersion_Receiver_1to2;
        private Version? targetVersion_Left;
        private Version? targetVersion_Right;
        private Version? targetVersion_Joystick;
        private bool hasWiredLeftGlove;
        private bool hasWiredRightGlove;
        private bool _rv2wbtnUsing;
        private bool _lv2wbtnUsing;
        private bool _rv2sbtnUsing;
        private bool _lv2sbtnUsing;

        public ControllerWindow(IDeviceManager deviceManager, ILogger<ControllerWindow> logger, VrIpcServer? vrIpcServer = null)
        {

            _DeviceManager = deviceManager;
            _logger = logger;
            _vrIpcServer = vrIpcServer;
            _ControllerCalibrationWindow = new ControllerCalibrationWindow(this, deviceManager, logger);
            _CalibrationManager = new CalibrationManager(deviceManager, logger);
            this.InitializeComponent();

            var process = System.Diagnostics.Process.GetCurrentProcess();
            process.PriorityClass = System.Diagnostics.ProcessPriorityClass.High;


            // Polls device and calibration state every 7 ms on a thread-pool thread. It only
            // copies values into the _latest* fields and asks for a UI refresh, so no WPF control
            // is touched off the dispatcher here.
            timer_ = new Timer(_ =>
            {
                try
                {
                    // A side with no device yields a null snapshot, so the UI code has to treat a
                    // missing glove as null rather than as zeros.
                    _latestLeft = _DeviceManager.Left != null ? GloveSnapshot.From(_DeviceManager.Left) : null;
                    _latestRight = _DeviceManager.Right != null ? GloveSnapshot.From(_DeviceManager.Right) : null;
                    // A missing calibration array becomes an empty array. Readers therefore index
                    // by length and never need a null check.
                    _latestLeftCalib = _CalibrationManager.Left_Calibration_Value ?? Array.Empty<float>();
                    _latestRightCalib = _CalibrationManager.Right_Calibration_Value ?? Array.Empty<float>();
                    // Thumb state is stored as a bool here, and only the value 1 counts as on.
                    _latestThumbLeft = _CalibrationManager.Thumb_L == 1;
                    _latestThumbRight = _CalibrationManager.Thumb_R == 1;
                    _latestControllerVersionLeft = _DeviceManager.Left?.Controller_Version;
                    _latestControllerVersionRight = _DeviceManager.Right?.Controller_Version;
                    _syncControllerTitleFromDevicesCore();
                    // The callback may fire again before the last refresh has run.
                    // ScheduleUiUpdate is where any coalescing happens, via _uiUpdateScheduled and
                    // the 50 ms SlowUiIntervalMs limit.
                    ScheduleUiUpdate(true);
                }
                catch (Exception ex)
                {
                    // An exception is logged and swallowed so the timer keeps firing. A single bad
                    // read therefore never stops the polling.
                    _logger?.LogWarning(ex, "Timer callback encountered an error while updating UI state.");
                }
            }, null, 0, 7);

            // Runs every 10 ms. It reads power and count for each side, and a wired glove takes
            // precedence over its wireless counterpart. If neither exists, 0 is used.
            _vibrationfeedbackTimer = new Timer(_ =>
            {
                try
                {
                    var left = _DeviceManager.Left;
                    var right = _DeviceManager.Right;
                    var leftWireless = _DeviceManager.Left_Wireless;
                    var rightWireless = _DeviceManager.Right_Wireless;

                    // For example, if Left is null and Left_Wireless reports power 80, leftPower
                    // becomes 80. If both are null, it becomes 0.
                    byte leftPower = left?.Vibration_Power ?? leftWireless?.Vibration_Power ?? (byte)0;
                    byte leftCount = left?.Vibration_Count ?? leftWireless?.Vibration_Count ?? (byte)0;
                    byte rightPower = right?.Vibration_Power ?? rightWireless?.Vibration_Power ?? (byte)0;
                    byte rightCount = right?.Vibration_Count ?? rightWireless?.Vibration_Count ?? (byte)0;

                    _logger.LogDebug(
                        "Vibration data update - Left: power={LeftPower}, count={LeftCount}; Right: power={RightPower}, count={RightCount}",
                        leftPower, leftCount, rightPower, rightCount);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Vibration feedback timer callback encountered an error.");
                }
            }, null, 0, 10); // 10ms间隔
            // While this is true, change handlers can tell that controls are being filled from
            // stored settings rather than by the user.
            _isInitializing = true;
            // Both branches assign the same controller type, so the mapping flag does not change
            // it.
            if (_DeviceManager.IsCurMappingAGroupControllers == 0)
                AppGlobalData.VRControllers = DeviceModel.VR_Controllers_TundraTracker;
            else
                AppGlobalData.VRControllers = DeviceModel.VR_Controllers_TundraTracker;
            if (_DeviceManager.IsCurMappingAGroupControllers == 0)
            {
                if (HandSettingWindow.HandSetting == 0)
                    CheckBox_Module.IsChecked = true;
            }
            DictionaryList = LocalDevice.Instance.GetLanguageFileName(LocalDevice.Instance.AppFileDictionaryByLanguage);
            LanguageSelection.ItemsSource = LocalOCXConfig.Instance.GetLanguagesByDictionrayList(DictionaryList);
            SteamSelection.SelectedIndex = (int)_DeviceManager.SteamVRDeviceChange;

            UpdateDeviceStatus();

            VMC_IP.Text = AppGlobalState.VMC_Url;
            OSC_IP.Text = AppGlobalState.OSC_Url;
            VMC_Port.Text = AppGlobalState.VMC_PORT.ToString();
            OSC_Port.Text = AppGlobalState.OSC_PORT.ToString();
            VMC_Check.IsChecked = AppGlobalState.VMC_ENABLE == 1;
            OSC_Check.IsChecked = AppGlobalState.OSC_ENABLE == 1;
            SkeletonOnlyCheck.IsChecked = AppGlobalState.SkeletonOnlyEnabled;

            // A plan value of -1 at the selected index is taken to mean there is no stored plan.
            // In that case Vive, Quest and UTK copy the negated QuestOffsetXYZ, and Tundra uses
            // negated indices 0, 3 and 6.
            if (_DeviceManager.GetPlanValueByIndex(_DeviceManager.SelectedIndex) == -1)
            {
                // QuestOffsetXYZ is dereferenced with the null-forgiving operator, so it must hold
                // at least three entries when this branch runs.
                VivePlan[0] = -_DeviceManager.QuestOffsetXYZ![0];
                VivePlan[1] = -_DeviceManager.QuestOffsetXYZ![1];
                VivePlan[2] = -_DeviceManager.QuestOffsetXYZ![2];

                TundraPlan[0] = -_DeviceManager.GetPlanValueByIndex(0);
                TundraPlan[1] = -_DeviceManager.GetPlanValueByIndex(3);
                TundraPlan[2] = -_DeviceManager.GetPlanValueByIndex(6);

                QuestPlan[0] = -_DeviceManager.QuestOffsetXYZ![0];
                QuestPlan[1] = -_DeviceManager.QuestOffsetXYZ![1];
                QuestPlan[2] = -_DeviceManager.QuestOffsetXYZ![2];

                UTKPlan[0] = -_DeviceManager.QuestOffsetXYZ![0];
                UTKPlan[1] = -_DeviceManager.QuestOffsetXYZ![1];
                UTKPlan[2] = -_DeviceManager.QuestOffsetXYZ![2];
            }
            else
            {
                // Each plan reads three entries from a flat array. X and Z are negated and Y is
                // kept as stored, so a stored X of 0.02 becomes -0.02.
                VivePlan[0] = -_DeviceManager.GetPlanValueByIndex(0);
                VivePlan[1] = _DeviceManager.GetPlanValueByIndex(4);
                VivePlan[2] = -_DeviceManager.GetPlanValueByIndex(2);

                TundraPlan[0] = -_DeviceManager.GetPlanValueByIndex(0);
                TundraPlan[1] = _DeviceManager.GetPlanValueByIndex(4);
                TundraPlan[2] = -_DeviceManager.GetPlanValueByIndex(6);

                QuestPlan[0] = -_DeviceManager.GetPlanValueByIndex(9);
                QuestPlan[1] = _DeviceManager.GetPlanValueByIndex(13);
                QuestPlan[2] = -_DeviceManager.GetPlanValueByIndex(11);

                UTKPlan[0] = -_DeviceManager.GetPlanValueByIndex(18);
                UTKPlan[1] = _DeviceManager.GetPlanValueByIndex(22);
                UTKPlan[2] = -_DeviceManager.GetPlanValueByIndex(20);
            }

            _isPlanSelectionInitializing = true;
            // A SelectedIndex of -1 means nothing is selected, so the default falls back to index
            // 1.
            if (_DeviceManager.SelectedIndex == -1)
                _DeviceManager.DefaultIndex = 1;
            else
                _DeviceManager.DefaultIndex = _DeviceManager.SelectedIndex;
            // Port names are copied only when non-blank. A blank name from the device manager
            // leaves the local field unchanged, which is null at construction.
            if (!string.IsNullOrWhiteSpace(_DeviceManager.Glove_Port_Name_L))
                Glove_Port_Name_L = _DeviceManager.Glove_Port_Name_L;
            if (!string.IsNullOrWhiteSpace(_DeviceManager.Glove_Port_Name_R))
                Glove_Port_Name_R = _DeviceManager.Glove_Port_Name_R;

            try
            {
                // Indexes 0 through 20 are used, so the XAML must define DateValue_0_L through
                // DateValue_20_L and the matching _R elements. A missing element throws a null
                // reference, and the empty catch ends the loop silently.
                for (int i = 0; i < 21; i++)
                {
                    UIElement? child1 = ControllerPart2.FindName($"DateValue_{i}_L") as UIElement;
                    child1.Effect = new DropShadowEffect()
                    {
                        Color = System.Windows.Media.Colors.White,
                        Direction = 270,
                        Opacity = 1,
                        ShadowDepth = 1,
                        BlurRadius = 10
                    };
                    UIElement? child2 = ControllerPart3.FindName($"DateValue_{i}_R") as UIElement;
                    child2.Effect = new DropShadowEffect()
                    {
                        Color = System.Windows.Media.Colors.White,
                        Direction = 270,
                        Opacity = 1,
                        ShadowDepth = 1,
                        BlurRadius = 10
                    };
                    // These two lines assign the same Img_0 effect on every pass of the loop. The
                    // result equals setting it once.
                    child1 = ControllerPart2.FindName($"Img_0_L") as UIElement;
                    child1.Effect = new DropShadowEffect()
                    {
                        Color = System.Windows.Media.Colors.White,
                        Direction = 270,
                        Opacity = 1,
                        ShadowDepth = 1,
                        BlurRadius = 10
                    };
                    child2 = ControllerPart3.FindName($"Img_0_R") as UIElement;
                    child2.Effect = new DropShadowEffect()
                    {
                        Color = System.Windows.Media.Colors.White,
                        Direction = 270,
                        Opacity = 1,
                        ShadowDepth = 1,
                        BlurRadius = 10
                    };
                }
            }
            catch { }
            // Initialization flags are cleared before PlanSelection is set. That change therefore
            // runs its handler as a normal selection.
            _isInitializing = false;
            // The IPC server is told the window is ready only after the controls are populated.
            if (_vrIpcServer != null)
                _vrIpcServer.WpfWindowReady = true;
            _isPlanSelectionInitializing = false;
            // The constructor already runs on the UI thread, so Invoke executes the delegate
            // synchronously.
            Dispatcher.Invoke(() =>
            {
                PlanSelection.SelectedIndex = HandSettingWindow.ControllerTypeIndex;
            });

            ApplySkeletonPipeControlsEnabled(AppGlobalState.VMC_ENABLE == 1);
            ApplyBothChannelRawInputToDisableFlags();
            // Background priority defers the overview until after the window has done its
            // higher-priority layout work.
            Dispatcher.BeginInvoke(() => RefreshDualGloveOverview(), System.Windows.Threading.DispatcherPriority.Background);
        }

        private TextBox? Current;

        private void CheckBox_Checked(object sender, RoutedEventArgs e) { }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e) { }


        // ---------- 通用 / 拖拽 ----------
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Map the key to UI direction and highlight the corresponding arrow
            DirectionKey? direction = e.Key switch
            {
                Key.A or Key.Left => DirectionKey.Left,
                Key.D or Key.Right => DirectionKey.Right,
                Key.W or Key.Up => DirectionKey.Up,
                Key.S or Key.Down => DirectionKey.Down,
                _ => null
            };

            if (direction.HasValue)
                HighlightDirectionArrow(direction.Value, isPressed: true);
        }

        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            DirectionKey? direction = e.Key switch
            {
                Key.A or Key.Left => DirectionKey.Left,
                Key.D or Key.Right => DirectionKey.Right,
                Key.W or Key.Up => DirectionKey.Up,
                Key.S or Key.Down => DirectionKey.Down,
                _ => null
            };

            if (direction.HasValue)
                HighlightDirectionArrow(direction.Value, isPressed: false);
        }


        private void Text_DragEnter(object sender, DragEventArgs e) { }


        // ---------- Настройки Steam → HandSetting ----------
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A new settings window is created whenever the old one is missing or hidden. A
            // visible one is reused and only shown again.
            if (_HandSettingWindow == null || !_HandSettingWindow.IsVisible)
                _HandSettingWindow = new HandSettingWindow(_DeviceManager, _logger);
            _HandSettingWindow.Owner = this;
            _HandSettingWindow.Show();
        }


        private void Start_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Packs up to the first four bytes big-endian into an int and compares it with targetNum.
        /// It returns -1, 0 or 1. An empty array counts as 0.
        /// </summary>
        public int Compare4Digits(byte[] bytes, int targetNum)
        {
            // bytes array length is limited to max 4 bytes (first 4 elements)
            // Target integer with first 4 elements of bytes
            int bytesNum = 0;

            if (bytes.Length >= 4)
            {
                // For example, {1, 2, 3, 4} gives 0x01020304, which is 16909060. A first byte of
                // 0x80 or above makes the value negative.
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

        /// <summary>
        /// Continuation for the left wired-detection task. Reading task.Result rethrows any fault
        /// from the task here.
        /// </summary>
        private void Task_Result_L(Task<bool> task)
        {
            hasWiredLeftGlove = task.Result;

            if (hasWiredLeftGlove)
            {
                // Chip identifier 1 routes the wired left glove through the wireless-device update
                // path. Any other value uses the wired lookup.
                if (_DeviceManager.Left?.Chip_Identifier == 1)
                    _DeviceManager.UpdateLeftIsNotMapping_UseWirelessDevice(this);
                else
                    _DeviceManager.GetWireLeftDevice();

                // Left must be non-null once a wired glove is found, because the name is read with
                // null-forgiving operators. The text is written through the dispatcher, since this
                // may run off the UI thread.
                Text_LeftName.Dispatcher.Invoke(() =>
                {
                    Text_LeftName.Text = _DeviceManager!.Left!.Device_Name!;
                });
            }
            else
            {
                Text_LeftName.Dispatcher.Invoke(() =>
                {
                    Text_LeftName.Text = "-";
                });
            }
            // The communication flag is cleared whatever the result, so another detection can
            // start.
            _DeviceManager.Is_Left_Connection_Communication = 0;
        }

        private void Task_Result_R(Task<bool> task)
        {
            hasWiredRightGlove = task.Result;

            if (hasWiredRightGlove)
            {
                if (_DeviceManager.Right?.Chip_Identifier == 1)
                    _DeviceManager.UpdateRightIsNotMapping_UseWirelessDevice(this);
                else
                    _DeviceManager.GetWireRightDevice();
                // Unlike the left side, the right side does not update its name label and only
                // sets the wired flag on success.
                _isRightGloveWiredConnected = true;
            }
            _DeviceManager.Is_Right_Connection_Communication = 0;
        }
        // ---------- 返回 ----------
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Removes length characters from the end. A string no longer than length comes back
        /// unchanged, as does a null or empty one. For example, ("ABCDEFGHIJ", 7) gives "ABC".
        /// </summary>
        public static string TruncateSuffix(string str, int length)
        {
            if (string.IsNullOrEmpty(str)) return str;
            return str.Length <= length ? str : str.Substring(0, str.Length - length);
        }




        // ---------- 滑块右键 ----------
        private int Identify_Long_Q(string baotext)
        {
            string myString = baotext;
            int myInt;
            bool isParseable = int.TryParse(myString, out myInt);
            if (isParseable && myInt >= 0) return 1;
            return 0;
        }
        /// <summary>
        /// Returns 0 for input shaped like a non-negative decimal and 2 otherwise. "3", "3.14" and
        /// "3." give 0. ".5", "" and "1.2.3" give 2.
        /// </summary>
        private int Identify_Doubel_Q(string baotext)
        {
            var str = baotext.Split('.');
            // Split always yields at least one element, so this branch is never reached.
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

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            FileInfo readmeFilePath = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "/VelbeDor_Readme.pdf");

            // Проверяем, существует ли файл
            if (readmeFilePath.Exists)
            {
                try
                {
                    // Открываем файл с помощью приложения по умолчанию
                    Process.Start(new ProcessStartInfo(readmeFilePath.FullName) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // Показываем сообщение об ошибке, если не получается открыть файл
                    MessageBox.Show($"{Language_Controller.Text_Error_OpenPDFFile}: {ex.Message}");
                }
            }
            else
            {
                // Сообщаем пользователю, если файл не найден
                MessageBox.Show(Language_Controller.Text_UnFound_PDFOrTXTFile);
            }
        }

        private void VR_Setting_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (NavBar.SelectedItem == Item_VRSetting)
                Application.Current.Dispatcher.Invoke(() => { RefreshVRSettingPanelWithController(); });
        }

        /// <summary>
        /// Closing does not exit the app. The tray icon is shown and both windows are hidden, but
        /// only if a LaunchWindow with a tray manager exists. Otherwise nothing happens.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            TaskTrayManager? trayManager = Application.Current.Windows.OfType<VelbeDor.Views.LaunchWindow>().FirstOrDefault()?.TaskTrayManager;
            if (trayManager != null)
            {
                Application.Current.Dispatcher.Invoke(() => { trayManager.NotifyIcon!.Visible = true; });
                // A new Icon is loaded from disk on every close, and the .ico file must exist
                // there or this throws.
                Application.Current.Dispatcher.Invoke(() => { trayManager.NotifyIcon!.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "/Resource/LOGO_Logo.ico"); });
                Application.Current.Dispatcher.Invoke(() => { trayManager.NotifyIcon!.Text = Language_Controller.Text_TaskBar; });
                Application.Current.Dispatcher.Invoke(() => { trayManager.NotifyIcon!.Visible = true; });

                // The balloon tip is skipped the first time and shown on later hides. The flag is
                // set on that first pass.
                if (RuntimeState.HasShownTrayNotice)
                    trayManager.ShowBalloonTip(2000, Language_Controller.Text_TaskBar_Tip_Title, Language_Controller.Text_TaskBar_Tip_Body, System.Windows.Forms.ToolTipIcon.Info);
                else
                    RuntimeState.HasShownTrayNotice = true;
                Application.Current.Windows.OfType<VelbeDor.Views.LaunchWindow>().FirstOrDefault()?.Hide();
                Application.Current.Windows.OfType<ControllerWindow>().FirstOrDefault()?.Hide();
            }
        }
        private void GeneralSettingPanel(object sender, RoutedEventArgs? e)
        {
            GeneralSetting.Visibility = System.Windows.Visibility.Visible;
            FirmwareSetting.Visibility = System.Windows.Visibility.Collapsed;
            VRSetting.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void VRSettingPanel(object sender, RoutedEventArgs e)
        {
            GeneralSetting.Visibility = System.Windows.Visibility.Collapsed;
            FirmwareSetting.Visibility = System.Windows.Visibility.Collapsed;
            VRSetting.Visibility = System.Windows.Visibility.Visible;
            Application.Current.Dispatcher.Invoke(() => { RefreshVRSettingPanelWithController(); });
        }

        /// <summary>
        /// The timers are disposed before saving, so polling stops writing state while settings are
        /// read and persisted.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            timer_?.Dispose();
            timer?.Dispose();
            _vibrationfeedbackTimer?.Dispose();
            SaveSettingsOnClose();

            // An AutoCalibrationStatus of 0 marks the calibration data state for both glove ports.
            // The right side uses Glove_Port_Name_R2.
            if (ControllerCalibrationWindow.AutoCalibrationStatus == 0)
            {
                LocalDevice.Instance.CalibrationData_State(
                    LocalDevice.Instance.GetDevicesByPortName(
                        _DeviceManager!.Glove_Port_Name_L
                    )!, 1
                );

                LocalDevice.Instance.CalibrationData_State(
                    LocalDevice.Instance.GetDevicesByPortName(
                        _DeviceManager!.Glove_Port_Name_R2
                    )!, 1
                );
            }


            _logger.LogInformation("ControllerWindow closed");
        }


        /// <summary>
        /// Saves the current UI tracker-input checkbox and threshold state to <c>TrackerPublicSkeletonMirrored.ini</c>.
        /// Called on window close to preserve user settings across sessions.
        /// </summary>
        private void SaveSettingsOnClose()
        {
            // 更新当前系统位置/角度到对应软件地点
            _DeviceManager?.UpdataToDevice();

            // The last saved field is 1 only when the tool bar index equals 2.
            bool isChecked = ControllerWindow.AppToolBarIndex == 2;
            TrackerPublicSkeletonMirroredConfig.SaveSettings(
                CheckBox_LTP.IsChecked == true ? 1 : 0,
                CheckBox_LTrg.IsChecked == true ? 1 : 0,
                CheckBox_LGrp.IsChecked == true ? 1 : 0,
                CheckBox_RTP.IsChecked == true ? 1 : 0,
                CheckBox_RTrg.IsChecked == true ? 1 : 0,
                CheckBox_RGrp.IsChecked == true ? 1 : 0,
                CheckBox_LTb.IsChecked == true ? 1 : 0,
                SliderArrange_LTP.Value / 100f,
                SliderArrange_LTrg.Value / 100f,
                SliderArrange_LGrp.Value / 100f,
                CheckBox_RTb.IsChecked == true ? 1 : 0,
                SliderArrange_RTP.Value / 100f,
                SliderArrange_RTrg.Value / 100f,
                SliderArrange_RGrp.Value / 100f,
                DeadZoneSlider_L.Value / 100f,
                DeadZoneSlider_R.Value / 100f,
                isChecked ? 1 : 0
            );
        }

        /// <summary>
        /// Can be called from another window or thread. Invoke marshals the update so the mode and
        /// the combo box stay in step.
        /// </summary>
        internal void ApplySteamSelectionFromHandSettingWindow(int mode) =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                _DeviceManager!.SteamVRDeviceChange = mode;
                SteamSelection.SelectedIndex = mode;
            });

        private void LockAxisState_Closed(object sender, EventArgs e) { }
        private void LeftHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) { }
        private void RightHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) { }
    }
}
