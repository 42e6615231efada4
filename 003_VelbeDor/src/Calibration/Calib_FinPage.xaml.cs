/*
 * Final page of the calibration flow. Its constructor plays a completion voice clip chosen by
 * OSCManager.LanguageIndex. Its buttons either return to Calib_MainPage to calibrate again, or set
 * OSCManager.SendOffset and hide the hosting window; Finish and Exit do the same work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using VelbeDor.Setting;

namespace VelbeDor.Calibration
{
    /// <summary>
    /// Calib_FinPage.xaml の相互作用ロジック
    /// </summary>
    public partial class Calib_FinPage : Page
    {
        /// <summary>
        /// Opened in the constructor. Only the values "0", "1" and "2" open a clip; any other
        /// language value reaches Play without a source.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        public Calib_FinPage()
        {
            InitializeComponent();

            _mediaPlayer = new MediaPlayer();
            switch (OSCManager.LanguageIndex)
            {
                case "0":
                    _mediaPlayer.Open(new Uri("pack://siteoforigin:,,,/Media/Calib_Fin_zh.mp3"));
                    break;
                case "1":
                    _mediaPlayer.Open(new Uri("pack://siteoforigin:,,,/Media/Calib_Fin_en.mp3"));
                    break;
                case "2":
                    _mediaPlayer.Open(new Uri("pack://siteoforigin:,,,/Media/Calib_Fin_jp.mp3"));
                    break;
            }

            _mediaPlayer.Play();
        }
        private void Calib_Restart(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Calibration/Calib_MainPage.xaml", UriKind.Relative));

        }
        private void Calib_Finish(object sender, RoutedEventArgs e)
        {
            // The window is hidden rather than closed, so it can be shown again later. When the
            // host is CalibrationWindow, hiding also stops its zero pulse through the visibility
            // handler.
            OSCManager.SendOffset = true;
            ((NavigationWindow)this.Parent).Hide();
        }
        private void Exit(object sender, RoutedEventArgs e)
        {
            OSCManager.SendOffset = true;
            ((NavigationWindow)this.Parent).Hide();
        }
    }
}
