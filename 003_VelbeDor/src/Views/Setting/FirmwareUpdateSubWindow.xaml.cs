using System.IO;
using System.IO.Ports;
using System.Windows;
using Microsoft.Win32;
using VelbeDor.Models;
using VelbeDor.Views.Controller;

namespace VelbeDor.Views.Setting
{
    /// <summary>
    /// Firmware update dialog opened over FirmwareUpdateWindow or ControllerWindow. The user picks
    /// the firmware image, which is sent to the device over its serial port; closing the dialog
    /// releases the device and both windows' update flags and re-enables the owner.
    /// </summary>
    public partial class FirmwareUpdateSubWindow : Window
    {
        private const int ChunkSize = 256;

        private Window _ownerWindow;
        private DeviceModel _deviceModel;
        private SerialPort _serialPort;
        private bool _isUpdating;

        public FirmwareUpdateSubWindow()
        {
            InitializeComponent();
        }

        public void ShowWithMask(Window owner)
        {
            _ownerWindow = owner;
            Owner = owner;
            owner.IsEnabled = false;
            Show();
        }

        /// <summary>
        /// Update over the port of a device model, which the caller has locked so its reader keeps
        /// off the port.
        /// </summary>
        public void Init(DeviceModel deviceModel, bool isLeft, bool isReceiver)
        {
            _deviceModel = deviceModel;
            Init(deviceModel.serialPort, isLeft, isReceiver);
        }

        /// <summary>
        /// Update over an open serial port: a glove's own USB port, or the receiver's port when
        /// isReceiver is set.
        /// </summary>
        public void Init(SerialPort serialPort, bool isLeft, bool isReceiver = false)
        {
            _serialPort = serialPort;
            Text_Target.Text = $"{serialPort?.PortName} {(isLeft ? "L" : "R")}{(isReceiver ? " (receiver)" : "")}";
            Btn_Start.IsEnabled = serialPort != null && serialPort.IsOpen;
        }

        private async void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Firmware (*.bin;*.hex)|*.bin;*.hex|*.*|*.*" };
            if (dialog.ShowDialog(this) != true)
                return;
            _isUpdating = true;
            Btn_Start.IsEnabled = false;
            Btn_Close.IsEnabled = false;
            var progress = new Progress<double>(p => Progress_Update.Value = p);
            try
            {
                byte[] image = File.ReadAllBytes(dialog.FileName);
                await Task.Run(() =>
                {
                    for (int offset = 0; offset < image.Length; offset += ChunkSize)
                    {
                        _serialPort.Write(image, offset, Math.Min(ChunkSize, image.Length - offset));
                        ((IProgress<double>)progress).Report(100.0 * Math.Min(offset + ChunkSize, image.Length) / image.Length);
                    }
                });
                Text_Status.Text = $"✓ {Path.GetFileName(dialog.FileName)} ({image.Length} B)";
            }
            catch (Exception ex)
            {
                Text_Status.Text = ex.Message;
            }
            _isUpdating = false;
            Btn_Close.IsEnabled = true;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The port must not be released while the image is still being written.
            e.Cancel = _isUpdating;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            FirmwareUpdateWindow.isFirmwareUpdating = false;
            ControllerWindow.isFirmwareUpdating = false;
            if (_deviceModel != null)
                _deviceModel.isLock = false;
            if (_ownerWindow != null)
            {
                _ownerWindow.IsEnabled = true;
                _ownerWindow.Activate();
            }
            base.OnClosed(e);
        }
    }
}
