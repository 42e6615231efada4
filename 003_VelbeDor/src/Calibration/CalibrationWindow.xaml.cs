using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using VelbeDor.Services;

namespace VelbeDor.Calibration
{
    /// <summary>
    /// 校正ウインドウ 中身はページで実装
    /// </summary>
    public partial class CalibrationWindow : NavigationWindow
    {
        /// <summary>
        /// Client point where the left button went down; the move handler compares against it so a
        /// plain click never starts a drag.
        /// </summary>
        private Point _pressedPosition;
        /// <summary>
        /// Set only when DragMove ran, so the button-up that ends a drag can be swallowed instead
        /// of reaching the page as a click; cleared again at the next press.
        /// </summary>
        private bool _isDragMoved;

        /// <summary>
        /// キャリブレーションの操作を共有するインスタンス
        /// </summary>
        public readonly CalibrationManager _CalibrationManager;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="calibrationManager">校正マネージャ</param>
        public CalibrationWindow(CalibrationManager calibrationManager)
        {
            _CalibrationManager = calibrationManager;
            InitializeComponent();
            // Visibility drives the zero pulse, so hiding instead of closing also stops it and
            // showing again restarts it.
            this.IsVisibleChanged += CalibrationWindow_IsVisibleChanged;

        }

        /// <summary>
        /// Starts the manager's zero pulse while the window is visible and stops it when hidden,
        /// whether hidden by the ✕, a page's Exit or finishing.
        /// </summary>
        private void CalibrationWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                _CalibrationManager.StartZeroPulse();
            }
            else
            {
                _CalibrationManager.StopZeroPulse();

            }
        }

        /// <summary>
        /// 校正ウインドウを表示するメソッド
        /// </summary>
        public async void Show(bool is_auto = false)
        {
            // The window must be shown before navigating, since the first step page reads its
            // parent window to reach the calibration manager.
            base.Show();

            // 直前のウィンドウを閉じるまで待機
            if (is_auto)
            {
                // The spoken prompt starts before navigation so it lines up with the first step's
                // countdown.
                SoundPlayerHelper.PlayCalibrationSoundAsync("Calib_Step1");
                await Task.Delay(100);
                base.Navigate(new Uri("/Calibration/Calib_Step1.xaml", UriKind.Relative));
                // The handler is attached after Navigate is called and removes itself on the first
                // Navigated event.
                base.Navigated += CalibrationWindow_Navigated;
            }
        }

        // 一度だけ呼ばれるようにハンドラを解除する
        private void CalibrationWindow_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Detaches on the first navigation so later page changes do not reach this handler.
            base.Navigated -= CalibrationWindow_Navigated;
        }

        /// <summary>
        /// メインページが表示されているときに校正を開始するメソッド
        /// </summary>
        public void AutoCalibrate()
        {
            // この時点でウィンドウのコンテンツが存在しないときは何もしない
            if (base.Content is Calib_MainPage mainPage)
            {
                // Runs the same path as the page's button, moving to step one and playing its
                // prompt; nothing happens on any other page.
                mainPage.ButtonCalibration_Click(new object(), new RoutedEventArgs());
                return;
            }

        }

        /// <summary>
        /// ウインドウがドラッグして移動させられるようにする。
        /// 3つのイベントがドラッグを可能にするために必要
        /// </summary>
        private void NavigationWindow_PreviewMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            _pressedPosition = e.GetPosition(this);
            // DragMove's own loop takes the button-up that ends a drag, so the flag is cleared at
            // the next press and that press's button-up reaches the page.
            _isDragMoved = false;
        }

        private void NavigationWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only when the pointer has actually moved while the button is held.
            if (Mouse.LeftButton == MouseButtonState.Pressed && !_pressedPosition.Equals(e.GetPosition(this)))
            {
                // Only presses within the top 60 pixels of the window move it, so controls below
                // stay clickable.
                if (_pressedPosition.Y <= 60)
                {
                    _isDragMoved = true;
                    DragMove();
                }
            }
        }

        private void NavigationWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragMoved)
            {
                _isDragMoved = false;
                // Marking the button-up handled keeps the end of a drag from acting as a click on
                // the page under the pointer.
                e.Handled = true;
            }
        }

        /// <summary>
        /// ウインドウの右上にある✕を押したときの挙動を変更 ウインドウを閉じずに隠す
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Hiding and cancelling keeps this instance and its manager alive for the next Show;
            // the window is never really closed.
            base.Hide();
            e.Cancel = true;
        }



        /// <summary>
        /// メインページ表示中にスペースキーを押すと校正を開始する
        /// </summary>
        private void NavigationWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // この時点でウィンドウのコンテンツが存在しないときは何もしない
                if (base.Content is Calib_MainPage mainPage)
                {
                    // Space acts like the start button, but only while the main page is current.
                    mainPage.ButtonCalibration_Click(new object(), new RoutedEventArgs());

                }
            }
        }

    }
}
