/*
 * Shows the two wireless receivers and the two gloves, compares their firmware with target
 * versions fetched from a server, and starts firmware updates, pairing and channel changes. Init
 * resets every panel and starts a two-second timer; each tick runs on the UI dispatcher, refreshes
 * the server versions at most once an hour, finds USB gloves through a WMI query, asks each glove
 * for its data over its serial port, then reads receiver state from the DeviceManager. Open glove
 * ports are kept in GlovePort and closed when a glove disappears or Exit hides the window. While
 * the static isFirmwareUpdating flag is set by an update button, ticks do no work. The two channel
 * lists are kept on different channels by UpdateChannelItemsState and by index setters that
 * suppress their change handlers.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelbeDor.Extensions;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Setting;
using ComboBox = System.Windows.Controls.ComboBox;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace VelbeDor.Views.Setting
{
    public partial class FirmwareUpdateWindow : Window
    {
        /// <summary>
        /// Builds the controls and the port cache. Polling starts only in Init, so the window shows
        /// no live data until Init is called with a DeviceManager.
        /// </summary>
        public FirmwareUpdateWindow()
        {
            InitializeComponent();
            // GlovePort maps a COM port name to an open SerialPort. A port stays cached until its
            // glove leaves USB or Exit closes it.
            GlovePort = new Dictionary<string, SerialPort>() { };
            // One sub window is made here, but each update button replaces it with a fresh
            // instance before showing it.
            _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
            // Both pairing buttons reuse this one channel setting window, so state on it, such as
            // its pairing flag, carries over from one use to the next.
            _ChannelSettingWindow = new ChannelSettingWindow();

            // Channel items are disabled only once the window has loaded, when both lists hold
            // their items and selections.
            this.Loaded += FirmwareUpdateWindow_Loaded;
        }

        /// <summary>
        /// Applies the rule that neither channel list may offer the channel the other list has
        /// selected.
        /// </summary>
        private void FirmwareUpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateChannelItemsState();
        }

        /// <summary>
        /// Puts all four panels into the disconnected state, separates the channel lists, clears
        /// the cached target versions and starts polling. It is meant to run each time the window
        /// is shown, after Exit has stopped the timer.
        /// </summary>
        public void Init(VelbeDor.Services.DeviceManager deviceManager)
        {
            // Each label is its localized resource followed by "-" until a tick writes real data.
            Text_Name_1.Text = (string)FindResource("FirmwareUpdate_Name") + "-";
            Text_SN_1.Text = (string)FindResource("FirmwareUpdate_PairingNumber") + "-";
            Text_Channel_1.Text = (string)FindResource("FirmwareUpdate_Channel") + "-";
            Text_FirmwareVersion_1.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
            Text_Status_1.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            // Uses the same colour and icon that a tick uses for a device it cannot find.
            Text_Status_1.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_dBm_Value_1.Text = "-";
            // The signal icons stay hidden until a receiver reports a glove link.
            Image_LeftdBm.Visibility = Visibility.Hidden;

            Text_Name_2.Text = (string)FindResource("FirmwareUpdate_VRName") + "-";
            Text_SN_2.Text = (string)FindResource("FirmwareUpdate_SerialNum") + "-";
            Text_FirmwareVersion_2.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
            Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_2.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));

            Text_Name_3.Text = (string)FindResource("FirmwareUpdate_Name") + "-";
            Text_SN_3.Text = (string)FindResource("FirmwareUpdate_PairingNumber") + "-";
            Text_Channel_3.Text = (string)FindResource("FirmwareUpdate_Channel") + "-";
            Text_FirmwareVersion_3.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
            Text_Status_3.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_3.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_dBm_Value_3.Text = "-";
            Image_RightdBm.Visibility = Visibility.Hidden;

            Text_Name_4.Text = (string)FindResource("FirmwareUpdate_VRName") + "-";
            Text_SN_4.Text = (string)FindResource("FirmwareUpdate_SerialNum") + "-";
            Text_FirmwareVersion_4.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
            Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_4.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));

            
            // The two receivers must not share a channel. If both lists start equal, the right
            // list is moved one step up; from the last index, 7, it wraps to 0.
            if (ChannelSelection_Left.SelectedIndex == ChannelSelection_Right.SelectedIndex)
            {
                SetRightChannelIndexWithoutTriggeringEvent(ChannelSelection_Left.SelectedIndex + 1);
            }
            // Runs after the move so the disabled items match the new pair of indexes.
            UpdateChannelItemsState();

            // Clearing the targets and setting the check time to DateTime.MinValue makes the first
            // tick fetch versions again, because now minus MinValue is far longer than the hour.
            // The joystick target is not cleared here.
            targetVersion_Receiver = null;
            targetVersion_Left = null;
            targetVersion_Right = null;
            _lastVersionCheck = DateTime.MinValue;
            // A timer left from an earlier Init is kept, so calling Init twice does not start two
            // pollers.
            if (_Timer == null)
            {
                // A due time of 0 fires the first tick at once; after that a tick fires every 2000
                // ms on a thread-pool thread.
                _Timer = new Timer(OnUpdateDeviceInfo, null, 0, 2000);
            }

            // Assigned after the timer starts, yet the first tick body still sees it. Init runs on
            // the UI thread, and the tick body is queued to that same dispatcher, so it cannot run
            // before Init returns.
            _DeviceManager = deviceManager;
        }

        /// <summary>
        /// Returns the response body as text. It returns null for a non-success status or for any
        /// exception, including a timeout of the shared client. Callers treat null as "no target
        /// version".
        /// </summary>
        internal static async Task<string> GetVersionAsync(string url)
        {
            try
            {
                var response = await httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the four target versions from the configured host at most once per
        /// VERSION_CHECK_INTERVAL seconds. It stores them in static fields that every instance
        /// shares.
        /// </summary>
        internal static async Task CheckVersionsAsync()
        {
            // Skip re-check if within 1-hour cooling period
            if ((DateTime.Now - _lastVersionCheck).TotalSeconds < VERSION_CHECK_INTERVAL)
                return;

            // The catch leaves the targets and the check time unchanged, so the next tick tries
            // again.
            try
            {
                // Fetch all versions in parallel
                var versions = await Task.WhenAll(
                    GetVersionAsync("http://" + ServiceCollectionExtensions.IP + "/lorritra/get_firmware_version_receiver"),
                    GetVersionAsync("http://" + ServiceCollectionExtensions.IP + "/lorritra/get_firmware_version_left"),
                    GetVersionAsync("http://" + ServiceCollectionExtensions.IP + "/lorritra/get_firmware_version_right"),
                    GetVersionAsync("http://" + ServiceCollectionExtensions.IP + "/lorritra/get_firmware_version_joystick")
                );

                // Parse the returned versions
                Version.TryParse(versions[0], out targetVersion_Receiver);
                // A fetch that returned null, or text that is not a version, makes TryParse fail
                // and set the target to null. A failed fetch therefore clears an earlier target
                // instead of keeping it.
                Version.TryParse(versions[1], out targetVersion_Left);
                Version.TryParse(versions[2], out targetVersion_Right);
                // GetVersionAsync catches its own errors, so this point is reached even when every
                // fetch failed. The hour-long wait then starts with null targets.
                Version.TryParse(versions[3], out targetVersion_Joystick);

                // Save latest version and start cooling check
                _lastVersionCheck = DateTime.Now;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static, so every instance and other classes see one value. While it is true,
        /// OnUpdateDeviceInfo queues no work, and a tick that is already queued returns on its own
        /// check.
        /// </summary>
        public static bool isFirmwareUpdating = false;

        // Static pool to prevent socket exhaustion
        private static readonly HttpClient httpClient = new HttpClient();

        internal static DateTime _lastVersionCheck = DateTime.MinValue;   // Time of the last version check

        private DateTime _lastUpdateTime_L = DateTime.MinValue;   // Time of the last left glove update

        private DateTime _lastUpdateTime_R = DateTime.MinValue;   // Time of the last right glove update

        /// <summary>
        /// Turns off every update and pairing button at the start of each tick. The tick then turns
        /// on only the buttons whose device is present and whose version or state allows the
        /// action.
        /// </summary>
        private void UpdateDeviceButtons(bool enabled)
        {
            Btn_Update_1.IsEnabled = enabled;
            Btn_Update_2.IsEnabled = enabled;
            Btn_Update_3.IsEnabled = enabled;
            Btn_Update_4.IsEnabled = enabled;
            Btn_Match_1.IsEnabled = enabled;
            Btn_Match_3.IsEnabled = enabled;
        }

        /// <summary>
        /// Diagnostic hook for the exception path; it writes the event to the app log.
        /// </summary>
        private void FirmwareDiagLog(string eventName, string details = "")
        {
            // Logs at error level, with the event name and the details as structured properties.
            Log.Error("FirmwareUpdateWindow {EventName} {Details}", eventName, details);
        }

        private void OnUpdateDeviceInfo(object? state) // 设备信息展示，在配对，更新固件，拔插左拔插右手套时可能暂停
        {
            if (!isFirmwareUpdating)
            {
                // The timer fires on a pool thread, so the tick is marshalled to the UI thread; the
                // blocking WMI query and the serial reads are awaited on the pool, so the UI stays
                // free. A tick still waiting on them makes the next one pass, so two ticks never
                // read one port at once; a tick queued before an update dialog opened passes too.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Func<Task>(async () =>
                {
                    if (_isUpdatingDeviceInfo || isFirmwareUpdating)
                    {
                        return;
                    }
                    // The busy flag is set only on the UI thread and cleared in the finally block,
                    // so an exception or an early return inside the tick cannot leave it set.
                    _isUpdatingDeviceInfo = true;
                    try
                    {
                        // Usually returns at once, because the server is asked at most once an
                        // hour.
                        await CheckVersionsAsync();

                        UpdateDeviceButtons(false);

                        string[] gloveDeviceNames;
                        // Only Plug and Play devices whose DeviceID holds this VID/PID pair count
                        // as gloves. Each entry is a device name that should end with its COM port
                        // in parentheses.
                        gloveDeviceNames = await Task.Run(() => GetHarewareInfo(HardwareEnum.Win32_PnPEntity, "Name", "VID_1915&PID_521F"));

                        // The port of a glove no longer on USB is closed and dropped, so a replugged
                        // glove gets a fresh one.
                        foreach (string portName in GlovePort.Keys.Where(k => !gloveDeviceNames.Any(o => o.Contains($"({k})"))).ToList())
                        {
                            // A cached key stays only while some device name contains it in
                            // parentheses. For example, COM5 stays while a name ending "(COM5)" is
                            // listed.
                            RemoveGlovePort(portName);
                        }

                        // ②当前没有连接手套
                        if (gloveDeviceNames.Length == 0)
                        {
                            Text_Name_2.Text = (string)FindResource("FirmwareUpdate_VRName") + "-";
                            Text_SN_2.Text = (string)FindResource("FirmwareUpdate_SerialNum") + "-";
                            Text_FirmwareVersion_2.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
                            Text_CheckUpdate_2.Visibility = Visibility.Hidden;
                            Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                            Text_Status_2.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                            Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                            // 更新右手套枚举状态
                            Text_Name_4.Text = (string)FindResource("FirmwareUpdate_VRName") + "-";
                            Text_SN_4.Text = (string)FindResource("FirmwareUpdate_SerialNum") + "-";
                            Text_FirmwareVersion_4.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
                            Text_CheckUpdate_4.Visibility = Visibility.Hidden;
                            Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                            Text_Status_4.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                            Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                        }

                        // ③当前连接了左手套或右手套
                        if (gloveDeviceNames.Length == 1)
                        {
                            // The last known left port decides which glove is gone. If the one
                            // listed name contains that port, the left glove remains and the right
                            // panel is reset. Otherwise the left panel is reset, which includes
                            // the case where no left port was ever seen. Example: the left glove
                            // was last seen on COM5 and the only name ends "(COM5)", so panel 4 is
                            // cleared.
                            if (!string.IsNullOrEmpty(Glove_Port_Name_L) && gloveDeviceNames[0].Contains(Glove_Port_Name_L)) // 右手套被拔出
                            {
                                // 更新右手套枚举状态
                                Text_Name_4.Text = (string)FindResource("FirmwareUpdate_VRName") + "-";
                                Text_SN_4.Text = (string)FindResource("FirmwareUpdate_SerialNum") + "-";
                                Text_FirmwareVersion_4.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
                                Text_CheckUpdate_4.Visibility = Visibility.Hidden;
                                Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                Text_Status_4.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                                Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                            }
                            else // 左手套被拔出
                            {
                                Text_Name_2.Text = (string)FindResource("FirmwareUpdate_VRName") + "-";
                                Text_SN_2.Text = (string)FindResource("FirmwareUpdate_SerialNum") + "-";
                                Text_FirmwareVersion_2.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
                                Text_CheckUpdate_2.Visibility = Visibility.Hidden;
                                Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                Text_Status_2.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                                Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                            }
                        }

                        // ④当前连接了左手套和右手套
                        // Once Exit has stopped the timer and closed the ports, a tick still running
                        // opens none again.
                        for (int i = 0; i < gloveDeviceNames.Length && _Timer != null; i++)
                        {
                            string input = gloveDeviceNames[i];
                            int startIndex = input.IndexOf('(');
                            int endIndex = input.IndexOf(')');
                            // Takes the text between the first "(" and the first ")". For a name
                            // ending "(COM7)" the key is "COM7".
                            string comNumber = input.Substring(startIndex + 1, endIndex - startIndex - 1);

                            // 添加串口设备
                            if (!GlovePort.ContainsKey(comNumber))
                            {
                                // The port uses 115200 baud, 8 data bits, no parity, one stop bit,
                                // CR LF line endings and DTR on. With ReadTimeout at 5000, each
                                // ReadLine waits at most 5 s.
                                SerialPort device = new SerialPort(comNumber);
                                device.BaudRate = 115200;
                                device.Parity = Parity.None;
                                device.StopBits = StopBits.One;
                                device.DataBits = 8;
                                device.NewLine = "\r\n";
                                device.DtrEnable = true;
                                device.ReadTimeout = 5000;
                                // Each port is made once per key and reused on later ticks until
                                // RemoveGlovePort drops it.
                                GlovePort.Add(comNumber, device);
                            }

                            // 打开设备
                            if (!GlovePort[comNumber].IsOpen)
                            {
                                // An open that fails, for example when another program holds the
                                // port, throws into the tick's catch and ends this tick. The next
                                // tick tries again.
                                GlovePort[comNumber].Open();
                            }

                            // Each tick sends this four-byte request and then reads three lines of
                            // reply.
                            GlovePort[comNumber].Write(new byte[] { 0x44, 0x59, 0x04, 0xFF }, 0, 4);

                            // Each read runs on the pool so the UI stays free. A glove that sends
                            // nothing makes ReadLine time out after 5 s, and the exception ends
                            // the tick.
                            string responseChannel = await Task.Run(() => GlovePort[comNumber].ReadLine()); // 改为 ReadLine(); 的存在干扰了  GlovePort[comNumber].BytesToRead ，目前采用特殊方法解决，获取channel 和获取 firmwareversion 是分开两次读

                            await Task.Run(() => GlovePort[comNumber].ReadLine()); // 在获取channel 和获取 firmwareversion 中间加这行 临时解决
                            // The second line is discarded; the third is taken as the version
                            // line.
                            string responseFirmwareVersion = await Task.Run(() => GlovePort[comNumber].ReadLine()); // 读两下判null

                            // The reply fields are comma-separated name=value pairs: field 0 holds
                            // the channel and field 3 the device id. A first line without
                            // "channel" leaves the glove panels as they are.
                            if (responseChannel != null && responseChannel.Contains("channel"))
                            {
                                string[] responseElementChannel = responseChannel.Split(',');
                                string channel = responseElementChannel[0].Split('=')[1];

                                string deviceId = responseElementChannel[3].Split('=')[1];
                                // The name is "UDST" plus five characters of the id, ending one
                                // character before its last. Example: for an id "AB12345L9" of
                                // length 9, Substring(3, 5) gives "2345L", so the name is
                                // "UDST2345L".
                                string deviceName = "UDST" + deviceId.Substring(deviceId.Length - 6, 5);
                                string firmwareVersion = string.Empty;

                                if (responseFirmwareVersion != null && responseFirmwareVersion.Contains("Version"))
                                {
                                    string[] responseElementFirmwareVersion = responseFirmwareVersion.Split(',');
                                    // For a line such as "Version:V1.2.3,...", the text after the
                                    // colon in the first field, "V1.2.3", is kept.
                                    firmwareVersion = responseElementFirmwareVersion[0].Split(':')[1];
                                }

                                // The hand comes from the last character of the name, which is the
                                // id's second-to-last character. Any character other than 'L' is
                                // handled as the right glove.
                                if (deviceName.Last() == 'L') // 左手套绑定
                                {
                                    Glove_Port_Name_L = comNumber;
                                    // Kept so the left pairing dialog can receive it in
                                    // OnBtn_Match_1.
                                    Glove_Channel_1 = Int16.Parse(channel);

                                    Text_Name_2.Text = (string)FindResource("FirmwareUpdate_VRName") + $"{deviceName}";
                                    Text_SN_2.Text = (string)FindResource("FirmwareUpdate_SerialNum") + $"{deviceId}";
                                    Text_FirmwareVersion_2.Text = (string)FindResource("FirmwareUpdate_Version") + $"{firmwareVersion}";
                                    Text_CheckUpdate_2.Visibility = Visibility.Visible;
                                    // The panel first shows "checking" in #F2C55C with its update
                                    // button off. The version compare below then replaces the
                                    // text.
                                    Text_CheckUpdate_2.Text = (string)FindResource("Setting_Checking");
                                    Text_CheckUpdate_2.Foreground = new BrushConverter().ConvertFromString("#F2C55C") as Brush;
                                    Btn_Update_2.IsEnabled = false;
                                    Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                    Text_Status_2.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                    Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));

                                    // Splitting "V1.2.3" on 'V' gives "" and "1.2.3", and the
                                    // second part is parsed.
                                    Version.TryParse(firmwareVersion.Split('V')[1], out var version);

                                    // Version.CompareTo returns a positive value for a null
                                    // argument. While no left target is known, any parsed version
                                    // therefore counts as up to date.
                                    if (version?.CompareTo(targetVersion_Left) >= 0)
                                    {
                                        Btn_Update_2.IsEnabled = false;
                                        Text_CheckUpdate_2.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_2.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_2.Text = $"{FindResource("Setting_LatestVersion")}";
                                    }
                                    else
                                    {
                                        Text_CheckUpdate_2.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_2.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_2.Text = $"{FindResource("FirmwareUpdate_CanUpdate")}";
                                        Btn_Update_2.IsEnabled = true;
                                        Btn_Update_2.Visibility = Visibility.Visible;
                                    }
                                }
                                else // 右手套绑定
                                {
                                    Glove_Port_Name_R = comNumber;
                                    Glove_Channel_2 = Int16.Parse(channel);

                                    Text_Name_4.Text = (string)FindResource("FirmwareUpdate_VRName") + $"{deviceName}";
                                    Text_SN_4.Text = (string)FindResource("FirmwareUpdate_SerialNum") + $"{deviceId}";
                                    Text_FirmwareVersion_4.Text = (string)FindResource("FirmwareUpdate_Version") + $"{firmwareVersion}";
                                    Text_CheckUpdate_4.Visibility = Visibility.Visible;
                                    Text_CheckUpdate_4.Foreground = new BrushConverter().ConvertFromString("#F2C55C") as Brush;
                                    Text_CheckUpdate_4.Text = (string)FindResource("Setting_Checking");
                                    Btn_Update_4.IsEnabled = false;
                                    Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                    Text_Status_4.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                    Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));

                                    // A right glove version that cannot be parsed returns from the
                                    // whole tick, so the receiver panels and channel items are not
                                    // refreshed this time. The finally block still clears the busy
                                    // flag.
                                    if (!Version.TryParse(firmwareVersion.Split('V')[1], out var version))
                                    {
                                        return;
                                    }

                                    // As on the left, a null right target makes any parsed version
                                    // count as up to date.
                                    if (version.CompareTo(targetVersion_Right) >= 0)
                                    {
                                        Btn_Update_4.IsEnabled = false;
                                        Text_CheckUpdate_4.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_4.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_4.Text = $"{FindResource("Setting_LatestVersion")}";
                                    }
                                    else
                                    {
                                        Text_CheckUpdate_4.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_4.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_4.Text = $"{FindResource("FirmwareUpdate_CanUpdate")}";
                                        Btn_Update_4.IsEnabled = true;
                                        Btn_Update_4.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }

                        // ⑤接收器是否连接
                        _deviceModels = _DeviceManager.GetDevices(); // 获得所有接收器的数量实例

                        // Index 0 feeds the left receiver panel (panel 1) and index 1 the right
                        // (panel 3). A null entry means that receiver is absent, and its panel is
                        // reset. Entries past index 1 change no panel.
                        for (int i = 0; i < _deviceModels.Count; i++)
                        {
                            if (_deviceModels[i] == null)
                            {
                                if (i == 0)
                                {
                                    Text_Name_1.Text = (string)FindResource("FirmwareUpdate_Name") + "-";
                                    Text_SN_1.Text = (string)FindResource("FirmwareUpdate_PairingNumber") + "-";
                                    Text_Channel_1.Text = (string)FindResource("FirmwareUpdate_Channel") + "-";
                                    // The channel list is hidden while its receiver is absent.
                                    ChannelSelection_Left.Visibility = Visibility.Hidden;
                                    Text_FirmwareVersion_1.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
                                    Text_CheckUpdate_1.Visibility = Visibility.Hidden;
                                    Text_Status_1.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                    Text_Status_1.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                                    Image_Status_1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                                }
                                if (i == 1)
                                {
                                    Text_Name_3.Text = (string)FindResource("FirmwareUpdate_Name") + "-";
                                    Text_SN_3.Text = (string)FindResource("FirmwareUpdate_PairingNumber") + "-";
                                    Text_Channel_3.Text = (string)FindResource("FirmwareUpdate_Channel") + "-";
                                    ChannelSelection_Right.Visibility = Visibility.Hidden;
                                    Text_FirmwareVersion_3.Text = (string)FindResource("FirmwareUpdate_Version") + "-";
                                    Text_CheckUpdate_3.Visibility = Visibility.Hidden;
                                    Text_Status_3.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                    Text_Status_3.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                                    Image_Status_3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                                }
                            }

                            if (_deviceModels[i] != null) // 连接
                            {
                                if (i == 0)
                                {
                                    // The receiver panel starts at "checking" with its update
                                    // button off; the version compare further down replaces this.
                                    Text_CheckUpdate_1.Visibility = Visibility.Visible;
                                    Text_CheckUpdate_1.Text = (string)FindResource("Setting_Checking");
                                    Text_CheckUpdate_1.Foreground = new BrushConverter().ConvertFromString("#F2C55C") as Brush;
                                    Btn_Update_1.IsEnabled = false;
                                    ChannelSelection_Left.Visibility = Visibility.Visible;

                                    Text_Name_1.Text = (string)FindResource("FirmwareUpdate_Name") + $"{_deviceModels[i].DeviceName}";
                                    Text_SN_1.Text = (string)FindResource("FirmwareUpdate_PairingNumber") + $"{_deviceModels[i].SerialNum}";
                                    Text_Channel_1.Text = (string)FindResource("FirmwareUpdate_Channel");
                                    // Receiver channels start at 1 while list indexes start at 0,
                                    // so channel 3 selects index 2. The guarded setter keeps this
                                    // change from being sent back to the device.
                                    SetLeftChannelIndexWithoutTriggeringEvent(_deviceModels[i].Channel - 1);
                                    Text_FirmwareVersion_1.Text = (string)FindResource("FirmwareUpdate_Version") + "V" + _deviceModels[i].FirmwareVersion;
                                    Text_Status_1.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                    Text_Status_1.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                    Image_Status_1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));
                                    // RssiValue is shown with a minus sign, so a value of 50 reads
                                    // "-50dBm".
                                    Text_dBm_Value_1.Text = $"-{_deviceModels[i].RssiValue}dBm";

                                    // The glove panel is filled from receiver data only when the
                                    // receiver reports a glove link (HandConnectStatus 0 or more)
                                    // and the glove version is not "0.0.5". Otherwise only the
                                    // signal display is hidden, and the glove panel keeps what the
                                    // USB step or the reset wrote.
                                    if (_deviceModels[i].HandConnectStatus >= 0 && _deviceModels[i].FirmwareVersionGlove != "0.0.5")
                                    {
                                        Text_dBm_Value_1.Visibility = Visibility.Visible;
                                        Text_dBm_1.Visibility = Visibility.Visible;
                                        Image_LeftdBm.Visibility = Visibility.Visible;

                                        Text_Name_2.Text = (string)FindResource("FirmwareUpdate_VRName") + $"{_deviceModels[i].DeviceName}";
                                        Text_SN_2.Text = (string)FindResource("FirmwareUpdate_SerialNum") + $"{_deviceModels[i].SerialNum}";
                                        Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                        Text_Status_2.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));
                                        Text_FirmwareVersion_2.Text = (string)FindResource("FirmwareUpdate_Version") + "V" + _deviceModels[i].FirmwareVersionGlove;

                                        Version.TryParse(_deviceModels[i].FirmwareVersionGlove, out var version);
                                        // result is null when the glove version cannot be parsed.
                                        // Because null >= 0 is false, that case takes the else
                                        // branch.
                                        int? result = version?.CompareTo(targetVersion_Left);
                                        if (result >= 0)
                                        {
                                            Btn_Update_2.IsEnabled = false;
                                            Text_CheckUpdate_2.Visibility = Visibility.Visible;
                                            Text_CheckUpdate_2.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                            Text_CheckUpdate_2.Text = $"{FindResource("Setting_LatestVersion")}";
                                        }
                                        else
                                        {
                                            Text_CheckUpdate_2.Visibility = Visibility.Visible;
                                            Text_CheckUpdate_2.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                            Text_CheckUpdate_2.Text = $"{FindResource("FirmwareUpdate_CanUpdate")}";
                                            Btn_Update_2.IsEnabled = true;
                                            Btn_Update_2.Visibility = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        Text_dBm_Value_1.Visibility = Visibility.Hidden;
                                        Text_dBm_1.Visibility = Visibility.Hidden;
                                        Image_LeftdBm.Visibility = Visibility.Hidden;
                                    }

                                    // The thresholds apply to the positive RSSI number: under 45
                                    // is green, 45 to 59 yellow, 60 or more red. For example, 50
                                    // gives yellow. The icon is set even while it is hidden.
                                    if (_deviceModels[i].RssiValue < 45)
                                    {
                                        Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png"));
                                    }
                                    else if (_deviceModels[i].RssiValue < 60)
                                    {
                                        Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png"));
                                    }
                                    else
                                    {
                                        Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png"));
                                    }

                                    // A receiver version that cannot be parsed leaves the panel
                                    // at "checking" with its update button off; the pairing button
                                    // and the right receiver panel are still refreshed.
                                    Version.TryParse(_deviceModels[i].FirmwareVersion, out var version_receiver);
                                    int? result_receiver = version_receiver?.CompareTo(targetVersion_Receiver);
                                    if (result_receiver >= 0)
                                    {
                                        Btn_Update_1.IsEnabled = false;
                                        Text_CheckUpdate_1.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_1.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_1.Text = $"{FindResource("Setting_LatestVersion")}";
                                    }
                                    else if (result_receiver != null)
                                    {
                                        Btn_Update_1.Visibility = Visibility.Visible;
                                        Btn_Update_1.IsEnabled = true;
                                        Text_CheckUpdate_1.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_1.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_1.Text = $"{FindResource("FirmwareUpdate_CanUpdate")}";
                                    }

                                    // Pairing is offered whenever the left receiver is present,
                                    // whatever its version.
                                    Btn_Match_1.IsEnabled = true;
                                }
                                if (i == 1)
                                {
                                    Text_CheckUpdate_3.Visibility = Visibility.Visible;
                                    Text_CheckUpdate_3.Foreground = new BrushConverter().ConvertFromString("#F2C55C") as Brush;
                                    Text_CheckUpdate_3.Text = (string)FindResource("Setting_Checking");
                                    Btn_Update_3.IsEnabled = false;
                                    ChannelSelection_Right.Visibility = Visibility.Visible;

                                    Text_Name_3.Text = (string)FindResource("FirmwareUpdate_Name") + $"{_deviceModels[i].DeviceName}";
                                    Text_SN_3.Text = (string)FindResource("FirmwareUpdate_PairingNumber") + $"{_deviceModels[i].SerialNum}";
                                    Text_Channel_3.Text = (string)FindResource("FirmwareUpdate_Channel");
                                    // Same mapping as the left receiver. The right setter also
                                    // wraps an index equal to the item count to 0.
                                    SetRightChannelIndexWithoutTriggeringEvent(_deviceModels[i].Channel - 1);
                                    Text_FirmwareVersion_3.Text = (string)FindResource("FirmwareUpdate_Version") + "V" + _deviceModels[i].FirmwareVersion;
                                    Btn_Match_3.IsEnabled = true;
                                    Text_Status_3.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                    Text_Status_3.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                    Image_Status_3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));

                                    Text_dBm_Value_3.Text = $"-{_deviceModels[i].RssiValue}dBm";

                                    // Same glove-link rule as the left receiver, this time filling
                                    // panel 4.
                                    if (_deviceModels[i].HandConnectStatus >= 0 && _deviceModels[i].FirmwareVersionGlove != "0.0.5")
                                    {
                                        Text_dBm_Value_3.Visibility = Visibility.Visible;
                                        Text_dBm_3.Visibility = Visibility.Visible;
                                        Image_RightdBm.Visibility = Visibility.Visible;

                                        Text_Name_4.Text = (string)FindResource("FirmwareUpdate_VRName") + $"{_deviceModels[i].DeviceName}";
                                        Text_SN_4.Text = (string)FindResource("FirmwareUpdate_SerialNum") + $"{_deviceModels[i].SerialNum}";
                                        Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                        Text_Status_4.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));
                                        Text_FirmwareVersion_4.Text = (string)FindResource("FirmwareUpdate_Version") + "V" + _deviceModels[i].FirmwareVersionGlove;

                                        // A right glove version behind the receiver that cannot be
                                        // parsed returns from the whole tick. That skips the
                                        // receiver version check and the channel item refresh at
                                        // the end.
                                        if (!Version.TryParse(_deviceModels[i].FirmwareVersionGlove, out var version))
                                            return;
                                        // 右侧逻辑
                                        if (version.CompareTo(targetVersion_Right) >= 0 && version.CompareTo(new Version("0.0.5")) >= 0)
                                        {
                                            Btn_Update_4.IsEnabled = false;
                                            Text_CheckUpdate_4.Visibility = Visibility.Visible;
                                            Text_CheckUpdate_4.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                            Text_CheckUpdate_4.Text = $"{FindResource("Setting_LatestVersion")}";
                                        }
                                        else
                                        {
                                            Text_CheckUpdate_4.Visibility = Visibility.Visible;
                                            Text_CheckUpdate_4.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                            Text_CheckUpdate_4.Text = $"{FindResource("FirmwareUpdate_CanUpdate")}";
                                            Btn_Update_4.IsEnabled = true;
                                            Btn_Update_4.Visibility = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        Text_dBm_Value_3.Visibility = Visibility.Hidden;
                                        Text_dBm_3.Visibility = Visibility.Hidden;
                                        Image_RightdBm.Visibility = Visibility.Hidden;
                                    }

                                    if (_deviceModels[i].RssiValue < 45)
                                    {
                                        Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png"));
                                    }
                                    else if (_deviceModels[i].RssiValue < 60)
                                    {
                                        Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png"));
                                    }
                                    else
                                    {
                                        Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png"));
                                    }

                                    // A right receiver version that cannot be parsed also ends the
                                    // tick early. A left receiver in that state instead keeps its
                                    // panel at "checking".
                                    if (!Version.TryParse(_deviceModels[i].FirmwareVersion, out var version_receiver))
                                        return;
                                    if (version_receiver.CompareTo(targetVersion_Receiver) >= 0)
                                    {
                                        Btn_Update_3.IsEnabled = false;
                                        Text_CheckUpdate_3.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_3.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_3.Text = $"{FindResource("Setting_LatestVersion")}";
                                    }
                                    else
                                    {
                                        Btn_Update_3.Visibility = Visibility.Visible;
                                        Btn_Update_3.IsEnabled = true;
                                        Text_CheckUpdate_3.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                                        Text_CheckUpdate_3.Visibility = Visibility.Visible;
                                        Text_CheckUpdate_3.Text = $"{FindResource("FirmwareUpdate_CanUpdate")}";
                                    }
                                }
                            }
                        }

                        // Refreshes the disabled channel items after the guarded setters changed
                        // indexes without raising the handlers.
                        UpdateChannelItemsState();
                    }
                    catch (Exception ex)
                    {
                        // Any exception, such as a serial timeout or a malformed reply, ends the
                        // tick here and is logged. The panels keep whatever was written before the
                        // failure.
                        FirmwareDiagLog("on_update_exception", $"type={ex.GetType().Name} message={ex.Message}");
                    }
                    finally
                    {
                        _isUpdatingDeviceInfo = false;
                    }
                }));
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons never reach it.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            // Focus is cleared first, so no control keeps keyboard focus while the window is
            // hidden.
            Keyboard.ClearFocus();
            // Stops polling and closes the glove ports before the window hides. The window is
            // hidden, not closed, so Init can start the timer again, and its ticks reopen the ports.
            _Timer.Dispose();
            // Setting the field to null lets a later Init create a new timer. It also makes a tick
            // still in its glove loop stop opening ports.
            _Timer = null;
            foreach (string portName in GlovePort.Keys.ToList())
            {
                RemoveGlovePort(portName);
            }
            this.Hide();
        }

        private void Minimize_Btn(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Replaced by a new instance on each update click; the tick never reads it.
        /// </summary>
        private FirmwareUpdateSubWindow _FirmwareUpdateSubWindow;

        /// <summary>
        /// Set by Init; each tick asks it for the receiver models.
        /// </summary>
        private VelbeDor.Services.DeviceManager _DeviceManager; // 服务

        /// <summary>
        /// Replaced on every tick. Index 0 is the left receiver and index 1 the right, and entries
        /// can be null. The button and list handlers read whatever the last tick stored.
        /// </summary>
        private IList<DeviceModel> _deviceModels; // 当前线程指定的设备的指定属性

        /// <summary>
        /// Keys are port names such as "COM5", cut from the WMI device names.
        /// </summary>
        private Dictionary<string, SerialPort> GlovePort;

        /// <summary>
        /// Null before the first Init and after Exit.
        /// </summary>
        private Timer _Timer;

        /// <summary>
        /// True while a tick body runs, so a second tick cannot start while the first one awaits
        /// WMI or serial reads.
        /// </summary>
        private bool _isUpdatingDeviceInfo;

        /// <summary>
        /// Drops the port before closing it: closing the port of a glove already unplugged throws,
        /// and that must not keep the stale port.
        /// </summary>
        private void RemoveGlovePort(string portName)
        {
            // Dictionary.Remove with an out value removes the key and returns its port in one
            // step. The key is gone even when closing then fails.
            GlovePort.Remove(portName, out SerialPort port);
            try
            {
                // If the key was absent, port is null and this call throws; that is logged like
                // any other close failure.
                port.Close();
            }
            catch (Exception ex)
            {
                FirmwareDiagLog("close_port_exception", $"port={portName} message={ex.Message}");
            }
        }

        /// <summary>
        /// Updates the left receiver. It marks the model with isLock, raises the static flag so
        /// polling pauses, then shows the dialog over this window and initializes it for that
        /// receiver.
        /// </summary>
        private void OnBtn_Update_1(object sender, RoutedEventArgs e)
        {
            _deviceModels[0].isLock = true; // 指定线程上锁

            _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
            // The flag is raised before the dialog is shown, so no new tick touches the devices
            // while it is open.
            isFirmwareUpdating = true;
            _FirmwareUpdateSubWindow.ShowWithMask(this);
            _FirmwareUpdateSubWindow.Init(_deviceModels[0], isLeft: true, isReceiver: false);
        }

        private void OnBtn_Update_2(object sender, RoutedEventArgs e)
        {
            // hasPortName is true when a left port name exists. A glove plugged
            // in directly by USB is updated over its own port; otherwise the update goes through
            // the left receiver's port, if that receiver reports a glove.
            bool hasPortName = Glove_Port_Name_L != null;
            // The checks run in order: the dictionary lookup happens only for a non-null name, and
            // IsOpen is read only for a cached port.
            bool hasPort = hasPortName && GlovePort.ContainsKey(Glove_Port_Name_L);
            bool isOpen = hasPort && GlovePort[Glove_Port_Name_L].IsOpen;

            if (hasPortName && hasPort && isOpen)
            {
                _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
                isFirmwareUpdating = true;
                _FirmwareUpdateSubWindow.ShowWithMask(this);
                _FirmwareUpdateSubWindow.Init(GlovePort[Glove_Port_Name_L], isLeft: true);
            }
            else
            {
                // Without a usable USB port, the update goes through the left receiver only when
                // it exists and reports a glove link. Otherwise the click does nothing.
                if (_deviceModels[0] != null && _deviceModels[0].HandConnectStatus >= 0)
                {
                    _deviceModels[0].isLock = true;
                    _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
                    isFirmwareUpdating = true;
                    _FirmwareUpdateSubWindow.ShowWithMask(this);
                    _FirmwareUpdateSubWindow.Init(_deviceModels[0], isLeft: true, isReceiver: true);
                }
            }
        }

        /// <summary>
        /// Right receiver version of OnBtn_Update_1, using model index 1.
        /// </summary>
        private void OnBtn_Update_3(object sender, RoutedEventArgs e)
        {
            _deviceModels[1].isLock = true;

            _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
            isFirmwareUpdating = true;
            _FirmwareUpdateSubWindow.ShowWithMask(this);
            _FirmwareUpdateSubWindow.Init(_deviceModels[1], false, false);
        }

        /// <summary>
        /// Right glove version of OnBtn_Update_2. It uses the glove's own USB port when that port
        /// is cached and open, and otherwise the right receiver if it reports a glove link.
        /// </summary>
        private void OnBtn_Update_4(object sender, RoutedEventArgs e)
        {
            bool hasPortName = Glove_Port_Name_R != null;
            bool hasPort = hasPortName && GlovePort.ContainsKey(Glove_Port_Name_R);
            bool isOpen = hasPort && GlovePort[Glove_Port_Name_R].IsOpen;

            if (hasPortName && hasPort && isOpen)
            {
                _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
                isFirmwareUpdating = true;
                _FirmwareUpdateSubWindow.ShowWithMask(this);
                _FirmwareUpdateSubWindow.Init(GlovePort[Glove_Port_Name_R], isLeft: false);
            }
            else
            {
                if (_deviceModels[1] != null && _deviceModels[1].HandConnectStatus >= 0)
                {
                    _deviceModels[1].isLock = true;
                    _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
                    isFirmwareUpdating = true;
                    _FirmwareUpdateSubWindow.ShowWithMask(this);
                    _FirmwareUpdateSubWindow.Init(_deviceModels[1], isLeft: false, isReceiver: true);
                }
            }
        }


        private ChannelSettingWindow _ChannelSettingWindow;

        /// <summary>
        /// These flags are set only inside the guarded setters. While one is true, the matching
        /// SelectionChanged handler returns at once, so a change made by code sends nothing to a
        /// receiver.
        /// </summary>
        private bool _isRightChannelProgrammaticallyChanged;
        private bool _isLeftChannelProgrammaticallyChanged;

        /// <summary>
        /// Starts pairing on the left receiver and asks it to enter pairing mode. It loads the
        /// channel dialog with the receiver and the channel last read from a USB left glove, which
        /// is 0 if none was read. It then shows the text grid for the current language and hides
        /// both result grids.
        /// </summary>
        private void OnBtn_Match_1(object sender, RoutedEventArgs e)
        {
            _deviceModels[0].Pc2Mcu_EnterPairingMode();
            _ChannelSettingWindow.Init(_deviceModels[0], Glove_Channel_1);

            // LanguageIndex "0", "1" and "2" select the Chinese, English and Japanese grids. Any
            // other value leaves all three grids as they were.
            switch (OSCManager.LanguageIndex)
            {
                case "0": // 中文
                    _ChannelSettingWindow.Grid_Match_ZH.Visibility = Visibility.Visible;
                    _ChannelSettingWindow.Grid_Match_JP.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_EN.Visibility = Visibility.Hidden;
                    break;

                case "1":// 英文
                    _ChannelSettingWindow.Grid_Match_ZH.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_JP.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_EN.Visibility = Visibility.Visible;
                    break;

                case "2": // 日文
                    _ChannelSettingWindow.Grid_Match_ZH.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_JP.Visibility = Visibility.Visible;
                    _ChannelSettingWindow.Grid_Match_EN.Visibility = Visibility.Hidden;
                    break;
            }

            // Both result grids are hidden so the result of an earlier pairing is not shown.
            _ChannelSettingWindow.Grid_MatchFailed.Visibility = Visibility.Hidden;
            _ChannelSettingWindow.Grid_MatchSucceed.Visibility = Visibility.Hidden;

            _ChannelSettingWindow.ShowWithMask(this);
        }

        /// <summary>
        /// Right receiver version of OnBtn_Match_1, using model index 1 and the right glove's
        /// channel.
        /// </summary>
        private void OnBtn_Match_3(object sender, RoutedEventArgs e)
        {
            _deviceModels[1].Pc2Mcu_EnterPairingMode();
            _ChannelSettingWindow.Init(_deviceModels[1], Glove_Channel_2);

            switch (OSCManager.LanguageIndex)
            {
                case "0": // 中文
                    _ChannelSettingWindow.Grid_Match_ZH.Visibility = Visibility.Visible;
                    _ChannelSettingWindow.Grid_Match_JP.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_EN.Visibility = Visibility.Hidden;
                    break;

                case "1":// 英文
                    _ChannelSettingWindow.Grid_Match_ZH.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_JP.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_EN.Visibility = Visibility.Visible;
                    break;

                case "2": // 日文
                    _ChannelSettingWindow.Grid_Match_ZH.Visibility = Visibility.Hidden;
                    _ChannelSettingWindow.Grid_Match_JP.Visibility = Visibility.Visible;
                    _ChannelSettingWindow.Grid_Match_EN.Visibility = Visibility.Hidden;
                    break;
            }

            _ChannelSettingWindow.Grid_MatchFailed.Visibility = Visibility.Hidden;
            _ChannelSettingWindow.Grid_MatchSucceed.Visibility = Visibility.Hidden;

            _ChannelSettingWindow.ShowWithMask(this);
        }

        /// <summary>
        /// Created on first need and then reused for later channel changes.
        /// </summary>
        private ChannelChangeWindow _ChannelChangeWindow;

        /// <summary>
        /// Handles a user's change of the right receiver channel. A disabled channel is refused.
        /// Otherwise it refreshes the disabled items, tells the right receiver to stop receiving,
        /// waits 50 ms, sets the new channel and shows the change window.
        /// </summary>
        private void ComboBox_RightChannelSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Before the first tick there are no models, so every change is ignored, including any
            // raised while the window is being built.
            if (_deviceModels == null)
            {
                return;
            }

            if (_isRightChannelProgrammaticallyChanged)
            {
                return;
            }

            // A disabled item, which is the left channel, is refused by restoring the previous
            // item. That assignment is not guarded, so the handler runs again for the restored
            // item and sends that channel to the receiver.
            if (ChannelSelection_Right.SelectedItem is System.Windows.Controls.ComboBoxItem selectedItem
                && !selectedItem.IsEnabled)
            {
                if (e.RemovedItems.Count > 0)
                {
                    ChannelSelection_Right.SelectedItem = e.RemovedItems[0];
                    return;
                }

                // With no previous item, the right list falls back to the slot after the left
                // channel, wrapping from the last to the first.
                int availableIndex = ChannelSelection_Left.SelectedIndex + 1;

                SetRightChannelIndexWithoutTriggeringEvent(availableIndex);
                return;
            }

            UpdateChannelItemsState();
            _deviceModels[1]?.Pc2Mcu_StopReceive(1);
            // The sleep blocks the UI thread for 50 ms between the stop command and the channel
            // command.
            Thread.Sleep(50);
            // Index 0 is sent as channel 1, so the list covers channel 1 up to the item count.
            _deviceModels[1]?.Pc2Mcu_SetChannel((short)(ChannelSelection_Right.SelectedIndex + 1));
            _deviceModels[1].isLock = true; // 锁定频道修改
            // A new change window is not created while pairing is in progress; if none exists yet
            // in that case, none is shown.
            if (_ChannelChangeWindow == null && _ChannelSettingWindow._isPairing == false) // _ChannelSettingWindow._isPairing is true 时会导致新开_ChannelChangeWindow AR-72
            {
                _ChannelChangeWindow = new ChannelChangeWindow();
            }
            _ChannelChangeWindow?.ShowWithMask(this, _deviceModels[1], (short)(ChannelSelection_Right.SelectedIndex + 1));
        }

        /// <summary>
        /// Disables, in each channel list, the channel that is selected in the other list.
        /// All other channel options are enabled.
        /// </summary>
        private void UpdateChannelItemsState()
        {
            // Returns without change if either list has not been created. Example: left index 2
            // and right index 5 disable item 2 in the right list and item 5 in the left list.
            if (ChannelSelection_Right is null || ChannelSelection_Left is null)
            {
                return;
            }

            int leftIndex = ChannelSelection_Left.SelectedIndex;
            int rightIndex = ChannelSelection_Right.SelectedIndex;

            foreach (System.Windows.Controls.ComboBoxItem item in ChannelSelection_Right.Items)
            {
                // IndexOf finds each item's position. The foreach cast expects every item in the
                // list to be a ComboBoxItem.
                int itemIndex = ChannelSelection_Right.Items.IndexOf(item);
                item.IsEnabled = itemIndex != leftIndex;
            }

            foreach (System.Windows.Controls.ComboBoxItem item in ChannelSelection_Left.Items)
            {
                int itemIndex = ChannelSelection_Left.Items.IndexOf(item);
                item.IsEnabled = itemIndex != rightIndex;
            }
        }

        /// <summary>
        /// 左侧在下拉列表选中的回调函数
        /// </summary>

        private void ComboBox_LeftChannelSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Handles a user's change of the left receiver channel, with the same guards as the
            // right handler. It has no check for a disabled item; when the two indexes meet, the
            // right receiver is moved instead.
            if (_deviceModels == null)
            {
                return;
            }

            if (_isLeftChannelProgrammaticallyChanged)
            {
                return;
            }

            // Refreshed before the right list may move. A move made below is picked up by a later
            // refresh, such as the one at the end of a tick.
            UpdateChannelItemsState();

            // Keeps the two receivers apart by pushing the right list one slot above the left
            // (wrapping from the last to the first), and sends the right receiver that channel.
            if (ChannelSelection_Left.SelectedIndex == ChannelSelection_Right.SelectedIndex)
            {
                // Example: the left list moves to index 7, the last of eight items, so 8 is passed
                // and the setter wraps it to 0. The right receiver is then sent channel 1.
                int updateIndex = ChannelSelection_Left.SelectedIndex + 1;
                SetRightChannelIndexWithoutTriggeringEvent(updateIndex);
                _deviceModels[1]?.Pc2Mcu_StopReceive(1);
                Thread.Sleep(50);
                _deviceModels[1]?.Pc2Mcu_SetChannel((short)(ChannelSelection_Right.SelectedIndex + 1));
            }

            // The left receiver then gets its new channel through the same stop, 50 ms wait and
            // set sequence.
            _deviceModels[0]?.Pc2Mcu_StopReceive(1);
            Thread.Sleep(50);
            _deviceModels[0]?.Pc2Mcu_SetChannel((short)(ChannelSelection_Left.SelectedIndex + 1));
            _deviceModels[0].isLock = true; // 锁定频道修改

            // While the pairing dialog is the active window, no change window is shown; the
            // channel has already been sent.
            if (_ChannelSettingWindow.IsActive)
            {
                return;
            }

            if (_ChannelChangeWindow == null)
            {
                _ChannelChangeWindow = new ChannelChangeWindow();
            }

            _ChannelChangeWindow.ShowWithMask(this, _deviceModels[0], (short)(ChannelSelection_Left.SelectedIndex + 1));
        }

        /// <summary>
        /// The member names match WMI class names, because GetHarewareInfo puts the name straight
        /// into the WQL query. Only Win32_PnPEntity is used here.
        /// </summary>
        public enum HardwareEnum
        {
            // 硬件
            Win32_Processor,
            Win32_PhysicalMemory, // 物理内存条
            Win32_Keyboard,
            Win32_PointingDevice,
            Win32_FloppyDrive,
            Win32_DiskDrive,
            Win32_CDROMDrive,
            Win32_BaseBoard,
            Win32_BIOS,
            Win32_ParallelPort,
            Win32_SerialPort,
            Win32_SerialPortConfiguration,
            Win32_SoundDevice,
            Win32_SystemSlot,
            Win32_USBController,
            Win32_NetworkAdapter,
            Win32_NetworkAdapterConfiguration,
            Win32_Printer,
            Win32_PrinterConfiguration,
            Win32_PrintJob,
            Win32_TCPIPPrinterPort,
            Win32_POTSModem,
            Win32_POTSModemToSerialPort,
            Win32_DesktopMonitor,
            Win32_DisplayConfiguration,
            Win32_DisplayControllerConfiguration,
            Win32_VideoController,
            Win32_VideoSettings,
            Win32_TimeZone,
            Win32_SystemDriver,
            Win32_DiskPartition,
            Win32_LogicalDisk,
            Win32_LogicalDiskToPartition,
            Win32_LogicalMemoryConfiguration,
            Win32_PageFile,
            Win32_PageFileSetting,
            Win32_BootConfiguration,
            Win32_ComputerSystem,
            Win32_OperatingSystem,
            Win32_StartupCommand,

            // 系统
            Win32_Service,
            Win32_Group,
            Win32_GroupUser,
            Win32_UserAccount,
            Win32_Process,
            Win32_Thread,
            Win32_Share,
            Win32_NetworkClient,
            Win32_NetworkProtocol,
            Win32_PnPEntity,                    // 这个属性全列出了包含接收器的设备
        }

        /// <summary>
        /// Runs a WMI query on the class and returns the propKey values of entries whose DeviceID
        /// contains PID_VID, leaving out names that contain "Composite". The query blocks, so the
        /// tick runs it on the pool.
        /// </summary>
        private string[] GetHarewareInfo(HardwareEnum hardType, string propKey, string PID_VID)
        {
            List<string> names = new List<string>();

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardType))
                {
                    foreach (var mbo in searcher.Get())
                    {
                        // Entries that lack the requested property are skipped.
                        if (mbo.Properties[propKey].Value != null)
                        {
                            if (mbo.Properties["DeviceID"].Value.ToString().Contains(PID_VID)) // 比所有设备打平列出来，再在循环里面筛位置
                            {
                                string name = mbo.Properties[propKey].Value.ToString();
                                if (!name.Contains("Composite"))
                                {
                                    names.Add(name);
                                }
                            }
                        }
                    }
                }
                return names.ToArray(); // 输出搜到的COM号列表(不留)
            }
            catch (Exception)
            {
                // A failure partway through returns the names found so far. A failed query
                // therefore looks like fewer gloves or none, and the tick treats the missing ones
                // as unplugged.
                return names.ToArray();
            }
        }
        /// <summary>
        /// Channels last read from the gloves over USB, left and right. They stay 0 until a glove
        /// replies, and they are passed to the pairing dialog.
        /// </summary>
        private short Glove_Channel_1;
        private short Glove_Channel_2;
        /// <summary>
        /// Port where the left glove was last seen. It is set when a glove replies and used to
        /// choose the update path and which panel to reset when one glove remains.
        /// </summary>
        private string Glove_Port_Name_L = null!;  // 左手套连接
        private string Glove_Port_Name_R = null!; // 右手套连接

        /// <summary>
        /// Shared by all instances. A target is null until a fetch succeeds, and null again after a
        /// failed fetch; a null target makes CompareTo count any parsed version as up to date.
        /// </summary>
        internal static Version targetVersion_Receiver;
        internal static Version targetVersion_Left;
        internal static Version targetVersion_Right;
        internal static Version targetVersion_Joystick;

        /// <summary>
        /// Compared against TotalSeconds in CheckVersionsAsync.
        /// </summary>
        private const int VERSION_CHECK_INTERVAL = 3600; // 1 hour

        /// <summary>
        /// Sets the right channel index programmatically,
        /// to avoid triggering the event.
        /// </summary>

        private void SetRightChannelIndexWithoutTriggeringEvent(int index) // 会再次触发选项改变事件，导致无限循环
        {
            try
            {
                // The flag is set before the assignment and reset in finally. The handler that
                // SelectedIndex raises synchronously sees the flag and returns, and an exception
                // cannot leave the flag set. With eight items, 8 becomes 0 and 3 stays 3.
                this._isRightChannelProgrammaticallyChanged = true;
                // The slot after the last channel wraps to the first.
                this.ChannelSelection_Right.SelectedIndex = index % ChannelSelection_Right.Items.Count;
            }
            finally
            {
                this._isRightChannelProgrammaticallyChanged = false;
            }
        }

        /// <summary>
        /// Left version of the guarded setter; here the index is applied as given, with no wrap.
        /// </summary>
        private void SetLeftChannelIndexWithoutTriggeringEvent(int index) // 会再次触发选项改变事件，导致无限循环
        {
            try
            {
                this._isLeftChannelProgrammaticallyChanged = true;
                this.ChannelSelection_Left.SelectedIndex = index;
            }
            finally
            {
                this._isLeftChannelProgrammaticallyChanged = false;
            }
        }
    }
}
