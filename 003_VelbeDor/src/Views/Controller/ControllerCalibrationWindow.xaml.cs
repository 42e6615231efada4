/*
 * Hosts the calibration pages. Pressing within the top 60 units and moving the mouse drags the
 * window. Space runs the current page's calibration step. Calibration calls are passed on to
 * _ControllerWindow when it is set.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using VelbeDor.Services;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// ControllerCalibrationWindow.xaml
    /// </summary>
    public partial class ControllerCalibrationWindow : NavigationWindow
    {
        private Point _pressedPosition;
        private bool _isDragMoved;

        private CalibrationManager _CalibrationManager;

        /// <summary>
        /// Set by ControllerWindow, whose joystick calibration calls these pages drive.
        /// </summary>
        internal ControllerWindow? _ControllerWindow;

        public ControllerCalibrationWindow(CalibrationManager calibrationManager)
        {
            InitializeComponent();
            _CalibrationManager = calibrationManager;
        }

        private void NavigationWindow_PreviewMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            _pressedPosition = e.GetPosition(this);
        }

        private void NavigationWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only if the left button is still down, the pointer has moved since the
            // press, and the press was at Y ≤ 60. A press at Y = 80 never drags.
            if ((Mouse.LeftButton == MouseButtonState.Pressed) &&
                (_pressedPosition != e.GetPosition(this)) && (_pressedPosition.Y <= 60))
            {
                _isDragMoved = true;
                DragMove();
            }
        }

        private void NavigationWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the release handled after a drag keeps the page's controls from treating it
            // as a click.
            if (_isDragMoved)
            {
                _isDragMoved = false;
                e.Handled = true;
            }
        }

        public void JoyCalibCenter()
        {
            // Does nothing while _ControllerWindow is null.
            _ControllerWindow?.JoyCalibCenter();
        }

        public void JoyCalibRange(bool start)
        {
            _ControllerWindow?.JoyCalibRange(start);
        }

        private void NavigationWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Content is cast without a check. Pages other than these two ignore Space.
                var page = (FrameworkElement)Content;
                if (page is Calib_CenterPoint cp) cp.Calibration();
                else if (page is Calib_Area ca) ca.Calibration();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Hiding and cancelling the close keeps this instance alive so it can be shown again.
            Hide();
            e.Cancel = true;
        }
    }
}
