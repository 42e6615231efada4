/*
 * A window that shows the hand view. The AppContainer attaches its content to the host element.
 * Close, hide and OS close requests all hide the window and tell MainWindow, so one instance is
 * reused and shown again through Show.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using VelbeDor.Models;
using VelbeDor.Setting;

namespace VelbeDor.Views.HandWindow
{
    /// <summary>
    /// HandWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HandWindow : Window
    {
        /// <summary>
        /// Not readonly, because Show can swap in a new container.
        /// </summary>
        private AppContainer _AppContainer;
        private readonly MainWindow _MainWindow;


        public HandWindow(AppContainer appContainer, MainWindow mainWindow)
        {
            InitializeComponent();
            _AppContainer = appContainer;
            _MainWindow = mainWindow;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            _MainWindow.CloseHandView();
        }
        private void OutButton_Click(object sender, RoutedEventArgs e)
        {
            _MainWindow.HandViewShow();
            // This runs after MainWindow has been asked to show the hand view, and before the
            // window hides.
            OSCManager.UnityWin = "Min";
            Hide();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The check is needed because DragMove throws unless the left mouse button is down.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// base.Show runs only while this window is enabled, but the host is re-attached either
        /// way. Without a container the one given before is kept.
        /// </summary>
        public void Show(AppContainer appContainer= null)
        {
            try
            {
                if (IsEnabled)
                {
                    base.Show();
                }
                _AppContainer = appContainer ?? _AppContainer;
                // If no container was ever given, this line throws on null. The catch below then
                // handles it like a failed show.
                _AppContainer.ResetHost(host);
            }
            catch (System.Exception)
            {
                // Any failure in showing or re-hosting leaves the window hidden and tells
                // MainWindow the hand view is closed.
                Hide();
                _MainWindow.CloseHandView();
            }
           
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            _MainWindow.CloseHandView();
            // Cancelling keeps the window alive, so a later Show can reuse it.
            e.Cancel = true;
        }
    }
}
