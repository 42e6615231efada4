/*
 * Start page of the calibration flow. Once loaded, it captures its NavigationService. Its
 * calibration handler moves to Calib_Step1 and plays that step's voice prompt in the language
 * given by OSCManager.LanguageIndex. CalibrationWindow also calls this handler directly, for
 * automatic starts and for the Space key, while Exit only hides the host window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Media;
using System;
using VelbeDor.Setting;

namespace VelbeDor.Calibration
{
    /// <summary>
    /// Calib_MainPage.xaml の相互作用ロジック
    /// </summary>
    public partial class Calib_MainPage : Page
    {
        private NavigationService navService;
        public Calib_MainPage()
        {
            InitializeComponent();
            this.Loaded += Page_Loaded;
        }

        /// <summary>
        /// navService is set only here, so ButtonCalibration_Click depends on the page having
        /// loaded first.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            navService = NavigationService.GetNavigationService(this);
        }

        public void ButtonCalibration_Click(object sender, RoutedEventArgs e)
        {
            navService.Navigate(new Uri("/Calibration/Calib_Step1.xaml", UriKind.Relative));



            System.Media.SoundPlayer player = new SoundPlayer();

            // The values "0", "1" and "2" select the zh, en and jp WAV files under Icons/Media
            // beside the executable; any other value leaves SoundLocation unset.
            switch(OSCManager.LanguageIndex)
            {
                case "0":
                    player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step1_zh.wav";
                    break;
                case "1":
                    player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step1_en.wav";
                    break;
                case "2":
                    player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step1_jp.wav";
                    break;
            }
            player.LoadAsync();
            player.Play();

        }
        private void Exit(object sender, RoutedEventArgs e)
        {
            ((NavigationWindow)this.Parent).Hide();
        }
    }
}
