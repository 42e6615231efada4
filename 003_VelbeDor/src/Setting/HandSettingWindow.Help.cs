/*
 * Opens the help page for the hand settings window by reading a URL from a resource and passing it
 * to the shell.
 */
using System.Windows;
using System.Diagnostics;

namespace VelbeDor.Setting
{
    /// <summary>
    /// HandSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HandSettingWindow : Window
    {
        private void Click_Help(object sender, RoutedEventArgs e)
        {
            string help_url = (string)FindResource("HandSetting_Help_Url");
            // UseShellExecute lets the shell open the URL in the default handler instead of
            // treating the string as an executable file.
            Process.Start(new ProcessStartInfo { FileName = help_url, UseShellExecute = true });
        }
    }
}
