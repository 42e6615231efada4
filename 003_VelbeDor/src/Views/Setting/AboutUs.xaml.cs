/*
 * Shows an about window that writes the running assembly's version into a text block. Exiting or
 * closing only hides the window, and the left mouse button drags it.
 */
using System.Windows;
using System.Windows.Input;

namespace VelbeDor.Views.Setting
{
    /// <summary>
    /// AboutUs.xaml 的交互逻辑
    /// </summary>
    public partial class AboutUs : Window
    {

        public AboutUs()
        {
            InitializeComponent();
            // 获取版本号
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Udcap_Version.Text = $"VelbeDor v{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }

        // 页面退出按钮逻辑
        private void Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
        }

        // 重写OnClosing以确保关闭时重置
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps this instance alive so it can be shown again.
            e.Cancel = true;
        }


        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }

}
