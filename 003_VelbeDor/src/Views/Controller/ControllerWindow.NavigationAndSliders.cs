/*
 * Drives the controller window's tab switching, its live glove readout, window dragging and
 * hiding, the calibration button, and the threshold and dead-zone controls. StartGloveDataGet
 * polls both gloves off the UI thread and stores the results in shared fields. It then queues at
 * most one Render-priority dispatcher pass, which hands those fields to ApplyGloveDataGet;
 * _uiUpdateScheduled and _slowUiPending are the flags that coordinate the two sides.
 * InitSettingValues copies stored calibration and config values into the sliders and checkboxes.
 * The slider handlers write user changes back to the calibration manager and swap button images as
 * a slider's level rises.
 */
using AutoUpdaterDotNET;
using GloveInputLib;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VelbeDor.Models;
using VelbeDor.Services;

namespace VelbeDor.Views.Controller;

public partial class ControllerWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
{
    /// <summary>
    /// Shows exactly one of six panels for the selected tab. Index 3 is the VR panel, 4 the
    /// firmware panel and 5 the general panel, which is not the order the panels are hidden in each
    /// case. Any other index, such as -1 when nothing is selected, changes no panel but still runs
    /// the calls after the switch.
    /// </summary>
    private void NavBar_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // SelectionChanged can fire while the XAML is still loading, before the named panels are
        // connected. Returning while Controller is null avoids null references on them.
        if (Controller == null)
        {
            return;
        }
        switch (NavBar.SelectedIndex)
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
        // These calls run after every handled selection change, including ones that pick the same
        // tab again.
        VibrationFeedBackStyleVersionCheck();
        UpdateGloveUiEnabled(NavBar.SelectedIndex);
        // Index 3 is the VR settings tab: refresh its displayed values.
        if (NavBar.SelectedIndex == 3)
        {
            ReloadVRSettingDisplay();
        }
        // When _suppressOverlayNotify is set, the tab still changes but the overlay is not told to
        // go back to its main view.
        if (!_suppressOverlayNotify)
        {
            NotifyOverlayBackToMain();
        }
    }

    /// <summary>
    /// Returns at once, without touching the device, while the glove UI is disabled or the window
    /// is not in page. Otherwise it reads both hands on every call.
    /// </summary>
    private void StartGloveDataGet(object? state)
    {
        if (!_gloveUiEnabled || !InPage) return;

        var left = _CalibrationManager.GetGloveInputData(HandType.Left);
        var right = _CalibrationManager.GetGloveInputData(HandType.Right);

        // A new snapshot object is built each call instead of mutating the old one. The UI pass
        // reads the reference once, so all of a hand's fields come from the same poll.
        _latestLeft = new GloveSnapshot
        {
            JoyX = left.joyX, JoyY = left.joyY,
            JoyButton = left.joyButton, TrgButton = left.trgButton,
            AButton = left.aButton, BButton = left.bButton,
            GrabTouch = left.grabTouch, TrackpadTouch = left.trackpad_touch, Menu = left.menu
        };
        _latestRight = new GloveSnapshot
        {
            JoyX = right.joyX, JoyY = right.joyY,
            JoyButton = right.joyButton, TrgButton = right.trgButton,
            AButton = right.aButton, BButton = right.bButton,
            GrabTouch = right.grabTouch, TrackpadTouch = right.trackpad_touch, Menu = right.menu
        };

        // Thumb Quick Disable flags, read every tick.
        _latestThumbLeft = _CalibrationManager.GetThumbQuickEnabled(HandType.Left);
        _latestThumbRight = _CalibrationManager.GetThumbQuickEnabled(HandType.Right);

        // Throttle the slower calibration and version reads.
        var nowTick = Environment.TickCount;
        // The subtraction is done in unchecked int arithmetic, so the interval test still works
        // after Environment.TickCount wraps from positive to negative.
        if (nowTick - _lastSlowUiTick >= SlowUiIntervalMs)
        {
            _lastSlowUiTick = nowTick;
            _latestLeftCalib = _CalibrationManager.GetCalibrationData1(HandType.Left);
            _latestRightCalib = _CalibrationManager.GetCalibrationData1(HandType.Right);
            // The device reports the version as a bool: true is shown as "2.0" and false as "1.0".
            _latestControllerVersionLeft = _CalibrationManager.GetControllerVersion(HandType.Left) ? "2.0" : "1.0";
            _latestControllerVersionRight = _CalibrationManager.GetControllerVersion(HandType.Right) ? "2.0" : "1.0";
            // This flag is written after the slow fields are assigned, so the UI pass that reads
            // it as 1 also takes those values. It is cleared only by the UI pass that takes it.
            Volatile.Write(ref _slowUiPending, 1);
        }

        // Exchange sets the flag and returns its old value. If a pass is already queued and has
        // not finished, this call queues nothing more. That pass reads the latest fields when it
        // runs, so no readings are lost and the dispatcher queue never holds more than one glove
        // update.
        if (Interlocked.Exchange(ref _uiUpdateScheduled, 1) == 1) return;

        // The lambda runs on the window's UI thread at Render priority, after this method has
        // returned.
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
        {
            // If the glove UI was disabled after the pass was queued, the update is dropped but
            // the scheduled flag is still cleared so a later poll can queue again. _slowUiPending
            // is left as it was, so pending slow data carries over to the next pass.
            if (!_gloveUiEnabled) { Volatile.Write(ref _uiUpdateScheduled, 0); return; }
            // Each snapshot reference is copied once into a local, so the pass uses one consistent
            // object per hand even if the timer replaces the fields meanwhile.
            var l = _latestLeft; var r = _latestRight;
            // The empty calibration arrays and the null version strings stand for "no slow data this
            // pass". ApplyGloveDataGet receives them whenever _slowUiPending is 0. The flag is read
            // and cleared in one step, so all four values come from the same pass and a flag the
            // timer sets after this point is kept for the next pass.
            bool slowPending = Interlocked.Exchange(ref _slowUiPending, 0) == 1;
            float[] calibL = slowPending
                ? _latestLeftCalib
                : Array.Empty<float>(); // placeholder; only consulted when pending==1
            float[] calibR = slowPending
                ? _latestRightCalib
                : Array.Empty<float>();
            string? controllerVersionLeft = slowPending ? _latestControllerVersionLeft : null;
            string? controllerVersionRight = slowPending ? _latestControllerVersionRight : null;

            // The finally block clears the scheduled flag even if ApplyGloveDataGet throws. Without
            // it, one exception would block every later update.
            try { ApplyGloveDataGet(l, r, calibL, calibR, controllerVersionLeft, controllerVersionRight); }
            finally
            {
                Volatile.Write(ref _uiUpdateScheduled, 0);
            }
        }));
    }

    /// <summary>
    /// Invoke is synchronous, so the calling thread blocks until the UI thread has run the check.
    /// The check is skipped while _isInitializing is set.
    /// </summary>
    private void StartVibrationFeedbackVersionCheck(object? state)
    {
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            if (_isInitializing) return;
            VibrationFeedBackStyleVersionCheck();
        }));
    }

    /// <summary>
    /// Clicks that start inside a text box are left alone, so the box keeps focus and caret. Any
    /// other click clears keyboard focus, which takes focus away from an edited text box, and a
    /// left click starts a window drag.
    /// </summary>
    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (IsClickFromTextBox(e.OriginalSource as DependencyObject))
            return;
        Keyboard.ClearFocus();
        if (e.ChangedButton == MouseButton.Left)
        {
            // DragMove throws InvalidOperationException when the left button is no longer down.
            // The state check avoids most cases, and the empty catch covers a release between the
            // check and the call.
            try
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// True when the click starts in a text box or in any element inside one.
    /// </summary>
    private static bool IsClickFromTextBox(DependencyObject? source)
    {
        // Walks up from the clicked element, including the element itself. Visual elements use the
        // visual parent; non-visual content such as text runs uses the logical parent, because
        // VisualTreeHelper.GetParent rejects them. A null source returns false.
        while (source != null && source is not TextBox)
            source = source is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
        return source != null;
    }

    /// <summary>
    /// Hides instead of closing, so the window instance stays usable. Clearing InPage also makes
    /// StartGloveDataGet return without reading the device.
    /// </summary>
    private void Exit_Btn(object sender, MouseButtonEventArgs e)
    {
        InPage = false;
        SetGloveUiEnabled(false);
        Hide();
    }

    private void Minimize_Btn(object sender, MouseButtonEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Does nothing when the calibration count is 0. Otherwise it shows the center-point marker and
    /// asks both hands to calibrate. The calls are skipped if _DeviceManager is not a
    /// DeviceManager.
    /// </summary>
    private void ButtonCalibration(object sender, RoutedEventArgs e)
    {
        if (_CalibrationManager.GetCalibrationCount() == 0)
            return;
        this.Calib_CenterPoint.Visibility = Visibility.Visible;
        ((object)_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Left, 4);
        ((object)_DeviceManager as DeviceManager)?.ControllerCalibration(HandType.Right, 4);
    }

    /// <summary>
    /// Marking Space handled in the preview stage keeps it from reaching the button's own key
    /// handling, so Space does not press the focused calibration button.
    /// </summary>
    private void ButtonCalibration_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
            e.Handled = true;
    }

    /// <summary>
    /// Refreshes the appSettings section first, so values saved to disk since the last read are
    /// picked up. A missing or unparsable Controller_Module value leaves the module checkbox
    /// unchecked.
    /// </summary>
    private void InitSettingValues()
    {
        // Reload the settings section from disk before reading values.
        AppConfigStore.RefreshSection("appSettings");
        bool.TryParse(AppConfigStore.AppSettings["Controller_Module"], out var enableModule);
        CheckBox_Module.IsChecked = enableModule;
        var tP1 = 50.0f;
        var tP2 = 20.0f;
        var trg1 = 50.0f;
        var trg2 = 50.0f;
        var grp1 = 50.0f;
        var grp2 = 100.0f;
        var deadZone = 0.15f;
        // Each range's low and high ends come from differently named getters. The trackpad uses
        // Value/ValueMax, the trigger uses ValueMin/Value, and the grip uses Value/ValueMax.
        // OnLeftMarkChanged writes the low ends back with SetTrackpadValue, SetTriggerValueMin and
        // SetGrabValue.
        tP1 = _CalibrationManager.GetTrackpadValue(HandType.Left);
        tP2 = _CalibrationManager.GetTrackpadValueMax(HandType.Left);
        trg1 = _CalibrationManager.GetTriggerValueMin(HandType.Left);
        trg2 = _CalibrationManager.GetTriggerValue(HandType.Left);
        grp1 = _CalibrationManager.GetGrabValue(HandType.Left);
        grp2 = _CalibrationManager.GetGrabValueMax(HandType.Left);
        deadZone = _CalibrationManager.GetDeadZone(HandType.Left);
        // The float-to-int cast truncates toward zero, so 49.7 shows as 49. For marks 10 and 90
        // the label reads "10%-90%". A negative value still appears in the label text, while its
        // slider mark is clamped to 0.
        var lowMark = (int)tP1;
        var highMark = (int)tP2;
        TriggerRate_LTP.Text = lowMark.ToString() + "%-" + highMark + "%";
        SliderArrange_LTP.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        SliderArrange_LTP.RightMarkValue = highMark > 0 ? highMark : 0;

        SliderArrange_LTP.LeftMarkValue = lowMark > 0 ? lowMark : 0;

        lowMark = (int)trg1;
        highMark = (int)trg2;
        TriggerRate_LTrg.Text = lowMark.ToString() + "%-" + highMark + "%";
        SliderArrange_LTrg.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        SliderArrange_LTrg.RightMarkValue = highMark > 0 ? highMark : 0;
        SliderArrange_LTrg.LeftMarkValue = lowMark > 0 ? lowMark : 0;

        lowMark = (int)grp1;
        highMark = (int)grp2;
        TriggerRate_LGrp.Text = lowMark.ToString() + "%-" + highMark + "%";
        SliderArrange_LGrp.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        SliderArrange_LGrp.RightMarkValue = highMark > 0 ? highMark : 0;
        SliderArrange_LGrp.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        // The dead zone is stored as a fraction. 0.15 rounds to 0.15 and shows as "15%", and the
        // slider gets 0.15 * 20 = 3, so one slider step is 5 percent.
        DeadZone_L.Text = Convert.ToInt32(Math.Round(deadZone, 2) * 100.0).ToString() + "%";
        // Setting the slider value raises its ValueChanged event when the value differs.
        // TriggerRateSlider_LTP_ValueChanged then rewrites the label as Value * 5 and stores Value
        // / 20 back as the dead zone.
        DeadZoneSlider_L.Value = deadZone * 20f;
        tP1 = 50.0f;
        tP2 = 20.0f;
        trg1 = 50.0f;
        trg2 = 50.0f;
        grp1 = 50.0f;
        grp2 = 100.0f;
        deadZone = 0.15f;
        // The right hand repeats the left-hand mapping with the right-hand getters and controls.
        tP1 = _CalibrationManager.GetTrackpadValue(HandType.Right);
        tP2 = _CalibrationManager.GetTrackpadValueMax(HandType.Right);
        trg1 = _CalibrationManager.GetTriggerValueMin(HandType.Right);
        trg2 = _CalibrationManager.GetTriggerValue(HandType.Right);
        grp1 = _CalibrationManager.GetGrabValue(HandType.Right);
        grp2 = _CalibrationManager.GetGrabValueMax(HandType.Right);
        deadZone = _CalibrationManager.GetDeadZone(HandType.Right);
        lowMark = (int)tP1;
        highMark = (int)tP2;
        TriggerRate_RTP.Text = lowMark.ToString() + "%-" + highMark + "%";
        SliderArrange_RTP.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        SliderArrange_RTP.RightMarkValue = highMark > 0 ? highMark : 0;
        SliderArrange_RTP.LeftMarkValue = lowMark > 0 ? lowMark : 0;

        lowMark = (int)trg1;
        highMark = (int)trg2;
        TriggerRate_RTrg.Text = lowMark.ToString() + "%-" + highMark + "%";
        SliderArrange_RTrg.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        SliderArrange_RTrg.RightMarkValue = highMark > 0 ? highMark : 0;
        SliderArrange_RTrg.LeftMarkValue = lowMark > 0 ? lowMark : 0;

        lowMark = (int)grp1;
        highMark = (int)grp2;
        TriggerRate_RGrp.Text = lowMark.ToString() + "%-" + highMark + "%";
        SliderArrange_RGrp.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        SliderArrange_RGrp.RightMarkValue = highMark > 0 ? highMark : 0;
        SliderArrange_RGrp.LeftMarkValue = lowMark > 0 ? lowMark : 0;
        DeadZone_R.Text = Convert.ToInt32(Math.Round(deadZone, 2) * 100.0).ToString() + "%";
        DeadZoneSlider_R.Value = deadZone * 20f;
        // These checkboxes show whether the trackpad, thumb, trigger and grip inputs are on for
        // each hand.
        CheckBox_LTP.IsChecked = new bool?(_CalibrationManager.GetTrackpadOn(HandType.Left));
        CheckBox_LTb.IsChecked = new bool?(_CalibrationManager.GetThumOn(HandType.Left));
        CheckBox_LTrg.IsChecked = new bool?(_CalibrationManager.GetTriggerOn(HandType.Left));
        CheckBox_LGrp.IsChecked = new bool?(_CalibrationManager.GetGrabOn(HandType.Left));
        CheckBox_RTP.IsChecked = new bool?(_CalibrationManager.GetTrackpadOn(HandType.Right));
        CheckBox_RTb.IsChecked = new bool?(_CalibrationManager.GetThumOn(HandType.Right));
        CheckBox_RTrg.IsChecked = new bool?(_CalibrationManager.GetTriggerOn(HandType.Right));
        CheckBox_RGrp.IsChecked = new bool?(_CalibrationManager.GetGrabOn(HandType.Right));

        // Thumb Quick Disable checkboxes — mirror the persisted state into the UI and
        // cache the values.
        _lastThumbQuickUiLeft = _CalibrationManager.GetThumbQuickEnabled(HandType.Left);
        _lastThumbQuickUiRight = _CalibrationManager.GetThumbQuickEnabled(HandType.Right);
        ApplyThumbQuickDisableUi(_lastThumbQuickUiLeft, _lastThumbQuickUiRight);
        var leftVibrationEnabled = false;
        // A missing or unparsable setting leaves leftVibrationEnabled false, so vibration is
        // disabled for that hand. The same flag is pushed to the device, not just shown.
        bool.TryParse(AppConfigStore.AppSettings["L_Vibartion_Enable"], out leftVibrationEnabled);
        CheckBox_LeftVibration.IsChecked = leftVibrationEnabled;
        ((DeviceManager)_DeviceManager).SetVibrationEnable(HandType.Left, leftVibrationEnabled);
        // As for the left hand, a missing or unparsable value turns right-hand vibration off on
        // the device as well as in the checkbox.
        var rightVibrationEnabled = false;
        bool.TryParse(AppConfigStore.AppSettings["R_Vibartion_Enable"], out rightVibrationEnabled);
        CheckBox_RightVibration.IsChecked = rightVibrationEnabled;
        ((DeviceManager)_DeviceManager).SetVibrationEnable(HandType.Right, rightVibrationEnabled);
    }

    /// <summary>
    /// One handler is shared by both dead-zone sliders and picks the hand by the sender's name. Any
    /// other slider returns with no effect. For a value of 3 the label shows "15%" and the stored
    /// dead zone is 0.15.
    /// </summary>
    private void TriggerRateSlider_LTP_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        var name = (sender as Slider).Name;
        if (!(name == "DeadZoneSlider_L"))
        {
            if (name != "DeadZoneSlider_R")
                return;
        }
        else
        {
            // The label can still be null when the slider first raises ValueChanged during XAML
            // loading, so the handler returns without storing anything.
            if (DeadZone_L == null)
                return;
            DeadZone_L.Text = (DeadZoneSlider_L.Value * 5.0).ToString() + "%";
            // The null-conditional call means the label still updates when no calibration manager
            // is set; only the stored value is skipped.
            _CalibrationManager?.SetDeadZone(HandType.Left, (float)(DeadZoneSlider_L.Value / 20.0));
            return;
        }

        if (DeadZone_R == null)
            return;
        DeadZone_R.Text = (DeadZoneSlider_R.Value * 5.0).ToString() + "%";
        _CalibrationManager?.SetDeadZone(HandType.Right, (float)(DeadZoneSlider_R.Value / 20.0));
    }

    /// <summary>
    /// On a slider's low level, resets both button images for that input to the default picture. If
    /// the second image is null nothing changes; if only the first is null, just the second is
    /// updated. Senders with other names are ignored.
    /// </summary>
    private void OnProgressLow(object sender, double d)
    {
        if (sender is RangeMarkSlider rangeMarkSlider)
        {
            switch (rangeMarkSlider.Name)
            {
                case "SliderArrange_LTP":
                    if (LTrackPadImg2 == null)
                        break;
                    LTrackPadImg2.Source = BtnDefaultImg;
                    if (LTrackPadImg == null)
                        break;
                    LTrackPadImg.Source = BtnDefaultImg;
                    return;
                case "SliderArrange_LTrg":
                    if (LTriggerImg2 == null)
                        break;
                    LTriggerImg2.Source = BtnDefaultImg;
                    if (LTriggerImg == null)
                        break;
                    LTriggerImg.Source = BtnDefaultImg;
                    return;
                case "SliderArrange_LGrp":
                    if (LGripImg2 == null)
                        break;
                    LGripImg2.Source = BtnDefaultImg;
                    if (LGripImg == null)
                        break;
                    LGripImg.Source = BtnDefaultImg;
                    return;
                case "SliderArrange_RTP":
                    if (RTrackPadImg2 == null)
                        break;
                    RTrackPadImg2.Source = BtnDefaultImg;
                    if (RTrackPadImg == null)
                        break;
                    RTrackPadImg.Source = BtnDefaultImg;
                    return;
                case "SliderArrange_RTrg":
                    if (RTriggerImg2 == null)
                        break;
                    RTriggerImg2.Source = BtnDefaultImg;
                    if (RTriggerImg == null)
                        break;
                    RTriggerImg.Source = BtnDefaultImg;
                    return;
                case "SliderArrange_RGrp":
                    if (RGripImg2 == null)
                        break;
                    RGripImg2.Source = BtnDefaultImg;
                    if (RGripImg == null)
                        break;
                    RGripImg.Source = BtnDefaultImg;
                    break;
            }
        }
    }

    /// <summary>
    /// On the middle level, shows the pressed picture, but only while that input is switched on for
    /// its hand. When it is off the images keep their current picture, such as the default set at
    /// the low level.
    /// </summary>
    private void OnProgressMid(object sender, double d)
    {
        if (sender is RangeMarkSlider rangeMarkSlider)
        {
            switch (rangeMarkSlider.Name)
            {
                case "SliderArrange_LTP":
                    if (LTrackPadImg2 == null || !_CalibrationManager.GetTrackpadOn(HandType.Left))
                        break;
                    LTrackPadImg2.Source = BtnPressImg;
                    if (LTrackPadImg == null)
                        break;
                    LTrackPadImg.Source = BtnPressImg;
                    return;
                case "SliderArrange_LTrg":
                    if (LTriggerImg2 == null || !_CalibrationManager.GetTriggerOn(HandType.Left))
                        break;
                    LTriggerImg2.Source = BtnPressImg;
                    if (LTriggerImg == null)
                        break;
                    LTriggerImg.Source = BtnPressImg;
                    return;
                case "SliderArrange_LGrp":
                    if (LGripImg2 == null || !_CalibrationManager.GetGrabOn(HandType.Left))
                        break;
                    LGripImg2.Source = BtnPressImg;
                    if (LGripImg == null)
                        break;
                    LGripImg.Source = BtnPressImg;
                    return;
                case "SliderArrange_RTP":
                    if (RTrackPadImg2 == null || !_CalibrationManager.GetTrackpadOn(HandType.Right))
                        break;
                    RTrackPadImg2.Source = BtnPressImg;
                    if (RTrackPadImg == null)
                        break;
                    RTrackPadImg.Source = BtnPressImg;
                    return;
                case "SliderArrange_RTrg":
                    if (RTriggerImg2 == null || !_CalibrationManager.GetTriggerOn(HandType.Right))
                        break;
                    RTriggerImg2.Source = BtnPressImg;
                    if (RTriggerImg == null)
                        break;
                    RTriggerImg.Source = BtnPressImg;
                    return;
                case "SliderArrange_RGrp":
                    if (RGripImg2 == null || !_CalibrationManager.GetGrabOn(HandType.Right))
                        break;
                    RGripImg2.Source = BtnPressImg;
                    if (RGripImg == null)
                        break;
                    RGripImg.Source = BtnPressImg;
                    break;
            }
        }
    }

    /// <summary>
    /// On the high level, shows the active picture under the same rules as the middle level. This
    /// includes skipping inputs that are switched off and handling null images the same way.
    /// </summary>
    private void OnProgressHigh(object sender, double d)
    {
        if (sender is RangeMarkSlider rangeMarkSlider)
        {
            switch (rangeMarkSlider.Name)
            {
                case "SliderArrange_LTP":
                    if (LTrackPadImg2 == null || !_CalibrationManager.GetTrackpadOn(HandType.Left))
                        break;
                    LTrackPadImg2.Source = BtnActiveImg;
                    if (LTrackPadImg == null)
                        break;
                    LTrackPadImg.Source = BtnActiveImg;
                    return;
                case "SliderArrange_LTrg":
                    if (LTriggerImg2 == null || !_CalibrationManager.GetTriggerOn(HandType.Left))
                        break;
                    LTriggerImg2.Source = BtnActiveImg;
                    if (LTriggerImg == null)
                        break;
                    LTriggerImg.Source = BtnActiveImg;
                    return;
                case "SliderArrange_LGrp":
                    if (LGripImg2 == null || !_CalibrationManager.GetGrabOn(HandType.Left))
                        break;
                    LGripImg2.Source = BtnActiveImg;
                    if (LGripImg == null)
                        break;
                    LGripImg.Source = BtnActiveImg;
                    return;
                case "SliderArrange_RTP":
                    if (RTrackPadImg2 == null || !_CalibrationManager.GetTrackpadOn(HandType.Right))
                        break;
                    RTrackPadImg2.Source = BtnActiveImg;
                    if (RTrackPadImg == null)
                        break;
                    RTrackPadImg.Source = BtnActiveImg;
                    return;
                case "SliderArrange_RTrg":
                    if (RTriggerImg2 == null || !_CalibrationManager.GetTriggerOn(HandType.Right))
                        break;
                    RTriggerImg2.Source = BtnActiveImg;
                    if (RTriggerImg == null)
                        break;
                    RTriggerImg.Source = BtnActiveImg;
                    return;
                case "SliderArrange_RGrp":
                    if (RGripImg2 == null || !_CalibrationManager.GetGrabOn(HandType.Right))
                        break;
                    RGripImg2.Source = BtnActiveImg;
                    if (RGripImg == null)
                        break;
                    RGripImg.Source = BtnActiveImg;
                    break;
            }
        }
    }

    /// <summary>
    /// Stores only the left mark, as the lower threshold for that hand and input, and rebuilds the
    /// label from both marks. Marks 10 and 90 give "10%-90%". Marks are printed as doubles here, so
    /// a fractional mark shows its decimals, unlike the truncated values from InitSettingValues.
    /// </summary>
    private void OnLeftMarkChanged(object sender, double d)
    {
        if (sender is RangeMarkSlider rangeMarkSlider)
        {
            switch (rangeMarkSlider.Name)
            {
                case "SliderArrange_LTP":
                    // The null-conditional call still updates the label when the calibration
                    // manager is not yet set.
                    _CalibrationManager?.SetTrackpadValue(HandType.Left, (float)rangeMarkSlider.LeftMarkValue);
                    TriggerRate_LTP.Text = rangeMarkSlider.LeftMarkValue.ToString() + "%-" +
                                           rangeMarkSlider.RightMarkValue.ToString() + "%";
                    break;
                case "SliderArrange_LTrg":
                    _CalibrationManager?.SetTriggerValueMin(HandType.Left, (float)rangeMarkSlider.LeftMarkValue);
                    TriggerRate_LTrg.Text = rangeMarkSlider.LeftMarkValue.ToString() + "%-" +
                                            rangeMarkSlider.RightMarkValue.ToString() + "%";
                    break;
                case "SliderArrange_LGrp":
                    _CalibrationManager?.SetGrabValue(HandType.Left, (float)rangeMarkSlider.LeftMarkValue);
                    TriggerRate_LGrp.Text = rangeMarkSlider.LeftMarkValue.ToString() + "%-" +
                                            rangeMarkSlider.RightMarkValue.ToString() + "%";
                    break;
                case "SliderArrange_RTP":
                    _CalibrationManager?.SetTrackpadValue(HandType.Right, (float)rangeMarkSlider.LeftMarkValue);
                    TriggerRate_RTP.Text = rangeMarkSlider.LeftMarkValue.ToString() + "%-" +
                                           rangeMarkSlider.RightMarkValue.ToString() + "%";
                    break;
                case "SliderArrange_RTrg":
                    _CalibrationManager?.SetTriggerValueMin(HandType.Right, (float)rangeMarkSlider.LeftMarkValue);
                    TriggerRate_RTrg.Text = rangeMarkSlider.LeftMarkValue.ToString() + "%-" +
                                            rangeMarkSlider.RightMarkValue.ToString() + "%";
                    break;
                case "SliderArrange_RGrp":
                    _CalibrationManager?.SetGrabValue(HandType.Right, (float)rangeMarkSlider.LeftMarkValue);
                    TriggerRate_RGrp.Text = rangeMarkSlider.LeftMarkValue.ToString() + "%-" +
                                            rangeMarkSlider.RightMarkValue.ToString() + "%";
                    break;
            }
        }
    }
}
