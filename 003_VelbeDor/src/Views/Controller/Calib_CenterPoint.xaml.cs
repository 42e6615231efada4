/*
 * The first calibration page. It asks the hosting ControllerCalibrationWindow to record the stick
 * centre, then moves to the area page and starts range calibration. Exit closes the host window
 * without calibrating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// Calib_CenterPoint.xaml 的交互逻辑
    /// </summary>
    public partial class Calib_CenterPoint : Page
    {
        public Calib_CenterPoint()
        {
            InitializeComponent();
        }

        private void Exit(object sender, RoutedEventArgs e)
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
            ControllerCalibrationWindow controllerCalibrationWindow = (ControllerCalibrationWindow)this.Parent;
            controllerCalibrationWindow.JoyCalibCenter();
            this.NavigationService.Navigate(new Uri("/Views/Controller/Calib_Area.xaml", UriKind.Relative));
            // Order matters: the centre is recorded first, then the area page is requested, then
            // range capture starts with true, which Calib_Area's Calibration later answers with
            // false.
            controllerCalibrationWindow.JoyCalibRange(true);
        }
    }
}
