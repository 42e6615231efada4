/*
 * Runs the left- and right-hand vibration test buttons. A click sends a one-shot SendVibration_V2
 * command for that hand and keeps the button highlighted for one second. Each hand has two
 * buttons, the strong one at 1000 and the other at 500. The two buttons of a hand share a pair of
 * busy flags and one outline, so only one of them runs at a time, while the two hands stay
 * independent. After the delay, a pool thread clears the flag on the UI thread, greys the shared
 * outline once both flags of that hand are clear, and then calls VibrationBtnStyleChangeTo, which
 * marshals its own updates to the dispatcher.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using VelbeDor.Models;
using VelbeDor.Services;

namespace VelbeDor.Views.Controller
{
    public partial class ControllerWindow : Window
    {
        #region 高级震动反馈测试_左手震动设备

        /// <summary>
        /// Click handler for the left strong button. It ignores clicks while either left flag is
        /// set. For example, if the strong button is clicked at t=0, a click on the other left
        /// button at t=0.5 s is dropped, and both are accepted again once the flag is cleared at
        /// about t=1 s.
        /// </summary>
        private void LeftHandStrongVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            if (_lv2sbtnUsing == true || _lv2wbtnUsing == true)
                return;
            // Clicks are dropped while the left advanced-vibration panel is not visible, so a
            // hidden button never starts a vibration.
            if (this.VibrationFeedBackLeftV2.Visibility != Visibility.Visible)
                return;
            // The flag is set before the style call so that the call renders the selected state,
            // and so that any click arriving during the next second is rejected by the guard
            // above.
            _lv2sbtnUsing = true;
            this.LV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.VibrationBtnStyleChangeTo(_lv2sbtnUsing, LV2SBtnLine, LV2SBtnText, LV2SBtnBackground, LV2SBtnBackgroundSelected, LV2SBtnIcon, LV2SBtnIconSelected);
            (_DeviceManager as DeviceManager).SendVibration_V2(
                HandType.Left,
                2,
                100,
                1000,
                1000);
            // The reset runs on a pool thread so that the one-second wait does not block the UI
            // thread; the blocking Wait only holds that pool thread.
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Clearing the flag inside the dispatcher call keeps every write to the busy
                    // flags on the UI thread.
                    _lv2sbtnUsing = false;
                    // The shared outline returns to grey only when neither left button is busy.
                    if (_lv2sbtnUsing == false && _lv2wbtnUsing == false)
                    {
                        this.LV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                    }
                });
                // This runs after Invoke has returned, so it reads the flag after it was cleared
                // and normally restyles the button as unselected; the style method dispatches to
                // the UI thread itself.
                this.VibrationBtnStyleChangeTo(_lv2sbtnUsing, LV2SBtnLine, LV2SBtnText, LV2SBtnBackground, LV2SBtnBackgroundSelected, LV2SBtnIcon, LV2SBtnIconSelected);
            });
        }

        /// <summary>
        /// Handler for the other left button. It shares both left flags and LV2BtnLine with the
        /// strong button, so each blocks the other for one second.
        /// </summary>
        private void LeftHandVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            // As the strong button, at half the strength (500).
            if (_lv2wbtnUsing == true || _lv2sbtnUsing == true)
                return;
            if (this.VibrationFeedBackLeftV2.Visibility != Visibility.Visible)
                return;
            _lv2wbtnUsing = true;
            this.LV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.VibrationBtnStyleChangeTo(_lv2wbtnUsing, LV2WBtnLine, LV2WBtnText, LV2WBtnBackground, LV2WBtnBackgroundSelected, LV2WBtnIcon, LV2WBtnIconSelected);
            (_DeviceManager as DeviceManager).SendVibration_V2(
                HandType.Left,
                2,
                100,
                500,
                1000);
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _lv2wbtnUsing = false;
                    if (_lv2wbtnUsing == false && _lv2sbtnUsing == false)
                    {
                        this.LV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                    }
                });
                this.VibrationBtnStyleChangeTo(_lv2wbtnUsing, LV2WBtnLine, LV2WBtnText, LV2WBtnBackground, LV2WBtnBackgroundSelected, LV2WBtnIcon, LV2WBtnIconSelected);
            });
        }

        private void RightHandStrongVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            // As the left strong button, on the right hand.
            if (_rv2sbtnUsing == true || _rv2wbtnUsing == true)
                return;
            if (this.VibrationFeedBackRightV2.Visibility != Visibility.Visible)
                return;
            // Only the right-hand flags are checked and set here, so a left-hand vibration can run
            // at the same time.
            _rv2sbtnUsing = true;
            this.RV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.VibrationBtnStyleChangeTo(_rv2sbtnUsing, RV2SBtnLine, RV2SBtnText, RV2SBtnBackground, RV2SBtnBackgroundSelected, RV2SBtnIcon, RV2SBtnIconSelected);
            (_DeviceManager as DeviceManager).SendVibration_V2(
                HandType.Right,
                2,
                100,
                1000,
                1000);
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _rv2sbtnUsing = false;
                    if (_rv2sbtnUsing == false && _rv2wbtnUsing == false)
                    {
                        this.RV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                    }
                });
                this.VibrationBtnStyleChangeTo(_rv2sbtnUsing, RV2SBtnLine, RV2SBtnText, RV2SBtnBackground, RV2SBtnBackgroundSelected, RV2SBtnIcon, RV2SBtnIconSelected);
            });
        }

        private void RightHandVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            // As the right strong button, at half the strength (500).
            if (_rv2wbtnUsing == true || _rv2sbtnUsing == true)
                return;
            if (this.VibrationFeedBackRightV2.Visibility != Visibility.Visible)
                return;
            _rv2wbtnUsing = true;
            this.RV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.VibrationBtnStyleChangeTo(_rv2wbtnUsing, RV2WBtnLine, RV2WBtnText, RV2WBtnBackground, RV2WBtnBackgroundSelected, RV2WBtnIcon, RV2WBtnIconSelected);
            (_DeviceManager as DeviceManager).SendVibration_V2(
                HandType.Right,
                2,
                100,
                500,
                1000);
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _rv2wbtnUsing = false;
                    if (_rv2wbtnUsing == false && _rv2sbtnUsing == false)
                    {
                        this.RV2BtnLine.Stroke = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                    }
                });
                this.VibrationBtnStyleChangeTo(_rv2wbtnUsing, RV2WBtnLine, RV2WBtnText, RV2WBtnBackground, RV2WBtnBackgroundSelected, RV2WBtnIcon, RV2WBtnIconSelected);
            });
        }

        /// <summary>
        /// Switches one button between its selected look and its normal look. The selected look has
        /// a white outline and text and shows the selected images; the normal look has a grey
        /// outline and light text and shows the normal images. Dispatcher.Invoke blocks the caller
        /// until the UI thread has applied the change, so this can be called from the click
        /// handlers and from the reset tasks.
        /// </summary>
        private void VibrationBtnStyleChangeTo(bool selected,
            Polyline line,
            TextBlock text,
            Image background,
            Image backgroundSelected,
            Border icon,
            Border iconSelected)
        {
            if (selected)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    line.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    text.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    // Hidden rather than Collapsed keeps each image's layout space, so swapping
                    // the pair does not shift the button.
                    background.Visibility = System.Windows.Visibility.Hidden;
                    backgroundSelected.Visibility = System.Windows.Visibility.Visible;
                    icon.Visibility = System.Windows.Visibility.Hidden;
                    iconSelected.Visibility = System.Windows.Visibility.Visible;
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    line.Stroke = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                    text.Foreground = new SolidColorBrush(Color.FromRgb(221, 221, 221));
                    background.Visibility = System.Windows.Visibility.Visible;
                    backgroundSelected.Visibility = System.Windows.Visibility.Hidden;
                    icon.Visibility = System.Windows.Visibility.Visible;
                    iconSelected.Visibility = System.Windows.Visibility.Hidden;
                });
            }
        }

        #endregion
    }
}
