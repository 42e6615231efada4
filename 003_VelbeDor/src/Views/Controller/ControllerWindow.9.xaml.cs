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

        private void LeftHandStrongVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            // Only one of the strong or weak tests may run at a time; further clicks are ignored
            // until the one-second reset clears the flag.
            if (_lv2sbtnUsing == true || _lv2wbtnUsing == true)
                return;
            // The click does nothing while the V2 vibration panel is not visible.
            if (this.VibrationFeedBackLeftV2.Visibility != Visibility.Visible)
                return;
            RunVibrationV2Test(HandType.Left, 1000, LV2BtnLine, () => _lv2wbtnUsing, v => _lv2sbtnUsing = v,
                LV2SBtnLine, LV2SBtnText, LV2SBtnBackground, LV2SBtnBackgroundSelected, LV2SBtnIcon, LV2SBtnIconSelected);
        }

        private void LeftHandVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            if (_lv2sbtnUsing || _lv2wbtnUsing || VibrationFeedBackLeftV2.Visibility != Visibility.Visible)
                return;
            RunVibrationV2Test(HandType.Left, 500, LV2BtnLine, () => _lv2sbtnUsing, v => _lv2wbtnUsing = v,
                LV2WBtnLine, LV2WBtnText, LV2WBtnBackground, LV2WBtnBackgroundSelected, LV2WBtnIcon, LV2WBtnIconSelected);
        }

        private void RightHandStrongVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            if (_rv2sbtnUsing || _rv2wbtnUsing || VibrationFeedBackRightV2.Visibility != Visibility.Visible)
                return;
            RunVibrationV2Test(HandType.Right, 1000, RV2BtnLine, () => _rv2wbtnUsing, v => _rv2sbtnUsing = v,
                RV2SBtnLine, RV2SBtnText, RV2SBtnBackground, RV2SBtnBackgroundSelected, RV2SBtnIcon, RV2SBtnIconSelected);
        }

        private void RightHandVibrationFeedBackV2Btn(object sender, MouseButtonEventArgs e)
        {
            if (_rv2sbtnUsing || _rv2wbtnUsing || VibrationFeedBackRightV2.Visibility != Visibility.Visible)
                return;
            RunVibrationV2Test(HandType.Right, 500, RV2BtnLine, () => _rv2sbtnUsing, v => _rv2wbtnUsing = v,
                RV2WBtnLine, RV2WBtnText, RV2WBtnBackground, RV2WBtnBackgroundSelected, RV2WBtnIcon, RV2WBtnIconSelected);
        }

        /// <summary>
        /// The button and the hand's shared line stay lit for the one-second vibration; the weak
        /// buttons send half the strength. The flag and the shared line brush are UI state, so they
        /// change on the dispatcher, and the line goes grey only if the hand's other button is not
        /// also running; the style method marshals to the UI thread itself.
        /// </summary>
        private void RunVibrationV2Test(HandType hand, short stren, Polyline handLine, Func<bool> otherUsing, Action<bool> setUsing,
            Polyline line, TextBlock text, Image background, Image backgroundSelected, Border icon, Border iconSelected)
        {
            setUsing(true);
            handLine.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            VibrationBtnStyleChangeTo(true, line, text, background, backgroundSelected, icon, iconSelected);
            (_DeviceManager as DeviceManager).SendVibration_V2(hand, 2, 100, stren, 1000);
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    setUsing(false);
                    if (!otherUsing())
                        handLine.Stroke = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                });
                VibrationBtnStyleChangeTo(false, line, text, background, backgroundSelected, icon, iconSelected);
            });
        }

        /// <summary>
        /// Switches a vibration button between selected and unselected looks; safe to call from any
        /// thread because every change goes through the dispatcher.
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
