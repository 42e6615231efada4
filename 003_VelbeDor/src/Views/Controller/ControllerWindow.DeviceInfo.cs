/*
 * Refreshes the controller window's connection panels from two sources on each call: the receiver
 * list held by the device manager, and gloves attached over serial ports. Index 0 of that list
 * drives the left receiver slot (1) and the left glove slot (2), and index 1 drives the right
 * receiver slot (3) and the right glove slot (4). A wired glove found on a serial port takes over
 * slot 2 or 4, and from the next pass on it keeps the wireless path from writing there. The work
 * runs as one async body on the dispatcher, and only the serial probing is pushed to a worker
 * thread. A shared in-progress flag is set on entry and cleared in finally, so passes never
 * overlap, and each update button is enabled here only when a parsed version compares below its
 * target.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TouchSocket.Core;
using VelbeDor.Models;
using VelbeDor.Services;
using static VelbeDor.Views.Setting.FirmwareUpdateWindow;
using Forms = System.Windows.Forms;
using VelbeDor.libs;
using VelbeDor.Views;
using VelbeDor.Views.Controller;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = System.Windows.MessageBoxImage;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Size = System.Windows.Size;
using Newtonsoft.Json;

namespace VelbeDor.Views.Controller
{
public partial class ControllerWindow : Window
{
        /// <summary>
        /// The object? parameter fits the System.Threading.TimerCallback shape, but state is never
        /// read. The method returns as soon as the refresh is queued on the dispatcher, and all
        /// control writes happen later on the UI thread.
        /// </summary>
        private void OnUpdateDeviceInfo(object? state)
        {
            // Skips the pass while a firmware update is running or while an earlier pass still
            // holds the flag. CompareExchange changes the flag from 0 to 1 and returns the old
            // value, so only a caller that saw 0 goes on. If two ticks arrive together, one sees 0
            // and the other sees 1 and returns here. Because || short-circuits, a running update
            // returns before the flag is touched, so that path leaves nothing to reset.
            if (isFirmwareUpdating || Interlocked.CompareExchange(ref _deviceInfoRefreshInProgress, 1, 0) != 0)
            {
                return;
            }
            // The delegate returns a Task at its first await, and the dispatcher does not wait for
            // that Task. The flag therefore stays at 1 across the whole async body, including the
            // worker-thread probe, until finally clears it. Background priority lets input and
            // rendering go first. Each await resumes on the UI thread through the dispatcher's
            // synchronization context, so the later control writes need no marshalling.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Func<Task>(async () =>
            {
                // Everything runs inside this try, so an exception from the version check, a
                // serial timeout or a parse ends the pass, is logged and still releases the flag.
                // Controls already written before the throw keep their new values.
                try
                {
                // 检查版本
                await CheckVersionsAsync();
                // The check fetches one receiver target, which the 1-to-2 receiver takes too.
                targetVersion_Receiver_1to2 = targetVersion_Receiver;
                // The device list is read again on every pass, after the version check has
                // finished, and stored in the field before the panel-visibility helper runs.
                _deviceModels = _DeviceManager.GetDevices();
                // Called after the list is replaced, so it works from this pass's devices rather
                // than the previous pass's.
                UpdateReceiverPanelVisibility();
                // Only indices 0 and 1 are handled, and any further entries are ignored. If the
                // list holds a single entry, the right-side controls keep whatever the previous
                // pass left in them.
                for (int i = 0; i < _deviceModels.Count; i++)
                {
                    // A null entry means that side has no receiver. Its receiver controls get
                    // placeholder text ending in '-', grey #6F6F6F status text, the disconnected
                    // icon and hidden signal indicators, and its update and pair buttons are
                    // disabled.
                    if (_deviceModels[i] == null)
                    {
                        if (i == 0)
                        {
                            Btn_Update_1.IsEnabled = false;
                            Btn_Match_1.IsEnabled = false;
                            Text_Name_1.Text = $"{FindResource("FirmwareUpdate_Name")}-";
                            Text_SN_1.Text = $"{FindResource("FirmwareUpdate_PairingNumber")}-";
                            Text_Channel_1.Text = $"{FindResource("FirmwareUpdate_Channel")}-";
                            ChannelSelection_Left.Visibility = Visibility.Hidden;
                            Text_FirmwareVersion_1.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                            Text_Status_1.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                            Text_Status_1.Foreground = (new BrushConverter().ConvertFromString("#6F6F6F") as Brush)!;
                            Image_Status_1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png", UriKind.Absolute));
                            Text_dBm_Value_1.Visibility = Visibility.Hidden;
                            Text_dBm_1.Visibility = Visibility.Hidden;
                            Image_LeftdBm.Visibility = Visibility.Hidden;
                            // Slot 2 is cleared only when no wired glove owns it. With a wired
                            // left glove, slot 2 keeps the values the wired scan wrote.
                            if (!hasWiredLeftGlove)
                            {
                                Btn_Update_2.IsEnabled = false;
                                Text_Name_2.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
                                Text_SN_2.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
                                Text_FirmwareVersion_2.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                                Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                Text_Status_2.Foreground = (new BrushConverter().ConvertFromString("#6F6F6F") as Brush)!;
                                Text_Wire_2.Visibility = Visibility.Hidden;
                                Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png", UriKind.Absolute));
                            }
                        }

                        // The same reset for the right receiver in slot 3, with slot 4 cleared
                        // unless a wired right glove owns it.
                        if (i == 1)
                        {
                            Btn_Update_3.IsEnabled = false;
                            Btn_Match_3.IsEnabled = false;
                            Text_Name_3.Text = $"{FindResource("FirmwareUpdate_Name")}-";
                            Text_SN_3.Text = $"{FindResource("FirmwareUpdate_PairingNumber")}-";
                            Text_Channel_3.Text = $"{FindResource("FirmwareUpdate_Channel")}-";
                            ChannelSelection_Right.Visibility = Visibility.Hidden;
                            Text_FirmwareVersion_3.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                            Text_Status_3.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                            Text_Status_3.Foreground = (new BrushConverter().ConvertFromString("#6F6F6F") as Brush)!;
                            Image_Status_3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png", UriKind.Absolute));
                            Text_dBm_Value_3.Visibility = Visibility.Hidden;
                            Text_dBm_3.Visibility = Visibility.Hidden;
                            Image_RightdBm.Visibility = Visibility.Hidden;
                            if (!hasWiredRightGlove)
                            {
                                Btn_Update_4.IsEnabled = false;
                                Text_Name_4.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
                                Text_SN_4.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
                                Text_FirmwareVersion_4.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                                Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                Text_Status_4.Foreground = (new BrushConverter().ConvertFromString("#6F6F6F") as Brush)!;
                                Text_Wire_4.Visibility = Visibility.Hidden;
                                Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png", UriKind.Absolute));
                            }
                        }
                    }
                    // A present receiver fills its slot in green #24CD81 with the connected icon.
                    // The code then decides whether a wireless glove is reported through that
                    // receiver.
                    if (_deviceModels[i] != null)
                    {
                        if (i == 0)
                        {
                            ChannelSelection_Left.Visibility = Visibility.Visible;
                            Text_Name_1.Text = $"{FindResource("FirmwareUpdate_Name")}{_deviceModels[i].DeviceName}";
                            Text_SN_1.Text = $"{FindResource("FirmwareUpdate_PairingNumber")}{_deviceModels[i].SerialNum}";
                            Text_Channel_1.Text = $"{FindResource("FirmwareUpdate_Channel")}";
                            // The device channel counts from 1 and the selector index counts from
                            // 0, so channel 3 selects index 2.
                            SetLeftChannelIndexWithoutTriggeringEvent(_deviceModels[i].Channel - 1);
                            Text_FirmwareVersion_1.Text = FormatFirmwareVersionText(_deviceModels[i].FirmwareVersion);
                            Text_Status_1.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                            Text_Status_1.Foreground = (new BrushConverter().ConvertFromString("#24CD81") as Brush)!;
                            Image_Status_1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png", UriKind.Absolute));
                            // The stored RSSI gets a leading minus, so a value of 52 shows as
                            // -52dBm. The colour checks below use the same positive number.
                            Text_dBm_Value_1.Text = $"-{_deviceModels[i].RssiValue}dBm";
                            // A wireless glove counts as present only when the connect status,
                            // read as an int, is zero or more and the glove version string is not
                            // exactly 99.99.99. If either test fails, control goes to the else
                            // branch, which blanks slot 2.
                            if ((int)_deviceModels[i].HandConnectStatus >= 0 && _deviceModels[i].FirmwareVersionGlove != "99.99.99")
                            {
                                // If a wired left glove was detected on the previous pass, this
                                // branch changes nothing. Slot 2, its update button and the left
                                // signal indicators then stay as they were.
                                if (!hasWiredLeftGlove)  // 无线设备有VR数据 && 没多接有线的手柄
                                {
                                    
                                    // The serial is normalized once and used for both the display
                                    // id and the serial text, so the two rows agree.
                                    string normalizedSerialNum = NormalizeGloveSerialNum(_deviceModels[i].SerialNum);
                                    string displayId = BuildGloveDisplayId(normalizedSerialNum);
                                    Text_dBm_Value_1.Visibility = Visibility.Visible;
                                    Text_dBm_1.Visibility = Visibility.Visible;
                                    Image_LeftdBm.Visibility = Visibility.Visible;

                                    Text_Name_2.Text = $"{FindResource("FirmwareUpdate_VRName")}{displayId}";
                                    Text_SN_2.Text = $"{FindResource("FirmwareUpdate_SerialNum")}{normalizedSerialNum}";
                                    Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                    Text_Status_2.Foreground = (new BrushConverter().ConvertFromString("#24CD81") as Brush)!;
                                    Text_Wire_2.Visibility = Visibility.Hidden;
                                    Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png", UriKind.Absolute));
                                    Text_FirmwareVersion_2.Text = FormatFirmwareVersionText(_deviceModels[i].FirmwareVersionGlove);
                                    // Both results are zeroed first because they are fields. A
                                    // joystick that is absent or not compared then counts as up to
                                    // date, since 0 passes the >= 0 test, instead of reusing a
                                    // value from an earlier pass.
                                    comparisonResult_Left = 0;
                                    comparisonResult_Joystick_L = 0;
                                    bool comparisonEnabled_L;
                                    var glove_v = Utility.NormalizeFirmwareVersion(_deviceModels[i].FirmwareVersionGlove);
                                    // Comparison is enabled only if the glove version normalizes
                                    // to non-null and a left target exists. Otherwise the update
                                    // button stays disabled whatever the joystick reports.
                                    comparisonEnabled_L = glove_v != null && targetVersion_Left != null;
                                    if (comparisonEnabled_L)
                                    {
                                        comparisonResult_Left = glove_v!.CompareTo(targetVersion_Left!);
                                    }
                                    string jFwLeft = _deviceModels[i].FirmwareVersionJoystick;
                                    // The joystick joins the decision only when it is connected
                                    // and reports a non-empty version. If that version normalizes
                                    // to null, or no joystick target exists, comparison is turned
                                    // off, and the button is disabled even when the glove itself
                                    // is behind.
                                    if (_deviceModels[i].IsJoystickConnected && !jFwLeft.IsNullOrEmpty())
                                    {
                                        var joystick_l_v = Utility.NormalizeFirmwareVersion(jFwLeft);
                                        comparisonEnabled_L = comparisonEnabled_L && (joystick_l_v != null && targetVersion_Joystick != null);
                                        if (joystick_l_v != null && targetVersion_Joystick != null)
                                        {
                                            comparisonResult_Joystick_L = joystick_l_v!.CompareTo(targetVersion_Joystick!);
                                        }
                                    }
                                    if (comparisonEnabled_L)
                                    {
                                        // The button stays disabled when both parts are at or
                                        // above target. For example, glove result -1 and joystick
                                        // result 0 fail the AND, so the button is enabled and
                                        // shown, while results 0 and 1 keep it disabled. This
                                        // method only ever makes the button visible and never
                                        // hides it.
                                        if (comparisonResult_Left >= 0 && comparisonResult_Joystick_L >= 0)
                                        {
                                            Btn_Update_2.IsEnabled = false;
                                        }
                                        else
                                        {
                                            Btn_Update_2.IsEnabled = true;
                                            Btn_Update_2.Visibility = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        Btn_Update_2.IsEnabled = false;
                                    }
                                }
                            }
                            else
                            {
                                // No wireless glove data. Without a wired left glove, slot 2 goes
                                // back to its disconnected placeholders and the left signal
                                // indicators are hidden, while the receiver itself stays shown as
                                // connected.
                                if (!hasWiredLeftGlove)  // 无线设备无VR数据 && 没多接有线的手柄
                                {
                                    Btn_Update_2.IsEnabled = false; 
                                    {
                                        Text_dBm_Value_1.Visibility = Visibility.Hidden;
                                        Text_dBm_1.Visibility = Visibility.Hidden;
                                        Image_LeftdBm.Visibility = Visibility.Hidden;
                                    }
                                    Text_Name_2.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
                                    Text_SN_2.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
                                    Text_FirmwareVersion_2.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                                    Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                    Text_Status_2.Foreground = (new BrushConverter().ConvertFromString("#6F6F6F") as Brush)!;
                                    Text_Wire_2.Visibility = Visibility.Hidden;
                                    Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png", UriKind.Absolute));
                                }
                            }
                            //判断信号good、差、bad            
                            if (_deviceModels[i].RssiValue < 45)
                            {
                                // Colour bands on the positive RSSI number: below 45 is green, 45
                                // to 59 is yellow, and 60 or more is red. So 44 shows green, 45
                                // yellow and 60 red. The icon is set even when the indicators are
                                // hidden.
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png", UriKind.Absolute));
                            }
                            else if (_deviceModels[i].RssiValue < 60)
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png", UriKind.Absolute));
                            }
                            else
                            {
                                Image_LeftdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png", UriKind.Absolute));
                            }
                                //检查设备中的固件版本与目标版本
                                var receiverVersion = Utility.NormalizeFirmwareVersion(_deviceModels[i].FirmwareVersion);
                                // The receiver follows the same rule as the glove. Its update
                                // button is disabled when the normalized version or the receiver
                                // target is null, or when the version compares at or above the
                                // target. It is enabled and shown only when the version compares
                                // lower.
                                if (receiverVersion != null && targetVersion_Receiver != null)
                                {
                                    if (receiverVersion.CompareTo(targetVersion_Receiver) >= 0)
                                    {
                                        Btn_Update_1.IsEnabled = false;
                                    }
                                    else
                                    {
                                        Btn_Update_1.Visibility = Visibility.Visible;
                                        Btn_Update_1.IsEnabled = true;
                                    }
                                }
                            else
                            {

                                Btn_Update_1.IsEnabled = false;
                            }
                            // Pairing is enabled whenever a left receiver is present, whatever the
                            // version result.
                            Btn_Match_1.IsEnabled = true;
                        }
                        // Mirrors the index 0 branch for the right receiver in slot 3 and the
                        // right glove in slot 4. It uses targetVersion_Right and
                        // hasWiredRightGlove, and shares the joystick target with the left side.
                        if (i == 1)
                        {
                            ChannelSelection_Right.Visibility = Visibility.Visible;
                            Text_Name_3.Text = $"{FindResource("FirmwareUpdate_Name")}{_deviceModels[i].DeviceName}";
                            Text_SN_3.Text = $"{FindResource("FirmwareUpdate_PairingNumber")}{_deviceModels[i].SerialNum}";
                            Text_Channel_3.Text = $"{FindResource("FirmwareUpdate_Channel")}";
                            // Same 1-based to 0-based shift as on the left, so channel 1 selects
                            // index 0.
                            SetRightChannelIndexWithoutTriggeringEvent(_deviceModels[i].Channel - 1);
                            Text_FirmwareVersion_3.Text = FormatFirmwareVersionText(_deviceModels[i].FirmwareVersion);
                            Btn_Match_3.IsEnabled = true;
                            Text_Status_3.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                            Text_Status_3.Foreground = (new BrushConverter().ConvertFromString("#24CD81") as Brush)!;
                            Image_Status_3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png", UriKind.Absolute));
                            Text_dBm_Value_3.Text = $"-{_deviceModels[i].RssiValue}dBm";
                            // Same presence test as on the left: a non-negative connect status and
                            // a glove version other than 99.99.99.
                            if ((int)_deviceModels[i].HandConnectStatus >= 0 && _deviceModels[i].FirmwareVersionGlove != "99.99.99")
                            {
                                // Skipped entirely while a wired right glove from the previous
                                // pass owns slot 4.
                                if (!hasWiredRightGlove)
                                {
                                    string normalizedSerialNum = NormalizeGloveSerialNum(_deviceModels[i].SerialNum);
                                    string displayId = BuildGloveDisplayId(normalizedSerialNum);
                                    Text_dBm_Value_3.Visibility = Visibility.Visible;
                                    Text_dBm_3.Visibility = Visibility.Visible;
                                    Image_RightdBm.Visibility = Visibility.Visible;

                                    Text_Name_4.Text = $"{FindResource("FirmwareUpdate_VRName")}{displayId}";
                                    Text_SN_4.Text = $"{FindResource("FirmwareUpdate_SerialNum")}{normalizedSerialNum}";
                                    Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                    Text_Status_4.Foreground = (new BrushConverter().ConvertFromString("#24CD81") as Brush)!;
                                    Text_Wire_4.Visibility = Visibility.Hidden;
                                    Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png", UriKind.Absolute));
                                    Text_FirmwareVersion_4.Text = FormatFirmwareVersionText(_deviceModels[i].FirmwareVersionGlove);
                                    comparisonResult_Right = 0;
                                    comparisonResult_Joystick_R = 0;
                                    bool comparisonEnabled_R;

                                    // The right side writes its results to its own fields, so the
                                    // two sides never overwrite each other's comparison.
                                    var glove_v = Utility.NormalizeFirmwareVersion(_deviceModels[i].FirmwareVersionGlove);
                                    comparisonEnabled_R = glove_v != null && targetVersion_Right != null;
                                    if (comparisonEnabled_R)
                                    {
                                        comparisonResult_Right = glove_v!.CompareTo(targetVersion_Right!);
                                    }
                                    string jFwRight = _deviceModels[i].FirmwareVersionJoystick;
                                    if (_deviceModels[i].IsJoystickConnected && !jFwRight.IsNullOrEmpty())
                                    {
                                        var joystick_v = Utility.NormalizeFirmwareVersion(jFwRight);
                                        // As on the left, a joystick version that normalizes to
                                        // null, or a missing joystick target, disables the whole
                                        // comparison.
                                        comparisonEnabled_R = comparisonEnabled_R && (joystick_v != null && targetVersion_Joystick != null);
                                        if (joystick_v != null && targetVersion_Joystick != null)
                                        {
                                            comparisonResult_Joystick_R = joystick_v!.CompareTo(targetVersion_Joystick!);
                                        }
                                    }

                                    if (comparisonEnabled_R)
                                    {
                                        if(comparisonResult_Right >= 0 && comparisonResult_Joystick_R >= 0)
                                        {
                                            Btn_Update_4.IsEnabled = false;
                                        } 
                                        else
                                        {
                                            Btn_Update_4.IsEnabled = true;
                                            Btn_Update_4.Visibility = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        Btn_Update_4.IsEnabled = false;
                                    } 
                                }
                            }
                            else
                            {
                                // Slot 4 is blanked only when no wired right glove owns it.
                                if (!hasWiredRightGlove)  // 无线设备无VR数据 && 没多接有线的手柄
                                {
                                    Btn_Update_4.IsEnabled = false;
                                    {
                                        Text_dBm_Value_3.Visibility = Visibility.Hidden;
                                        Text_dBm_3.Visibility = Visibility.Hidden;
                                        Image_RightdBm.Visibility = Visibility.Hidden;
                                    }
                                    Text_Name_4.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
                                    Text_SN_4.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
                                    Text_FirmwareVersion_4.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                                    Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                                    Text_Status_4.Foreground = (new BrushConverter().ConvertFromString("#6F6F6F") as Brush)!;
                                    Text_Wire_4.Visibility = Visibility.Hidden;
                                    Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png", UriKind.Absolute));
                                }
                            }

                            //判断信号good、差、bad            
                            if (_deviceModels[i].RssiValue < 45)
                            {
                                // Same 45 and 60 thresholds as the left indicator.
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/green-icon-12x12@1x.png", UriKind.Absolute));
                            }
                            else if (_deviceModels[i].RssiValue < 60)
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/yellow-icon-12x12@1x.png", UriKind.Absolute));
                            }
                            else
                            {
                                Image_RightdBm.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/red-icon-12x12@1x.png", UriKind.Absolute));
                            }
                                //检查设备中的固件版本与目标版本
                                var receiverVersion = Utility.NormalizeFirmwareVersion(_deviceModels[i].FirmwareVersion);
                                // The right receiver is compared with the same receiver target as
                                // the left receiver.
                                if (receiverVersion != null && targetVersion_Receiver != null)
                                {
                                    if (receiverVersion.CompareTo(targetVersion_Receiver) >= 0)
                                    {
                                        Btn_Update_3.IsEnabled = false;
                                    }
                                    else
                                    {
                                        Btn_Update_3.Visibility = Visibility.Visible;
                                        Btn_Update_3.IsEnabled = true;
                                    }
                                }
                            else
                            {

                                Btn_Update_3.IsEnabled = false;
                            }
                        }
                }
                }

                //判定夹手 Detect wired gloves asynchronously off the UI thread
                string[] gloveNames = _DeviceManager.GetGloveNames();
                // These locals record what this pass finds. The shared hasWired flags are set as
                // soon as a glove is seen but are cleared only after the scan, so a glove missing
                // from this pass frees its slot for the wireless path on the next pass.
                bool detectedWiredLeft = false;
                bool detectedWiredRight = false;
                // Opening ports, writing and blocking reads run on a thread-pool thread. The UI
                // thread is free while this await is pending, so it keeps rendering and can serve
                // the Dispatcher.Invoke calls made inside the loop.
                await Task.Run(() =>
                {
                    for (int i = 0; i < gloveNames.Length; i++)
                    {
                        var gloveName = gloveNames[i];
                        // The port name is the text between the first '(' and the first ')' of the
                        // glove name. For example, a name ending in (COM5) gives COM5.
                        int openParen = gloveName.IndexOf("(");
                        int closeParen = gloveName.IndexOf(")");
                        var portName = gloveName.Substring(openParen + 1, closeParen - openParen - 1);

                        // A port is created once per name and cached in GlovePort with 115200
                        // baud, 8 data bits, no parity, one stop bit, a CRLF line ending and DTR
                        // on. Later passes reuse that instance.
                        if (!GlovePort.ContainsKey(portName))
                        {
                            SerialPort port = new SerialPort(portName);
                            port.BaudRate = 115200;
                            port.Parity = Parity.None;
                            port.StopBits = StopBits.One;
                            port.DataBits = 8;
                            port.NewLine = "\r\n";
                            port.DtrEnable = true;
                            // ReadLine throws TimeoutException if no full line arrives within 500
                            // ms. The exception leaves the worker, surfaces at the await and ends
                            // the pass in the outer catch, so ports later in the list are not
                            // probed on that pass.
                            port.ReadTimeout = 500;
                            GlovePort.Add(portName, port);
                        }
                            // Ports are opened on demand and never closed here, so they stay open
                            // between passes.
                            if (!GlovePort[portName].IsOpen)
                            {
                                GlovePort[portName].Open();
                            }

                            // The joystick version is read before the glove version, and both use
                            // the same port. Any bytes still buffered after these two exchanges
                            // are discarded next, so the reads below see only the reply to the
                            // channel command.
                            string capturedVersion_Joy = TryGetJoystickFirmwareVersion(GlovePort[portName]);
                            string capturedVersion = TryGetWiredGloveFirmwareVersion(GlovePort[portName]);

                            GlovePort[portName].DiscardInBuffer();
                            // The command bytes are written as they are. The reply is read as
                            // three lines: the channel line, one line that is dropped, and a line
                            // used only as a version fallback. The three ReadLine calls depend on
                            // that line order.
                            byte[] readChannelCommand = { 0x44, 0x59, 0x04, 0xff };
                            GlovePort[portName].Write(readChannelCommand, 0, readChannelCommand.Length);
                            var channelLine = GlovePort[portName].ReadLine();
                            GlovePort[portName].ReadLine();
                            var versionLine = GlovePort[portName].ReadLine();
                            if (channelLine != null && channelLine.Contains("channel"))
                            {
                                var items = channelLine.Split(',');
                                // The channel is the text after the first '=' of the first comma
                                // field. A line such as channel=3,a,DevS=7 gives channel 3 and
                                // serial 7.
                                var channel = items[0].Split('=')[1];
                                string capturedSerialNum = String.Empty;
                                // If the line has fewer than three comma fields, this indexing
                                // throws and the outer catch ends the pass.
                                if (items[2].Contains("DevS"))
                                {
                                    capturedSerialNum = items[2].Split('=')[1];
                                }
                                // A fourth field containing DevS replaces the third field's value,
                                // so the later match wins. If neither field matches, the serial is
                                // still empty when it reaches normalization.
                                if (items.Length > 3 && items[3].Contains("DevS"))
                                {
                                    capturedSerialNum = items[3].Split('=')[1];
                                }
                                string capturedNormalizedSerialNum = NormalizeGloveSerialNum(capturedSerialNum);
                                string capturedDisplayId = BuildGloveDisplayId(capturedNormalizedSerialNum);
                                // The version line is used only when the dedicated query returned
                                // blank text. The code takes the first comma field and keeps the
                                // text between its first and any second colon, so Version:1.2.3,x
                                // gives 1.2.3.
                                if (string.IsNullOrWhiteSpace(capturedVersion))
                                {
                                    if (versionLine != null && versionLine.Contains("Version"))
                                        capturedVersion = versionLine.Split(',')[0].Split(':')[1];
                                }
                                var capturedDevId = portName;
                                var capturedChannel = channel;
                                var capturedName = capturedDisplayId;
                                var capturedSerialNum_ = capturedNormalizedSerialNum;
                                var capturedVersion_ = capturedVersion;
                                var capturedVersion_Joy_ = capturedVersion_Joy;

                                // Invoke blocks this worker until the UI update finishes. Gloves
                                // are therefore shown one at a time in scan order, and the
                                // detected flags are set before the loop moves on. If two gloves
                                // resolve to the same side, the later one overwrites the first.
                                Dispatcher.Invoke(() =>
                                {
                                    // The side is decided only by the display id. An id ending in
                                    // L or l is the left glove, and any other id is treated as the
                                    // right glove.
                                    if (capturedName.EndsWith("L", StringComparison.OrdinalIgnoreCase))
                                    {
                                        detectedWiredLeft = true;
                                        hasWiredLeftGlove = true;
                                        Glove_Port_Name_L = capturedDevId;
                                        // short.Parse throws on a channel that is not a plain
                                        // integer. The exception travels back through Invoke and
                                        // the await to the outer catch, after the detected flag
                                        // for this side has already been set.
                                        Glove_Channel_1 = short.Parse(capturedChannel);
                                        Text_Name_2.Text = $"{FindResource("FirmwareUpdate_VRName")}{capturedName}";
                                        Text_SN_2.Text = $"{FindResource("FirmwareUpdate_SerialNum")}{capturedSerialNum_}";
                                        Text_FirmwareVersion_2.Text = FormatFirmwareVersionText(capturedVersion_);
                                        Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                        Text_Status_2.Foreground = (new BrushConverter().ConvertFromString("#24CD81") as Brush)!;
                                        // The wire marker is shown only for a wired glove; the
                                        // wireless path hides it.
                                        Text_Wire_2.Visibility = Visibility.Visible;
                                        Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png", UriKind.Absolute));
                                        comparisonResult_Left = 0;
                                        comparisonResult_Joystick_L = 0;
                                        bool comparisonEnabled_L;
                                        var glove_v = Utility.NormalizeFirmwareVersion(capturedVersion_);
                                        comparisonEnabled_L = glove_v != null && targetVersion_Left != null;
                                        if (comparisonEnabled_L)
                                        {
                                            comparisonResult_Left = glove_v!.CompareTo(targetVersion_Left!);
                                        }
                                        // Unlike the wireless path, there is no connection check
                                        // here: any non-empty joystick version read from the port
                                        // joins the comparison. The rules for a null normalized
                                        // version or a missing target are the same.
                                        if (!capturedVersion_Joy_.IsNullOrEmpty())
                                        {
                                            var joystick_l_v = Utility.NormalizeFirmwareVersion(capturedVersion_Joy_);
                                            comparisonEnabled_L = comparisonEnabled_L && (joystick_l_v != null && targetVersion_Joystick != null);
                                            if (joystick_l_v != null && targetVersion_Joystick != null)
                                            {
                                                comparisonResult_Joystick_L = joystick_l_v!.CompareTo(targetVersion_Joystick!);
                                            }
                                        }
                                        if (comparisonEnabled_L)
                                        {
                                            if (comparisonResult_Left >= 0 && comparisonResult_Joystick_L >= 0)
                                            {
                                                Btn_Update_2.IsEnabled = false;
                                            }
                                            else
                                            {
                                                Btn_Update_2.IsEnabled = true;
                                                Btn_Update_2.Visibility = Visibility.Visible;
                                            }
                                        }
                                        else
                                        {
                                            Btn_Update_2.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        // Right-hand counterpart of the branch above. It writes
                                        // slot 4, the right port name and Glove_Channel_2.
                                        detectedWiredRight = true;
                                        hasWiredRightGlove = true;
                                        Glove_Port_Name_R = capturedDevId;
                                        Glove_Channel_2 = short.Parse(capturedChannel);
                                        Text_Name_4.Text = $"{FindResource("FirmwareUpdate_VRName")}{capturedName}";
                                        Text_SN_4.Text = $"{FindResource("FirmwareUpdate_SerialNum")}{capturedSerialNum_}";
                                        Text_FirmwareVersion_4.Text = FormatFirmwareVersionText(capturedVersion_);
                                        Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                                        Text_Status_4.Foreground = (new BrushConverter().ConvertFromString("#24CD81") as Brush)!;
                                        Text_Wire_4.Visibility = Visibility.Visible;
                                        Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png", UriKind.Absolute));
                                        comparisonResult_Right = 0;
                                        comparisonResult_Joystick_R = 0;
                                        bool comparisonEnabled_R;

                                        var glove_v = Utility.NormalizeFirmwareVersion(capturedVersion_);
                                        comparisonEnabled_R = glove_v != null && targetVersion_Right != null;
                                        if (comparisonEnabled_R)
                                        {
                                            comparisonResult_Right = glove_v!.CompareTo(targetVersion_Right!);
                                        }
                                        if (!capturedVersion_Joy_.IsNullOrEmpty())
                                        {
                                            var joystick_v = Utility.NormalizeFirmwareVersion(capturedVersion_Joy_);
                                            comparisonEnabled_R = comparisonEnabled_R && (joystick_v != null && targetVersion_Joystick != null);
                                            if (joystick_v != null && targetVersion_Joystick != null)
                                            {
                                                comparisonResult_Joystick_R = joystick_v!.CompareTo(targetVersion_Joystick!);
                                            }
                                        }

                                        // 执行版本比较
                                        if (comparisonEnabled_R)
                                        {
                                            if (comparisonResult_Right >= 0 && comparisonResult_Joystick_R >= 0)
                                            {
                                                Btn_Update_4.IsEnabled = false;
                                            }
                                            else
                                            {
                                                Btn_Update_4.IsEnabled = true;
                                                Btn_Update_4.Visibility = Visibility.Visible;
                                            }
                                        }
                                        else
                                        {
                                            Btn_Update_4.IsEnabled = false;
                                        }
                                    }
                                });
                            }
                        }
                }); // end Task.Run

                // A flag is cleared only when this pass finished the scan without seeing that
                // side. A pass that throws earlier skips these lines and keeps the previous wired
                // state.
                if (!detectedWiredLeft)
                {
                    hasWiredLeftGlove = false;
                }
                if (!detectedWiredRight)
                {
                    hasWiredRightGlove = false;
                }
                // Both helpers run after the device list and the wired flags are settled for this
                // pass.
                UpdateChannelItemsState();
                UpdateOneToTwoPanel();
                }
                catch (Exception firmwareUpdateEx)
                {
                    // Logs only the exception type name and message. The rest of the pass is
                    // abandoned, and the next call starts again from the device list.
                    FirmwareDiagLog("on_update_exception", "type=" + firmwareUpdateEx.GetType().Name + " message=" + firmwareUpdateEx.Message);
                }
                finally
                {
                    // Releasing the flag here, on success and failure alike, lets the next call
                    // past the CompareExchange guard. Without it, one exception would turn away
                    // every later refresh.
                    Interlocked.Exchange(ref _deviceInfoRefreshInProgress, 0);
                }
            }));
        }
}
}
