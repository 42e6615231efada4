/*
 * First timed calibration step. A thread-pool timer ticks every 16 ms and runs a standby
 * countdown, then a hold phase, drawing each on the circular progress bar through the dispatcher.
 * Ticks do nothing until the page has a parent, from which the shared CalibrationManager is taken.
 * Each counted tick sets status 0. When the hold phase reaches one, the timer is disposed and the
 * status becomes 1, and that tick's UI callback navigates to Calib_Step2 and plays its prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Timers;
using System.Windows.Markup;
using VelbeDor.Setting;
using System.Media;

namespace VelbeDor.Calibration
{
    /// <summary>
    /// Calib_Step1.xaml の相互作用ロジック
    /// </summary>
    public partial class Calib_Step1 : Page
    {
        System.Threading.Timer timer;
        /// <summary>
        /// Static, so these are shared by every instance of this page; the constructor zeroes both
        /// before starting the timer.
        /// </summary>
        static double standby;
        static double progress;
        private VelbeDor.Services.CalibrationManager _CalibrationManager;

        private NavigationService navService;
        public Calib_Step1()
        {
            InitializeComponent();
            standby = 0;

            progress = 0;
            // Due time 0 fires the first tick at once, then every 16 ms on a thread-pool thread,
            // which is why all UI changes go through Dispatcher.BeginInvoke.
            timer = new System.Threading.Timer(StartProgressCountDown, null, 0, 16);

            this.Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            navService = NavigationService.GetNavigationService(this);
        }
        private void StartProgressCountDown(object state)
        {
            // A page not yet placed in the window has no parent, so such ticks return early
            // without advancing either counter.
            if (this.Parent != null)
            {
                if (_CalibrationManager == null)
                {
                    var calibrationWindow = (CalibrationWindow)this.Parent;
                    _CalibrationManager = calibrationWindow._CalibrationManager;
                }
            }
            else
            {
                return;
            }

            _CalibrationManager.SetCalibrationStatus(0);
            // Standby rises by 0.00835 per tick. It is 0.99365 after 119 ticks and passes 1 on the
            // 120th, about 1.9 s in.
            standby = standby + 0.00835;

            if (standby < 1)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    // The countdown digit truncates 3 - 2 × standby: standby 0 shows 3, 0.5 shows
                    // 2, and 0.9 shows 1 (since 3 - 1.8 = 1.2).
                    BottomMsg.Text = FindResource("Calib_StandBy1").ToString() + ((int)(3 - standby * 2)).ToString() + FindResource("Calib_StandBy2");
                    this.CircleProgressBar.CurrentValue = standby;
                }));
            }
            else
            {
                // Progress rises by 0.01665 per tick, so 60 hold ticks give 0.999 and the 61st
                // reaches 1.01565, about 1 s of holding.
                progress = progress + 0.01665;
                // Each callback keeps the progress of its own tick, so the callbacks queued before
                // the tick that reaches one do not navigate as well.
                double tickProgress = progress;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    BottomMsg.Text = FindResource("Calib_Keep").ToString();
                    this.CircleProgressBar.CurrentValue = tickProgress;
                    if (tickProgress >= 1)
                    {
                        navService.Navigate(new Uri("/Calibration/Calib_Step2.xaml", UriKind.Relative));
                        System.Media.SoundPlayer player = new SoundPlayer();
                        switch (OSCManager.LanguageIndex)
                        {

                            case "0":
                                player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step2_zh.wav";

                                break;
                            case "1":
                                player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step2_en.wav";

                                break;
                            case "2":
                                player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step2_jp.wav";

                                break;
                        }
                        player.LoadAsync();
                        player.Play();
                    }

                }));

                // This check runs on the timer thread, apart from the queued UI callback, so
                // status 1 is set as soon as the counter reaches one.
                if (progress >= 1)
                {
                    timer.Dispose();
                    _CalibrationManager.SetCalibrationStatus(1);
                }
            }
        }
        private void Exit(object sender, RoutedEventArgs e)
        {
            timer.Dispose();
            var mainwindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            mainwindow.isCalibrated = false;

            var navwindow = (NavigationWindow)this.Parent;

            // A completed calibration (status 3) is kept; leaving at any other point marks status
            // -1.
            if (_CalibrationManager.GetLastCalibrationStatus() == 3)
            {
                _CalibrationManager.SetCalibrationStatus(3);
            }
            else
            {
                _CalibrationManager.SetCalibrationStatus(-1);
            }

            navwindow.Hide();
        }

    }
}
