/*
 * Hosts the settings window for the OSC and VMC sending targets, the UI language, the stream
 * priority and update checks. The constructor fills the fields from OSCManager and app settings,
 * then posts the stored controller priority to a local HTTP settings service. Show compares a
 * remotely fetched version string with the assembly version to decide whether the update button
 * appears. The checkbox handlers validate each IP and port pair and either start sending and
 * persist through OSCManager or flag the fields and untick the box; losing focus reruns them. A
 * language change swaps the merged resource dictionary, saves the choice and tells the hand
 * settings window and UpdateNotification controls to refresh.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoUpdaterDotNET;
using Microsoft.Extensions.Logging;
using VelbeDor.Extensions;
using VelbeDor.Services;
using VelbeDor.Views.Setting;
using View;

namespace VelbeDor.Setting
{
    public partial class SettingWindow : Window
    {
        #region member variables and fields
        /// <summary>
        /// A field is marked valid or invalid by pointing its Resources.Source at one of these two
        /// style dictionaries; InputCheck compares against InputWarning to spot a flagged box.
        /// </summary>
        private static readonly Uri InputNormal = new Uri("/Views/Styles/InputTextNormal.xaml", UriKind.Relative);
        private static readonly Uri InputWarning = new Uri("/Views/Styles/InputTextWarning.xaml", UriKind.Relative);
        /// <summary>
        /// One static client serves every GetVersion request, for all instances.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// The last TextBox that raised InputCheck; OnActivated makes it focusable again.
        /// </summary>
        private TextBox CurrentBox;
        /// <summary>
        /// Holds the result of the latest OSC_Checked run; OSC_Unchecked resets the field styles
        /// only when it is true, so fields flagged by a failed check keep their warning look. Being
        /// static, it is shared by all instances.
        /// </summary>
        private static bool OSC_Checker = true;
        /// <summary>
        /// Holds the result of the latest VMC_Checked run, used by VMC_Unchecked in the same way as
        /// OSC_Checker.
        /// </summary>
        private static bool VMC_Checker = true;
        /// <summary>
        /// Set on activation and cleared on close; both selection handlers return early while it is
        /// false, so the selections set during construction of a first instance neither post
        /// requests nor save settings.
        /// </summary>
        private static bool InPage = false;
        private readonly AboutUs _aboutUs;
        private readonly ILogger<SettingWindow> _logger;
        #endregion
        /// <summary>
        /// Ordered to match LanguageSelection indices and OSCManager.LanguageIndex values: 0 zh-CN,
        /// 1 en-US, 2 ja-JP. The same instances are added to the application's merged dictionaries,
        /// so they can later be found and removed by reference.
        /// </summary>
        private List<ResourceDictionary> DictionaryList;

        /// <summary>
        /// Set by Init; a language change calls its Reload, and the null check lets language
        /// switching work before Init has run.
        /// </summary>
        private HandSettingWindow _HandSettingWindow;
        public SettingWindow(AboutUs aboutUs, ILogger<SettingWindow> logger)
        {
            DictionaryList = new List<ResourceDictionary>
            {
                new ResourceDictionary { Source = new Uri("/Languages/zh-CN.xaml", UriKind.Relative) },
                new ResourceDictionary { Source = new Uri("/Languages/en-US.xaml", UriKind.Relative) },
                new ResourceDictionary { Source = new Uri("/Languages/ja-JP.xaml", UriKind.Relative) }
            };
            // InitialData writes into named controls, so it must run after InitializeComponent.
            InitializeComponent();
            InitialData();

            this.Activated += OnActivated;
            this.Closed += OnClosed;
            _logger = logger;
            _aboutUs = aboutUs;
            // Pinning the thread culture to en-US makes number parsing and formatting independent
            // of the OS locale; the visible language comes from the resource dictionaries instead.
            var culture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // Refreshing makes values saved earlier through a Configuration object be read again
            // instead of coming from the cached section.
            AppConfigStore.RefreshSection("appSettings");
            // A missing or unparsable value leaves controllerPriority false, which selects index
            // 0.
            _ = bool.TryParse(AppConfigStore.AppSettings["Controller_Priority"], out bool controllerPriority);
            StreamSelection.SelectedIndex = controllerPriority ? 1 : 0;
            if (controllerPriority)
            {
                // The payload carries the stored priority in ParamsFalse, so true yields a second
                // parameter of true. Errors from the local service are ignored so the window still
                // opens.
                var jsonStr = JsonConvert.SerializeObject(new OSCData.Enable(new OSCData.ParamsTrue(true), new OSCData.ParamsFalse(controllerPriority)));
                try
                {
                    HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", jsonStr);
                }
                catch (Exception) { }
            }
            else
            {
                var jsonStr = JsonConvert.SerializeObject(new OSCData.Enable(new OSCData.ParamsTrue(true), new OSCData.ParamsFalse(controllerPriority)));
                try
                {
                    HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", jsonStr);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Hides Window.Show with new, so only calls made through a SettingWindow reference run it.
        /// Being async void, the window appears at once while the version request finishes in the
        /// background.
        /// </summary>
        public new async void Show()
        {
            base.Show();
            // The "checking" text stays when GetVersion returns null, so a failed request leaves
            // the status as checking.
            check_button.Visibility = Visibility.Hidden;
            Text_CheckVersion.Visibility = Visibility.Visible;
            Text_CheckVersion.Text = (string)this.FindResource("Setting_Checking");
            Text_Version.Text = $"v{Assembly.GetExecutingAssembly().GetName().Version}";
            var version = await GetVersion($"http://{ServiceCollectionExtensions.IP}/udcap/get_version");
            if (!string.IsNullOrEmpty(version))
            {
                var ver = new Version(version);
                if (Assembly.GetExecutingAssembly().GetName().Version.CompareTo(ver) < 0)
                {
                    check_button.Visibility = Visibility.Visible;
                    Text_CheckVersion.Visibility = Visibility.Hidden;
                }
                else
                {
                    check_button.Visibility = Visibility.Hidden;
                    Text_CheckVersion.Visibility = Visibility.Visible;
                    Text_CheckVersion.Text = (string)this.FindResource("Setting_LatestVersion");
                }
            }
        }

        /// <summary>
        /// Links the hand settings window that is reloaded on language changes.
        /// </summary>
        public void Init(HandSettingWindow handSettingWindow)
        {
            _HandSettingWindow = handSettingWindow;
        }

        /// <summary>
        /// Returns the response body as-is, or null on a non-success status or on any exception,
        /// which is logged; Show treats null and empty alike as no result.
        /// </summary>
        private async Task<string?> GetVersion(string url)
        {
            try
            {
                var response = await httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                    return null;

                var version = await response.Content.ReadAsStringAsync();
                return version;
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Runs each time the window regains focus and resyncs the language combo from
        /// OSCManager.LanguageIndex; an unknown value leaves the selection unchanged. Because
        /// InPage is already true here, a differing index goes through ComboBox_SelectionChanged.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            InPage = true;
            switch (OSCManager.LanguageIndex)
            {
                case "0":
                    LanguageSelection.SelectedIndex = 0;
                    break;
                case "1":
                    LanguageSelection.SelectedIndex = 1;
                    break;
                case "2":
                    LanguageSelection.SelectedIndex = 2;
                    break;
            }
            if (CurrentBox != null)
                CurrentBox.Focusable = true;
        }
        
        private void OnClosed(object sender, EventArgs e)
        {
            InPage = false;
        }

        /// <summary>
        /// Read data from OSCMange
        /// </summary>
        private void InitialData()
        {
            // DataRead loads the stored values before they are copied into the controls.
            OSCManager.Instance.DataRead();

            OSC_IP.Text = OSCManager.OSC_IP;
            VMC_IP.Text = OSCManager.VMC_IP;
            OSC_Port.Text = OSCManager.OSC_PORT.ToString();
            VMC_Port.Text = OSCManager.VMC_PORT.ToString();
            OSC_Check.IsChecked = OSCManager.OSC_State;
            VMC_Check.IsChecked = OSCManager.VMC_State;
        }

        /// <summary>
        /// All three checks run even after one fails, so every bad field gets flagged; an empty
        /// field fails without turning to the warning style. Success connects and persists, and
        /// failure unticks the box.
        /// </summary>
        private void VMC_Checked(object sender, RoutedEventArgs e)
        {
            VMC_Checker = true;

            // The same IP and the same port in both targets, e.g. both on port 9000, flag all four
            // fields, since one target cannot serve both protocols here.
            if (VMC_IP.Text == OSC_IP.Text && VMC_Port.Text == OSC_Port.Text)
            {
                if (!string.IsNullOrEmpty(VMC_IP.Text) && !string.IsNullOrEmpty(VMC_Port.Text))
                {
                    VMC_IP.Resources.Source = InputWarning;
                    VMC_Port.Resources.Source = InputWarning;
                    OSC_IP.Resources.Source = InputWarning;
                    OSC_Port.Resources.Source = InputWarning;
                }
                VMC_Checker = false;
            }

            if (!OSCManager.Instance.IsValidIP(VMC_IP.Text))
            {
                if (!string.IsNullOrEmpty(VMC_IP.Text))
                {
                    VMC_IP.Resources.Source = InputWarning;
                }
                VMC_Checker = false;
            }

            // "70000" parses but exceeds 65535 and "0" is below 1, so both fail; port is used
            // below only when this succeeds.
            bool success = int.TryParse(VMC_Port.Text, out int port) && port >= 1 && port <= 65535;
            if (!success)
            {
                if (!string.IsNullOrEmpty(VMC_Port.Text))
                {
                    VMC_Port.Resources.Source = InputWarning;
                }
                VMC_Checker = false;
            }

            if (VMC_Checker)
            {
                // The parameters are set before StartSend so sending uses the new target, then
                // DataWrite persists them.
                OSCManager.Instance.SetConnectParam(OSCManager.ConnectType.VMC, VMC_IP.Text, port);
                OSCManager.Instance.StartSend(OSCManager.ConnectType.VMC);
                OSCManager.Instance.DataWrite();
            }
            else
            {
                // Unticking raises VMC_Unchecked, which stops sending; since VMC_Checker is false
                // there, the warning styles stay.
                VMC_Check.IsChecked = false;
            }
        }

        /// <summary>
        /// Stops VMC sending and saves; styles return to normal only if the last check passed.
        /// </summary>
        private void VMC_Unchecked(object sender, RoutedEventArgs e)
        {
            OSCManager.Instance.StopSend(OSCManager.ConnectType.VMC);
            OSCManager.Instance.DataWrite();

            if (VMC_Checker)
            {
                VMC_IP.Resources.Source = InputNormal;
                VMC_Port.Resources.Source = InputNormal;
            }
        }
        
        /// <summary>
        /// Mirrors VMC_Checked for the OSC target, with the same duplicate, IP and port rules.
        /// </summary>
        private void OSC_Checked(object sender, RoutedEventArgs e)
        {
            OSC_Checker = true;

            if (VMC_IP.Text == OSC_IP.Text && VMC_Port.Text == OSC_Port.Text)
            {
                if (!string.IsNullOrEmpty(VMC_IP.Text) && !string.IsNullOrEmpty(VMC_Port.Text))
                {
                    VMC_IP.Resources.Source = InputWarning;
                    VMC_Port.Resources.Source = InputWarning;
                    OSC_IP.Resources.Source = InputWarning;
                    OSC_Port.Resources.Source = InputWarning;
                }
                OSC_Checker = false;
            }

            if (!OSCManager.Instance.IsValidIP(OSC_IP.Text))
            {
                if (!string.IsNullOrEmpty(OSC_IP.Text))
                {
                    OSC_IP.Resources.Source = InputWarning;
                }
                OSC_Checker = false;
            }

            bool success = int.TryParse(OSC_Port.Text, out int port) && port >= 1 && port <= 65535;
            if (!success)
            {
                if (!string.IsNullOrEmpty(OSC_Port.Text))
                {
                    OSC_Port.Resources.Source = InputWarning;
                }
                OSC_Checker = false;
            }

            if (OSC_Checker)
            {
                OSCManager.Instance.SetConnectParam(OSCManager.ConnectType.OSC, OSC_IP.Text, port);
                OSCManager.Instance.StartSend(OSCManager.ConnectType.OSC);
                OSCManager.Instance.DataWrite();
            }
            else
            {
                // Raises OSC_Unchecked, which stops OSC sending and keeps the warning styles.
                OSC_Check.IsChecked = false;
            }
        }

        private void OSC_Unchecked(object sender, RoutedEventArgs e)
        {
            OSCManager.Instance.StopSend(OSCManager.ConnectType.OSC);
            OSCManager.Instance.DataWrite();

            if (OSC_Checker)
            {
                OSC_IP.Resources.Source = InputNormal;
                OSC_Port.Resources.Source = InputNormal;
            }
        }

        private void Click_UserAppr(object sender, RoutedEventArgs e)
        {

        }

        private void Click_PrivacyAppr(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The injected AboutUs window is reused; setting Owner on each click keeps it centred over
        /// this window.
        /// </summary>
        private void Click_AboutUs(object sender, RoutedEventArgs e)
        {
            _aboutUs.Owner = this;
            _aboutUs.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _aboutUs.Show();
        }

        /// <summary>
        /// Focusing a flagged box clears its text and restores the normal style, so the user
        /// retypes from scratch.
        /// </summary>
        private void InputCheck(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.Source is TextBox tb)
            {
                if (tb.Resources.Source == InputWarning)
                {
                    tb.Text = "";
                    tb.Resources.Source = InputNormal;
                }
            }

            CurrentBox = sender as TextBox;
        }

        /// <summary>
        /// DragMove works only while the left button is down, hence the button check.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Clearing focus first raises IsKeyboardFocusedChanged, so a pending edit is validated;
        /// Hide keeps the instance reusable and does not raise Closed, so InPage stays true.
        /// </summary>
        private void Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
            this.Hide();
        }

        private void Minimize_Btn(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CheckVersion_Click(object sender, RoutedEventArgs e)
        {
            // Update packages are downloaded into the current working directory.
            AutoUpdater.DownloadPath = Environment.CurrentDirectory;
            AutoUpdater.Start($"https://{ServiceCollectionExtensions.IP}/udcap/get_autoupdater_xml");
            AutoUpdater.ReportErrors = true;
        }

        /// <summary>
        /// Applies the chosen language, persists it, then refreshes texts set from code and
        /// notifies other views.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!InPage)
                return;
            string requestedCulture = "";

            switch (LanguageSelection.SelectedIndex)
            {
                case 0:
                    // ToString on a relative Uri gives back its original string, which is what
                    // Source.OriginalString is compared with below.
                    requestedCulture = new Uri("/Languages/zh-CN.xaml", UriKind.Relative).ToString();
                    UpdateAppConfigLanguageSetting("zh-CN");
                    break;
                case 1:
                    requestedCulture = new Uri("/Languages/en-US.xaml", UriKind.Relative).ToString();
                    UpdateAppConfigLanguageSetting("en-US");
                    break;
                case 2:
                    requestedCulture = new Uri("/Languages/ja-JP.xaml", UriKind.Relative).ToString();
                    UpdateAppConfigLanguageSetting("ja-JP");
                    break;
            }

            // Removing and re-adding moves the dictionary to the end of MergedDictionaries; later
            // dictionaries win on key lookup, so its strings override any language added before.
            // An index outside 0 to 2 matches nothing and only the texts below are refreshed.
            var dictionaryToRemove = DictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (dictionaryToRemove != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(dictionaryToRemove);
                Application.Current.Resources.MergedDictionaries.Add(dictionaryToRemove);
            }
            // Texts assigned from code do not follow the dictionary swap on their own, so they are
            // read again here.
            check_button.Content = (string)this.FindResource("Setting_CheckVersion");
            // The status stays "latest" only if a check said so, in whichever language it was shown.
            var isLatest = DictionaryList.Any(d => Equals(d["Setting_LatestVersion"], Text_CheckVersion.Text));
            Text_CheckVersion.Text = (string)this.FindResource(isLatest ? "Setting_LatestVersion" : "Setting_Checking");
            _HandSettingWindow?.Reload();
            Views.UpdateNotification.NotifyLanguageChanged();
        }
        /// <summary>
        /// Posts the new priority to the local service, then saves it; index 0 sends and stores
        /// false, any other index true.
        /// </summary>
        private void ComboBox_StreamSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var configFile = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (!InPage)
                return;
            if (StreamSelection.SelectedIndex == 0)
            {
                var jsonData = JsonConvert.SerializeObject(new OSCData.Enable(new OSCData.ParamsTrue(true), new OSCData.ParamsFalse(false)));
                try
                {
                    HttpRequestHelper.Post($"http://127.0.0.1:53060/udcap_settings", jsonData);
                }
                catch (Exception) { return; }
                configFile.AppSettings.Settings["Controller_Priority"].Value = "false";
            }
            else
            {
                var jsonData = JsonConvert.SerializeObject(new OSCData.Enable(new OSCData.ParamsTrue(true), new OSCData.ParamsFalse(true)));
                try
                {
                    HttpRequestHelper.Post($"http://127.0.0.1:53060/udcap_settings", jsonData);
                }
                catch (Exception) { return; }
                configFile.AppSettings.Settings["Controller_Priority"].Value = "true";
            }
            configFile.Save();
        }

        /// <summary>
        /// Maps the culture name to OSCManager.LanguageIndex ("en-US" becomes "1") and writes the
        /// Language setting. Errors are logged and rethrown, which ends ComboBox_SelectionChanged
        /// before the dictionary swap.
        /// </summary>
        private void UpdateAppConfigLanguageSetting(string valueStr)
        {
            try
            {
                var config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
                switch (valueStr)
                {
                    case "zh-CN":
                        OSCManager.LanguageIndex = "0";
                        break;
                    case "en-US":
                        OSCManager.LanguageIndex = "1";
                        break;
                    case "ja-JP":
                        OSCManager.LanguageIndex = "2";
                        break;
                }
                config.AppSettings.Settings["Language"].Value = valueStr;
                config.Save();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// A click on anything that is not a TextBox clears focus, which triggers the focus-loss
        /// validation.
        /// </summary>
        private void Input_LostFocus(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TextBox))
                Keyboard.ClearFocus();
        }

        /// <summary>
        /// When an IP or port box loses focus while its target is ticked, the matching Checked
        /// handler reruns; the handlers ignore their arguments, so nulls are passed. A valid edit
        /// reconnects with the new values, an invalid one unticks the box.
        /// </summary>
        private void IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox textBox && !textBox.IsKeyboardFocused)
            {
                switch (textBox.Name)
                {
                    case "VMC_IP":
                    case "VMC_Port":
                        if (VMC_Check.IsChecked == true)
                            VMC_Checked(null, null);
                        break;
                    case "OSC_IP":
                    case "OSC_Port":
                        if (OSC_Check.IsChecked == true)
                            OSC_Checked(null, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Rejects the whole text input if any character is not a digit.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            string input = e.Text;
            for (int i = 0; i < input.Length; i++)
            {
                if (!Char.IsDigit(input[i]))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Paste handling is delegated to ChannelSettingWindow's static handler.
        /// </summary>
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e) => ChannelSettingWindow.TextBox_Pasting(sender, e);

        /// <summary>
        /// Whitelists keys by key code regardless of modifiers; the characters they produce are
        /// still filtered by NumberValidationTextBox. Ctrl+C, V, X and A pass only when Control is
        /// the sole modifier, and every other key is swallowed.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || // 0-9 number keys
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || // Keypad 0-9 keys
                e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab ||
                e.Key == Key.Left || e.Key == Key.Right ||
                e.Key == Key.Home || e.Key == Key.End)
                return;

            if (Keyboard.Modifiers == ModifierKeys.Control &&
                (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X ||
                e.Key == Key.A))
                return;

            e.Handled = true;
        }
    }
}
