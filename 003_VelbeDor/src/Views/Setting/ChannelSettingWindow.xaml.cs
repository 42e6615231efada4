/*
 * Runs a pairing dialog for a left- or right-hand device. Init subscribes to the device model's
 * pairing-result event, picks the title and guide images by hand type and starts pairing. Starting
 * pairing shows the panel for the current language and starts a one-second icon animation. A
 * pairing result, marshalled to the UI thread, ends pairing with a success panel, or with a
 * failure panel after telling the device to exit pairing mode and stop receiving. ShowWithMask
 * disables and centres on the owner, Hide unsubscribes and re-enables it, and closing is turned
 * into Hide.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelbeDor.Models;
using VelbeDor.Setting;

namespace VelbeDor.Views.Setting
{
    /// <summary>
    /// ChannelSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelSettingWindow : Window
    {

        private SerialPort _SerialPort;
        private DeviceModel _DeviceModel;

        // 自定义属性，用于保存定时器，它将用于计算配对的时间
        private Timer _PairingTimer;

        // 当前指针是否处于配对状态
        public bool _isPairing;

        // 自定义属性，用于保存AP运新提示界面的定时器
        private DispatcherTimer _animationTimer;

        // 自定义属性，用于保存图片索引
        private int _currentImageIndex;

        // 自定义属性，用于保存AP运新提示界面图片资源
        private readonly string[] _imagePaths = new[]
        {
            "/Icons/renewal-img01-30x30@1x.png",
            "/Icons/renewal-img02-30x30@1x.png",
            "/Icons/renewal-img03-30x30@1x.png"
        };

        /// <summary>
        /// Left-hand devices use the Left paths and any other hand type the Right ones, chosen in
        /// UpdatePairingImagesByHandType.
        /// </summary>
        private const string RightHandPairingImagePath = "/Icons/instructions-img-260x185@1x.png";
        private const string LeftHandPairingImagePath = "/Icons/left-step-img-260x185.png";
        private const string RightHandPairingSuccessImagePath = "/Icons/succeed-img-260x185@1x.png";
        private const string LeftHandPairingSuccessImagePath = "/Icons/left-img-260x185@1x.png";

        // 自定义属性，保存打开该窗口的窗口，以便遮罩层能够正确绑定
        private Window _ownerWindow;

        public ChannelSettingWindow()
        {
            InitializeComponent();

            // Keeps the dialog above other windows while its owner is disabled.
            Topmost = true;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        // Init方法，传入设备模型和频道
        public void Init(DeviceModel device_model, short channel)
        {
            // device_model must be non-null: it is dereferenced right away to subscribe and to
            // read HandType.
            _DeviceModel = device_model;
            _SerialPort = null;

            // Hide removes this subscription, so pair each Init with a Hide to keep the handler
            // attached once.
            _DeviceModel.OnPairingResult += OnDevicePairingResult;

            // Any hand type other than Left takes the right-hand title.
            if (_DeviceModel.HandType == HandType.Left)
            {
                Text_Title.Text = $"{FindResource("ChannelSettingWindow_LeftTitle")}";
            }
            else
            {
                Text_Title.Text = $"{FindResource("ChannelSettingWindow_RightTitle")}";
            }

            UpdatePairingImagesByHandType(_DeviceModel.HandType);

            // 启动配对
            StartPairing();
        }

        public void ShowWithMask(Window owner)
        {
            _ownerWindow = owner;
            Owner = owner;
            if (owner != null)
            {
                owner.IsEnabled = false;
            }

            // 计算弹窗位置以实现居中
            if (owner != null)
            {
                // E.g. owner Top 50 and Height 600 with this Height 300 gives Top 50 + 150 = 200.
                Left = owner.Left + (owner.Width - Width) / 2;
                Top = owner.Top + (owner.Height - Height) / 2;
            }

            Show();
        }

        /// <summary>
        /// Declared with new, so only calls through a ChannelSettingWindow reference run this
        /// cleanup; it sends nothing to the device, which is why the exit and cancel handlers call
        /// CancelPairing first.
        /// </summary>
        public new void Hide()
        {
            if (_DeviceModel != null)
            {
                _DeviceModel.OnPairingResult -= OnDevicePairingResult;
            }
            if (_ownerWindow != null)
            {
                _ownerWindow.IsEnabled = true;
            }

            base.Hide();
        }

        // 启动配对
        private void StartPairing()
        {
            // _isPairing gates CancelPairing: the exit-pairing command is sent on cancel only
            // while this is true.
            _isPairing = true;

            // 显示配对版面，隐藏配对完成的版面
            switch (OSCManager.LanguageIndex)
            {
                // LanguageIndex is a string: "0" shows the ZH panel, "1" EN and "2" JP; any other
                // value leaves all three panels as they were.
                case "0":
                    Grid_Match_ZH.Visibility = Visibility.Visible;
                    Grid_Match_JP.Visibility = Visibility.Hidden;
                    Grid_Match_EN.Visibility = Visibility.Hidden;
                    break;
                case "1":
                    Grid_Match_ZH.Visibility = Visibility.Hidden;
                    Grid_Match_JP.Visibility = Visibility.Hidden;
                    Grid_Match_EN.Visibility = Visibility.Visible;
                    break;
                case "2":
                    Grid_Match_ZH.Visibility = Visibility.Hidden;
                    Grid_Match_JP.Visibility = Visibility.Visible;
                    Grid_Match_EN.Visibility = Visibility.Hidden;
                    break;
            }

            // Both result panels are hidden so a repeated pairing starts from the in-progress
            // view.
            Grid_MatchFailed.Visibility = Visibility.Hidden;
            Grid_MatchSucceed.Visibility = Visibility.Hidden;

            // 配对动画
            SetupImageAnimation();
        }

        // 结束配对
        private void StopPairing(bool isSuccess)
        {
            // Clearing the flag first means a later cancel or exit does not send exit-pairing
            // again.
            _isPairing = false;

            // 停止动画
            _animationTimer?.Stop();

            // 如果配对成功
            if (isSuccess)
            {
                // 隐藏配对页面和相应的按钮
                Grid_Match_ZH.Visibility = Visibility.Hidden;
                Grid_Match_JP.Visibility = Visibility.Hidden;
                Grid_Match_EN.Visibility = Visibility.Hidden;
                Grid_MatchFailed.Visibility = Visibility.Hidden;

                // 展示配对成功的页面
                Grid_MatchSucceed.Visibility = Visibility.Visible;
            }
            else  // 配对失败
            {
                // 发送结束配对模式的消息
                _DeviceModel.Pc2Mcu_ExitPairingMode();
                // Short pause between the two device commands; because this runs inside
                // Dispatcher.Invoke it blocks the UI thread for about 20 ms.
                Thread.Sleep(20);
                // 发送关闭频道接收的消息
                _DeviceModel.Pc2Mcu_StopReceive(1);

                // 隐藏配对页面和相应的按钮
                Grid_Match_ZH.Visibility = Visibility.Hidden;
                Grid_Match_JP.Visibility = Visibility.Hidden;
                Grid_Match_EN.Visibility = Visibility.Hidden;

                // 展示配对失败的页面
                Grid_MatchFailed.Visibility = Visibility.Visible;
                Grid_MatchSucceed.Visibility = Visibility.Hidden;
            }
        }

        // 页面退出按钮逻辑
        private void Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            // Cancel runs first, so the device is told to leave pairing mode only when a pairing
            // is still in progress.
            CancelPairing();
            Hide();
        }

        // 取消配对
        private void CancelPairing()
        {
            if (_isPairing && _DeviceModel != null)
            {
                _DeviceModel.Pc2Mcu_ExitPairingMode();

                // 停止动画
                if (_animationTimer != null)
                {
                    _animationTimer.Stop();
                    // Nulling the timer means the next SetupImageAnimation's null-conditional Stop
                    // has nothing to stop.
                    _animationTimer = null;
                }

                _isPairing = false;
            }
        }

        // 弹窗最小化按钮逻辑
        private void Minimize_Btn(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        // 弹窗取消按钮逻辑
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            CancelPairing();
            Hide();
        }

        // 弹窗继续按钮逻辑
        private void OnUpdated(object sender, RoutedEventArgs e)
        {
            // Continue only hides; it sends no exit-pairing command even if _isPairing is still
            // true.
            Hide();
        }

        // 限制文本框输入内容
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that is not all digits, e.g. "7" passes while "a" or "-" is
            // blocked.
            e.Handled = !IsTextAllowed(e.Text);
        }

        // 限制文本框输入内容
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because WPF text boxes do not pass it through
            // PreviewTextInput.
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        // 限制输入内容为数字
        private static bool IsTextAllowed(string text)
        {
            // The pattern needs at least one digit, so an empty string fails; a new Regex is built
            // on every call.
            Regex regex = new Regex("^[0-9]+$"); // 匹配数字
            return regex.IsMatch(text);
        }

        // 粘贴时过滤非数字
        internal static void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-string data is refused outright; string data is refused unless every character
            // is a digit, e.g. "123" pastes but "12 3" does not.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedText = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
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
        // 重写OnClosing以确保关闭时重置
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        // 更新图片动画方法
        private void SetupImageAnimation()
        {
            // Each call stops a timer still running from an earlier pairing and makes a new one.
            _animationTimer?.Stop();
            // Ticks every 1000 ms and moves all three language images together, so whichever panel
            // is visible animates in step.
            _animationTimer = new DispatcherTimer();
            _animationTimer.Tick += (sender, e) =>
            {
                // The index is not reset here, so a new pairing resumes from the frame the
                // previous one stopped on.
                _currentImageIndex = (_currentImageIndex + 1) % _imagePaths.Length;
                Image_Updating.Source = new BitmapImage(new Uri(_imagePaths[_currentImageIndex], UriKind.Relative));
                Image_Updating_JP.Source = new BitmapImage(new Uri(_imagePaths[_currentImageIndex], UriKind.Relative));
                Image_Updating_EN.Source = new BitmapImage(new Uri(_imagePaths[_currentImageIndex], UriKind.Relative));
            };
            _animationTimer.Interval = TimeSpan.FromMilliseconds(1000);

            _animationTimer.Start();
        }

        // 收到配对结果后的处理
        private void OnDevicePairingResult(object sender, DeviceModel.PairingResultEventArgs e)
        {
            // Invoke blocks the raising thread until this UI work finishes, including the 20 ms
            // pause on the failure path.
            Dispatcher.Invoke(() =>
            {
                // 如果是配对成功
                if (e.IsSuccess)
                {
                    // Success updates the view only when a model is set; failure calls StopPairing
                    // without this check.
                    if (_DeviceModel != null)
                    {
                        StopPairing(true);
                    }
                }
                else
                {
                    StopPairing(false);
                }
            });
        }

        // 根据左右手切换配对引导图片
        private void UpdatePairingImagesByHandType(HandType handType)
        {
            string pairingImagePath = handType == HandType.Left
                ? LeftHandPairingImagePath
                : RightHandPairingImagePath;
            string pairingSuccessImagePath = handType == HandType.Left
            ? LeftHandPairingSuccessImagePath
            : RightHandPairingSuccessImagePath;

            // All three language panels get the same guide image; only the result image differs by
            // hand.
            Image_Pairing_ZH.Source = new BitmapImage(new Uri(pairingImagePath, UriKind.Relative));
            Image_Pairing_JP.Source = new BitmapImage(new Uri(pairingImagePath, UriKind.Relative));
            Image_Pairing_EN.Source = new BitmapImage(new Uri(pairingImagePath, UriKind.Relative));
            Image_PairingResult.Source = new BitmapImage(new Uri(pairingSuccessImagePath, UriKind.Relative));
        }
    }
}
