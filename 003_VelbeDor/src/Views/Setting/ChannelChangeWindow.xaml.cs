/*
 * Displays a progress window while a device switches channel, then shows success or failure.
 * ShowWithMask resets per-switch state, subscribes to the device model's switch-result event and
 * disables the owner window. It then starts a 300 ms status timer that requests the device channel
 * until a 10-second deadline. The switch-result event, marshalled to the UI thread, or the
 * deadline check ends the wait through ShowResult, which shows the outcome once and stops both
 * timers. Hide stops the timers, unsubscribes and re-enables the owner; closing is turned into
 * Hide.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelbeDor.Models;

namespace VelbeDor.Views.Setting
{
    public partial class ChannelChangeWindow : Window
    {
        /// <summary>
        /// Poll period of the status timer; with the 10 s timeout this gives roughly 33 channel
        /// requests per switch (10000 / 300).
        /// </summary>
        private const int ChannelCheckIntervalMs = 300;
        private const int ChannelSwitchTimeoutSeconds = 10;

        /// <summary>
        /// Frames cycled once per second by the animation timer; the index wraps modulo the array
        /// length.
        /// </summary>
        private readonly string[] _imagePaths = new[]
        {
            "/Icons/renewal-img01-30x30@1x.png",
            "/Icons/renewal-img02-30x30@1x.png",
            "/Icons/renewal-img03-30x30@1x.png"
        };

        private Window _ownerWindow;
        private DeviceModel _deviceModel;
        private DispatcherTimer _statusTimer;
        private DispatcherTimer _animationTimer;
        private DateTime _switchDeadline;
        private short _targetChannel;
        /// <summary>
        /// Latches the first result so that later ticks or replies cannot overwrite the outcome
        /// already shown.
        /// </summary>
        private bool _isResultShown;
        /// <summary>
        /// Set when the switch-result event arrives; the timeout path can only count a matching
        /// read-back as success while this is still false.
        /// </summary>
        private bool _receivedChannelSwitchReply;
        private int _currentImageIndex;

        public ChannelChangeWindow()
        {
            InitializeComponent();

            Topmost = true;
            SetupImageAnimation();
            // Both timers are created once here and reused by every ShowWithMask call, which
            // restarts them.
            SetupStatusTimer();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        public void ShowWithMask(Window owner, DeviceModel deviceModel, short targetChannel)
        {
            // Drops any model left from an earlier show so the result handler is never attached
            // twice.
            DetachDeviceModel();

            _ownerWindow = owner;
            _deviceModel = deviceModel;
            _targetChannel = targetChannel;
            _isResultShown = false;
            _receivedChannelSwitchReply = false;
            // The deadline is wall-clock based, so StatusTimer_Tick compares DateTime.Now against
            // it rather than counting ticks.
            _switchDeadline = DateTime.Now.AddSeconds(ChannelSwitchTimeoutSeconds);

            if (_deviceModel != null)
            {
                _deviceModel.OnChannelSwitchResult += DeviceModel_OnChannelSwitchResult;
                // Clears the model's isLock flag; DetachDeviceModel clears it again on hide.
                _deviceModel.isLock = false;
            }

            // Modal behavior
            Owner = owner;
            if (owner != null)
            {
                owner.IsEnabled = false;
                // Centres on the owner, e.g. owner Left 100 and Width 800 with this Width 400
                // gives Left 100 + 200 = 300.
                Left = owner.Left + (owner.Width - Width) / 2;
                Top = owner.Top + (owner.Height - Height) / 2;
            }

            ShowChangingState();

            if (!IsVisible)
            {
                Show();
            }
            else
            {
                Activate();
            }

            // Issues one channel request at once instead of waiting for the first 300 ms tick.
            RequestChannelRefresh();
            _statusTimer.Start();
        }

        /// <summary>
        /// Declared with new, so only calls made through a ChannelChangeWindow reference run this
        /// cleanup; OnClosing and OnCancel call this version.
        /// </summary>
        public new void Hide()
        {
            StopTimers();
            DetachDeviceModel();

            if (_ownerWindow != null)
            {
                _ownerWindow.IsEnabled = true;
            }

            base.Hide();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        private void SetupImageAnimation()
        {
            _animationTimer = new DispatcherTimer();
            _animationTimer.Interval = TimeSpan.FromSeconds(1);
            _animationTimer.Tick += (sender, e) =>
            {
                _currentImageIndex = (_currentImageIndex + 1) % _imagePaths.Length;
                Image_Updating.Source = new BitmapImage(new Uri(_imagePaths[_currentImageIndex], UriKind.Relative));
            };
        }

        private void SetupStatusTimer()
        {
            _statusTimer = new DispatcherTimer();
            _statusTimer.Interval = TimeSpan.FromMilliseconds(ChannelCheckIntervalMs);
            _statusTimer.Tick += StatusTimer_Tick;
        }

        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            // Stops ticks that still run after a result is shown or after the model is detached.
            if (_isResultShown || _deviceModel == null)
            {
                return;
            }

            // Timeout: without a switch reply, succeed only if the read-back channel equals the target.
            if (DateTime.Now >= _switchDeadline)
            {
                // E.g. target 3 with Channel read back as 3 gives success; Channel 2, or a target
                // of 0 or below, gives failure.
                bool shouldTreatAsSuccess =
                    !_receivedChannelSwitchReply &&
                    _targetChannel > 0 &&
                    _deviceModel.Channel == _targetChannel;

                ShowResult(shouldTreatAsSuccess);
                return;
            }

            // Before the deadline each tick only requests another read; the outcome comes from the
            // event or the deadline.
            RequestChannelRefresh();
        }

        private void DeviceModel_OnChannelSwitchResult(object sender, DeviceModel.ChannelSwitchResultEventArgs e)
        {
            // Ensure UI updates happen on UI thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Rechecked on the UI thread because the timeout path may have shown a result
                // between the event and this dispatch.
                if (_isResultShown)
                {
                    return;
                }

                _receivedChannelSwitchReply = true;
                ShowResult(e.IsSuccess);
            }));
        }

        private void ShowChangingState()
        {
            Grid_ChannelChanging.Visibility = Visibility.Visible;
            Grid_ChannelChangeSucceed.Visibility = Visibility.Collapsed;
            Grid_ChannelChangeFailed.Visibility = Visibility.Collapsed;
            Btn_TopClose.Visibility = Visibility.Collapsed;

            _currentImageIndex = 0;
            // Restarts the animation from the first frame for each new switch.
            Image_Updating.Source = new BitmapImage(new Uri(_imagePaths[_currentImageIndex], UriKind.Relative));

            _animationTimer.Start();
        }

        private void ShowResult(bool isSuccess)
        {
            // Both the event handler and the timeout path call this; the flag lets only the first
            // caller change the view.
            if (_isResultShown)
            {
                return;
            }

            _isResultShown = true;
            StopTimers();

            Grid_ChannelChanging.Visibility = Visibility.Collapsed;
            Grid_ChannelChangeSucceed.Visibility = isSuccess ? Visibility.Visible : Visibility.Collapsed;
            Grid_ChannelChangeFailed.Visibility = isSuccess ? Visibility.Collapsed : Visibility.Visible;
            // The close button stays collapsed during the switch and appears only together with a
            // result.
            Btn_TopClose.Visibility = Visibility.Visible;
        }

        private void StopTimers()
        {
            _statusTimer?.Stop();
            _animationTimer?.Stop();
        }

        private void RequestChannelRefresh()
        {
            try
            {
                _deviceModel?.Pc2Mcu_GetChannel();
            }
            catch (Exception)
            {
                // Keep waiting until timeout if read request fails.
            }
        }

        private void DetachDeviceModel()
        {
            if (_deviceModel != null)
            {
                _deviceModel.OnChannelSwitchResult -= DeviceModel_OnChannelSwitchResult;
                _deviceModel.isLock = false;
                // With the model nulled, StatusTimer_Tick and RequestChannelRefresh do nothing
                // until the next ShowWithMask.
                _deviceModel = null;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        // 打开外部浏览器浏览
        private void Click_Help(object sender, RoutedEventArgs e)
        {
            // 获取存储的URL
            var url = (string)FindResource("QA_Help_Url");

            // 使用默认浏览器打开URL
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true // 使用系统默认浏览器打开
            });
        }
    }
}
