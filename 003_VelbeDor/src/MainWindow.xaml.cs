/*
 * Drives the main window of a desktop app for a pair of gloves. Background device scans store
 * their result in _devices, and a one-second timer passes a copy to the dispatcher, where
 * UpdateDeviceCollection redraws each glove's status, battery, frame rate and signal strength and
 * moves a shared calibration status as the two gloves change state. The same timer refreshes
 * minimum firmware versions from a server, and these decide whether the update bar appears. A tray
 * icon, a menu built on each click, an optional embedded hand-view process and a watcher that
 * closes the app once the vrserver process exits round out the window, and OnClosing tears all of
 * them down.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelbeDor;
using VelbeDor.Setting;
using VelbeDor.Views;
using System.Media;
using System.Threading.Tasks;
using System.ComponentModel;
using AutoUpdaterDotNET;
using Microsoft.Extensions.Logging;
using VelbeDor.Services;
using VelbeDor.Calibration;
using VelbeDor.Views.Controller;
using VelbeDor.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using VelbeDor.libs;
using VelbeDor.Extensions;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WindowsFormsPanel = System.Windows.Forms.Panel;
using Application = System.Windows.Application;
using VerticalAlignment = System.Windows.VerticalAlignment;
using MenuItem = System.Windows.Controls.MenuItem;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace VelbeDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every instance; GetVersion sends all server queries through it, and the
        /// constructor caps each wait at five seconds so an unreachable server cannot hold a caller
        /// longer than that.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Tick period of the DispatcherTimer that checks for the vrserver process; that timer is
        /// only created when _isSteamLaunch is set.
        /// </summary>
        private static readonly TimeSpan SteamVrMonitorInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// How long vrserver must stay absent across consecutive ticks before the window closes.
        /// With a one-second tick, a process that vanishes at t=10 s is first noted on that tick,
        /// and the close is queued on the first tick at or after t=13 s.
        /// </summary>
        private static readonly TimeSpan SteamVrExitGracePeriod = TimeSpan.FromSeconds(3);
        private readonly IDeviceManager _deviceManager;
        private DeviceModel? _device;
        private readonly ILogger<MainWindow> _logger;
        private NotifyIcon? notifyIcon;
        /// <summary>
        /// Executable embedded in the host panel when the hand view is on; it is resolved against
        /// the startup folder, so HandWindow\HandView.exe must sit beside the main executable.
        /// </summary>
        private readonly string unityProcessPath = System.Windows.Forms.Application.StartupPath + @"\HandWindow\HandView.exe";

        /// <summary>
        /// Glove and status icons that InitBitmapImage loads once from the Icons folder next to the
        /// assembly; they are reused as Image sources on every refresh. The off, connect and ready
        /// variants match the three groups of HandConnectStatus cases in UpdateDeviceCollection.
        /// </summary>
        BitmapImage? png_hand_l_connect;
        BitmapImage? png_hand_r_connect;
        BitmapImage? png_hand_l_off;
        BitmapImage? png_hand_r_off;
        BitmapImage? png_hand_l_ready;
        BitmapImage? png_hand_r_ready;
        BitmapImage? png_vr_off;
        BitmapImage? png_vr_on;
        /// <summary>
        /// Five battery icons; UpdateDeviceCollection indexes this array with BatteryType - 1, so
        /// only BatteryType values 1 to 5 pick an icon.
        /// </summary>
        BitmapImage[]? png_batterys;

        private string l_hand_name;
        private string r_hand_name;

        /// <summary>
        /// Wrapper around the embedded hand-view process; it is null whenever no such process runs
        /// under this window, and MenuHandView_Click uses that null to decide whether to start one.
        /// </summary>
        private AppContainer container;
        private SettingWindow _SettingWindow;
        private HandSettingWindow _HandSettingWindow;
        private CalibrationWindow _CalibrationWindow;
        private CalibrationManager _CalibrationManager;
        private ControllerWindow _ControllerWindow;
        private TelemetryService _TelemetryService;
        private VelbeDor.Views.HandWindow.HandWindow _HandWindow;
        /// <summary>
        /// Per-hand output links built in the constructor from the device manager and calibration
        /// manager; they are disposed in OnClosing and by the tray exit item.
        /// </summary>
        private GloveOutputLink output_link_left;
        private GloveOutputLink output_link_right;
        private GloveShowLink show_link;
        private UDPClient? _UdpClient;
        /// <summary>
        /// Points at the hand-setting item of the menu most recently built by SystemButton_Click,
        /// and is null until that menu first opens. UpdateDeviceCollection disables it on every
        /// refresh and re-enables it only while both gloves are in NormalWorking.
        /// </summary>
        private MenuItem? menuHandSetting;
        /// <summary>
        /// Ten-millisecond poll of the power key; System.Timers.Timer raises it on a thread-pool
        /// thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Edge-detection state for UpdateTelemetryConnection: whether a both-hands connection has
        /// ever been reported, and whether the last reported state was connected.
        /// </summary>
        private bool _telemetryHasReportedConnection;
        private bool _telemetryIsBothHandsConnected;
        private const string SteamVrServerProcessName = "vrserver";
        /// <summary>
        /// Read once in the constructor from App.IsSteamLaunch; StartSteamVrExitMonitorIfNeeded
        /// creates the exit monitor only when it is true.
        /// </summary>
        private readonly bool _isSteamLaunch;
        private DispatcherTimer? _steamVrMonitorTimer;
        /// <summary>
        /// Time the current gap in vrserver's presence began; it is cleared as soon as the process
        /// is seen again.
        /// </summary>
        private DateTime? _steamVrMissingSinceUtc;
        /// <summary>
        /// Stays false until vrserver has been seen once, so starting this app before that process
        /// exists does not lead to a shutdown.
        /// </summary>
        private bool _hasSeenSteamVrRunning;
        /// <summary>
        /// Set just before the close is queued, so that any tick still pending returns at once.
        /// </summary>
        private bool _isClosingForSteamVrExit;
        private float time_out = 5f;
        #region 窗口
        /// <summary>
        /// Wires the window together. It stores the injected windows and services, sets up OSC with
        /// the calibration manager, builds the tray icon, embeds the hand-view process if the
        /// HandView app setting is true, and creates the per-hand output links, the show link and
        /// the UDP client. It then loads the icons and starts the one-second UI refresh timer and
        /// the power-key timer. The Loaded and KeyDown handlers are attached last. The first device
        /// scans run from MainWindow_Loaded, so the refresh timer has nothing to draw before then.
        /// </summary>
        public MainWindow(
            ILogger<MainWindow> logger,
            CalibrationWindow calibrationWindow,
            SettingWindow settingWindow,
            HandSettingWindow handSetttingWindow,
            ControllerWindow controllerWindow,
            CalibrationManager calibrationManager,
            IDeviceManager deviceManager,
            TelemetryService telemetryService
                                                  )
        {
            // Subscribed before InitializeComponent so the hook is in place as soon as the window
            // handle exists; WndProc then receives device-change messages.
            SourceInitialized += MainWindow_SourceInitialized;
            InitializeComponent();
            // Timeout applies to every later request on the shared client, including the blocking
            // calls in GetVersion.
            httpClient.Timeout = TimeSpan.FromSeconds(5);
            _logger = logger;
            _CalibrationWindow = calibrationWindow;
            _SettingWindow = settingWindow;
            _HandSettingWindow = handSetttingWindow;
            _ControllerWindow = controllerWindow;
            _CalibrationManager = calibrationManager;
            _deviceManager = deviceManager;
            _TelemetryService = telemetryService;
            // The 'as' cast gives null when Application.Current is not an App, and the == true
            // comparison then treats that case as false.
            _isSteamLaunch = (System.Windows.Application.Current as App)?.IsSteamLaunch == true;
            this.DataContext = this;
            Version version_zym = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            TextBlock_MainTitle.Text = $"VelbeDor {version_zym.Major}.{version_zym.Minor}.{version_zym.Build}.{version_zym.Revision}";
            _CalibrationManager = calibrationManager;
            // OSCManager is set up with the calibration manager before the output links and the
            // UDP client below are created.
            OSCManager.Instance.InitialSetup(_CalibrationManager);

            _CalibrationWindow = calibrationWindow;
            _ControllerWindow = controllerWindow;
            _deviceManager = deviceManager;
            _logger = logger;
            // 注册窗口关闭事件
            this.Closing += OnClosing;
            // 创建系统托盘图标
            notifyIcon = new NotifyIcon();
            // The tray icon reuses the executable's own icon and stays visible until OnClosing
            // disposes it.
            notifyIcon.Text = "VelbeDor";
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            notifyIcon.Visible = true;
            // 创建右键菜单
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            // Menu texts come from resource keys; FindResource throws if a key is not in the
            // loaded dictionaries.
            var show = new ToolStripMenuItem((string)FindResource("Main_List_MainShow"), null, (o, e) => { ShowMain(); });
            // Exit closes the window, which runs OnClosing, then disposes the output links and the
            // OSC manager and requests application shutdown.
            var exit = new ToolStripMenuItem((string)FindResource("Main_List_Exit"), null, (o, e) =>
            {
                Close();
                output_link_left?.Dispose();
                output_link_right?.Dispose();
                OSCManager.Instance.Dispose();
                System.Windows.Application.Current.Shutdown(); // 关闭应用程序
            });
            contextMenu.Items.Add(show);
            contextMenu.Items.Add(exit);
            notifyIcon.ContextMenuStrip = contextMenu;

            // Only a left double-click restores the window; ShowMain also puts it back on the
            // taskbar.
            notifyIcon.MouseDoubleClick += (o, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    ShowMain();
                }
            };
            // Reloads appSettings before reading HandView, so a value saved by MenuHandView_Click
            // or CloseHandView in an earlier run is picked up.
            AppConfigStore.RefreshSection("appSettings");
            // HandView must parse as true. A missing key, other text or false leaves the host
            // panel collapsed and container null.
            if (bool.TryParse(AppConfigStore.AppSettings["HandView"], out bool isHandView)
                && isHandView)
            {
                this.Container.Visibility = Visibility.Visible;
                container = new AppContainer(host);
                // The result of StartAndEmbedProcess is not checked here, whereas
                // MenuHandView_Click collapses the panel again when it returns false.
                container.StartAndEmbedProcess(unityProcessPath, true);
            }
            else
            {
                this.Container.Visibility = Visibility.Collapsed;
            }
            // 'Min' marks the hand view as embedded in this window; UnityMaxButton_Click sets
            // 'Max' when the view moves into the separate HandWindow.
            OSCManager.UnityWin = "Min";
            _SettingWindow = settingWindow;
            _HandSettingWindow = handSetttingWindow;
            // The hand-setting window gets the calibration manager before any menu item can open
            // it.
            _HandSettingWindow.Init(_CalibrationManager);
         
            // HandWindow gets container as it is at this point, which is null when the hand view
            // was not started above.
            _HandWindow = new VelbeDor.Views.HandWindow.HandWindow(container, this);
            // The device manager is passed through an 'as' cast, so an IDeviceManager that is not
            // a DeviceManager arrives as null.
            output_link_left = new GloveOutputLink(HandType.Left, logger, this, (deviceManager as DeviceManager), calibrationManager);
            output_link_right = new GloveOutputLink(HandType.Right, logger, this, (deviceManager as DeviceManager), calibrationManager);
            show_link = new GloveShowLink(logger, _CalibrationManager);
            _UdpClient = new UDPClient(this, _CalibrationManager);
            InitBitmapImage();
            //版本号显示
            TextBlock_MainTitle.Text = $"VelbeDor {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";
            // Starts the one-second refresh; it skips drawing until a scan has filled _devices.
            SetupScanDeviceTimer();
            //事件绑定
            UpdateNotificationControl.IsVisibleChanged += UpdateNotificationControl_IsVisibleChanged;
            UpdateNotificationControl.OnSoftwareUpdate += UpdateNotificationControl_OnUpdate;
            UpdateNotificationControl.OnFirmwareUpdate += UpdateNotificationControl_OnUpdate2;
            UpdateNotificationControl.OnClose += UpdateNotificationControl_OnClose;
            //input状态定时器
            _timer = new System.Timers.Timer(10);
            _timer.Elapsed += (_, _) =>
            {
                if (_CalibrationManager.GetPowerKeyOn() && Dispatcher.Invoke(() => this.calib_button.Visibility) == Visibility.Visible)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        Calibated();

                    }));
                    _CalibrationManager.SetPowerKeyOn(false);
                }
            };
            _timer.Start();
            // Loaded starts the software update check, the exit monitor and the first scans; the Z
            // key is a keyboard route to Calibated.
            Loaded += MainWindow_Loaded;
            KeyDown += MainWindow_KeyDown;        
        }

        /// <summary>
        /// Adds WndProc to the window's Win32 message hook; the HwndSource exists only once the
        /// handle has been created, which is why this runs from SourceInitialized.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            if (PresentationSource.FromVisual(this) is HwndSource source)
            {
                source.AddHook(WndProc);
            }
        }
        /// <summary>
        /// Handles WM_DEVICECHANGE with DBT_DEVNODES_CHANGED, which Windows sends when a device is
        /// added or removed, by starting a burst of scans. It always returns zero and leaves
        /// handled false, so WPF still processes every message as usual.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
       IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0219) // WM_DEVICECHANGE
            {
                if (wParam != IntPtr.Zero)
                {
                    switch (wParam.ToInt32())
                    {
                        case 0x0007: // DBT_DEVNODES_CHANGED
                            DeviceScanPulse();
                            break;
                    }
                }
            }
            return IntPtr.Zero;

        }
        /// <summary>
        /// Scans left in the current burst; 0 means no scan loop is running. The scan loop
        /// decrements it under _scanlock.
        /// </summary>
        private int _scanPulse = 0;
        private object _scanlock = new object();
        /// <summary>
        /// Time of the last minimum-firmware query; MinValue makes the first CheckVersions call
        /// query at once.
        /// </summary>
        private DateTime _lastMinFMVersionCheck = DateTime.MinValue;
        /// <summary>
        /// Starts or extends a burst of three scans, one second apart. If a loop is already
        /// running, the counter is reset to 3 and no new task starts. Example: a change at t=0
        /// scans at about 1 s and 2 s. A second change at 1.5 s resets the count to 3, so the later
        /// scans at 2, 3 and 4 s take it to 0. While ControllerWindow.isFirmwareUpdating is true
        /// the loop waits without scanning or decrementing, and the burst resumes after the update.
        /// </summary>
        private void DeviceScanPulse()
        {
            // The lock is taken only when a loop seems to be running. If the count reached 0
            // meanwhile, control falls through and a fresh loop is started.
            if (_scanPulse > 0)
            {
                lock (_scanlock)
                {
                    //双重锁，看是否有新线程开启
                    if (_scanPulse > 0)
                    {
                        _scanPulse = 3;
                        return;
                    }
                }
            }
            _scanPulse = 3;
            Task.Run(() =>
            {
                while (_scanPulse > 0)
                {
                    Task.Delay(1000).Wait();
                    if (ControllerWindow.isFirmwareUpdating)
                    {
                        Task.Delay(1000).Wait();
                    }
                    else
                    {
                        // Each scan replaces _devices as a whole; the refresh timer copies
                        // whatever list is current on its next tick.
                        _devices = _deviceManager.Scan();
                        lock (_scanlock)
                        {
                            _scanPulse--;
                        }

                    }
                }
            });
        }
        /// <summary>
        /// Z opens calibration the same way as the power key; Calibated ignores repeated calls.
        /// </summary>
        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Z)
                Calibated();
        }

        /// <summary>
        /// Firmware action of the update bar: calls Init on the controller window with 4, as
        /// menuFirmwareWindow_Click does, and restores the window first if it was minimised.
        /// </summary>
        private void UpdateNotificationControl_OnUpdate2(object? sender, EventArgs e)
        {
            _ControllerWindow.Init(_HandSettingWindow, 4);
            _ControllerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_ControllerWindow.WindowState == WindowState.Minimized)
            {
                _ControllerWindow.WindowState = WindowState.Normal;
            }
            _ControllerWindow.Show();
            _ControllerWindow.Activate();
        }

        /// <summary>
        /// 获取接收器与手套的最低固件版本
        /// </summary>
        private void CheckVersions()
        {
            // Limited by VERSION_CHECK_INTERVAL (1 s). The refresh timer also ticks about every
            // second, so queries happen on nearly every tick, and both requests block the timer
            // thread. A result replaces a target only when it is non-empty; because GetVersion
            // returns '0.0.5' on failure, a server outage lowers both targets to 0.0.5. If a reply
            // does not parse, TryParse sets the target to null, and a Version compared with <
            // against null gives false, so no firmware notice is raised.
            var nowTime = System.DateTime.Now;
            if ((nowTime - _lastMinFMVersionCheck).TotalSeconds < VERSION_CHECK_INTERVAL)
                return;
            //targetMinVersion_Receiver
            var receiverVersion = GetVersion("http://" + ServiceCollectionExtensions.IP + "/udcap/get_min_firmware_version_receiver");
            //targetMinVersion_Glove
            var gloveVersion = GetVersion("http://" + ServiceCollectionExtensions.IP + "/udcap/get_min_firmware_version_glove");
            if (!System.String.IsNullOrEmpty(receiverVersion))
                System.Version.TryParse(receiverVersion, out targetMinVersion_Receiver);
            if (!System.String.IsNullOrEmpty(gloveVersion))
                System.Version.TryParse(gloveVersion, out targetMinVersion_Glove);
            _lastMinFMVersionCheck = System.DateTime.Now;
        }
        /// <summary>
        /// 获取固件的最低可用版本
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string GetVersion(string url)
        {
            // Blocks the calling thread on .Result until the reply arrives or the five-second
            // client timeout expires. Any failure, whether a null response, a non-success status
            // or an exception such as a timeout, yields '0.0.5'; on success the body is returned
            // as text.
            try
            {
                var response = httpClient.GetAsync(url).Result;
                if (response == null || !response.IsSuccessStatusCode)
                    return "0.0.5";
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
                return "0.0.5";
            }
        }
        #region 用户UI更新
        #region MainWindow事件

        /// <summary>
        /// Starts with the update bar hidden and the window at its compact height. It then runs the
        /// blocking software version check on the UI thread, starts the exit monitor, and schedules
        /// two scans about one and two seconds later, so _devices is filled even when no
        /// device-change message arrives.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateNotificationControl.Visibility = Visibility.Collapsed;
            this.UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
            CheckForUpdates();
            StartSteamVrExitMonitorIfNeeded();
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                _devices = _deviceManager.Scan();
                Task.Delay(1000).Wait();
                _devices = _deviceManager.Scan();
            });
        }

        /// <summary>
        /// Creates the monitor only when _isSteamLaunch is set, and only once; the null check keeps
        /// a second call from adding a second timer.
        /// </summary>
        private void StartSteamVrExitMonitorIfNeeded()
        {
            if (!_isSteamLaunch || _steamVrMonitorTimer != null)
            {
                return;
            }

            // A DispatcherTimer ticks on the UI thread, so the tick handler can work with window
            // state directly.
            _steamVrMonitorTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = SteamVrMonitorInterval
            };
            _steamVrMonitorTimer.Tick += SteamVrMonitorTimer_Tick;
            _steamVrMonitorTimer.Start();
        }

        /// <summary>
        /// Can be called more than once. It unsubscribes and drops the timer so that
        /// StartSteamVrExitMonitorIfNeeded could create a new one; OnClosing and the closing tick
        /// both call it.
        /// </summary>
        private void StopSteamVrExitMonitor()
        {
            if (_steamVrMonitorTimer == null)
            {
                return;
            }

            _steamVrMonitorTimer.Stop();
            _steamVrMonitorTimer.Tick -= SteamVrMonitorTimer_Tick;
            _steamVrMonitorTimer = null;
        }

        /// <summary>
        /// Looks for any process named vrserver. Seeing one marks it as seen and clears the gap
        /// timestamp. Absence only counts after the process has been seen once, and only when it
        /// lasts the whole grace period; a reappearance within that time resets the clock. Close is
        /// queued through the dispatcher, so it runs after this tick returns.
        /// </summary>
        private void SteamVrMonitorTimer_Tick(object? sender, EventArgs e)
        {
            if (_isClosingForSteamVrExit)
            {
                return;
            }

            var steamVrRunning = Process.GetProcessesByName(SteamVrServerProcessName).Length > 0;
            if (steamVrRunning)
            {
                _hasSeenSteamVrRunning = true;
                _steamVrMissingSinceUtc = null;
                return;
            }

            if (!_hasSeenSteamVrRunning)
            {
                return;
            }

            // ??= stamps the start of the gap only on its first missing tick; later ticks measure
            // from that stamp.
            _steamVrMissingSinceUtc ??= DateTime.UtcNow;
            if (DateTime.UtcNow - _steamVrMissingSinceUtc.Value < SteamVrExitGracePeriod)
            {
                return;
            }

            _isClosingForSteamVrExit = true;
            StopSteamVrExitMonitor();
            _logger.LogInformation("SteamVR process exited, shutting down VelbeDor");
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Close));
        }

        /// <summary>
        /// Sizes the window to fit the update bar: 436 px tall with the bar's row at 0, or 478 px
        /// with a 42 px row, the 42 px difference being that row. It reaches the first child grid
        /// of Content and that grid's second row, so the XAML has to keep this structure for the
        /// casts and the index to work. Callers invoke it directly after setting Visibility and
        /// pass empty event args, which it does not read.
        /// </summary>
        private void UpdateNotificationControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = (Grid)((Grid)Content).Children[0];
            RowDefinition rowDefinition = grid.RowDefinitions[1];
            if (UpdateNotificationControl.Visibility == Visibility.Collapsed)
            {
                Height = 436;
                rowDefinition.Height = new(0);
            }
            else
            {
                Height = 478;
                rowDefinition.Height = new(42);
            }

            grid.UpdateLayout();
        }
        #endregion
        #region 用户UI更新方法

        /// <summary>
        /// Loads every status icon as an absolute file URI from the Icons folder beside the
        /// assembly, whereas the signal and menu icons elsewhere in this class use pack URIs.
        /// Battery icons go into the array in descending file order: index 0 holds battery_icon_5
        /// and index 4 holds battery_icon_1.
        /// </summary>
        private void InitBitmapImage()
        {
            png_hand_l_off = new BitmapImage();
            png_hand_l_off.BeginInit();
            png_hand_l_off.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"\Icons\gloveL_icon_defualt.png", UriKind.Absolute);
            png_hand_l_off.EndInit();

            png_hand_r_off = new BitmapImage();
            png_hand_r_off.BeginInit();
            png_hand_r_off.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/gloveR_icon_defualt.png", UriKind.Absolute);
            png_hand_r_off.EndInit();

            png_hand_l_connect = new BitmapImage();
            png_hand_l_connect.BeginInit();
            png_hand_l_connect.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/gloveL_icon_conect.png", UriKind.Absolute);
            png_hand_l_connect.EndInit();

            png_hand_r_connect = new BitmapImage();
            png_hand_r_connect.BeginInit();
            png_hand_r_connect.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/gloveR_icon_conect.png", UriKind.Absolute);
            png_hand_r_connect.EndInit();

            png_hand_l_ready = new BitmapImage();
            png_hand_l_ready.BeginInit();
            png_hand_l_ready.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/gloveL_icon_active.png", UriKind.Absolute);
            png_hand_l_ready.EndInit();

            png_hand_r_ready = new BitmapImage();
            png_hand_r_ready.BeginInit();
            png_hand_r_ready.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/gloveR_icon_active.png", UriKind.Absolute);
            png_hand_r_ready.EndInit();

            png_vr_off = new BitmapImage();
            png_vr_off.BeginInit();
            png_vr_off.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/VR_icon_defualt.png", UriKind.Absolute);
            png_vr_off.EndInit();

            png_vr_on = new BitmapImage();
            png_vr_on.BeginInit();
            png_vr_on.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/VR_icon_active.png", UriKind.Absolute);
            png_vr_on.EndInit();

            png_batterys = new BitmapImage[5];
            BitmapImage i1 = new BitmapImage();
            i1.BeginInit();
            i1.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/battery_icon_5.png", UriKind.Absolute);
            i1.EndInit();
            png_batterys[0] = i1;

            BitmapImage i2 = new BitmapImage();
            i2.BeginInit();
            i2.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/battery_icon_4.png", UriKind.Absolute);
            i2.EndInit();
            png_batterys[1] = i2;

            BitmapImage i3 = new BitmapImage();
            i3.BeginInit();
            i3.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/battery_icon_3.png", UriKind.Absolute);
            i3.EndInit();
            png_batterys[2] = i3;

            BitmapImage i4 = new BitmapImage();
            i4.BeginInit();
            i4.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/battery_icon_2.png", UriKind.Absolute);
            i4.EndInit();
            png_batterys[3] = i4;

            BitmapImage i5 = new BitmapImage();
            i5.BeginInit();
            i5.UriSource = new Uri(Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"/Icons/battery_icon_1.png", UriKind.Absolute);
            i5.EndInit();
            png_batterys[4] = i5;
        }
        /// <summary>
        /// Refresh timer; null! only silences the nullable warning, and SetupScanDeviceTimer checks
        /// for null so it creates just one timer.
        /// </summary>
        System.Timers.Timer? timer = null!;
        /// <summary>
        /// Latest scan result, replaced by background scans. As UpdateDeviceCollection indexes it,
        /// element 0 is the left glove and element 1 the right, and either may be null.
        /// </summary>
        IList<DeviceModel>? _devices;
        static UpdateInfoEventArgs? _latestUpdateInfo;
        /// <summary>
        /// Each second, on a thread-pool thread, this refreshes the minimum firmware targets unless
        /// a firmware update is running. It then copies _devices into a new list and queues
        /// UpdateDeviceCollection at Background priority. Because of the copy, the UI draws a fixed
        /// list even if a scan replaces _devices in the meantime.
        /// </summary>
        private void SetupScanDeviceTimer()
        {
            _logger.LogDebug($"setup scan device timer");
            if (timer == null)
            {
                timer = new System.Timers.Timer(1000);// 创建一个定时器，每隔X毫秒触发一次
                timer.Elapsed += (_, _) =>
                {
                    
                    if(!ControllerWindow.isFirmwareUpdating)
                        CheckVersions();
                    if (_devices is not null)
                    {
                        try
                        {
                            List<DeviceModel> devices = _devices.ToArray().ToList();
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                UpdateDeviceCollection(devices);
                            }));
                        }
                        catch
                        {
                            System.Windows.MessageBox.Show("UI更新异常");
                        }  
                    }                    
                };
                timer.Start();
            }
        }
        /// <summary>
        /// Minimum number of seconds between CheckVersions server queries.
        /// </summary>
        const int VERSION_CHECK_INTERVAL = 1;
        private void CheckForUpdates()
        {
            try
            {
                this.UpdateNotificationControl.Visibility = Visibility.Collapsed;
                this.UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());

                string version_zym_target = GetVersion("http://" + ServiceCollectionExtensions.IP + "/udcap/get_version");
                if (!String.IsNullOrEmpty(version_zym_target))
                {
                    Version.TryParse(version_zym_target, out var version_zym_2);
                    if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!.CompareTo(version_zym_2) < 0)
                    {
                        UpdateNotificationControl.Visibility = Visibility.Visible;
                        UpdateNotificationControl.Init(false);
                        UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
                    }
                    else
                    {
                        UpdateNotificationControl.Visibility = Visibility.Collapsed;
                        UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
                    }

                }
                // Adds the update dialog handler, which AutoUpdater raises once
                // UpdateNotificationControl_OnUpdate starts a check; the handler is added on each
                // call, and MainWindow_Loaded calls this method once.
                AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent1;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "检查更新时发生错误");
            }
        }


        /// <summary>
        /// Hides the bar and sets isNotificationClose, which makes UpdateDeviceCollection skip all
        /// firmware comparisons for the rest of the run, so firmware checks do not raise the bar
        /// again.
        /// </summary>
        private void UpdateNotificationControl_OnClose(object? sender, EventArgs e)
        {
            UpdateNotificationControl.Visibility = Visibility.Collapsed;
            isNotificationClose = true;
            UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
           
        }

        /// <summary>
        /// Sets AutoUpdater's download folder to the executable's directory and starts a check
        /// against the server; with CheckForUpdateEvent subscribed, the result arrives in
        /// AutoUpdaterOnCheckForUpdateEvent1.
        /// </summary>
        private void UpdateNotificationControl_OnUpdate(object? sender, EventArgs e)
        {
            AutoUpdater.DownloadPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            AutoUpdater.ReportErrors = true;
            AutoUpdater.Start(@"https://" + ServiceCollectionExtensions.IP + "/udcap/get_autoupdater_xml", System.Reflection.Assembly.GetExecutingAssembly());
        }
        
        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            this.Dispatcher.Invoke(new Action(() => {

                if (args != null)
                {
                    if(args.IsUpdateAvailable==true)
                    {
                        _latestUpdateInfo = args;                      
                        UpdateNotificationControl.Visibility = Visibility.Visible;
                        UpdateNotificationControl.Init(false);
                        UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
                    }
                    else
                    {
                        UpdateNotificationControl.Visibility = Visibility.Collapsed;
                        UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
                    }
                }
                else
                {
                    if(args.Error is not null)
                    {
                        _logger.LogError(args.Error, "检查更新时发生错误");
                        UpdateNotificationControl.Visibility = Visibility.Collapsed;
                        UpdateNotificationControl_IsVisibleChanged(UpdateNotificationControl, new DependencyPropertyChangedEventArgs());
                    }
                    
                }
            }));

        }
        /// <summary>
        /// Set once the user closes the update bar; from then on UpdateDeviceCollection skips all
        /// firmware comparisons.
        /// </summary>
        bool isNotificationClose = false;

        /// <summary>
        /// Firmware notice flags, one per source: 1 for the left receiver, 2 for the left glove, 3
        /// for the right receiver and 4 for the right glove. A bar raised for firmware is hidden
        /// again only when all four are false.
        /// </summary>
        bool isNeedNotification1 = false;
        bool isNeedNotification2 = false;
        bool isNeedNotification3 = false;
        bool isNeedNotification4 = false;

        /// <summary>
        /// Minimum firmware versions; they start at 0.0.5 and CheckVersions replaces them with the
        /// server's values.
        /// </summary>
        private Version targetMinVersion_Receiver = new Version("0.0.5");
        private Version targetMinVersion_Glove = new Version("0.0.5");
        /// <summary>
        /// UI更新方法
        /// </summary>
        /// <param name="devices"></param>
        private void UpdateDeviceCollection(IList<DeviceModel> devices)
        {
            // Redraws both glove panels from one device snapshot. Every per-hand control starts
            // hidden and the hand-setting item disabled; each glove that is present then shows
            // only what its status calls for, so a glove that left the list leaves nothing stale
            // on screen. After both hands, the lower of the two statuses picks the shared title,
            // hint, calibration button and calibration status. With only one glove present, the
            // welcome text is shown instead.
            this.image_lhand.Visibility = Visibility.Collapsed;
            this.image_rhand.Visibility = Visibility.Collapsed;
            this.calib_button.Visibility = Visibility.Collapsed;
            this.Image_Battery_Left.Visibility = Visibility.Collapsed;
            this.Text_LeftBattery.Visibility = Visibility.Collapsed;
            this.Text_LeftPing.Visibility = Visibility.Collapsed;
            this.Text_LeftdBm.Visibility = Visibility.Collapsed;
            this.Image_LeftdBm.Visibility = Visibility.Collapsed;
          
            this.Image_Battery_Right.Visibility = Visibility.Collapsed;
            this.Text_RightBattery.Visibility = Visibility.Collapsed;
            this.Text_RightPing.Visibility = Visibility.Collapsed;
            this.Text_RightdBm.Visibility = Visibility.Collapsed;
            this.Image_RightdBm.Visibility = Visibility.Collapsed;

            if (menuHandSetting != null)
            {
                menuHandSetting.IsEnabled = false;
            }
            // 设备为空、手套标记全无，直接更新
            if (devices is null)
            {
                // A null list reports 'not both connected' to telemetry and leaves every control
                // hidden.
                UpdateTelemetryConnection(false, null);
                return;
            }

            var isLViewUsed = false;
            // Elements 0 and 1 are indexed directly, so the list must hold at least two entries; a
            // null entry means that glove is absent.
            if (devices[0] is not null)
            {
                this.image_lhand.Visibility = Visibility.Visible;
                // A calibration status above 2 counts as calibrated here. The override writes
                // NormalWorking into the device model itself, so the rest of this call, including
                // the combined status below, sees the changed value.
                if (_CalibrationManager.GetCalibrationStatus() > 2 && devices[0].HandConnectStatus == HandConnectStatus.PendingCalibration)
                {//若校准状态已完成，而套手状态仍是待校准，投送套手正常状态
                    devices[0].HandConnectStatus = HandConnectStatus.NormalWorking;                   
                }

                isLViewUsed = true;
                Text_LeftName.Text = devices[0].DeviceName;

                // The statuses fall into three display groups: disconnected hides the stats;
                // PendingCalibration and NormalWorking use the ready icon and run the firmware
                // checks; the connecting and error statuses use the connect icon and skip the
                // checks.
                switch (devices[0].HandConnectStatus)
                {
                    case HandConnectStatus.HandDisconnected:
                        {
                            image_lhand.Source = png_hand_l_off;
                            this.Image_Battery_Left.Visibility = Visibility.Collapsed;
                            this.Text_LeftBattery.Visibility = Visibility.Collapsed;
                            this.Text_LeftPing.Visibility = Visibility.Collapsed;
                            this.Text_LeftdBm.Visibility = Visibility.Collapsed;
                            this.Image_LeftdBm.Visibility = Visibility.Collapsed;

                            break;
                        }
                    case HandConnectStatus.PendingCalibration:
                    case HandConnectStatus.NormalWorking:
                        {                            
                            this.Image_Battery_Left.Visibility = Visibility.Visible;
                            // A BatteryType of 0 keeps the previous battery image while the text
                            // reads 0%. Example: BatteryType 3 selects png_batterys[2] and shows
                            // '60%'.
                            if (devices[0].BatteryType > 0)
                            {
                                Image_Battery_Left.Source = png_batterys[devices[0].BatteryType - 1];    // 1-5
                            }

                            image_lhand.Source = png_hand_l_ready;
                            this.Text_LeftBattery.Visibility = Visibility.Visible;
                            Text_LeftBattery.Text = $"{devices[0].BatteryType * 20}%";
                            this.Text_LeftPing.Visibility = Visibility.Visible;
                            Text_LeftPing.Text = $"FPS: {devices[0].Transfer_freq}";
                            this.Text_LeftdBm.Visibility = Visibility.Visible;
                            this.Image_LeftdBm.Visibility = Visibility.Visible;
                            // RssiValue is shown with a leading minus sign. Below 45 is green, 45
                            // to 59 yellow and 60 or more red; for example 52 shows 'RSSI: -52dBm'
                            // with the yellow icon. A new BitmapImage is built on every refresh.
                            Text_LeftdBm.Text = $"RSSI: -{devices[0].RssiValue}dBm";
                            if (devices[0].RssiValue < 45)//绿
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png"));
                            }
                            else if (devices[0].RssiValue < 60)//黄
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png"));
                            }
                            else//红
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png"));
                            }
                            // Once the user has dismissed the bar, this break skips both the
                            // receiver and the glove firmware checks.
                            if (isNotificationClose)
                                break;
                            if (devices[0].FirmwareVersion is not null)
                            {
                                // A firmware string that does not parse counts as 99.99.99, so it
                                // raises a notice only if the minimum itself is higher than that.
                                if (!Version.TryParse(devices[0].FirmwareVersion, out var receiverVersion) )
                                    receiverVersion = new Version("99.99.99");
                                if (receiverVersion < targetMinVersion_Receiver)
                                {
                                    isNeedNotification1 = true;
                                    // Init(true) puts the bar in firmware mode; it runs only when
                                    // the bar was hidden, so a software notice that is already
                                    // showing stays as it is.
                                    if (this.UpdateNotificationControl.Visibility == Visibility.Collapsed)
                                    {
                                        this.UpdateNotificationControl.Visibility = Visibility.Visible;
                                        this.UpdateNotificationControl.Init(true);
                                    }
                                }
                                else
                                {
                                    isNeedNotification1 = false;
                                }
                            }
                            if (devices[0].FirmwareVersionGlove is not null)
                            {
                                if (!Version.TryParse(devices[0].FirmwareVersionGlove, out var gloveVersion))
                                    gloveVersion = new Version("99.99.99");
                                // Every branch of the glove check ends the case with break, just
                                // as the final break does when no glove version is known.
                                if (gloveVersion < targetMinVersion_Glove)
                                {
                                    isNeedNotification2 = true;
                                    if (this.UpdateNotificationControl.Visibility != Visibility.Collapsed)
                                        break;
                                    this.UpdateNotificationControl.Visibility = Visibility.Visible;
                                    this.UpdateNotificationControl.Init(true);
                                    break;
                                }
                                else
                                {
                                    isNeedNotification2 = false;
                                    break;
                                }
                            }
                            break;
                        }
                    // Gloves that are linking or reporting an error show the same stats as working
                    // ones, but with the connect icon and without the firmware checks.
                    case HandConnectStatus.HandConnected:
                    case HandConnectStatus.SerialNumError:
                    case HandConnectStatus.VersionError:
                    case HandConnectStatus.DataConnecting:
                        {
                            
                            this.Image_Battery_Left.Visibility = Visibility.Visible;
                            if (devices[0].BatteryType > 0)
                            {
                                Image_Battery_Left.Source = png_batterys[devices[0].BatteryType - 1];    // 1-5
                            }

                            image_lhand.Source = png_hand_l_connect;
                            this.Text_LeftBattery.Visibility = Visibility.Visible;
                            Text_LeftBattery.Text = $"{devices[0].BatteryType * 20}%";
                            this.Text_LeftPing.Visibility = Visibility.Visible;
                            Text_LeftPing.Text = $"FPS: {devices[0].Transfer_freq}";
                            this.Text_LeftdBm.Visibility = Visibility.Visible;
                            this.Image_LeftdBm.Visibility = Visibility.Visible;
                            Text_LeftdBm.Text = $"RSSI: -{devices[0].RssiValue}dBm";
                            if (devices[0].RssiValue < 45)//绿
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png"));
                            }
                            else if (devices[0].RssiValue < 60)//黄
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png"));

                            }
                            else//红
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png"));
                            }                       
                            break;
                        }
                }
            }

            var isRViewUsed = false;
            // Same logic as the left glove, using flags 3 and 4 and the right-hand controls.
            if (devices[1] is not null)
            {
                this.image_rhand.Visibility = Visibility.Visible;
                isRViewUsed = true;
                Text_RightName.Text = devices[1].DeviceName;
                if (_CalibrationManager.GetCalibrationStatus() > 2 && devices[1].HandConnectStatus == HandConnectStatus.PendingCalibration)
                {//若校准状态已完成，而套手状态仍是待校准，投送套手正常状态
                    devices[1].HandConnectStatus = HandConnectStatus.NormalWorking;
                }
                switch (devices[1].HandConnectStatus)
                {
                    case HandConnectStatus.HandDisconnected:
                        {
                            image_rhand.Source = png_hand_r_off;  
                            this.Image_Battery_Right.Visibility = Visibility.Collapsed;
                            this.Text_RightBattery.Visibility = Visibility.Collapsed;
                            this.Text_RightPing.Visibility = Visibility.Collapsed;
                            this.Text_RightdBm.Visibility = Visibility.Collapsed;
                            this.Image_RightdBm.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case HandConnectStatus.PendingCalibration:
                    case HandConnectStatus.NormalWorking:
                        {                      
                            this.Image_Battery_Right.Visibility = Visibility.Visible;
                            if (devices[1].BatteryType > 0)
                            {
                                Image_Battery_Right.Source = png_batterys[devices[1].BatteryType - 1];    // 1-5
                            }

                            image_rhand.Source = png_hand_r_ready;
                            this.Text_RightBattery.Visibility = Visibility.Visible;
                            Text_RightBattery.Text = $"{devices[1].BatteryType * 20}%";
                            this.Text_RightPing.Visibility = Visibility.Visible;
                            Text_RightPing.Text = $"FPS: {devices[1].Transfer_freq}";
                            this.Text_RightdBm.Visibility = Visibility.Visible;
                            this.Image_RightdBm.Visibility = Visibility.Visible;
                            Text_RightdBm.Text = $"RSSI: -{devices[1].RssiValue}dBm";
                            if (devices[1].RssiValue < 45)//绿
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png"));
                            }
                            else if (devices[1].RssiValue < 60)//黄
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png"));
                            }
                            else//红
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png"));
                            }
                            if (isNotificationClose)
                                break;
                            if (devices[1].FirmwareVersion is not null)
                            {
                                if (!Version.TryParse(devices[1].FirmwareVersion, out var receiverVersion))
                                    receiverVersion = new Version("99.99.99");
                                if (receiverVersion < targetMinVersion_Receiver)
                                {
                                    isNeedNotification3 = true;
                                    if (this.UpdateNotificationControl.Visibility == Visibility.Collapsed)
                                    {
                                        this.UpdateNotificationControl.Visibility = Visibility.Visible;
                                        this.UpdateNotificationControl.Init(true);
                                    }
                                }
                                else
                                {
                                    isNeedNotification3 = false;
                                }
                            }
                            if (devices[1].FirmwareVersionGlove is not null)
                            {
                                if (!Version.TryParse(devices[1].FirmwareVersionGlove, out var gloveVersion))
                                    gloveVersion = new Version("99.99.99");
                                if (gloveVersion < targetMinVersion_Glove)
                                {
                                    isNeedNotification4 = true;
                                    if (this.UpdateNotificationControl.Visibility != Visibility.Collapsed)
                                        break;
                                    this.UpdateNotificationControl.Visibility = Visibility.Visible;
                                    this.UpdateNotificationControl.Init(true);
                                    break;
                                }
                                else
                                {
                                    isNeedNotification4 = false;
                                    break;
                                }
                            }
                            break;
                        }
                    case HandConnectStatus.HandConnected:
                    case HandConnectStatus.SerialNumError:
                    case HandConnectStatus.VersionError:
                    case HandConnectStatus.DataConnecting:
                        {
                            
                            this.Image_Battery_Right.Visibility = Visibility.Visible;
                            if (devices[1].BatteryType > 0)
                            {
                                Image_Battery_Right.Source = png_batterys[devices[1].BatteryType - 1];    // 1-5
                            }

                            image_rhand.Source = png_hand_r_connect;
                            this.Text_RightBattery.Visibility = Visibility.Visible;
                            Text_RightBattery.Text = $"{devices[1].BatteryType * 20}%";
                            this.Text_RightPing.Visibility = Visibility.Visible;
                            Text_RightPing.Text = $"FPS: {devices[1].Transfer_freq}";
                            this.Text_RightdBm.Visibility = Visibility.Visible;
                            this.Image_RightdBm.Visibility = Visibility.Visible;
                            Text_RightdBm.Text = $"RSSI: -{devices[1].RssiValue}dBm";
                            if (devices[1].RssiValue < 45)//绿
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png"));
                            }
                            else if (devices[1].RssiValue < 60)//黄
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png"));

                            }
                            else//红
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png"));
                            }
                            break;
                        }
                }
            }

            // isTwoViewsUsed and leftGloveSn are only passed to telemetry; the serial number comes
            // from the left glove.
            var isTwoViewsUsed = false;
            string? leftGloveSn = null;
            if (isLViewUsed && isRViewUsed)
            {
                // HandConnectStatus values are compared as integers, so the status with the lower
                // underlying value decides the shared text. Example: if one glove is working and
                // the other is in a status with a lower value, the pair shows that lower status.
                var connection = Math.Min((int)devices[0].HandConnectStatus, (int)devices[1].HandConnectStatus);
                // Telemetry treats the pair as connected only when that minimum is zero or more.
                isTwoViewsUsed = connection >= 0;
                if (isTwoViewsUsed)
                {
                    leftGloveSn = devices[0]?.SerialNum;
                }

                switch ((HandConnectStatus)connection)
                {
                    // Every status before PendingCalibration drops calibration status 3 back to
                    // -2, the reverse of the PendingCalibration case, which raises -2 to 3.
                    case HandConnectStatus.HandDisconnected:
                        {
                            if (_CalibrationManager.GetCalibrationStatus() == 3)
                            {
                                _CalibrationManager.SetCalibrationStatus(-2);
                            }

                            // 一只手断连，未校准状态
                            label_title.Content = FindResource("Main_State_NoCon");
                            label_content.Content = FindResource("Main_Tip_NoCon");
                            break;
                        }
                    case HandConnectStatus.HandConnected:
                        {
                            if (_CalibrationManager.GetCalibrationStatus() == 3)
                            {
                                _CalibrationManager.SetCalibrationStatus(-2);
                            }

                            label_title.Content = FindResource("Main_State_Wait");
                            label_content.Content = FindResource("Main_Tip_ConnectWait");
                            break;
                        }
                    case HandConnectStatus.SerialNumError:
                        {
                            if (_CalibrationManager.GetCalibrationStatus() == 3)
                            {
                                _CalibrationManager.SetCalibrationStatus(-2);
                            }

                            label_title.Content = FindResource("Main_State_Check");
                            label_content.Content = FindResource("Main_Tip_ErrSN");
                            break;
                        }
                    case HandConnectStatus.VersionError:
                        {
                            if (_CalibrationManager.GetCalibrationStatus() == 3)
                            {
                                _CalibrationManager.SetCalibrationStatus(-2);
                            }

                            label_title.Content = FindResource("Main_State_Check");
                            label_content.Content = FindResource("Main_Tip_ErrVer");
                            break;
                        }
                    case HandConnectStatus.DataConnecting:
                        {
                            if (_CalibrationManager.GetCalibrationStatus() == 3)
                            {
                                _CalibrationManager.SetCalibrationStatus(-2);
                            }

                            label_title.Content = FindResource("Main_State_Wait");
                            label_content.Content = FindResource("Main_Tip_Wait");
                            break;
                        }
                    // The calibration button shown here also enables the power-key path, because
                    // the 10 ms timer checks this button's visibility before calling Calibated.
                    case HandConnectStatus.PendingCalibration:
                        {
                            time_out = 5;
                            if (_CalibrationManager.GetCalibrationStatus() == -2)
                            {
                                //校准状态是未校准，投送状态为待校准
                                _CalibrationManager.SetCalibrationStatus(3);
                            }

                            label_title.Content = FindResource("Main_State_WaitCalib");
                            label_content.Content = FindResource("Main_Tip_WaitCalib");

                            calib_button.Visibility = Visibility.Visible;
                            break;
                        }
                    // This is the only branch that re-enables the hand-setting item and turns on
                    // the controller window's VR settings; the VR icon follows
                    // GetGloveInputLinkStatus on each refresh.
                    case HandConnectStatus.NormalWorking:
                        {
                            label_title.Content = FindResource("Main_State_Working");
                            label_content.Content = FindResource("Main_Tip_Working");
                            calib_button.Visibility = Visibility.Visible;
                            if (_CalibrationManager.GetGloveInputLinkStatus())
                            {
                                image_vr.Source = png_vr_on;
                            }
                            else
                            {
                                image_vr.Source = png_vr_off;
                            }

                            if (menuHandSetting != null)
                            {
                                menuHandSetting.IsEnabled = true;
                            }

                            _ControllerWindow?.VRSetting_Enable();
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                label_title.Content = FindResource("Main_State_Welcome");
                label_content.Content = FindResource("Main_Tip_Welcome");

                // With fewer than two gloves present the calibration status is set to -1, whatever
                // it was before.
                _CalibrationManager.SetCalibrationStatus(-1);
            }

            // Telemetry is updated after all drawing, using the values worked out above.
            UpdateTelemetryConnection(isTwoViewsUsed, leftGloveSn);


            // Hides the bar only when it was raised for firmware (_isFirmware true) and no flag is
            // set; a software notice is left as it is. Only the ready branches update the flags,
            // so a glove that is absent or not ready keeps its last values.
            if (isNeedNotification1 == false && isNeedNotification2 == false && isNeedNotification3 == false && isNeedNotification4 == false
                && this.UpdateNotificationControl.Visibility == Visibility.Visible && this.UpdateNotificationControl._isFirmware == true)
                this.UpdateNotificationControl.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Reports changes, not states. The first time both gloves are up with a non-blank serial,
        /// only OnBothHandsConnected is called. Each later change to connected calls
        /// OnBothHandsConnected and then OnBothHandsReconnected. A drop after a reported connection
        /// calls OnHandDisconnected once. A blank serial returns without setting the flag, so the
        /// next refresh tries again.
        /// </summary>
        private void UpdateTelemetryConnection(bool isBothHandsConnected, string? leftGloveSn)
        {
            if (isBothHandsConnected)
            {
                if (_telemetryIsBothHandsConnected)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(leftGloveSn))
                {
                    _TelemetryService.OnBothHandsConnected(leftGloveSn);
                }
                else
                {
                    return;
                }

                if (_telemetryHasReportedConnection)
                {
                    _TelemetryService.OnBothHandsReconnected();
                }
                else
                {
                    _telemetryHasReportedConnection = true;
                }

                _telemetryIsBothHandsConnected = true;
            }
            else
            {
                if (_telemetryIsBothHandsConnected)
                {
                    _TelemetryService.OnHandDisconnected();
                }

                _telemetryIsBothHandsConnected = false;
            }
        }
        #endregion
        #region 窗口拖动和窗口基础设置

        /// <summary>
        /// Restores the window from the tray or the minimised state; the close and minimise buttons
        /// both only minimise, so this is the way the window comes back.
        /// </summary>
        private void ShowMain()
        {
            ShowInTaskbar = true;
            WindowState = WindowState.Normal;
            Activate();
        }
        /// <summary>
        /// Common teardown for every exit path: stops the exit monitor, ends the embedded process,
        /// closes both timers, removes the tray icon, disposes the links and the OSC manager,
        /// closes the device and ends the application. It does not set e.Cancel, so the close
        /// always goes ahead.
        /// </summary>
        private void OnClosing(object? sender, CancelEventArgs e)
        {
            StopSteamVrExitMonitor();
            if (container != null)
            {
                container.CloseProcess();
                container = null;
            }
            _timer?.Close();
            timer?.Close();
            notifyIcon?.Dispose();
            output_link_left?.Dispose();
            output_link_right?.Dispose();
            OSCManager.Instance.Dispose();
            _deviceManager.CloseDevice();
            System.Windows.Application.Current.Shutdown(); // 关闭应用程序
        }

        

        /// <summary>
        /// Lets the borderless window be dragged; DragMove is only valid while the left button is
        /// down, hence the check.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// The close button minimises instead of closing; the app exits through the tray Exit item,
        /// the menu Exit item or the vrserver monitor.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        #endregion

        /// <summary>
        /// Builds the drop-down menu again on every click, places it below the clicked button and
        /// styles it with the application's DefaultMenuItem and DefaultContextMenu resources. State
        /// is read when the menu opens: the hand-view item gets an icon when HandView is true, and
        /// the space item is enabled only while GetGloveInputLinkStatus is true. menuHandSetting is
        /// replaced by a new, disabled item, which the next refresh enables if both gloves are
        /// working.
        /// </summary>
        private void SystemButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Background = new SolidColorBrush(Color.FromRgb(63, 63, 63));
            contextMenu.PlacementTarget = sender as System.Windows.Controls.Button;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            contextMenu.ItemContainerStyle = (Style)System.Windows.Application.Current.FindResource("DefaultMenuItem");
            contextMenu.Style = (Style)System.Windows.Application.Current.FindResource("DefaultContextMenu");
            contextMenu.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            MenuItem menuHandView = new MenuItem();
            menuHandView.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuHandView.Click += MenuHandView_Click;
            AppConfigStore.RefreshSection("appSettings");
            if (bool.TryParse(AppConfigStore.AppSettings["HandView"], out bool isHandView)
                && isHandView)
            {
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

                TextBlock textBlock = new TextBlock();
                textBlock.Text = FindResource("Main_List_Capture").ToString();
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                stackPanel.Children.Add(textBlock);

                Image image = new Image();
                image.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/open.png"));
                image.Width = 20;
                image.Height = 20;
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                // The negative right margin pushes the icon beyond the text toward the menu's
                // edge.
                image.Margin = new Thickness(0, 0, -50, 0);
                stackPanel.Children.Add(image);
                menuHandView.Header = stackPanel;
            }
            else
            {
                menuHandView.Header = FindResource("Main_List_Capture");
            }

            MenuItem menuControllerWindowVersion = new MenuItem();

            menuControllerWindowVersion.Header = FindResource("Main_List_Controller");
            menuControllerWindowVersion.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuControllerWindowVersion.Click += menuControllerWindow_Click;
            MenuItem menuSpaceVersion = new MenuItem();
            menuSpaceVersion.Header = FindResource("Main_List_Space");
            menuSpaceVersion.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            if (!_CalibrationManager.GetGloveInputLinkStatus())
            {
                menuSpaceVersion.IsEnabled = false;
            }
            else
            {
                menuSpaceVersion.IsEnabled = true;
            }
            menuSpaceVersion.Click += MenuSpace_Click;

            menuHandSetting = new MenuItem();
            menuHandSetting.Header = FindResource("Main_List_HandSetting");
            menuHandSetting.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuHandSetting.Click += menuHandSetting_Click;
            menuHandSetting.IsEnabled = false;


            MenuItem menuSettingWindowVersion = new MenuItem();
            menuSettingWindowVersion.Header = FindResource("Main_List_Setting");
            menuSettingWindowVersion.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuSettingWindowVersion.Click += menuSettingWindow_Click;

            MenuItem menuSteam = new MenuItem();
            menuSteam.Header = FindResource("Main_List_Steam");
            menuSteam.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuSteam.Click += menuSteamWindow_Click;

            MenuItem menuFirmwareWindowVersion = new MenuItem();
            menuFirmwareWindowVersion.Header = FindResource("Main_List_Firmware");
            menuFirmwareWindowVersion.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuFirmwareWindowVersion.Click += menuFirmwareWindow_Click;

            MenuItem menuHelpVersion = new MenuItem();
            menuHelpVersion.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            StackPanel helpStackPanel = new StackPanel();
            helpStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            TextBlock helpTextBlock = new TextBlock();
            helpTextBlock.Text = FindResource("Main_List_Help").ToString();
            helpTextBlock.VerticalAlignment = VerticalAlignment.Center;
            helpStackPanel.Children.Add(helpTextBlock);
            menuHelpVersion.Click += MenuHelp_Click;
            Image helpImage = new Image();
            helpImage.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/help.png"));
            helpImage.Width = 20;
            helpImage.Height = 20;
            helpImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            helpImage.Margin = new Thickness(0, 0, -70, 0);
            helpStackPanel.Children.Add(helpImage);
            menuHelpVersion.Header = helpStackPanel;

            MenuItem menuCloseVerion = new MenuItem();
            menuCloseVerion.Header = FindResource("Main_List_Exit");
            menuCloseVerion.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            menuCloseVerion.Click += MenuClose_Click;
            contextMenu.Items.Add(menuHandView);
            contextMenu.Items.Add(menuHandSetting);
            contextMenu.Items.Add(menuControllerWindowVersion);
            contextMenu.Items.Add(menuSpaceVersion);
            contextMenu.Items.Add(menuFirmwareWindowVersion);
            contextMenu.Items.Add(menuSettingWindowVersion);
            contextMenu.Items.Add(menuSteam);
            contextMenu.Items.Add(menuHelpVersion);
            contextMenu.Items.Add(menuCloseVerion);
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Starts the overlay executable from a fixed path under the application base directory,
        /// using the shell and the executable's own folder as working directory. A missing file or
        /// a failed start is shown in an error box.
        /// </summary>
        private void menuSteamWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 获取启动目录路径
                string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // 拼接完整的文件路径
                string exePath = Path.Combine(currentDirectory, "udcap", "bin", "win64", "UDCAP_overlay.exe");

                // 检查文件是否存在
                if (File.Exists(exePath))
                {
                    // 启动目标程序
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exePath,
                        UseShellExecute = true, // 确保可以启动 .exe 文件
                        WorkingDirectory = Path.GetDirectoryName(exePath) // 设置工作目录
                    });
                }
                else
                {
                    // 如果文件路径不存在
                    System.Windows.MessageBox.Show($"找不到文件: {exePath}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // 捕获 Process.Start 的异常
                System.Windows.MessageBox.Show($"启动 UDCAP_overlay.exe 时发生错误: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Toggles the embedded hand view. Without a container it starts the process and, on
        /// success, saves HandView=true; if embedding fails the panel is collapsed again. With a
        /// container, the saved HandView setting decides: true closes the view, otherwise the panel
        /// is shown again around the running process and the setting is saved as true.
        /// </summary>
        private void MenuHandView_Click(object sender, RoutedEventArgs e)
        {
            if (container == null)
            {
                container = new AppContainer(host);
                //显示视窗
                if (Container.Visibility == Visibility.Collapsed)
                {
                    Container.Visibility = Visibility.Visible;
                    if (!container.StartAndEmbedProcess(unityProcessPath, true))
                    {
                        Container.Visibility = Visibility.Collapsed;
                        return;
                    }
                    OSCManager.UnityWin = "Min";
                    //记录启动内置手指
                    AppConfigEditor configuration = AppConfigStore.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    configuration.AppSettings.Settings["HandView"].Value = "true";
                    configuration.Save();

                }
            }
            else
            {
                bool isHandView;
                if (bool.TryParse(AppConfigStore.AppSettings["HandView"], out isHandView) && isHandView)
                {
                    CloseHandView();
                }
                else
                {
                    HandViewShow();
                    //记录启动内置手指
                    AppConfigEditor configuration = AppConfigStore.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    configuration.AppSettings.Settings["HandView"].Value = "true";
                    configuration.Save();
                }

            }
        }

        /// <summary>
        /// Opens the address stored in the Main_Help_Url resource through the shell, which passes
        /// it to the default handler.
        /// </summary>
        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            string helpUrl = (string)FindResource("Main_Help_Url");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = helpUrl, UseShellExecute = true });
        }

        /// <summary>
        /// Shows the host panel again and reattaches the running process through ResetHost, doing
        /// nothing when the panel is already visible; container must not be null when this is
        /// called.
        /// </summary>
        public void HandViewShow()
        {
            if (Container.Visibility == Visibility.Collapsed)
            {
                this.Container.Visibility = Visibility.Visible;
                container.ResetHost(host);
            }

        }
        /// <summary>
        /// Each menu entry opens the shared controller window with its own value for Init: 0 here,
        /// 3 for space, 4 for firmware and 5 for settings. A minimised window is restored before
        /// Show and Activate.
        /// </summary>
        private void menuControllerWindow_Click(object sender, RoutedEventArgs e)
        {
            _ControllerWindow.Init(_HandSettingWindow, 0);
            _ControllerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_ControllerWindow.WindowState == WindowState.Minimized)
            {
                _ControllerWindow.WindowState = WindowState.Normal;
            }
            _ControllerWindow.Show();
            _ControllerWindow.Activate();
        }

        private void MenuSpace_Click(object sender, RoutedEventArgs e)
        {
            _ControllerWindow.Init(_HandSettingWindow, 3);
            _ControllerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_ControllerWindow.WindowState == WindowState.Minimized)
            {
                _ControllerWindow.WindowState = WindowState.Normal;
            }
            _ControllerWindow.Show();
            _ControllerWindow.Activate();
        }

        private void menuSettingWindow_Click(object sender, RoutedEventArgs e)
        {
            _ControllerWindow.Init(_HandSettingWindow, 5);
            _ControllerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_ControllerWindow.WindowState == WindowState.Minimized)
            {
                _ControllerWindow.WindowState = WindowState.Normal;
            }
            _ControllerWindow.Show();
            _ControllerWindow.Activate();
        }
        /// <summary>
        /// Opens the hand-setting window set up in the constructor, restoring it first if it is
        /// minimised.
        /// </summary>
        private void menuHandSetting_Click(object sender, RoutedEventArgs e)
        {
            _HandSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_HandSettingWindow.WindowState == WindowState.Minimized)
            {
                _HandSettingWindow.WindowState = WindowState.Normal;
            }
            _HandSettingWindow.Show();
            _HandSettingWindow.Activate();
        }

        private void menuFirmwareWindow_Click(object sender, RoutedEventArgs e)
        {
            _ControllerWindow.Init(_HandSettingWindow, 4);
            _ControllerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_ControllerWindow.WindowState == WindowState.Minimized)
            {
                _ControllerWindow.WindowState = WindowState.Normal;
            }
            _ControllerWindow.Show();
            _ControllerWindow.Activate();
        }

        /// <summary>
        /// Stops the power-key timer; Close then runs the full teardown in OnClosing before
        /// Shutdown.
        /// </summary>
        private void MenuClose_Click(object sender, RoutedEventArgs e)
        {
            _timer.Close();
            Close();
            System.Windows.Application.Current.Shutdown(); // 关闭应用程序
        }
        /// <summary>
        /// Moves the hand view out of the panel into the separate HandWindow: sets 'Max' for OSC,
        /// collapses the panel and shows HandWindow centred on the main window with the current
        /// container.
        /// </summary>
        private void UnityMaxButton_Click(object sender, RoutedEventArgs e)
        {
            OSCManager.UnityWin = "Max";
            Container.Visibility = Visibility.Collapsed;
            _HandWindow.Owner = System.Windows.Application.Current.MainWindow;
            _HandWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _HandWindow?.Show(container);
            if (_HandWindow.WindowState == WindowState.Minimized)
            {
                _HandWindow.WindowState = WindowState.Normal;
            }
        }
        private void UnityCloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseHandView();
        }
        /// <summary>
        /// Returns early when no view is running, without touching the setting. Otherwise it stops
        /// the embedded process, clears container so the next MenuHandView_Click starts a new one,
        /// hides the panel and the separate HandWindow, and saves HandView=false so the next start
        /// leaves the view off.
        /// </summary>
        public void CloseHandView()
        {
            if (container == null) return;
            container.CloseProcess();
            container = null;
            Container.Visibility = Visibility.Collapsed;
            //记录关闭内置手指
            AppConfigEditor configuration = AppConfigStore.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            configuration.AppSettings.Settings["HandView"].Value = "false";
            configuration.Save();
            _HandWindow?.Hide();
        }
        /// <summary>
        /// Reuses the calibration window while it is visible and otherwise builds a new one; this
        /// handler passes false to Show, while Calibated passes true.
        /// </summary>
        private void CalibButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_CalibrationWindow.IsVisible)
            {
                _CalibrationWindow = new CalibrationWindow(_CalibrationManager);
            }
            _CalibrationWindow.Owner = Application.Current.MainWindow;
            _CalibrationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _CalibrationWindow.Show(false);
        }
        /// <summary>
        /// Public latch read by Calibated; this class only ever sets it, so repeated calls are
        /// ignored until other code clears it.
        /// </summary>
        public bool isCalibrated = false;
        /// <summary>
        /// Called by the power-key timer and the Z key. The first call opens the calibration window
        /// with Show(true); later calls return at once while the latch is set.
        /// </summary>
        public void Calibated()
        {
            if (isCalibrated)
            {
                return; 
            }
            isCalibrated = true;
            if (!_CalibrationWindow.IsVisible)
            {
                _CalibrationWindow = new CalibrationWindow(_CalibrationManager);
            }
            _CalibrationWindow.Owner = Application.Current.MainWindow;
            _CalibrationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _CalibrationWindow.Show(true);

        }
        private void ConnectSteamVR_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region lhand_grid
        /// <summary>
        /// Hovering over the left glove area opens its popup and leaving closes it; the right-hand
        /// pair below does the same with popup1.
        /// </summary>
        private void HandleMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popup.IsOpen = true;
        }
        private void HandleMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popup.IsOpen = false;
        }
        #endregion
        #region rhand_grid
        private void RightHandleMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popup1.IsOpen = true;
        }
        private void RightHandleMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popup1.IsOpen = false;
        }
        #endregion
        #endregion
        #region 软件升级

        /// <summary>
        ///     自动更新回调函数
        /// </summary>
        /// <param name="args"></param>
        private void AutoUpdaterOnCheckForUpdateEvent1(UpdateInfoEventArgs args)
        {
            // Handles AutoUpdater's check result. When an update is available, a mandatory one
            // gets an OK-only box and an optional one a Yes/No box, with texts from resource
            // format strings filled with the offered and installed versions. On OK or Yes the
            // update is downloaded, and a true result shuts the app down so the update can run.
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    MessageBoxResult result;
                    if (args.Mandatory!.Value)
                        result = System.Windows.MessageBox.Show(
                            string.Format(FindResource("Main_UpdateVersion1")!.ToString()!, args.CurrentVersion,
                                args.InstalledVersion), FindResource("Main_UpdateVersion2")!.ToString(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    else
                        result = System.Windows.MessageBox.Show(
                            string.Format(FindResource("Main_UpdateVersion3")!.ToString()!, args.CurrentVersion,
                                args.InstalledVersion), FindResource("Main_UpdateVersion2")!.ToString(),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information);

                    if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                        try
                        {
                            // A failed download is shown in a message box and the app keeps
                            // running.
                            if (AutoUpdater.DownloadUpdate(args))
                                System.Windows.Application.Current.Shutdown();
                        }
                        catch (Exception exception)
                        {
                            System.Windows.MessageBox.Show(exception.Message,
                                exception.GetType().ToString(), MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                }
            }
            else
            {
                // A WebException shows the localised network message from resources; any other
                // error shows its own message with its type name as the caption.
                if (args.Error is System.Net.WebException)
                    System.Windows.MessageBox.Show(
                        FindResource("Main_UpdateVersion4")!.ToString(),
                        FindResource("Main_UpdateVersion5")!.ToString(), MessageBoxButton.OK,
                        MessageBoxImage.Error);
                else
                    System.Windows.MessageBox.Show(args.Error.Message,
                        args.Error.GetType().ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
