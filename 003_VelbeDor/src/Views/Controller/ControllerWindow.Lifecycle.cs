/*
 * Code-behind lifecycle for the controller window: the constructor wires the injected services,
 * loads saved options from the app config into the controls, posts the priority setting to a local
 * HTTP service and starts two thread-pool timers, a 16 ms glove-data poll and a 1 s
 * vibration-feedback version check. Show finishes populating the pages and only then clears
 * _isInitializing, while closing hides the window instead of destroying it. Init switches between
 * six panels by index, syncs NavBar with overlay notifications suppressed and then sends one
 * explicit notification. The glove poll runs only while InPage is true and the selected page index
 * is 0 or 1. The quick-disable helpers dim and disable each hand's controls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Setting;
using VelbeDor.Views.Setting;
using static VelbeDor.Views.Setting.FirmwareUpdateWindow;

namespace VelbeDor.Views.Controller
{
    public partial class ControllerWindow : Window
    {
        /// <summary>
        /// Active, default and pressed images for the controller diagram, created once per window
        /// instance from relative resource URIs.
        /// </summary>
        private BitmapImage JoyActiveImg = new BitmapImage(new Uri("/Icons/circle-but-active-132x132.png", UriKind.Relative));
        private BitmapImage ABtnActiveImg = new BitmapImage(new Uri("/Icons/a-but-active-62x55.png", UriKind.Relative));
        private BitmapImage BBtnActiveImg = new BitmapImage(new Uri("/Icons/b-but-active-62x39.png", UriKind.Relative));

        private BitmapImage BtnActiveImg = new BitmapImage(new Uri("/Icons/but-active-132x55.png", UriKind.Relative));
        private BitmapImage SystemBtnActiveImg = new BitmapImage(new Uri("/Icons/system-but-active-133x38.png", UriKind.Relative));

        private BitmapImage JoyDefaultImg = new BitmapImage(new Uri("/Icons/circle-but-defualt-132x132.png", UriKind.Relative));
        private BitmapImage ABtnDefaultImg = new BitmapImage(new Uri("/Icons/a-but-defualt-62x55.png", UriKind.Relative));
        private BitmapImage BBtnDefaultImg = new BitmapImage(new Uri("/Icons/b-but-defualt-62x39.png", UriKind.Relative));

        private BitmapImage BtnDefaultImg = new BitmapImage(new Uri("/Icons/but-defualt-132x55.png", UriKind.Relative));
        private BitmapImage SystemBtnDefaultImg = new BitmapImage(new Uri("/Icons/system-but-default-133x38.png", UriKind.Relative));

        private BitmapImage BtnPressImg = new BitmapImage(new Uri("/Icons/but-press-132x55.png", UriKind.Relative));

        /// <summary>
        /// White at 0.8 alpha in scRGB for active labels; DefaultColor is an opaque mid-gray.
        /// </summary>
        private SolidColorBrush ActiveColor = new SolidColorBrush(System.Windows.Media.Color.FromScRgb(0.8f, 1, 1, 1));
        private SolidColorBrush DefaultColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102));

        /// <summary>
        /// Language resource dictionaries for the three listed cultures, built once per window
        /// instance.
        /// </summary>
        private List<ResourceDictionary> DictionaryList = new List<ResourceDictionary>()
        {
            new ResourceDictionary() { Source = new Uri("/Languages/zh-CN.xaml", UriKind.Relative) },
            new ResourceDictionary() { Source = new Uri("/Languages/en-US.xaml", UriKind.Relative) },
            new ResourceDictionary() { Source = new Uri("/Languages/ja-JP.xaml", UriKind.Relative) }
        };

        /// <summary>
        /// Each preset holds 12 values in the order SetCurrentProgramme reads them: right x, y, z
        /// position, right x, y, z degrees, then the same six for the left hand; Custom starts at
        /// all zeros.
        /// </summary>
        private List<float> VivePlan = new List<float>() { -0.1f, 0.1f, -0.05f, 45f, -85f, 0f, 0.1f, 0.1f, -0.05f, 45f, 85f, 0f };
        private List<float> TundraPlan = new List<float>() { -0.09f, -0.09f, -0.04f, 60f, -60f, 105f, -0.09f, 0.09f, -0.04f, 60f, 60f, 75f };
        private List<float> QuestPlan = new List<float>() { -0.1f, -0.1f, 0.02f, -35f, -20f, 0f, 0.1f, -0.1f, 0.02f, -35f, 20f, 0f };
        private List<float> UTKPlan = new List<float>() { 0.09f, -0.07f, -0.07f, 220f, -11f, 80f, 0.1f, -0.05f, 0.06f, 46f, -13f, -88f };
        private List<float> Custom = new List<float>() { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f };

        /// <summary>
        /// Steps run in dependency order: controls are created first, then data is loaded into
        /// them, then services and timers are attached, and finally saved settings are applied,
        /// which can raise control change handlers.
        /// </summary>
        public ControllerWindow(
            ControllerCalibrationWindow controllerCalibrationWindow, 
            CalibrationManager calibrationManager,
            AboutUs aboutUs,
            IDeviceManager deviceManager,
            ILogger<ControllerWindow> logger,
            VrIpcServer vrIpcServer)
        {
            // Both flags are raised before InitializeComponent and the control assignments below,
            // so handlers that check them can tell setup is under way; _isInitializing is cleared
            // only in Show.
            _isInitializing = true;
            _isPlanSelectionInitializing = true;
            // MinValue makes any comparison against the current time see the last check as long
            // past.
            _lastVersionCheck = DateTime.MinValue;

            _isPlanSelectionInitializing = true;
            // InitializeComponent must come first because InitialData writes to named controls and
            // UpdateControllerTitleCache calls FindResource, and both the controls and the
            // resources exist only after it runs.
            InitializeComponent();
            InitialData();
            UpdateControllerTitleCache();
            Activated += OnActivated;
            Closed += OnClosed;

            // HttpClient rejects a Timeout change after its first request, so this has to be set
            // before anything sends on that instance.
            httpClient.Timeout = TimeSpan.FromSeconds(5);

            _ControllerCalibrationWindow = controllerCalibrationWindow;
            // Back-reference so the calibration window can call into this window.
            _ControllerCalibrationWindow._ControllerWindow = this;
            _CalibrationManager = calibrationManager;
            _DeviceManager = deviceManager;
            _logger = logger;
            _aboutUs = aboutUs;
            _vrIpcServer = vrIpcServer;

            // Due time 0 starts the 16 ms poll at once on a thread pool thread, so it may fire
            // before the SetGloveUiEnabled(false) call below parks it.
            _gloveDataTimer = new System.Threading.Timer(StartGloveDataGet, null, 0, 16);
            // Show calls Change(0, 1000) again, which restarts this check immediately each time
            // the window is shown.
            _vibrationfeedbackTimer = new System.Threading.Timer(StartVibrationFeedbackVersionCheck, null, 0, 1000);
            SetGloveUiEnabled(false);
            // en-US culture on the UI thread makes numbers format and parse with '.' as the
            // decimal separator, so 0.5 appears as "0.5", not "0,5".
            var culture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // When the key is missing, the default "false" is written to the executable's config
            // file and saved; the section refresh below makes the later reads see the saved value.
            if (AppConfigStore.AppSettings["Controller_Module"] == null)
            {
                var cfg = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
                cfg.AppSettings.Settings.Add("Controller_Module", "false");
                cfg.Save();
            }

            AppConfigStore.RefreshSection("appSettings");

            // A missing or unparsable value leaves priorityEnabled false and selects index 0;
            // "True" parses case-insensitively and selects index 1.
            bool.TryParse(AppConfigStore.AppSettings["Controller_Priority"], out bool priorityEnabled);
            StreamSelection.SelectedIndex = priorityEnabled ? 1 : 0;
            if (priorityEnabled)
            {
                // Body sent:
                // {"gesture":{"gesture_priority":true},"controller":{"controller_priority":true}}.
                // Any exception is swallowed, so the window still opens when the local service is
                // not running.
                string jsonValue = JsonConvert.SerializeObject(new
                {
                    gesture = new { gesture_priority = true },
                    controller = new { controller_priority = true }
                });
                try
                {
                    HttpRequestHelper.Post("http://127.0.0.1:53060/lorritra_settings", jsonValue);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Same request with controller_priority false; gesture_priority is true in both
                // branches.
                string jsonValue = JsonConvert.SerializeObject(new
                {
                    gesture = new { gesture_priority = true },
                    controller = new { controller_priority = false }
                });
                try
                {
                    HttpRequestHelper.Post("http://127.0.0.1:53060/lorritra_settings", jsonValue);
                }
                catch (Exception)
                {
                }
            }

            // Controller_Module is present at this point because the block above adds it when it
            // is missing.
            bool.TryParse(AppConfigStore.AppSettings["Controller_Module"], out bool enableModule);
            CheckBox_Module.IsChecked = enableModule;

            bool.TryParse(AppConfigStore.AppSettings["IsSteamOpen"], out bool SteamBinding);
            // The mapping is the reverse of StreamSelection: true selects index 0, and false or a
            // missing value selects index 1.
            SteamSelection.SelectedIndex = SteamBinding ? 0 : 1;

            FirmwareSetting_Constructor();

            // handledEventsToo set to true makes the handler run even after the control has marked
            // the left-button-up event handled, as ButtonBase does.
            LV2SBtn.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(LeftHandStrongVibrationFeedBackV2Btn), true);

            ApplyDefaultSkeletonOnly();
        }

        /// <summary>
        /// Leaving the page parks the glove poll in the same way OnClosing does.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            InPage = false;
            SetGloveUiEnabled(false);

        }

        /// <summary>
        /// InPage is set before UpdateGloveUiEnabled because SetGloveUiEnabled restarts the timer
        /// only when InPage is already true.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            InPage = true;
            UpdateGloveUiEnabled(NavBar.SelectedIndex);

            // Only "0", "1" and "2" change the selection; any other LanguageIndex leaves the
            // current language selection as it is.
            switch (OSCManager.LanguageIndex)
            {
                case "0":
                    LanguageSelection.SelectedIndex = 0;
                    break;

                case "1":
                    LanguageSelection.SelectedIndex = 1;
                    break;

                case "2":
                    LanguageSelection.SelectedIndex = 2;
                    break;
            }

            if (CurrentBox != null)
                CurrentBox.Focusable = true;
        }

        /// <summary>
        /// DataRead loads the saved values into OSCManager's static fields first, and they are then
        /// copied into the text boxes and checkboxes, with the ports converted to text.
        /// </summary>
        private void InitialData()
        {
            OSCManager.Instance.DataRead();
            OSC_IP.Text = OSCManager.OSC_IP;
            VMC_IP.Text = OSCManager.VMC_IP;
            OSC_Port.Text = OSCManager.OSC_PORT.ToString();
            VMC_Port.Text = OSCManager.VMC_PORT.ToString();
            OSC_Check.IsChecked = OSCManager.OSC_State;
            VMC_Check.IsChecked = OSCManager.VMC_State;
        }

        /// <summary>
        /// The value is written only when it differs by more than 0.001, which avoids repeated
        /// dependency-property sets; for example 0.9995 against 1 is skipped.
        /// </summary>
        private static void SetUiOpacity(UIElement element, double opacity)
        {
            if (Math.Abs(element.Opacity - opacity) > 0.001)
                element.Opacity = opacity;
        }

        /// <summary>
        /// The value is written only on a change, for the same reason as SetUiOpacity.
        /// </summary>
        private static void SetUiEnabled(UIElement element, bool isEnabled)
        {
            if (element.IsEnabled != isEnabled)
                element.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Each hand's quick-disable flag is paired with that hand's joystick checkbox; a null or
        /// unchecked checkbox counts as joystick off.
        /// </summary>
        private void ApplyThumbQuickDisableUi(bool leftThumbEnabled, bool rightThumbEnabled)
        {
            ApplyLeftThumbQuickDisableUi(leftThumbEnabled, CheckBox_LTb?.IsChecked == true);
            ApplyRightThumbQuickDisableUi(rightThumbEnabled, CheckBox_RTb?.IsChecked == true);
        }

        /// <summary>
        /// Two levels apply: joystick parts are fully opaque only when quick-disable is on and the
        /// joystick is on, while every other part depends on quick-disable alone. For example,
        /// (true, false) gives the joystick parts QuickDisableDisabledOpacity and the buttons 1.
        /// </summary>
        private void ApplyLeftThumbQuickDisableUi(bool isQuickDisableEnabled, bool isJoystickEnabled)
        {
            bool isJoystickInteractive = isQuickDisableEnabled && isJoystickEnabled;
            double joystickOpacity = isJoystickInteractive ? 1d : QuickDisableDisabledOpacity;
            double otherOpacity = isQuickDisableEnabled ? 1d : QuickDisableDisabledOpacity;

            SetUiOpacity(LJoystickImg, joystickOpacity);
            SetUiOpacity(LJoystickCanvas, joystickOpacity);
            SetUiOpacity(LJoystickLine, joystickOpacity);
            SetUiOpacity(LJoystickActive, joystickOpacity);

            SetUiOpacity(LBtnAImg, otherOpacity);
            SetUiOpacity(LBtnALine, otherOpacity);
            SetUiOpacity(LBtnAActive, otherOpacity);
            SetUiOpacity(TextBlock_LBtnA, otherOpacity);

            SetUiOpacity(LBtnBImg, otherOpacity);
            SetUiOpacity(LBtnBLine, otherOpacity);
            SetUiOpacity(LBtnBActive, otherOpacity);
            SetUiOpacity(TextBlock_LBtnB, otherOpacity);

            SetUiOpacity(LSystemImg, otherOpacity);
            SetUiOpacity(LBtnSystemLine, otherOpacity);
            SetUiOpacity(LSystemActive, otherOpacity);
            SetUiOpacity(TextBlock_LSystem, otherOpacity);

            SetUiOpacity(LTriggerImg, otherOpacity);
            SetUiOpacity(LTriggerLine, otherOpacity);
            SetUiOpacity(LTriggerActive, otherOpacity);
            SetUiOpacity(TextBlock_LTrg_0, otherOpacity);

            SetUiOpacity(LGripImg, otherOpacity);
            SetUiOpacity(LGripLine, otherOpacity);
            SetUiOpacity(LGripActive, otherOpacity);
            SetUiOpacity(TextBlock_LGrp_0, otherOpacity);

            SetUiOpacity(LTrackPadImg, otherOpacity);
            SetUiOpacity(LTrackPadLine, otherOpacity);
            SetUiOpacity(LTrackPadActive, otherOpacity);
            SetUiOpacity(TextBlock_LTP_0, otherOpacity);

            // The enabled state follows the same split: the touchpad, trigger and grip checkboxes
            // and sliders follow quick-disable, and the dead-zone slider follows joystick
            // interactivity.
            SetUiEnabled(CheckBox_LTP, isQuickDisableEnabled);
            SetUiEnabled(SliderArrange_LTP, isQuickDisableEnabled);
            SetUiEnabled(CheckBox_LTrg, isQuickDisableEnabled);
            SetUiEnabled(SliderArrange_LTrg, isQuickDisableEnabled);
            SetUiEnabled(CheckBox_LGrp, isQuickDisableEnabled);
            SetUiEnabled(SliderArrange_LGrp, isQuickDisableEnabled);

            SetUiEnabled(DeadZoneSlider_L, isJoystickInteractive);

            SetUiOpacity(CheckBox_LTP, otherOpacity);
            SetUiOpacity(SliderArrange_LTP, otherOpacity);
            SetUiOpacity(TriggerRate_LTP, otherOpacity);
            SetUiOpacity(LTrackPadImg2, otherOpacity);
            SetUiOpacity(TextBlock_LTP, otherOpacity);

            // The joystick checkbox stays enabled whenever quick-disable is on, even while it is
            // unchecked, so it can be checked again.
            SetUiEnabled(CheckBox_LTb, isQuickDisableEnabled);
            SetUiOpacity(CheckBox_LTb, otherOpacity);

            SetUiOpacity(DeadZone_L, joystickOpacity);
            SetUiOpacity(DeadZoneSlider_L, joystickOpacity);
            SetUiOpacity(LJoystickImg2, joystickOpacity);
            SetUiOpacity(LJoystickCanvas2, joystickOpacity);
            
            SetUiOpacity(CheckBox_LTrg, otherOpacity);
            SetUiOpacity(SliderArrange_LTrg, otherOpacity);
            SetUiOpacity(TriggerRate_LTrg, otherOpacity);
            SetUiOpacity(LTriggerImg2, otherOpacity);
            SetUiOpacity(TextBlock_LTrg, otherOpacity);

            SetUiOpacity(CheckBox_LGrp, otherOpacity);
            SetUiOpacity(SliderArrange_LGrp, otherOpacity);
            SetUiOpacity(TriggerRate_LGrp, otherOpacity);
            SetUiOpacity(LGripImg2, otherOpacity);
            SetUiOpacity(TextBlock_LGrp, otherOpacity);
        }

        /// <summary>
        /// Mirror of ApplyLeftThumbQuickDisableUi for the right hand's R-prefixed controls, with
        /// the same two opacity levels.
        /// </summary>
        private void ApplyRightThumbQuickDisableUi(bool isQuickDisableEnabled, bool isJoystickEnabled)
        {
            bool isJoystickInteractive = isQuickDisableEnabled && isJoystickEnabled;
            double joystickOpacity = isJoystickInteractive ? 1d : QuickDisableDisabledOpacity;
            double otherOpacity = isQuickDisableEnabled ? 1d : QuickDisableDisabledOpacity;

            SetUiOpacity(RJoystickImg, joystickOpacity);
            SetUiOpacity(RJoystickCanvas, joystickOpacity);
            SetUiOpacity(RJoystickLine, joystickOpacity);
            SetUiOpacity(RJoystickActive, joystickOpacity);

            SetUiOpacity(RBtnAImg, otherOpacity);
            SetUiOpacity(RBtnALine, otherOpacity);
            SetUiOpacity(RBtnAActive, otherOpacity);
            SetUiOpacity(TextBlock_RBtnA, otherOpacity);

            SetUiOpacity(RBtnBImg, otherOpacity);
            SetUiOpacity(RBtnBLine, otherOpacity);
            SetUiOpacity(RBtnBActive, otherOpacity);
            SetUiOpacity(TextBlock_RBtnB, otherOpacity);

            SetUiOpacity(RSystemImg, otherOpacity);
            SetUiOpacity(RBtnSystemLine, otherOpacity);
            SetUiOpacity(RSystemActive, otherOpacity);
            SetUiOpacity(TextBlock_RSystem, otherOpacity);

            SetUiOpacity(RTriggerImg, otherOpacity);
            SetUiOpacity(RTriggerLine, otherOpacity);
            SetUiOpacity(RTriggerActive, otherOpacity);
            SetUiOpacity(TextBlock_RTrg_0, otherOpacity);

            SetUiOpacity(RGripImg, otherOpacity);
            SetUiOpacity(RGripLine, otherOpacity);
            SetUiOpacity(RGripActive, otherOpacity);
            SetUiOpacity(TextBlock_RGrp_0, otherOpacity);

            SetUiOpacity(RTrackPadImg, otherOpacity);
            SetUiOpacity(RTrackPadLine, otherOpacity);
            SetUiOpacity(RTrackPadActive, otherOpacity);
            SetUiOpacity(TextBlock_RTP_0, otherOpacity);

            SetUiEnabled(CheckBox_RTP, isQuickDisableEnabled);
            SetUiEnabled(SliderArrange_RTP, isQuickDisableEnabled);
            SetUiEnabled(CheckBox_RTrg, isQuickDisableEnabled);
            SetUiEnabled(SliderArrange_RTrg, isQuickDisableEnabled);
            SetUiEnabled(CheckBox_RGrp, isQuickDisableEnabled);
            SetUiEnabled(SliderArrange_RGrp, isQuickDisableEnabled);

            SetUiEnabled(DeadZoneSlider_R, isJoystickInteractive);

            SetUiOpacity(CheckBox_RTP, otherOpacity);
            SetUiOpacity(SliderArrange_RTP, otherOpacity);
            SetUiOpacity(TriggerRate_RTP, otherOpacity);
            SetUiOpacity(RTrackPadImg2, otherOpacity);
            SetUiOpacity(TextBlock_RTP, otherOpacity);

            SetUiEnabled(CheckBox_RTb, isQuickDisableEnabled);
            SetUiOpacity(CheckBox_RTb, otherOpacity);

            SetUiOpacity(DeadZone_R, joystickOpacity);
            SetUiOpacity(DeadZoneSlider_R, joystickOpacity);
            SetUiOpacity(RJoystickImg2, joystickOpacity);
            SetUiOpacity(RJoystickCanvas2, joystickOpacity);
            
            SetUiOpacity(CheckBox_RTrg, otherOpacity);
            SetUiOpacity(SliderArrange_RTrg, otherOpacity);
            SetUiOpacity(TriggerRate_RTrg, otherOpacity);
            SetUiOpacity(RTriggerImg2, otherOpacity);
            SetUiOpacity(TextBlock_RTrg, otherOpacity);

            SetUiOpacity(CheckBox_RGrp, otherOpacity);
            SetUiOpacity(SliderArrange_RGrp, otherOpacity);
            SetUiOpacity(TriggerRate_RGrp, otherOpacity);
            SetUiOpacity(RGripImg2, otherOpacity);
            SetUiOpacity(TextBlock_RGrp, otherOpacity);
        }


        /// <summary>
        /// Programme needs at least 12 entries, otherwise indexing throws. Indices 2, 4, 8 and 10
        /// are negated when stored but shown unnegated; for example, Programme[2] = -0.05 sets
        /// Right_z_offset_position to 0.05 while RZPos shows "-0.05".
        /// </summary>
        private void SetCurrentProgramme(List<float> Programme)
        {
            Right_x_offset_position = Programme[0];
            Right_y_offset_position = Programme[1];
            Right_z_offset_position = -1 * Programme[2];

            Right_x_offset_degrees = Programme[3];
            Right_y_offset_degrees = -1 * Programme[4];
            Right_z_offset_degrees = Programme[5];

            Left_x_offset_position = Programme[6];
            Left_y_offset_position = Programme[7];
            Left_z_offset_position = -1 * Programme[8];

            Left_x_offset_degrees = Programme[9];
            Left_y_offset_degrees = -1 * Programme[10];
            Left_z_offset_degrees = Programme[11];

            List<string> TextValue = new List<string>();

            foreach (var item in Programme)
            {
                // Values are rounded and then formatted with the invariant culture, so 45 becomes
                // "45.00" and -0.05 becomes "-0.05" whatever the thread culture.
                TextValue.Add(Math.Round(item, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            }

            // The fields change at once on the calling thread, but the text boxes update later at
            // Background priority on the UI thread, so this can be called from any thread;
            // TextValue is captured by the closure.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // The text is already formatted, so this culture affects only later formatting on
                // the UI thread.
                var culture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;

                RXPos.Text = TextValue[0];
                RYPos.Text = TextValue[1];
                RZPos.Text = TextValue[2];
                RXDeg.Text = TextValue[3];
                RYDeg.Text = TextValue[4];
                RZDeg.Text = TextValue[5];
                LXPos.Text = TextValue[6];
                LYPos.Text = TextValue[7];
                LZPos.Text = TextValue[8];
                LXDeg.Text = TextValue[9];
                LYDeg.Text = TextValue[10];
                LZDeg.Text = TextValue[11];
            }));
        }

        /// <summary>
        /// Window.Show is not virtual, so this runs only when it is called through a
        /// ControllerWindow reference. _isInitializing is cleared only after the pages are
        /// populated, so change handlers raised during population still see setup in progress.
        /// </summary>
        public void Show()
        {
            base.Show();
            InitSettingValues();
            GeneralSetting_ShowAsync();
            VRSetting_Show();
            _isInitializing = false;
            _vibrationfeedbackTimer.Change(0, 1000);
        }

        /// <summary>
        /// Cancelling and hiding keeps this single instance reusable for later Show calls; the
        /// glove poll is parked first.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            InPage = false;
            SetGloveUiEnabled(false);

            Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Index selects the visible panel: 0 Controller, 1 ControllerSetting, 2 VibrationFeedback,
        /// 3 VRSetting, 4 FirmwareSetting, 5 GeneralSetting; any other index leaves the panels as
        /// they are.
        /// </summary>
        public void Init(HandSettingWindow handSettingWindow, int index)
        {
            _HandSettingWindow = handSettingWindow;
            switch (index)
            {
                case 0:
                    Controller.Visibility = Visibility.Visible;
                    ControllerSetting.Visibility = Visibility.Hidden;
                    VibrationFeedback.Visibility = Visibility.Hidden;
                    GeneralSetting.Visibility = Visibility.Hidden;
                    VRSetting.Visibility = Visibility.Hidden;
                    FirmwareSetting.Visibility = Visibility.Hidden;
                    break;

                case 1:
                    Controller.Visibility = Visibility.Hidden;
                    ControllerSetting.Visibility = Visibility.Visible;
                    VibrationFeedback.Visibility = Visibility.Hidden;
                    GeneralSetting.Visibility = Visibility.Hidden;
                    VRSetting.Visibility = Visibility.Hidden;
                    FirmwareSetting.Visibility = Visibility.Hidden;
                    break;

                case 2:
                    Controller.Visibility = Visibility.Hidden;
                    ControllerSetting.Visibility = Visibility.Hidden;
                    VibrationFeedback.Visibility = Visibility.Visible;
                    GeneralSetting.Visibility = Visibility.Hidden;
                    VRSetting.Visibility = Visibility.Hidden;
                    FirmwareSetting.Visibility = Visibility.Hidden;
                    break;

                case 3:
                    VRSetting.Visibility = Visibility.Visible;
                    GeneralSetting.Visibility = Visibility.Hidden;
                    Controller.Visibility = Visibility.Hidden;
                    ControllerSetting.Visibility = Visibility.Hidden;
                    VibrationFeedback.Visibility = Visibility.Hidden;
                    FirmwareSetting.Visibility = Visibility.Hidden;
                    break;

                case 4:
                    GeneralSetting.Visibility = Visibility.Hidden;
                    Controller.Visibility = Visibility.Hidden;
                    ControllerSetting.Visibility = Visibility.Hidden;
                    VibrationFeedback.Visibility = Visibility.Hidden;
                    VRSetting.Visibility = Visibility.Hidden;
                    FirmwareSetting.Visibility = Visibility.Visible;
                    break;

                case 5:
                    GeneralSetting.Visibility = Visibility.Visible;
                    Controller.Visibility = Visibility.Hidden;
                    ControllerSetting.Visibility = Visibility.Hidden;
                    VibrationFeedback.Visibility = Visibility.Hidden;
                    VRSetting.Visibility = Visibility.Hidden;
                    FirmwareSetting.Visibility = Visibility.Hidden;
                    break;

            }
            // The flag is raised around the NavBar change for any handler that reads
            // _suppressOverlayNotify, and finally resets it even if the selection change throws;
            // one explicit notification is sent at the end instead.
            _suppressOverlayNotify = true;
            try
            {
                NavBar.SelectedIndex = index;
            }
            finally
            {
                _suppressOverlayNotify = false;
            }
            UpdateGloveUiEnabled(index);
            VRSetting_Enable();
            FirmwareSetting_Init();
            // This runs after the visibility switch above because it reads
            // VibrationFeedback.Visibility.
            VibrationFeedBackStyleVersionCheck();
            NotifyOverlayBackToMain();
        }

        /// <summary>
        /// A null server or logger is skipped through ?., and a failed send is only logged at debug
        /// level, so Init always completes.
        /// </summary>
        private void NotifyOverlayBackToMain()
        {
            try
            {
                _vrIpcServer?.SendServerCommand(VrServerCommandType.ReturnToMain);
            }
            catch (Exception ex)
            {
                _logger?.LogDebug(ex, "通知 Overlay 回到主界面失败");
            }
        }

        /// <summary>
        /// Runs only while the vibration panel is visible; for each hand, a version result of true
        /// shows the V2 panel, and anything else shows V1.
        /// </summary>
        private void VibrationFeedBackStyleVersionCheck()
        {
            if (VibrationFeedback.Visibility == Visibility.Visible)
            {
                if (_CalibrationManager.GetControllerVersion(HandType.Left) == true)
                {
                    VibrationFeedBackLeftV2.Visibility = Visibility.Visible;
                    VibrationFeedBackLeftV1.Visibility = Visibility.Hidden;
                }
                else
                {
                    VibrationFeedBackLeftV1.Visibility = Visibility.Visible;
                    VibrationFeedBackLeftV2.Visibility = Visibility.Hidden;
                }

                if ((_CalibrationManager.GetControllerVersion(HandType.Right) == true))
                {
                    VibrationFeedBackRightV2.Visibility = Visibility.Visible;
                    VibrationFeedBackRightV1.Visibility = Visibility.Hidden;
                }
                else
                {
                    VibrationFeedBackRightV1.Visibility = Visibility.Visible;
                    VibrationFeedBackRightV2.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The VR settings nav item is enabled exactly when GetGloveInputLinkStatus returns true.
        /// </summary>
        public void VRSetting_Enable()
        {
            if (!_CalibrationManager.GetGloveInputLinkStatus())
            {
                Item_VRSetting.IsEnabled = false;
            }
            else
            {
                Item_VRSetting.IsEnabled = true;
            }
        }

        /// <summary>
        /// Moving _lastSlowUiTick back by SlowUiIntervalMs makes the next slow-UI check due at
        /// once, and the volatile write of the pending flag makes it visible to the timer thread.
        /// </summary>
        private void UpdateControllerTitleCache()
        {
            _controllerTitleText = (string)FindResource("Controller_Title");
            _lastSlowUiTick = Environment.TickCount - SlowUiIntervalMs;
            Volatile.Write(ref _slowUiPending, 1);
        }

        /// <summary>
        /// The flag is stored even when the timer does not exist yet. This lets the constructor
        /// call this method before or after _gloveDataTimer is created.
        /// </summary>
        private void SetGloveUiEnabled(bool enabled)
        {
            _gloveUiEnabled = enabled;

            // The flag above is stored before this early return.
            if (_gloveDataTimer == null)
                return;

            // Passing Timeout.Infinite as the due time parks the timer, and the period argument is
            // then ignored; the timer restarts only when the flag is on and the window is in the
            // page.
            if (enabled && InPage)
            {
                _lastSlowUiTick = Environment.TickCount - SlowUiIntervalMs;
                Volatile.Write(ref _slowUiPending, 1);
                _gloveDataTimer.Change(0, 16);
            }
            else
            {
                _gloveDataTimer.Change(Timeout.Infinite, 16);
            }
        }

        /// <summary>
        /// Glove polling runs only on pages 0 and 1, which Init maps to the Controller and
        /// ControllerSetting panels.
        /// </summary>
        private void UpdateGloveUiEnabled(int selectedIndex)
        {
            SetGloveUiEnabled(selectedIndex == 0 || selectedIndex == 1);
        }
    }
}
