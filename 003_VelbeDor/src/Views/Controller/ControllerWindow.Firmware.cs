/*
 * Drives the firmware-update and channel-pairing part of the controller window. It fills the
 * receiver, glove and one-to-two panels from the device list, reads firmware versions over serial
 * ports, and opens the update, pairing and channel-change dialogs. FirmwareSetting_Constructor
 * creates the dialogs and subscribes to receiver-type changes; FirmwareSetting_Init then resets
 * every panel to a disconnected state and starts a 2-second timer. Receiver-type changes are moved
 * onto the dispatcher, where they reload the device list and redraw the one-to-two panel, which
 * mirrors the glove widgets of the main panels. The left side uses index 0 of _deviceModels and
 * the right side uses index 1. Channel lists changed from code go through a guard flag per list,
 * so their SelectionChanged handlers send no command.
 */
using AutoUpdaterDotNET;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Media;
using System.Windows.Threading;
using VelbeDor.libs;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Setting;
using VelbeDor.Views.Setting;
using static VelbeDor.Views.Setting.FirmwareUpdateWindow;
using System.IO.Ports;
using System.Threading;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// Interaction logic for ControllerWindow.xaml
    /// </summary>
    public partial class ControllerWindow : Window
    {
        /// <summary>
        /// Redraws the one-to-two panel. The receiver block is rebuilt from the primary receiver's
        /// model, and the left and right glove blocks are copied from the widgets of the main
        /// panels (suffix 2 for left, 4 for right). Those main-panel widgets must already be up to
        /// date, because this method copies whatever they currently show.
        /// </summary>
        private void UpdateOneToTwoPanel()
        {
            UpdateReceiverPanelVisibility();

            // A negative index means there is no primary receiver. In that case receiverModel
            // stays null and the channel falls back to 0.
            int primaryReceiverIndex = GetPrimaryReceiverIndex();
            DeviceModel receiverModel = primaryReceiverIndex >= 0 ? _deviceModels[primaryReceiverIndex] : null;
            short ReceiverChannel = receiverModel != null ? receiverModel.Channel : (short)0;

            // With no receiver, the block shows placeholder dashes and the disconnected colour and
            // icon. It also hides and clears the channel list and disables both buttons, so no
            // command can go to a missing device.
            if (receiverModel == null)
            {
                Text_Name_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_ReceiverID")}-";
                Text_FirmwareVersion_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Version")}-";
                Text_Channel_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Channel")}-";
                Text_Status_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
                Text_Status_1to2_Receiver.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
                Image_Status_1to2_Receiver.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
                ChannelSelection_1to2.Visibility = Visibility.Hidden;
                // Index -1 clears the selection. Because the change goes through the quiet setter,
                // it sends no channel command.
                SetReceiverChannelIndexWithoutTriggeringEvent(-1);
                Btn_Match_1to2.IsEnabled = false;
                Btn_Update_1to2_Receiver.IsEnabled = false;
            }
            else
            {
                Text_Name_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_ReceiverID")}{BuildReceiverDisplayId(receiverModel)}";
                Text_FirmwareVersion_1to2_Receiver.Text = FormatFirmwareVersionText(receiverModel.FirmwareVersion);
                Text_Channel_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Channel")}";
                Text_Status_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Connected")}";
                Text_Status_1to2_Receiver.Foreground = new BrushConverter().ConvertFromString("#24CD81") as Brush;
                Image_Status_1to2_Receiver.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-conect-30x230@1x.png"));
                ChannelSelection_1to2.Visibility = Visibility.Visible;
                // The list is zero-based and device channels start at 1. For example, channel 3
                // selects index 2. A channel of 0 or less selects nothing.
                SetReceiverChannelIndexWithoutTriggeringEvent(ReceiverChannel > 0 ? ReceiverChannel - 1 : -1);

                var cur = VelbeDor.libs.Utility.NormalizeFirmwareVersion(receiverModel.FirmwareVersion);
                // Pairing is enabled only when TryGetOneToTwoPairingDevices finds the devices it
                // needs. The devices it outputs are thrown away here.
                Btn_Match_1to2.IsEnabled = TryGetOneToTwoPairingDevices(out _, out _);
                // Update is enabled only when both versions are known and the installed one is
                // lower. For example, current 1.2.0 against target 1.3.0 enables the button, while
                // an equal or newer version, or a missing target, leaves it disabled.
                if (cur != null && targetVersion_Receiver_1to2 != null)
                {
                    if (cur.CompareTo(targetVersion_Receiver_1to2) >= 0)
                    {
                        Btn_Update_1to2_Receiver.IsEnabled = false;
                    }
                    else
                    {
                        Btn_Update_1to2_Receiver.IsEnabled = true;
                    }
                }
                else
                {
                    Btn_Update_1to2_Receiver.IsEnabled = false;
                }
            }

            // Left glove: every text, image and button state of the main left-glove panel is
            // mirrored into the one-to-two panel. The signal strength comes from the left
            // receiver's dBm widgets (suffix 1).
            CopyTextBlockState(Text_Name_2, Text_Name_1to2_Left);
            CopyTextBlockState(Text_SN_2, Text_SN_1to2_Left);
            CopyTextBlockState(Text_FirmwareVersion_2, Text_FirmwareVersion_1to2_Left);
            CopyTextBlockState(Text_Status_2, Text_Status_1to2_Left);
            CopyTextBlockState(Text_Wire_2, Text_Wire_1to2_Left);
            CopyTextBlockState(Text_dBm_1, Text_dBm_1to2_Left);
            CopyTextBlockState(Text_dBm_Value_1, Text_dBm_Value_1to2_Left);
            CopyImageState(Image_Status_2, Image_Status_1to2_Left);
            CopyImageState(Image_LeftdBm, Image_LeftdBm_1to2);
            CopyButtonState(Btn_Update_2, Btn_Update_1to2_Left);
            // The signal text shows only when the copied signal icon is visible. Otherwise stale
            // dBm values would sit next to a hidden icon.
            if (Image_LeftdBm_1to2.Visibility != Visibility.Visible)
            {
                Text_dBm_1to2_Left.Visibility = Visibility.Hidden;
                Text_dBm_Value_1to2_Left.Visibility = Visibility.Hidden;
            }

            // Right glove: the same mirroring, taken from the main right-glove panel (suffix 4)
            // and the right receiver's dBm widgets (suffix 3).
            CopyTextBlockState(Text_Name_4, Text_Name_1to2_Right);
            CopyTextBlockState(Text_SN_4, Text_SN_1to2_Right);
            CopyTextBlockState(Text_FirmwareVersion_4, Text_FirmwareVersion_1to2_Right);
            CopyTextBlockState(Text_Status_4, Text_Status_1to2_Right);
            CopyTextBlockState(Text_Wire_4, Text_Wire_1to2_Right);
            CopyTextBlockState(Text_dBm_3, Text_dBm_1to2_Right);
            CopyTextBlockState(Text_dBm_Value_3, Text_dBm_Value_1to2_Right);
            CopyImageState(Image_Status_4, Image_Status_1to2_Right);
            CopyImageState(Image_RightdBm, Image_RightdBm_1to2);
            CopyButtonState(Btn_Update_4, Btn_Update_1to2_Right);
            if (Image_RightdBm_1to2.Visibility != Visibility.Visible)
            {
                Text_dBm_1to2_Right.Visibility = Visibility.Hidden;
                Text_dBm_Value_1to2_Right.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Builds the port map and the three dialogs that are reused later. It hooks receiver-type
        /// changes and sets the Loaded handler that first marks which channel items are disabled.
        /// GlovePort has to exist before the update buttons look ports up in it.
        /// </summary>
        void FirmwareSetting_Constructor()
        {
            GlovePort = new Dictionary<string, SerialPort>();
            _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
            _ChannelSettingWindow = new ChannelSettingWindow();
            _PairingWindow1To2 = new PairingWindow1To2();
            _DeviceManager.PropertyChanged += DeviceManager_PropertyChanged;
            this.Loaded += FirmwareUpdateWindow_Loaded;
        }

        private void DeviceManager_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only ReceiverType changes are handled; all other property notifications are ignored.
            if (e.PropertyName != nameof(IDeviceManager.ReceiverType))
            {
                return;
            }

            // WPF controls may be touched only on their dispatcher thread, so the refresh is
            // queued there at background priority instead of running on the thread that raised the
            // event.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // The device list is reloaded only when the manager is the concrete DeviceManager.
                // Otherwise the existing _deviceModels list is kept.
                if (_DeviceManager is DeviceManager manager)
                {
                    _deviceModels = manager.GetDevices();
                }
                UpdateReceiverPanelVisibility();
                UpdateOneToTwoPanel();
            }));
        }


        /// <summary>
        /// Puts every panel into its disconnected state with dash placeholders and hidden signal
        /// widgets. It separates the two channels, clears all target versions, disables the device
        /// buttons, redraws the one-to-two panel and starts the refresh timer.
        /// </summary>
        void FirmwareSetting_Init()
        {
            Text_Name_1.Text = $"{FindResource("FirmwareUpdate_Name")}-";
            Text_SN_1.Text = $"{FindResource("FirmwareUpdate_PairingNumber")}-";
            Text_Channel_1.Text = $"{FindResource("FirmwareUpdate_Channel")}-";
            Text_FirmwareVersion_1.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_Status_1.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_1.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_dBm_Value_1.Text = "-";
            Image_LeftdBm.Visibility = Visibility.Hidden;
            Text_Name_2.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
            Text_SN_2.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
            Text_FirmwareVersion_2.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_Status_2.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_2.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_Name_3.Text = $"{FindResource("FirmwareUpdate_Name")}-";
            Text_SN_3.Text = $"{FindResource("FirmwareUpdate_PairingNumber")}-";
            Text_Channel_3.Text = $"{FindResource("FirmwareUpdate_Channel")}-";
            Text_FirmwareVersion_3.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_Status_3.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_3.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_dBm_Value_3.Text = "-";
            Image_RightdBm.Visibility = Visibility.Hidden;
            Text_Name_4.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
            Text_SN_4.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
            Text_FirmwareVersion_4.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_Status_4.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_4.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_Name_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_ReceiverID")}-";
            Text_FirmwareVersion_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_Channel_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Channel")}-";
            Text_Status_1to2_Receiver.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_1to2_Receiver.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_1to2_Receiver.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            ChannelSelection_1to2.Visibility = Visibility.Hidden;
            Text_Name_1to2_Left.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
            Text_SN_1to2_Left.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
            Text_FirmwareVersion_1to2_Left.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_CheckUpdate_1to2_Left.Visibility = Visibility.Hidden;
            Text_Status_1to2_Left.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_1to2_Left.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_1to2_Left.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_Wire_1to2_Left.Visibility = Visibility.Hidden;
            Text_dBm_Value_1to2_Left.Text = "-";
            Text_dBm_1to2_Left.Visibility = Visibility.Hidden;
            Text_dBm_Value_1to2_Left.Visibility = Visibility.Hidden;
            Image_LeftdBm_1to2.Visibility = Visibility.Hidden;
            Text_Name_1to2_Right.Text = $"{FindResource("FirmwareUpdate_VRName")}-";
            Text_SN_1to2_Right.Text = $"{FindResource("FirmwareUpdate_SerialNum")}-";
            Text_FirmwareVersion_1to2_Right.Text = $"{FindResource("FirmwareUpdate_Version")}-";
            Text_CheckUpdate_1to2_Right.Visibility = Visibility.Hidden;
            Text_Status_1to2_Right.Text = $"{FindResource("FirmwareUpdate_Disconnected")}";
            Text_Status_1to2_Right.Foreground = new BrushConverter().ConvertFromString("#6F6F6F") as Brush;
            Image_Status_1to2_Right.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/link-icon-disconect-30x30@1x.png"));
            Text_Wire_1to2_Right.Visibility = Visibility.Hidden;
            Text_dBm_Value_1to2_Right.Text = "-";
            Text_dBm_1to2_Right.Visibility = Visibility.Hidden;
            Text_dBm_Value_1to2_Right.Visibility = Visibility.Hidden;
            Image_RightdBm_1to2.Visibility = Visibility.Hidden;
            // Left and right must not share a channel. When they match, right moves to the next
            // index, wrapping from the last to the first.
            if (ChannelSelection_Left.SelectedIndex == ChannelSelection_Right.SelectedIndex)
            {
                // With N items, moving past the last index wraps to 0 inside the setter. Because
                // the setter is quiet, no command reaches the right receiver.
                SetRightChannelIndexWithoutTriggeringEvent(ChannelSelection_Left.SelectedIndex + 1);
            }
            UpdateChannelItemsState();
            // Clearing the targets makes UpdateOneToTwoPanel keep the receiver's update button
            // disabled until a target version is set again.
            targetVersion_Receiver = null;
            targetVersion_Receiver_1to2 = null;
            targetVersion_Left = null;
            targetVersion_Right = null;
            targetVersion_Joystick = null;
            // Resets the last version check to the earliest representable time.
            _lastVersionCheck = DateTime.MinValue;
            UpdateDeviceButtons(false);
            UpdateReceiverPanelVisibility();
            UpdateOneToTwoPanel();
            // The timer starts at once and then fires every 2000 ms. Its callback runs on
            // thread-pool threads, not the UI thread. The null check means calling this method
            // again does not create a second timer.
            if (_deviceInfoTimer == null) _deviceInfoTimer = new Timer(OnUpdateDeviceInfo, null, 0, 2000);
        }
        /// <summary>
        /// Enables or disables every update and pairing button in both layouts at once. Update
        /// buttons for a glove connected by cable are left untouched while hasWiredLeftGlove or
        /// hasWiredRightGlove is set, so their current state is kept.
        /// </summary>
        private void UpdateDeviceButtons(bool enabled)
        {
            Btn_Update_1.IsEnabled = enabled;
            if (!hasWiredLeftGlove)
            {
                Btn_Update_2.IsEnabled = enabled;
            }
            Btn_Update_3.IsEnabled = enabled;
            if (!hasWiredRightGlove)
            {
                Btn_Update_4.IsEnabled = enabled;
            }
            Btn_Match_1.IsEnabled = enabled;
            Btn_Match_3.IsEnabled = enabled;
            Btn_Update_1to2_Receiver.IsEnabled = enabled;
            if (!hasWiredLeftGlove)
            {
                Btn_Update_1to2_Left.IsEnabled = enabled;
            }
            if (!hasWiredRightGlove)
            {
                Btn_Update_1to2_Right.IsEnabled = enabled;
            }
            Btn_Match_1to2.IsEnabled = enabled;
        }

        /// <summary>
        /// Queries WMI with the enum's name as the class name. For every object whose DeviceID
        /// contains PID_VID, it collects the value of propKey. Objects with no propKey value are
        /// skipped, as are names containing either of the two filtered words.
        /// </summary>
        private string[] GetHarewareInfo(HardwareEnum hardType, string propKey, string PID_VID)
        {
            List<string> names = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("select * from " + hardType.ToString()))
                {
                    foreach (var hardInfo in searcher.Get())
                    {
                        if (hardInfo.Properties[propKey].Value != null)
                        {
                            if (hardInfo.Properties["DeviceID"].Value.ToString().Contains(PID_VID))
                            {
                                string name = hardInfo.Properties[propKey].Value.ToString();
                                if (!name.Contains("Composite") && !name.Contains("Verbundgerät"))
                                {
                                    names.Add(name);
                                }
                            }
                        }
                    }
                }
                return names.ToArray();
            }
            catch (Exception)
            {
                return names.ToArray();
            }
        }

        /// <summary>
        /// Reads one frame byte by byte, polling every 2 ms until the overall timeout expires, and
        /// returns null on timeout. Bytes 1 and 2 hold a big-endian length L. The frame is accepted
        /// only when it is exactly L + 6 bytes long and its last byte equals tail. This blocks the
        /// calling thread for up to timeoutMs.
        /// </summary>
        private static byte[]? TryReadFrame(SerialPort port, byte head, byte tail, int timeoutMs, int maxFrameLength = 512)
        {
            List<byte> buffer = new List<byte>(64);
            bool started = false;
            int length = -1;
            var sw = Stopwatch.StartNew();

            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (port.BytesToRead == 0)
                {
                    Thread.Sleep(2);
                    continue;
                }

                int raw = port.ReadByte();
                if (raw < 0)
                    continue;

                byte b = (byte)raw;
                if (!started)
                {
                    // Bytes before the head byte are dropped.
                    if (b != head)
                        continue;

                    started = true;
                    buffer.Add(b);
                    continue;
                }

                buffer.Add(b);
                if (buffer.Count == 3)
                {
                    // For example, bytes 0x00 0x04 give L = 4, so a full frame is 10 bytes. A
                    // length above maxFrameLength throws away the partial frame and starts
                    // searching for a new head.
                    length = (buffer[1] << 8) | buffer[2];
                    if (length < 0 || length > maxFrameLength)
                    {
                        buffer.Clear();
                        started = false;
                        length = -1;
                    }
                    continue;
                }

                // Once the count passes L + 6 without having returned, the tail did not arrive
                // where expected, so the frame is dropped. The dropped bytes are not scanned again
                // for a head.
                if (length >= 0 && buffer.Count > length + 6)
                {
                    buffer.Clear();
                    started = false;
                    length = -1;
                    continue;
                }

                if (b == tail && length >= 0 && buffer.Count >= length + 6)
                {
                    return buffer.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a 7-byte request with fixed bytes 0 to 4 and the requested data type in byte 5.
        /// Byte 6 comes from Pc2McuProto.check_num, computed over all seven bytes while byte 6 is
        /// still zero.
        /// </summary>
        private static byte[] CreateGetDeviceInfoCommand(byte dataType)
        {
            byte[] msg = new byte[7];
            msg[0] = 0x55;
            msg[1] = 0xAA;
            msg[2] = 0x01;
            msg[3] = 0x0B;
            msg[4] = 0x01;
            msg[5] = dataType;
            msg[6] = Pc2McuProto.check_num(msg, msg.Length);
            return msg;
        }

        /// <summary>
        /// Reads a reply that starts with 0xAA then 0x55 (the reverse of the request's first two
        /// bytes). Byte 5 gives the data length D, and the reply is returned as soon as D + 7 bytes
        /// have arrived. No tail byte is checked, and null is returned on timeout.
        /// </summary>
        private static byte[]? TryReadDeviceInfoPacket(SerialPort port, int timeoutMs, int maxDataLength = 255)
        {
            List<byte> buffer = new List<byte>(64);
            int dataLength = -1;
            var sw = Stopwatch.StartNew();

            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (port.BytesToRead == 0)
                {
                    Thread.Sleep(2);
                    continue;
                }

                int raw = port.ReadByte();
                if (raw < 0)
                    continue;

                byte b = (byte)raw;
                if (buffer.Count == 0)
                {
                    if (b == 0xAA)
                    {
                        buffer.Add(b);
                    }
                    continue;
                }

                if (buffer.Count == 1)
                {
                    // A wrong second byte restarts the search. That byte itself is not tested as a
                    // new 0xAA.
                    if (b != 0x55)
                    {
                        buffer.Clear();
                        continue;
                    }

                    buffer.Add(b);
                    continue;
                }

                buffer.Add(b);
                if (buffer.Count == 6)
                {
                    dataLength = buffer[5];
                    if (dataLength < 0 || dataLength > maxDataLength)
                    {
                        buffer.Clear();
                        dataLength = -1;
                    }
                    continue;
                }

                // For example, D = 9 returns a 16-byte array: 6 header bytes, 9 data bytes and 1
                // final byte.
                if (dataLength >= 0 && buffer.Count >= dataLength + 7)
                {
                    return buffer.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Changes the array in place. The two XORs together equal XOR with 0x81, so 0xB3 becomes
        /// 0x32. Applying the method twice gives back the original bytes.
        /// </summary>
        private static void DecryptDeviceInfoPayload(byte[] payload)
        {
            for (int i = 0; i < payload.Length; i++)
            {
                payload[i] ^= 0x01;
                payload[i] ^= 0x80;
            }
        }

        /// <summary>
        /// Asks a glove on a serial cable for its device info of type 0x02 and returns the version
        /// text, or an empty string on any failure.
        /// </summary>
        private static string TryGetWiredGloveFirmwareVersion(SerialPort port)
        {
            try
            {
                // Clears unread input before sending, so an old reply is not taken for the answer.
                port.DiscardInBuffer();
                byte[] cmd = CreateGetDeviceInfoCommand(0x02);
                port.Write(cmd, 0, cmd.Length);

                byte[]? frame = TryReadDeviceInfoPacket(port, 300, 255);
                if (frame == null || frame.Length < 8)
                    return string.Empty;

                // Checks the final byte against Pc2McuProto.check_num run over the whole received
                // frame.
                if (frame[frame.Length - 1] != Pc2McuProto.check_num(frame, frame.Length))
                    return string.Empty;

                // The reply must repeat the request's byte 3 and the requested data type in byte
                // 4.
                if (frame[3] != 0x0B || frame[4] != 0x02)
                    return string.Empty;

                int dataLength = frame[5];
                // The payload needs at least two bytes because its first byte is skipped. For
                // example, D = 6 gives a 5-character string.
                if (dataLength <= 1 || frame.Length < dataLength + 7)
                    return string.Empty;

                byte[] payload = new byte[dataLength];
                Array.Copy(frame, 6, payload, 0, payload.Length);
                DecryptDeviceInfoPayload(payload);

                return Encoding.ASCII.GetString(payload, 1, payload.Length - 1);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends the joystick version request and reads a frame framed by 0xA6 and 0x6A within 300
        /// ms. Unlike the wired-glove query, it does not clear the input buffer before writing.
        /// </summary>
        private static string TryGetJoystickFirmwareVersion(SerialPort port)
        {
            try
            {
                port.Write(JoystickFirmwareVersionCommand, 0, JoystickFirmwareVersionCommand.Length);
                byte[]? frame = TryReadFrame(port, 0xA6, 0x6A, 300, 512);
                if (frame == null)
                    return string.Empty;

                const int versionIndex = 6;
                // The four version bytes start at byte 6, so the frame needs at least 10 bytes.
                if (frame.Length < versionIndex + 4)
                    return string.Empty;

                // The frame is rejected unless byte 3 is 0x01 and byte 5 is non-zero.
                if (frame[3] != 0x01 || frame[5] == 0x00)
                    return string.Empty;

                return $"V{frame[versionIndex]}.{frame[versionIndex + 1]}.{frame[versionIndex + 2]}.{frame[versionIndex + 3]}";
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Puts the localized version label in front of the normalized version. If normalizing
        /// fails, it falls back to the raw text, trimmed and with any leading V or v removed. For
        /// example, null or "v" becomes "-", and " V2.x " becomes "2.x".
        /// </summary>
        private string FormatFirmwareVersionText(string? versionText)
        {
            Version? normalized = VelbeDor.libs.Utility.NormalizeFirmwareVersion(versionText);
            if (normalized != null)
            {
                return $"{FindResource("FirmwareUpdate_Version")}{VelbeDor.libs.Utility.FormatFirmwareVersion(normalized)}";
            }

            string fallback = versionText?.Trim().TrimStart('V', 'v') ?? string.Empty;
            if (string.IsNullOrWhiteSpace(fallback))
            {
                fallback = "-";
            }

            return $"{FindResource("FirmwareUpdate_Version")}{fallback}";
        }

        private void FirmwareDiagLog(string eventName, string details = "")
        {
            // Diagnostics are written at Error level, with the event name and details as
            // structured properties.
            Serilog.Log.Error("ControllerWindow {EventName} {Details}", eventName, details);
        }

        private void FirmwareUpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateChannelItemsState();
        }

        /// <summary>
        /// Opens the update dialog over this window; isFirmwareUpdating pauses the 2 s refresh
        /// until the dialog clears it.
        /// </summary>
        private FirmwareUpdateSubWindow ShowFirmwareUpdateSubWindow()
        {
            // Every call builds a fresh dialog and replaces the instance held in the field.
            _FirmwareUpdateSubWindow = new FirmwareUpdateSubWindow();
            isFirmwareUpdating = true;
            _FirmwareUpdateSubWindow.ShowWithMask(this);
            return _FirmwareUpdateSubWindow;
        }

        private void OnBtn_Update_1(object sender, RoutedEventArgs e)
        {
            _deviceModels[0].isLock = true; // 指定线程上锁
            // Index 0 is the left receiver. It is passed with isReceiver false, unlike the glove
            // path through UpdateGloveFirmware.
            ShowFirmwareUpdateSubWindow().Init(_deviceModels[0], isLeft: true, isReceiver: false);
        }

        private void OnBtn_Update_3(object sender, RoutedEventArgs e)
        {
            // Index 1 is the right receiver, handled the same way as the left one.
            _deviceModels[1].isLock = true;
            ShowFirmwareUpdateSubWindow().Init(_deviceModels[1], isLeft: false, isReceiver: false);
        }

        private void OnBtn_Update_2(object sender, RoutedEventArgs e)
        {
            // Left glove: wired port name L, device index 0.
            UpdateGloveFirmware(Glove_Port_Name_L, 0, true);
        }

        private void OnBtn_Update_4(object sender, RoutedEventArgs e)
        {
            UpdateGloveFirmware(Glove_Port_Name_R, 1, false);
        }

        /// <summary>
        /// A glove on its own cable is updated over that port; otherwise through its receiver, if
        /// the receiver reports the glove.
        /// </summary>
        private void UpdateGloveFirmware(string? portName, int index, bool isLeft)
        {
            // The cable path needs the port name to be known, present in GlovePort and open. It
            // sets no isLock on the model.
            if (portName != null && GlovePort.TryGetValue(portName, out SerialPort? port) && port.IsOpen)
            {
                ShowFirmwareUpdateSubWindow().Init(port, isLeft: isLeft);
            }
            else if (_deviceModels[index] != null && _deviceModels[index].HandConnectStatus >= 0)
            {
                _deviceModels[index].isLock = true;
                ShowFirmwareUpdateSubWindow().Init(_deviceModels[index], isLeft: isLeft, isReceiver: true);
            }
        }

        private void OnBtn_Update_1to2_Receiver(object sender, RoutedEventArgs e)
        {
            // A negative index means there is no receiver to update. isLeft is true only for index
            // 0.
            int index = GetOneToTwoReceiverUpdateIndex();
            if (index < 0)
                return;
            _deviceModels[index].isLock = true;
            ShowFirmwareUpdateSubWindow().Init(_deviceModels[index], isLeft: index == 0, isReceiver: false);
        }

        private void OnBtn_Match_1(object sender, RoutedEventArgs e)
        {
            ShowChannelPairing(_deviceModels[0], Glove_Channel_1);
        }

        private void OnBtn_Match_3(object sender, RoutedEventArgs e)
        {
            ShowChannelPairing(_deviceModels[1], Glove_Channel_2);
        }

        /// <summary>
        /// Puts the receiver into pairing mode and shows the pairing guide in the app's language.
        /// </summary>
        private void ShowChannelPairing(DeviceModel deviceModel, short channel)
        {
            // Pairing mode is started before the reused window is initialised with the device and
            // channel.
            deviceModel.Pc2Mcu_EnterPairingMode();
            _ChannelSettingWindow.Init(deviceModel, channel);
            // LanguageIndex "0", "1" and "2" each show one guide. Any other value hides all three.
            _ChannelSettingWindow.Grid_Match_ZH.Visibility = OSCManager.LanguageIndex == "0" ? Visibility.Visible : Visibility.Hidden;
            _ChannelSettingWindow.Grid_Match_EN.Visibility = OSCManager.LanguageIndex == "1" ? Visibility.Visible : Visibility.Hidden;
            _ChannelSettingWindow.Grid_Match_JP.Visibility = OSCManager.LanguageIndex == "2" ? Visibility.Visible : Visibility.Hidden;
            // The window is created once and reused, so the result views from an earlier pairing
            // run are hidden again here.
            _ChannelSettingWindow.Grid_MatchFailed.Visibility = Visibility.Hidden;
            _ChannelSettingWindow.Grid_MatchSucceed.Visibility = Visibility.Hidden;
            _ChannelSettingWindow.ShowWithMask(this);
        }

        private void OnBtn_Match_1to2(object sender, RoutedEventArgs e)
        {
            // Nothing opens unless CanStartOneToTwoPairing supplies both glove models.
            if (!CanStartOneToTwoPairing(out DeviceModel leftDeviceModel, out DeviceModel rightDeviceModel))
                return;
            _PairingWindow1To2.Init(leftDeviceModel, rightDeviceModel);
            _PairingWindow1To2.ShowWithMask(this);
        }

        private void ComboBox_LeftChannelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made through the quiet setter, and events raised before the device list
            // exists, are ignored.
            if (_deviceModels == null || _isLeftChannelProgrammaticallyChanged)
                return;
            // The disabled items are refreshed first, using the new left index.
            UpdateChannelItemsState();
            // Keeps the two receivers apart by pushing the right list one slot above the left
            // (wrapping from the last to the first), and sends the right receiver that channel.
            if (ChannelSelection_Left.SelectedIndex == ChannelSelection_Right.SelectedIndex)
            {
                SetRightChannelIndexWithoutTriggeringEvent(ChannelSelection_Left.SelectedIndex + 1);
                // The null-conditional skips the right receiver when it is absent. The stop, the
                // 50 ms pause and the channel command follow the same order used in
                // ChangeReceiverChannel.
                _deviceModels[1]?.Pc2Mcu_StopReceive(1);
                Thread.Sleep(50);
                _deviceModels[1]?.Pc2Mcu_SetChannel((short)(ChannelSelection_Right.SelectedIndex + 1));
            }
            // Only the left receiver's channel change goes through ChangeReceiverChannel and can
            // open the change window.
            ChangeReceiverChannel(_deviceModels[0], ChannelSelection_Left.SelectedIndex);
        }

        private void ComboBox_RightChannelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_deviceModels == null || _isRightChannelProgrammaticallyChanged)
                return;
            // The left channel's item is disabled but can still be chosen from the keyboard: undo it.
            if (ChannelSelection_Right.SelectedItem is ComboBoxItem { IsEnabled: false })
            {
                // Restoring the previous item raises this handler again for that item, and that
                // second run sends its channel.
                if (e.RemovedItems.Count > 0)
                    ChannelSelection_Right.SelectedItem = e.RemovedItems[0];
                else
                    SetRightChannelIndexWithoutTriggeringEvent(ChannelSelection_Left.SelectedIndex + 1);
                return;
            }
            UpdateChannelItemsState();
            ChangeReceiverChannel(_deviceModels[1], ChannelSelection_Right.SelectedIndex);
        }

        private void ComboBox_ReceiverSelectionChanged_1to2(object sender, SelectionChangedEventArgs e)
        {
            // The pattern match also fails on null, so nothing is sent when there is no primary
            // receiver.
            if (_isReceiverChannelProgrammaticallyChanged || GetPrimaryReceiverDevice() is not DeviceModel receiver)
                return;
            ChangeReceiverChannel(receiver, ChannelSelection_1to2.SelectedIndex);
        }

        /// <summary>
        /// Sends the new channel (1-based) and shows the change window, except while pairing runs.
        /// </summary>
        private void ChangeReceiverChannel(DeviceModel deviceModel, int index)
        {
            // Receiving is stopped and the UI thread sleeps 50 ms before the new channel is sent.
            // For example, index 0 sends channel 1.
            deviceModel.Pc2Mcu_StopReceive(1);
            Thread.Sleep(50);
            deviceModel.Pc2Mcu_SetChannel((short)(index + 1));
            deviceModel.isLock = true; // 锁定频道修改
            // No change window is shown while pairing is running or while the channel-setting
            // window is active. The command has already been sent at that point.
            if (_ChannelSettingWindow._isPairing || _ChannelSettingWindow.IsActive)
                return;
            // The change window is created on first use and reused afterwards.
            _ChannelChangeWindow ??= new ChannelChangeWindow();
            _ChannelChangeWindow.ShowWithMask(this, deviceModel, (short)(index + 1));
        }

        /// <summary>
        /// Each list disables the channel the other list holds.
        /// </summary>
        private void UpdateChannelItemsState()
        {
            // Both lists are walked by the left list's count, so they must have the same length.
            // Every item must be a ComboBoxItem, or the cast throws. A selected index of -1
            // disables nothing.
            for (int i = 0; i < ChannelSelection_Left.Items.Count; i++)
            {
                ((ComboBoxItem)ChannelSelection_Left.Items[i]).IsEnabled = i != ChannelSelection_Right.SelectedIndex;
                ((ComboBoxItem)ChannelSelection_Right.Items[i]).IsEnabled = i != ChannelSelection_Left.SelectedIndex;
            }
        }

        private void SetLeftChannelIndexWithoutTriggeringEvent(int index) => SetChannelIndexQuietly(ChannelSelection_Left, ref _isLeftChannelProgrammaticallyChanged, index);

        // The slot after the last channel wraps to the first.
        private void SetRightChannelIndexWithoutTriggeringEvent(int index) => SetChannelIndexQuietly(ChannelSelection_Right, ref _isRightChannelProgrammaticallyChanged, index % ChannelSelection_Right.Items.Count);

        /// <summary>
        /// Passing -1 clears the one-to-two receiver selection.
        /// </summary>
        private void SetReceiverChannelIndexWithoutTriggeringEvent(int index) => SetChannelIndexQuietly(ChannelSelection_1to2, ref _isReceiverChannelProgrammaticallyChanged, index);

        /// <summary>
        /// While the flag is set the list's SelectionChanged handler returns at once, so a refresh
        /// sends no channel command.
        /// </summary>
        private static void SetChannelIndexQuietly(ComboBox comboBox, ref bool isProgrammaticallyChanged, int index)
        {
            // The bool is passed by ref so this one helper can set whichever of the three guard
            // flags belongs to the list. In WPF, SelectionChanged fires inside the SelectedIndex
            // setter, so the flag is seen while the handler runs.
            isProgrammaticallyChanged = true;
            try
            {
                comboBox.SelectedIndex = index;
            }
            finally
            {
                // The finally block clears the flag even if setting the index throws, so later
                // user choices are not ignored.
                isProgrammaticallyChanged = false;
            }
        }
    }
}
