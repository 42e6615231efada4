/*
 * A dialog that pairs two hand devices. Init resets state and subscribes to each DeviceModel's
 * OnPairingResult. It then shows the pairing grid with a cycling loading image and asks the left
 * model to enter 1-to-2 pairing mode. Results are marshalled to the UI thread. Any failure
 * switches to the failed grid, and success on both hands switches to the success grid.
 * ShowWithMask disables and centres over the owner window. Hide and window closing both exit
 * pairing mode, stop the timer, unsubscribe and re-enable the owner, and closing is cancelled so
 * Init can reuse the instance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelbeDor.Models;
using VelbeDor.Setting;

namespace VelbeDor.Views.Setting
{
    /// <summary>
    /// 1 对 2 配对窗口
    /// </summary>
    public partial class PairingWindow1To2 : Window
    {
        /// <summary>
        /// These brushes are shared by every instance. The ?? fallback applies only when the
        /// converted value is not a Brush.
        /// </summary>
        private static readonly Brush ConnectedBrush =
            new BrushConverter().ConvertFromString("#24CD81") as Brush
            ?? Brushes.LimeGreen;

        private static readonly Brush DisconnectedBrush =
            new BrushConverter().ConvertFromString("#6F6F6F") as Brush
            ?? Brushes.Gray;

        /// <summary>
        /// The timer cycles through these three frames, and the index wraps modulo the array's
        /// length.
        /// </summary>
        private readonly string[] _imagePaths = new[]
        {
            "/Icons/renewal-img01-30x30@1x.png",
            "/Icons/renewal-img02-30x30@1x.png",
            "/Icons/renewal-img03-30x30@1x.png"
        };

        /// <summary>
        /// These stay null until Init, which is why the helpers below check for null.
        /// </summary>
        private DeviceModel? _leftDeviceModel;
        private DeviceModel? _rightDeviceModel;
        private Window? _ownerWindow;
        private DispatcherTimer? _animationTimer;
        private int _currentImageIndex;
        private bool _leftPaired;
        private bool _rightPaired;
        /// <summary>
        /// Once true, later pairing results are ignored. The success state, the failed state and
        /// cleanup set it, and ShowPairingState clears it.
        /// </summary>
        private bool _hasFinished;

        public PairingWindow1To2()
        {
            InitializeComponent();
            Topmost = true;
            ApplyLanguageLayout();
        }

        /// <summary>
        /// 初始化并开始双手配对。
        /// </summary>
        public void Init(DeviceModel leftDeviceModel, DeviceModel rightDeviceModel)
        {
            // Detaching from the previous models first means a repeated Init neither leaves old
            // handlers attached nor subscribes twice.
            UnsubscribeFromEvents();
            ApplyLanguageLayout();

            _leftDeviceModel = leftDeviceModel;
            _rightDeviceModel = rightDeviceModel;
            _leftPaired = false;
            _rightPaired = false;
            _hasFinished = false;
            _currentImageIndex = 0;

            _leftDeviceModel.OnPairingResult += OnDevicePairingResult;
            // When one model serves both hands, it is subscribed only once, so each result reaches
            // the handler once.
            if (!ReferenceEquals(_leftDeviceModel, _rightDeviceModel))
            {
                _rightDeviceModel.OnPairingResult += OnDevicePairingResult;
            }

            // The status labels and pairing grid are set before the device command is sent, so the
            // pairing view is in place when results arrive.
            UpdateAllHandStatus();
            ShowPairingState();
            EnterPairingMode();
        }

        public void ShowWithMask(Window owner)
        {
            _ownerWindow = owner;
            Owner = owner;

            // With a null owner, no mask is applied and no centring is done. Example: owner Left
            // 100 and Width 800 with this Width 400 gives Left 100 + (800 − 400) / 2 = 300.
            if (owner != null)
            {
                owner.IsEnabled = false;
                Left = owner.Left + (owner.Width - Width) / 2;
                Top = owner.Top + (owner.Height - Height) / 2;
            }

            Show();
        }

        /// <summary>
        /// Because this hides Window.Hide with new, only calls made through this type run the
        /// cleanup. A call through a Window reference goes straight to the base Hide.
        /// </summary>
        public new void Hide()
        {
            CleanupPairing();
            RestoreOwnerWindow();
            base.Hide();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }

        private void Btn_Complete_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// This repeats Hide's cleanup but calls base.Hide directly. Cancelling the close keeps the
        /// instance usable for another Init.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            CleanupPairing();
            RestoreOwnerWindow();
            base.Hide();
            e.Cancel = true;
        }

        private void ApplyLanguageLayout()
        {
            // A LanguageIndex of "1" selects the _EN button style, and any other value selects the
            // default style.
            var buttonStyleKey = OSCManager.LanguageIndex == "1" ? "Btn_Select_EN" : "Btn_Select";
            var buttonStyle = FindResource(buttonStyleKey) as Style;
            Btn_Complete.Style = buttonStyle;
            Btn_Close.Style = buttonStyle;
        }

        private void ShowPairingState()
        {
            _hasFinished = false;
            Grid_Pairing.Visibility = Visibility.Visible;
            Grid_Success.Visibility = Visibility.Hidden;
            Grid_Failed.Visibility = Visibility.Hidden;
            StartAnimation();
        }

        private void ShowSuccessState()
        {
            _hasFinished = true;
            StopAnimation();
            UpdateAllHandStatus();
            Grid_Pairing.Visibility = Visibility.Hidden;
            Grid_Success.Visibility = Visibility.Visible;
            Grid_Failed.Visibility = Visibility.Hidden;
        }

        private void ShowFailedState()
        {
            _hasFinished = true;
            StopAnimation();
            // Only failure sends the exit command here. On success, the device leaves pairing mode
            // later, when CleanupPairing runs on hide.
            ExitPairingMode();
            UpdateAllHandStatus();
            Grid_Pairing.Visibility = Visibility.Hidden;
            Grid_Success.Visibility = Visibility.Hidden;
            Grid_Failed.Visibility = Visibility.Visible;
        }

        private void StartAnimation()
        {
            // Stopping first ensures a restart never leaves a second timer ticking.
            StopAnimation();
            _animationTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _animationTimer.Tick += AnimationTimer_Tick;
            _animationTimer.Start();
            // The first frame appears at once, and ticks follow every second.
            UpdateLoadingImages();
        }

        private void UpdateLoadingImages()
        {
            // One new bitmap per tick is shared by the loading image and all six hand brushes, so
            // every grid animates in step.
            var imageSource = new BitmapImage(new Uri(_imagePaths[_currentImageIndex], UriKind.Relative));
            Image_Loading.Source = imageSource;
            ImageBrush_PairingLeft.ImageSource = imageSource;
            ImageBrush_PairingRight.ImageSource = imageSource;
            ImageBrush_SuccessLeft.ImageSource = imageSource;
            ImageBrush_SuccessRight.ImageSource = imageSource;
            ImageBrush_FailedLeft.ImageSource = imageSource;
            ImageBrush_FailedRight.ImageSource = imageSource;
        }

        private void StopAnimation()
        {
            // The null check lets StopAnimation be called any number of times, for example from
            // both ShowFailedState and CleanupPairing.
            if (_animationTimer != null)
            {
                _animationTimer.Tick -= AnimationTimer_Tick;
                _animationTimer.Stop();
                _animationTimer = null;
            }
        }

        private void AnimationTimer_Tick(object? sender, EventArgs e)
        {
            // Example: index 2 gives (2 + 1) % 3 = 0, back to the first frame.
            _currentImageIndex = (_currentImageIndex + 1) % _imagePaths.Length;
            UpdateLoadingImages();
        }

        private void OnDevicePairingResult(object? sender, DeviceModel.PairingResultEventArgs e)
        {
            // Invoke runs the body on the UI thread and blocks the raising thread until the body
            // finishes. That keeps the flags and the controls touched from one thread only.
            Dispatcher.Invoke(() =>
            {
                // This also drops results already queued on the dispatcher when cleanup ran.
                if (_hasFinished)
                {
                    return;
                }

                // A result is matched to a hand by reference; with a shared model, whose one pairing
                // serves both hands, a success counts for both.
                if (ReferenceEquals(sender, _leftDeviceModel) && e.IsSuccess)
                {
                    _leftPaired = true;
                    UpdateAllHandStatus();
                }
                if (ReferenceEquals(sender, _rightDeviceModel) && e.IsSuccess)
                {
                    _rightPaired = true;
                    UpdateAllHandStatus();
                }

                // Any failure ends the attempt. Before the failed grid appears, a hand whose
                // HandConnectStatus is 0 or more is still marked connected, so its real link
                // shows.
                if (!e.IsSuccess)
                {
                    _leftPaired = _leftPaired || IsDeviceConnected(_leftDeviceModel);
                    _rightPaired = _rightPaired || IsDeviceConnected(_rightDeviceModel);
                    ShowFailedState();
                    return;
                }

                // Example: a left success alone leaves the pairing grid up. The right success then
                // makes both flags true and shows the success grid.
                if (_leftPaired && _rightPaired)
                {
                    ShowSuccessState();
                }
            });
        }

        /// <summary>
        /// All three grids read the same two flags, so whichever grid is visible shows the current
        /// state.
        /// </summary>
        private void UpdateAllHandStatus()
        {
            UpdateHandStatus(Text_PairingLeftStatus, Ellipse_PairingLeft, Rect_PairingLeft, _leftPaired);
            UpdateHandStatus(Text_PairingRightStatus, Ellipse_PairingRight, Rect_PairingRight, _rightPaired);
            UpdateHandStatus(Text_SuccessLeftStatus, Ellipse_SuccessLeft, Rect_SuccessLeft, _leftPaired);
            UpdateHandStatus(Text_SuccessRightStatus, Ellipse_SuccessRight, Rect_SuccessRight, _rightPaired);
            UpdateHandStatus(Text_FailedLeftStatus, Ellipse_FailedLeft, Rect_FailedLeft, _leftPaired);
            UpdateHandStatus(Text_FailedRightStatus, Ellipse_FailedRight, Rect_FailedRight, _rightPaired);
        }

        private static void UpdateHandStatus(TextBlock textBlock, System.Windows.Shapes.Ellipse indicator,
            System.Windows.Shapes.Rectangle loadIndicator, bool isConnected)
        {
            // The text is bound by resource reference, so it follows later changes to the resource
            // dictionaries. A connected hand shows green text and a visible dot with the loading
            // rectangle collapsed. An unconnected hand shows grey text, a collapsed dot and a
            // visible loading rectangle.
            var resourceKey = isConnected
                ? "PairingWindow1To2_Connected"
                : "PairingWindow1To2_NotConnected";
            textBlock.SetResourceReference(TextBlock.TextProperty, resourceKey);
            indicator.Fill = isConnected ? ConnectedBrush : DisconnectedBrush;
            textBlock.Foreground = isConnected ? ConnectedBrush : DisconnectedBrush;
            indicator.Visibility = isConnected ? Visibility.Visible : Visibility.Collapsed;
            loadIndicator.Visibility = isConnected ? Visibility.Collapsed : Visibility.Visible;
        }

        private void EnterPairingMode()
        {
            // Only the left model receives the enter and exit commands. The right model is only
            // listened to.
            _leftDeviceModel?.Pc2Mcu_EnterPairingMode1To2(60);
        }

        private void ExitPairingMode()
        {
            _leftDeviceModel?.Pc2Mcu_ExitPairingMode1To2();
        }

        private void CleanupPairing()
        {
            ExitPairingMode();
            StopAnimation();
            UnsubscribeFromEvents();
            // Setting the flag after unsubscribing makes any result still waiting on the
            // dispatcher be ignored.
            _hasFinished = true;
        }

        private void UnsubscribeFromEvents()
        {
            if (_leftDeviceModel != null)
            {
                _leftDeviceModel.OnPairingResult -= OnDevicePairingResult;
            }

            // This mirrors Init, which subscribes a shared model only once.
            if (_rightDeviceModel != null && !ReferenceEquals(_leftDeviceModel, _rightDeviceModel))
            {
                _rightDeviceModel.OnPairingResult -= OnDevicePairingResult;
            }
        }

        private void RestoreOwnerWindow()
        {
            if (_ownerWindow != null)
            {
                _ownerWindow.IsEnabled = true;
            }
        }

        private static bool IsDeviceConnected(DeviceModel? deviceModel)
        {
            // A null model or a negative status counts as not connected.
            return deviceModel != null && deviceModel.HandConnectStatus >= 0;
        }
    }
}
