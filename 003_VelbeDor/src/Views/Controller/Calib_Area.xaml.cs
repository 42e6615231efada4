/*
 * A step page of the controller calibration wizard. Its button passes false to the hosting
 * ControllerCalibrationWindow's JoyCalibRange and moves on to the finish page, and Exit closes the
 * host window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// Calib_Area.xaml 的交互逻辑
    /// </summary>
    public partial class Calib_Area : Page
    {
        public Calib_Area()
        {
            InitializeComponent();
        }

        public void Exit(object sender, RoutedEventArgs e)
        {
            NavigationWindow mainWindow = (NavigationWindow)this.Parent;
            mainWindow.Close();
        }

        private void ButtonCalibration(object sender, RoutedEventArgs e)
        {
            this.Calibration();

        }

        public void Calibration()
        {
            ((ControllerCalibrationWindow)this.Parent).JoyCalibRange(false);
            // False here pairs with the JoyCalibRange(true) that Calib_CenterPoint sends after
            // navigating to this page.
            this.NavigationService.Navigate(new Uri("/Views/Controller/Calib_Fin.xaml", UriKind.Relative));
        }
    }
}
