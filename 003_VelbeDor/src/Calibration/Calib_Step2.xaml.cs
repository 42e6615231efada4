/*
 * Second timed calibration step, built like Calib_Step1. A 16 ms thread-pool timer runs a standby
 * countdown and then a hold phase, drawing both on the circular progress bar through the
 * dispatcher once the page has a parent and the shared CalibrationManager. Unlike step 1, it sets
 * no status while ticking. The tick that brings the hold phase to one disposes the timer and sets
 * status 2, and its UI callback navigates to Calib_Step3 and plays that step's prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using VelbeDor.Setting;

namespace VelbeDor.Calibration
{
    /// <summary>
    /// Calib_Step2.xaml の相互作用ロジック
    /// </summary>
    public partial class Calib_Step2 : Page
    {
        System.Threading.Timer timer;
        /// <summary>
        /// Static fields shared by all instances of this page, reset by each constructor.
        /// </summary>
        static double standby;
        static double progress;
        private VelbeDor.Services.CalibrationManager _CalibrationManager;

        private NavigationService navService;
        public Calib_Step2()
        {
            InitializeComponent();
            standby = 0;
            progress = 0;
            // The first tick fires immediately and later ticks every 16 ms on a thread-pool
            // thread.
            timer = new System.Threading.Timer(StartProgressCountDown, null, 0, 16);

            this.Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            navService = NavigationService.GetNavigationService(this);
        }
        private void StartProgressCountDown(object state)
        {
            // Until the page sits in the window there is no parent to take the manager from, so
            // the tick is skipped.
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

            // The same increment as step 1: the 120th tick takes standby from 0.99365 to 1.002,
            // ending the countdown after about 1.9 s.
            standby = standby + 0.00835;
        
            if (standby < 1)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    // The digit is the truncated value of 3 - 2 × standby, so it reads 3, then 2
                    // from standby 0.5, then 1 from standby 1.0 less a tick.
                    BottomMsg.Text = FindResource("Calib_StandBy1").ToString() + ((int)(3 - standby * 2)).ToString() + FindResource("Calib_StandBy2");
                    this.CircleProgressBar.CurrentValue = standby;
                }));
            }
            else
            {
                // The 61st hold tick lifts progress from 0.999 to 1.01565, the first value at or
                // above one.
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
                        navService.Navigate(new Uri("/Calibration/Calib_Step3.xaml", UriKind.Relative));
                        System.Media.SoundPlayer player = new System.Media.SoundPlayer();
                        // Language index "0", "1" or "2" picks the zh, en or jp prompt for step 3;
                        // other values set no file.
                        switch (OSCManager.LanguageIndex)
                        {
                            
                            case "0":
                                player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step3_zh.wav";
                                
                                break;
                            case "1":
                                player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step3_en.wav";
                                
                                break;
                            case "2":
                                player.SoundLocation = System.AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/Calib_Step3_jp.wav";
                                
                                break;
                        }
                        player.LoadAsync();
                        player.Play();

                    }

                }));
                // On the timer thread the tick that reaches one stops further ticks and records
                // status 2.
                if (progress >= 1)
                {
                    timer.Dispose();
                    _CalibrationManager.SetCalibrationStatus(2);
                }
            }
        }
        private void Exit(object sender, RoutedEventArgs e)
        {
            timer.Dispose();
            var mainwindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            mainwindow.isCalibrated = false;
            // Status 3 from an earlier full calibration survives leaving this step; otherwise the
            // status becomes -1.
            if (_CalibrationManager.GetLastCalibrationStatus() == 3)
            {
                _CalibrationManager.SetCalibrationStatus(3);
            }
            else
            {
                _CalibrationManager.SetCalibrationStatus(-1);
            }
            ((NavigationWindow)this.Parent).Hide();
        }
    }
}
