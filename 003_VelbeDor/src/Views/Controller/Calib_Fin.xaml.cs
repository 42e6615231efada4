/*
 * The last calibration page. Both the Exit button and the finish button close the hosting window,
 * so calibration ends the same way from either one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// Calib_Fin.xaml 的交互逻辑
    /// </summary>
    public partial class Calib_Fin : Page
    {
        public Calib_Fin()
        {
            InitializeComponent();
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            // The page assumes its Parent is the NavigationWindow that hosts it; with any other
            // parent the cast throws.
            NavigationWindow mainWindow = (NavigationWindow)this.Parent;
            mainWindow.Close();
        }

        private void Calib_Restart(object sender, RoutedEventArgs e)
        {
        }

        private void Calib_Finish(object sender, RoutedEventArgs e)
        {
            NavigationWindow mainWindow = (NavigationWindow)this.Parent;
            mainWindow.Close();
        }
    }
}
