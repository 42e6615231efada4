/*
 * Event handlers for the controller window, in two groups. The first group covers calibration
 * sliders and checkboxes, vibration tests and switches, and a calibration wizard. The wizard has
 * three panels (Calib_CenterPoint, then Calib_Area, then Calib_Fin), driven by buttons or the
 * Space key. The second group covers a version check against the server at IP, the OSC and VMC
 * output toggles, and digit-only filters for the address and port boxes. Settings go to
 * _CalibrationManager, and device commands go to _DeviceManager cast to DeviceManager. Some
 * switches are also written to the executable's appSettings. The VMC_Checker and OSC_Checker flags
 * carry the result of a Checked validation into the matching Unchecked handler.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VelbeDor.Extensions;
using Newtonsoft.Json.Linq;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Setting;
using System.Threading.Tasks;
using static VelbeDor.Extensions.ServiceCollectionExtensions;
using static VelbeDor.Views.Setting.FirmwareUpdateWindow;
using System.Windows.Media;
using System.Diagnostics;
using System.Data.Common;
using Serilog;
using System.Net.Mime;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// Interaction logic for ControllerWindow.xaml
    /// </summary>
    public partial class ControllerWindow : Window
    {
        #region Slider Control
        // Change Value of RangeSlider_Text
        private void OnRightMarkChanged(object sender, double d)
        {
            var rangeMarkSlider = sender as RangeMarkSlider;
            if (rangeMarkSlider == null) return;

            // The slider's Name picks the hand and the channel. Only RightMarkValue is sent to the
            // calibration manager, as a float; LeftMarkValue only appears in the label. A name
            // with no case is ignored.
            switch (rangeMarkSlider.Name)
            {
                case "SliderArrange_LTP":
                    _CalibrationManager?.SetTrackpadValueMax(HandType.Left, (float)rangeMarkSlider.RightMarkValue);
                    // The label shows both marks, e.g. left 10 and right 90 give "10%-90%".
                    TriggerRate_LTP.Text = rangeMarkSlider.LeftMarkValue + "%-" + rangeMarkSlider.RightMarkValue + "%";
                    break;
                case "SliderArrange_LTrg":
                    // Trigger sliders go through SetTriggerValue, while trackpad and grab sliders
                    // go through their Max setters.
                    _CalibrationManager?.SetTriggerValue(HandType.Left, (float)rangeMarkSlider.RightMarkValue);
                    TriggerRate_LTrg.Text = rangeMarkSlider.LeftMarkValue + "%-" + rangeMarkSlider.RightMarkValue + "%";
                    break;
                case "SliderArrange_LGrp":
                    _CalibrationManager?.SetGrabValueMax(HandType.Left, (float)rangeMarkSlider.RightMarkValue);
                    TriggerRate_LGrp.Text = rangeMarkSlider.LeftMarkValue + "%-" + rangeMarkSlider.RightMarkValue + "%";
                    break;
                case "SliderArrange_RTP":
                    _CalibrationManager?.SetTrackpadValueMax(HandType.Right, (float)rangeMarkSlider.RightMarkValue);
                    TriggerRate_RTP.Text = rangeMarkSlider.LeftMarkValue + "%-" + rangeMarkSlider.RightMarkValue + "%";
                    break;
                case "SliderArrange_RTrg":
                    _CalibrationManager?.SetTriggerValue(HandType.Right, (float)rangeMarkSlider.RightMarkValue);
                    TriggerRate_RTrg.Text = rangeMarkSlider.LeftMarkValue + "%-" + rangeMarkSlider.RightMarkValue + "%";
                    break;
                case "SliderArrange_RGrp":
                    _CalibrationManager?.SetGrabValueMax(HandType.Right, (float)rangeMarkSlider.RightMarkValue);
                    TriggerRate_RGrp.Text = rangeMarkSlider.LeftMarkValue + "%-" + rangeMarkSlider.RightMarkValue + "%";
                    break;
            }
        }

        private void DeadZoneSlider_L_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Slider slider)
            {
                // The click position maps straight to a value. For example, x = 89 gives 89 / 8.89
                // ≈ 10.01, which rounds to 10. A value outside the slider's range is coerced by
                // WPF to Minimum or Maximum.
                var sliderX = e.GetPosition(slider).X;
                slider.Value = Math.Round(sliderX / 8.89f);
            }

        }

        #endregion

        #region Vibration
        private void LeftVibrationBtn1(object sender, RoutedEventArgs e)
        {
            // The controller version picks the protocol. V2 controllers get SendVibration_V2 with
            // the arguments shown, and any other result takes the legacy SendVibration.
            var isV2 = _CalibrationManager.GetControllerVersion(HandType.Left);
            if (isV2 == true)
            {
                (_DeviceManager as DeviceManager).SendVibration_V2(HandType.Left, 3, 100, 1000, 1000); ;

            }
            else
            {
                (_DeviceManager as DeviceManager).SendVibration(HandType.Left, 2, 10, 10);
            }
        }

        private void LeftVibrationBtn2(object sender, RoutedEventArgs e)
        {
            // The V2 call matches LeftVibrationBtn1. Only the legacy call differs, passing 1
            // instead of 2 as its second argument.
            var isV2 = _CalibrationManager.GetControllerVersion(HandType.Left);
            if (isV2 == true)
            {
                (_DeviceManager as DeviceManager).SendVibration_V2(HandType.Left, 3, 100, 1000, 1000); ;
            }
            else
            {
                (_DeviceManager as DeviceManager).SendVibration(HandType.Left, 1, 10, 10);
            }
        }

        private void RightVibrationBtn1(object sender, RoutedEventArgs e)
        {
            // For V2 the right hand passes 2 where the left-hand buttons pass 3. The legacy
            // arguments mirror the left buttons: 2 for button 1, 1 for button 2.
            var isV2 = _CalibrationManager.GetControllerVersion(HandType.Right);

            if (isV2 == true)
            {
                (_DeviceManager as DeviceManager).SendVibration_V2(HandType.Right, 2, 100, 1000, 1000); ;
            }
            else
            {
                (_DeviceManager as DeviceManager).SendVibration(HandType.Right, 2, 10, 10);
            }
        }

        private void RightVibrationBtn2(object sender, RoutedEventArgs e)
        {
            // Same V2 call as RightVibrationBtn1. On the legacy path this button passes 1 as the
            // second argument.
            var isV2 = _CalibrationManager.GetControllerVersion(HandType.Right);

            if (isV2 == true)
            {
                (_DeviceManager as DeviceManager).SendVibration_V2(HandType.Right, 2, 100, 1000, 1000); ;
            }
            else
            {
                (_DeviceManager as DeviceManager).SendVibration(HandType.Right, 1, 10, 10);
            }
        }

        #endregion

        #region  Events
        public void OnChecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox controlCheckBox)
            {
                // This Checked handler is shared by all the feature checkboxes and dispatches on
                // the sender's Name. Enabling a channel paints its two labels white and switches
                // the channel on for that hand. Each label is null-checked before use.
                switch (controlCheckBox.Name)
                {
                    case "CheckBox_LTP":
                        if (TextBlock_LTP != null) TextBlock_LTP.Foreground = Brushes.White;
                        if (TextBlock_LTP_0 != null) TextBlock_LTP_0.Foreground = Brushes.White;
                        _CalibrationManager?.SetTrackpadOn(HandType.Left, true);
                        break;
                    case "CheckBox_LTb":
                        // The thumb cases stop early when there is no calibration manager or the
                        // thumb is already on. This keeps a repeated Checked event from setting it
                        // again and redrawing the UI.
                        if (_CalibrationManager == null || _CalibrationManager.GetThumOn(HandType.Left) == true)
                        {
                            break;
                        }
                        _CalibrationManager?.SetThumbOn(HandType.Left, true);
                        // ApplyThumbQuickDisableUi always receives both hands' quick-enabled
                        // flags, so changing either thumb refreshes the UI for both.
                        ApplyThumbQuickDisableUi(_CalibrationManager.GetThumbQuickEnabled(HandType.Left), _CalibrationManager.GetThumbQuickEnabled(HandType.Right));
                        break;
                    case "CheckBox_LTrg":
                        if (TextBlock_LTrg != null) TextBlock_LTrg.Foreground = Brushes.White;
                        if (TextBlock_LTrg_0 != null) TextBlock_LTrg_0.Foreground = Brushes.White;
                        _CalibrationManager?.SetTriggerOn(HandType.Left, true);
                        break;
                    case "CheckBox_LGrp":
                        if (TextBlock_LGrp != null) TextBlock_LGrp.Foreground = Brushes.White;
                        if (TextBlock_LGrp_0 != null) TextBlock_LGrp_0.Foreground = Brushes.White;
                        _CalibrationManager?.SetGrabOn(HandType.Left, true);
                        break;
                    case "CheckBox_RTP":
                        if (TextBlock_RTP != null) TextBlock_RTP.Foreground = Brushes.White;
                        if (TextBlock_RTP_0 != null) TextBlock_RTP_0.Foreground = Brushes.White;
                        _CalibrationManager?.SetTrackpadOn(HandType.Right, true);
                        break;
                    case "CheckBox_RTb":
                        if (_CalibrationManager == null || _CalibrationManager.GetThumOn(HandType.Right) == true)
                        {
                            break;
                        }
                        _CalibrationManager?.SetThumbOn(HandType.Right, true);
                        ApplyThumbQuickDisableUi(_CalibrationManager.GetThumbQuickEnabled(HandType.Left), _CalibrationManager.GetThumbQuickEnabled(HandType.Right));
                        break;
                    case "CheckBox_RTrg":
                        if (TextBlock_RTrg != null) TextBlock_RTrg.Foreground = Brushes.White;
                        if (TextBlock_RTrg_0 != null) TextBlock_RTrg_0.Foreground = Brushes.White;
                        _CalibrationManager?.SetTriggerOn(HandType.Right, true);
                        break;
                    case "CheckBox_RGrp":
                        if (TextBlock_RGrp != null) TextBlock_RGrp.Foreground = Brushes.White;
                        if (TextBlock_RGrp_0 != null) TextBlock_RGrp_0.Foreground = Brushes.White;
                        _CalibrationManager?.SetGrabOn(HandType.Right, true);
                        break;
                }
            }
        }

        public void OnUnChecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox controlCheckBox)
            {
                // This is the inverse of OnChecked: the labels go gray and the channel is switched
                // off. The thumb cases skip the work when the manager is missing or the thumb is
                // already off.
                switch (controlCheckBox.Name)
                {
                    case "CheckBox_LTP":
                        TextBlock_LTP.Foreground = Brushes.Gray;
                        TextBlock_LTP_0.Foreground = Brushes.Gray;
                        _CalibrationManager?.SetTrackpadOn(HandType.Left, false);
                        break;
                    case "CheckBox_LTb":
                        if (_CalibrationManager == null)
                        {
                            break;
                        }
                        if (_CalibrationManager.GetThumOn(HandType.Left) == false)
                        {
                            break;
                        }
                        // The manager was checked for null just above, so the later direct call to
                        // GetThumbQuickEnabled is reached only with a manager present.
                        _CalibrationManager?.SetThumbOn(HandType.Left, false);
                        ApplyThumbQuickDisableUi(_CalibrationManager.GetThumbQuickEnabled(HandType.Left), _CalibrationManager.GetThumbQuickEnabled(HandType.Right));
                        break;
                    case "CheckBox_LTrg":
                        TextBlock_LTrg.Foreground = Brushes.Gray;
                        TextBlock_LTrg_0.Foreground = Brushes.Gray;
                        _CalibrationManager?.SetTriggerOn(HandType.Left, false);
                        break;
                    case "CheckBox_LGrp":
                        TextBlock_LGrp.Foreground = Brushes.Gray;
                        TextBlock_LGrp_0.Foreground = Brushes.Gray;
                        _CalibrationManager?.SetGrabOn(HandType.Left, false);
                        break;
                    case "CheckBox_RTP":
                        TextBlock_RTP.Foreground = Brushes.Gray;
                        TextBlock_RTP_0.Foreground = Brushes.Gray;
                        _CalibrationManager?.SetTrackpadOn(HandType.Right, false);
                        break;
                    case "CheckBox_RTb":
                        if (_CalibrationManager == null)
                        {
                            break;
                        }
                        if (_CalibrationManager.GetThumOn(HandType.Right) == false)
                        {
                            break;
                        }
                        _CalibrationManager?.SetThumbOn(HandType.Right, false);
                        ApplyThumbQuickDisableUi(_CalibrationManager.GetThumbQuickEnabled(HandType.Left), _CalibrationManager.GetThumbQuickEnabled(HandType.Right));
                        break;
                    case "CheckBox_RTrg":
                        TextBlock_RTrg.Foreground = Brushes.Gray;
                        TextBlock_RTrg_0.Foreground = Brushes.Gray;
                        _CalibrationManager?.SetTriggerOn(HandType.Right, false);
                        break;
                    case "CheckBox_RGrp":
                        TextBlock_RGrp.Foreground = Brushes.Gray;
                        TextBlock_RGrp_0.Foreground = Brushes.Gray;
                        _CalibrationManager?.SetGrabOn(HandType.Right, false);
                        break;
                }
            }
        }

        public void OnLeftVibrationChecked(object sender, RoutedEventArgs e)
        {
            // The config file is opened before the null check. When there is no device manager,
            // the handler returns without changing or saving it.
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (_DeviceManager == null)
            {
                return;

            }
            (_DeviceManager as DeviceManager).SetVibrationEnable(HandType.Left, true);
            // The key must already exist in appSettings, because the settings indexer returns null
            // rather than adding a missing key. Save then writes the change back to the
            // configuration file, so the switch persists.
            configFile.AppSettings.Settings["L_Vibartion_Enable"].Value = "true";
            configFile.Save();
        }

        public void OnRightVibrationChecked(object sender, RoutedEventArgs e)
        {
            // Right-hand counterpart of OnLeftVibrationChecked, using the "R_Vibartion_Enable"
            // key.
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (_DeviceManager == null)
            {
                return;

            }
            (_DeviceManager as DeviceManager)?.SetVibrationEnable(HandType.Right, true);
            configFile.AppSettings.Settings["R_Vibartion_Enable"].Value = "true";
            configFile.Save();
        }

        public void OnLeftVibrationUnChecked(object sender, RoutedEventArgs e)
        {
            // Same sequence with false: disable vibration on the device, then persist "false"
            // under the left-hand key.
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (_DeviceManager == null)
            {
                return;

            }
            (_DeviceManager as DeviceManager)?.SetVibrationEnable(HandType.Left, false);
            configFile.AppSettings.Settings["L_Vibartion_Enable"].Value = "false";
            configFile.Save();
        }

        public void OnRightVibrationUnChecked(object sender, RoutedEventArgs e)
        {
            // Same sequence with false, for the right hand.
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (_DeviceManager == null)
            {
                return;

            }
            (_DeviceManager as DeviceManager)?.SetVibrationEnable(HandType.Right, false);
            configFile.AppSettings.Settings["R_Vibartion_Enable"].Value = "false";
            configFile.Save();
        }
        #endregion


        /// <summary>
        /// Button Click EventHandler
        /// Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        #region Buttons
        private void ControllerSetting_Reset(object sender, RoutedEventArgs e)
        {
            // The manager's values are reset first. InitSettingValues runs afterwards, so anything
            // it reads reflects the reset values.
            _CalibrationManager?.ResetControllerValue();

            InitSettingValues();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The static flag takes effect for the running process, and the "Controller_Module"
            // key keeps the same value for the next start.
            ServiceCollectionExtensions.isControllerModule = true;
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            configFile.AppSettings.Settings["Controller_Module"].Value = "true";
            configFile.Save();
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ServiceCollectionExtensions.isControllerModule = false;
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            configFile.AppSettings.Settings["Controller_Module"].Value = "false";
            configFile.Save();
        }

        private void HandleMouseEnter1(object sender, MouseEventArgs e)
        {
            // Each help popup stays open only while the pointer is over its trigger element.
            popup1.IsOpen = true;
        }
        private void HandleMouseLeave1(object sender, MouseEventArgs e)
        {
            popup1.IsOpen = false;
        }
        private void HandleMouseEnter2(object sender, MouseEventArgs e)
        {
            popup2.IsOpen = true;
        }
        private void HandleMouseLeave2(object sender, MouseEventArgs e)
        {
            popup2.IsOpen = false;
        }

        private void NavigationWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space advances the calibration wizard. The center step is tested first, so only one
            // step runs per key press, and Space does nothing when neither panel is visible.
            if (e.Key == Key.Space)
            {
                if (Calib_CenterPoint.Visibility == Visibility.Visible)
                {
                    Calibration();
                }
                else if (Calib_Area.Visibility == Visibility.Visible)
                {
                    EndRangeCalibration();
                }
            }
        }

        private void Click_Help(object sender, RoutedEventArgs e)
        {
            // The URL comes from a resource, so it can differ per resource dictionary.
            // FindResource throws if the key is missing.
            string url = (string)FindResource("Controller_Help_Url");

            // UseShellExecute lets the shell open the URL with its default handler instead of
            // treating it as an executable path.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(startInfo);

        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            // This closes the center-point panel without sending any calibration command.
            Calib_CenterPoint.Visibility = Visibility.Hidden;
        }
        private void ButtonCalibration1(object sender, RoutedEventArgs e)
        {
            Calibration();
        }

        public void Calibration()
        {
            // The center point is captured before range capture starts. The 30 ms Sleep blocks the
            // UI thread between the two steps.
            JoyCalibCenter();
            System.Threading.Thread.Sleep(30);

            JoyCalibRange(true);
            // Panels are swapped only after both device steps have been issued, so the range panel
            // appears with capture already running.
            Calib_CenterPoint.Visibility = Visibility.Hidden;
            Calib_Area.Visibility = Visibility.Visible;
        }

        public void JoyCalibCenter()
        {
            // For each hand, V2 controllers receive device calibration step 1, and other
            // controllers have their center captured in software by the calibration manager. The
            // version is read separately for each hand, so the two controllers may use different
            // paths.
            var isV2 = _CalibrationManager.GetControllerVersion(HandType.Left);
            if (isV2 == true)
            {
                (_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Left, 1);
            }
            else
            {
                _CalibrationManager.CalibrationCenterData(HandType.Left);
            }

            isV2 = _CalibrationManager.GetControllerVersion(HandType.Right);
            if (isV2 == true)
            {
                (_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Right, 1);
            }
            else
            {
                _CalibrationManager.CalibrationCenterData(HandType.Right);
            }
        }

        /// <summary>
        /// start true begins range capture (device step 2), false stops it (device step 3); for
        /// software-calibrated controllers the start/stop calls must come in pairs for each hand.
        /// </summary>
        public void JoyCalibRange(bool start)
        {
            if (start)
            {
                // Left hand first, then right. Each hand's version is checked on its own, matching
                // the per-hand choice in JoyCalibCenter.
                var isV2 = _CalibrationManager.GetControllerVersion(HandType.Left);
                if (isV2 == true)
                {
                    (_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Left, 2);
                }
                else
                {
                    _CalibrationManager.StartCalibrationRangeData(HandType.Left);
                }
                isV2 = _CalibrationManager.GetControllerVersion(HandType.Right);
                if (isV2 == true)
                {
                    (_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Right, 2);
                }
                else
                {
                    _CalibrationManager.StartCalibrationRangeData(HandType.Right);
                }
            }
            else
            {
                var isV2 = _CalibrationManager.GetControllerVersion(HandType.Left);
                if (isV2 == true)
                {
                    (_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Left, 3);
                }
                else
                {
                    _CalibrationManager.StopCalibrationRangeData(HandType.Left);
                }
                isV2 = _CalibrationManager.GetControllerVersion(HandType.Right);
                if (isV2 == true)
                {
                    (_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Right, 3);
                }
                else
                {
                    _CalibrationManager.StopCalibrationRangeData(HandType.Right);
                }
            }
        }

        public void Exit1(object sender, RoutedEventArgs e)
        {
            // This hides the range panel only; no stop step (3) or StopCalibrationRangeData call
            // is made here.
            Calib_Area.Visibility = Visibility.Hidden;
        }
        private void ButtonCalibration2(object sender, RoutedEventArgs e)
        {
            EndRangeCalibration();

        }

        public void EndRangeCalibration()
        {
            // Range capture is stopped for both hands before the finish panel is shown.
            JoyCalibRange(false);

            Calib_Area.Visibility = Visibility.Hidden;
            Calib_Fin.Visibility = Visibility.Visible;
        }

        private void Exit2(object sender, RoutedEventArgs e)
        {
            Calib_Fin.Visibility = Visibility.Hidden;
        }
        private void Calib_Restart(object sender, RoutedEventArgs e)
        {
            // The finish panel is hidden before handing on to ButtonCalibration with the same
            // sender and event arguments.
            Calib_Fin.Visibility = Visibility.Hidden;
            ButtonCalibration(sender, e);
        }

        private void Calib_Finish(object sender, RoutedEventArgs e)
        {
            // Finishing only closes the panel, because the calibration steps were already sent by
            // EndRangeCalibration.
            Calib_Fin.Visibility = Visibility.Hidden;
        }

        private async Task GeneralSetting_ShowAsync()
        {
            // The button is hidden and "checking" text is shown while the request runs. If the
            // request returns an empty string, this state stays as it is.
            check_button.Visibility = Visibility.Hidden;
            Text_CheckVersion.Visibility = Visibility.Visible;


            Text_CheckVersion.Text = (string)this.FindResource("Setting_Checking");
            Text_Version.Text = "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // An empty or null result skips the comparison. A non-empty result must parse as a
            // Version, or the Version constructor throws.
            string version = await GetVersionAsync($"http://{IP}/udcap/get_version");
            if (!string.IsNullOrEmpty(version))
            {
                var serverVersion = new Version(version);
                if (Assembly.GetExecutingAssembly().GetName().Version.CompareTo(serverVersion) < 0)
                {
                    check_button.Visibility = Visibility.Visible;
                    Text_CheckVersion.Visibility = Visibility.Hidden;

                }
                else
                {
                    check_button.Visibility = Visibility.Hidden;
                    Text_CheckVersion.Visibility = Visibility.Visible;
                    Text_CheckVersion.Text = (string)this.FindResource("Setting_LatestVersion");
                }
            }
        }

        private void VMC_Unchecked(object sender, RoutedEventArgs e)
        {
            // Sending stops and DataWrite is called on every uncheck. The styles are reset only
            // when VMC_Checker is true.
            OSCManager.Instance.StopSend(OSCManager.ConnectType.VMC);
            OSCManager.Instance.DataWrite();
            // When VMC_Checked fails, it clears VMC_Checker and then unchecks the box, which
            // raises this handler. In that case the warning styles stay visible.
            if (VMC_Checker == true)
            {
                VMC_IP.Resources.Source = InputNormal;
                VMC_Port.Resources.Source = InputNormal;
            }
        }

        private void VMC_Checked(object sender, RoutedEventArgs e)
        {
            // The flag starts true, and each failed test below clears it. All tests still run, so
            // every bad field gets marked.
            VMC_Checker = true;

            // VMC and OSC may not share both address and port. Matching empty fields fail the same
            // way but are not painted with the warning style.
            if (VMC_IP.Text == OSC_IP.Text && VMC_Port.Text == OSC_Port.Text)
            {
                if (!string.IsNullOrEmpty(VMC_IP.Text) && !string.IsNullOrEmpty(VMC_Port.Text))
                {
                    VMC_IP.Resources.Source = InputWarning;
                    VMC_Port.Resources.Source = InputWarning;
                    OSC_IP.Resources.Source = InputWarning;
                    OSC_Port.Resources.Source = InputWarning;
                }

                VMC_Checker = false;
            }

            // An IP rejected by IsValidIP fails the check. The warning style is applied only when
            // the box has text.
            if (!OSCManager.Instance.IsValidIP(VMC_IP.Text))
            {
                if (!string.IsNullOrEmpty(VMC_IP.Text))
                {
                    VMC_IP.Resources.Source = InputWarning;
                }
                VMC_Checker = false;

            }

            // The port must be a UDP port from 1 to 65535; the key filters only stop non-digit
            // input.
            if (!int.TryParse(VMC_Port.Text, out int port) || port < 1 || port > 65535)
            {
                if (!string.IsNullOrEmpty(VMC_Port.Text))
                {
                    VMC_Port.Resources.Source = InputWarning;
                }
                VMC_Checker = false;
            }

            // Only when every test passed are the parameters set and sending started. On failure,
            // port is never used.
            if (VMC_Checker == true)
            {
                OSCManager.Instance.SetConnectParam(OSCManager.ConnectType.VMC, VMC_IP.Text, port);
                OSCManager.Instance.StartSend(OSCManager.ConnectType.VMC);
                OSCManager.Instance.DataWrite();
            }
            else
            {
                // Unchecking raises VMC_Unchecked with VMC_Checker already false, so sending is
                // stopped and the warnings remain.
                VMC_Check.IsChecked = false;
            }

        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This relies on Key.D0 to D9 and Key.NumPad0 to NumPad9 being contiguous in the Key
            // enum. Digits and editing or navigation keys pass through untouched. The test ignores
            // modifiers, so Shift plus a digit key also passes, and NumberValidationTextBox
            // filters the text that results.
            if ((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9 ||
                  (int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9 ||
                  e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right ||
                  e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End)
            {

            }

            // ctrl + c , ctrl + v , ctrl + x , ctrl + a
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.V || e.Key == Key.C || e.Key == Key.X || e.Key == Key.A))
            {

            }
            else
            {

                // Any other key is marked handled, so the text box never receives it.
                e.Handled = true;
            }
        }

        private void OSC_Checked(object sender, RoutedEventArgs e)
        {
            // This mirrors VMC_Checked with the OSC fields: a shared address and port fail both,
            // and each invalid field fails on its own.
            OSC_Checker = true;

            if (VMC_IP.Text == OSC_IP.Text && VMC_Port.Text == OSC_Port.Text)
            {
                if (!string.IsNullOrEmpty(VMC_IP.Text) && !string.IsNullOrEmpty(VMC_Port.Text))
                {
                    VMC_IP.Resources.Source = InputWarning;
                    VMC_Port.Resources.Source = InputWarning;
                    OSC_IP.Resources.Source = InputWarning;
                    OSC_Port.Resources.Source = InputWarning;
                }

                OSC_Checker = false;
            }

            if (!OSCManager.Instance.IsValidIP(OSC_IP.Text))
            {
                if (!string.IsNullOrEmpty(OSC_IP.Text))
                {
                    OSC_IP.Resources.Source = InputWarning;
                }
                OSC_Checker = false;

            }

            // The port must be an integer from 1 to 65535. For example, "70000" parses but is out
            // of range, so it fails.
            if (!int.TryParse(OSC_Port.Text, out int port) || port < 1 || port > 65535)
            {
                if (!string.IsNullOrEmpty(OSC_Port.Text))
                {
                    OSC_Port.Resources.Source = InputWarning;
                }
                OSC_Checker = false;
            }

            if (OSC_Checker == true)
            {
                OSCManager.Instance.SetConnectParam(OSCManager.ConnectType.OSC, OSC_IP.Text, port);
                OSCManager.Instance.StartSend(OSCManager.ConnectType.OSC);
                OSCManager.Instance.DataWrite();
            }
            else
            {
                // Unchecking raises OSC_Unchecked with OSC_Checker false, which leaves the warning
                // styles in place.
                OSC_Check.IsChecked = false;
            }
        }

        private void OSC_Unchecked(object sender, RoutedEventArgs e)
        {
            OSCManager.Instance.StopSend(OSCManager.ConnectType.OSC);
            OSCManager.Instance.DataWrite();
            // The fields are reset to the normal style only when the last check had passed.
            if (OSC_Checker == true)
            {
                OSC_IP.Resources.Source = InputNormal;
                OSC_Port.Resources.Source = InputNormal;
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            string input = e.Text;

            // A single non-digit character rejects the whole composition. char.IsDigit also
            // accepts Unicode decimal digits from other scripts, and empty text passes.
            for (int i = 0; i < input.Length; i++)
            {
                if (!char.IsDigit(input[i])) // check number
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Paste handling is delegated to the static handler on ChannelSettingWindow.
            VelbeDor.Views.Setting.ChannelSettingWindow.TextBox_Pasting(sender, e);
        }

        private void InputCheck(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When a box still carries the warning style, its text is cleared and the normal style
            // restored on this focus change, so a bad value is not kept. The test uses e.Source,
            // while CurrentBox is taken from sender.
            if (e.Source is System.Windows.Controls.TextBox textBox)
            {
                if (textBox.Resources.Source == InputWarning)
                {
                    textBox.Text = "";
                    textBox.Resources.Source = InputNormal;
                }
            }
            // CurrentBox becomes null when the sender is not a TextBox.
            CurrentBox = sender as System.Windows.Controls.TextBox;
        }

        #endregion
    }
}
