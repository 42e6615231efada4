/*
 * Handles the general settings panel and the VR space offset panel of the controller window.
 * Stream, SteamVR and language choices are written to the app config. Stream and skeleton-only
 * switches are also posted as JSON to a local driver settings service. The _syncingSkeletonOnly
 * and _isPlanSelectionInitializing flags let code set a checkbox or combo box without its change
 * handler posting or re-applying anything, and InPage keeps the handlers idle until the page is
 * active. Each offset button shown copies the selected preset (0–3) into Custom, changes one
 * entry, calls Save, then moves PlanSelection to index 4, the plan ReloadVRSettingDisplay treats
 * as custom.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AutoUpdaterDotNET;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using VelbeDor.Extensions;
using VelbeDor.Services;
using VelbeDor.Setting;
using MessageBox = System.Windows.MessageBox;
using ComboBox = System.Windows.Controls.ComboBox;

namespace VelbeDor.Views.Controller
{
    /// <summary>
    /// ControllerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ControllerWindow : Window
    {
        #region 控制面板
        /// <summary>
        /// 流式传输启用状态改变的时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_StreamSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The config is opened before any request is made, but it is only written after a POST
            // that does not throw.
            AppConfigEditor config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Selection changes made while InPage is false are ignored, so setting the combo box
            // from code neither posts nor writes settings.
            if (!InPage) return;
            // Index 0 posts is_STReady false and stores Controller_Priority "false". Any other
            // index posts is_STReady true and stores "true". Both payloads send
            // priority_to_controller true.
            if (StreamSelection.SelectedIndex == 0)
            {          
                // The nested dictionary serializes to
                // {"driver_UDCAP":{"priority_to_controller":true,"is_STReady":false}}, the shape
                // the settings endpoint reads.
                var postStreamData = new Dictionary<string, Dictionary<string, bool>>
                {
                    { "driver_UDCAP", new Dictionary<string, bool>
                        {
                            { "priority_to_controller", true },
                            { "is_STReady", false }
                        }
                    }
                };
                var postStreamJson = JsonConvert.SerializeObject(postStreamData);
                // 发送 POST 请求
                try
                {
                    // A POST that throws (for example, when the local service is not running) ends
                    // the handler in the catch below.
                    HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", postStreamJson);
                }
                catch (Exception)
                {
                    // Returning here also skips config.Save, so a failed request leaves
                    // Controller_Priority as it was on disk.
                    return;
                }
                
                // Save the updated configuration.
                config.AppSettings.Settings["Controller_Priority"].Value = "false";
            }
            else
            {
                // 创建字典对象
                var postStreamData = new Dictionary<string, Dictionary<string, bool>>
                {
                    { "driver_UDCAP", new Dictionary<string, bool>
                        {
                            { "priority_to_controller", true },
                            { "is_STReady", true }
                        }
                    }
                };
                // Same payload shape as the index 0 branch, differing only in is_STReady.
                var postStreamJson = JsonConvert.SerializeObject(postStreamData);
                // 发送 POST 请求
                try
                {
                    HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", postStreamJson);
                }
                catch (Exception)
                {
                    // As in the other branch, a failed POST leaves the stored setting untouched.
                    return;
                }
                
                // Save the updated configuration.
                config.AppSettings.Settings["Controller_Priority"].Value = "true";
            }
            // Reached only when the POST in the chosen branch did not throw.
            config.Save();
        }
        /// <summary>
        /// SteamVR的启用状态改变的时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SteamSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the stream handler, this one checks InPage before opening the config, and it
            // makes no request to the service.
            if (!InPage) return;
            AppConfigEditor config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Index 0 stores IsSteamOpen "true" and index 1 stores "false". Any other index (such
            // as -1 when nothing is selected) changes no value, but the config is still saved.
            switch(SteamSelection.SelectedIndex)
            {
                case 0:
                    config.AppSettings.Settings["IsSteamOpen"].Value = "true";
                    break;
                case 1:
                    config.AppSettings.Settings["IsSteamOpen"].Value = "false";
                    break;
                default:

                    break;
            }         
            config.Save();
        }
        /// <summary>
        /// 默认开启主控制器骨骼点数据
        /// </summary>
        private void ApplyDefaultSkeletonOnly()
        {
            // The flag is raised around the assignment so that SkeletonOnlyCheck_Unchecked reaches
            // SetSkeletonOnly and returns early. The method then posts skeleton_only false itself.
            _syncingSkeletonOnly = true;
            SkeletonOnlyCheck.IsChecked = false;
            _syncingSkeletonOnly = false;
            // Serializes to {"driver_UDCAP":{"skeleton_only":false}}.
            var postData = new Dictionary<string, Dictionary<string, bool>>
            {
                { "driver_UDCAP", new Dictionary<string, bool>
                    {
                        { "skeleton_only", false }
                    }
                }
            };
            var postJson = JsonConvert.SerializeObject(postData);
            // A failed POST is ignored, so the checkbox shows unchecked whether or not the service
            // accepted the value.
            try
            {
                HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", postJson);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Vmc骨骼点数据开关
        /// </summary>
        private void LoadSkeletonOnlyState()
        {
            try
            {
                // Reads the service's current settings. A null or empty body leaves the checkbox
                // as it is.
                var response = HttpRequestHelper.Get("http://127.0.0.1:53060/udcap_settings");
                if (string.IsNullOrEmpty(response))
                    return;

                var root = JObject.Parse(response);
                // The null-conditional index yields null when driver_UDCAP is absent, so a
                // response without the key returns without touching the UI.
                var valueToken = root["driver_UDCAP"]?["skeleton_only"];
                if (valueToken == null)
                    return;

                // Raising the flag stops the Checked/Unchecked handlers from posting the value
                // just read back to the service.
                _syncingSkeletonOnly = true;
                // Value<bool>() converts the token. A token that cannot be converted throws and
                // lands in the catch below.
                SkeletonOnlyCheck.IsChecked = valueToken.Value<bool>();
                _syncingSkeletonOnly = false;
            }
            catch (Exception)
            {
                // 服务未启动 / 无权限等情况，保持界面默认即可
            }
        }

        /// <summary>
        /// 重新从服务端拉取defaultonry状态，并刷新界面
        /// </summary>
        public void ReloadSkeletonOnly()
        {
            // Callers on another thread are redirected to the UI thread with BeginInvoke, which is
            // asynchronous, so such a caller returns before the checkbox is refreshed.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ReloadSkeletonOnly));
                return;
            }
            // On the UI thread the state is fetched and applied directly.
            LoadSkeletonOnlyState();
        }
        /// <summary>
        /// 主控制器骨骼点数据选中时触发
        /// </summary>
        private void SkeletonOnlyCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked both go through SetSkeletonOnly, which decides whether the
            // change came from the user.
            SetSkeletonOnly(true);
        }

        /// <summary>
        /// 主控制器骨骼点数据取消选中时触发
        /// </summary>
        private void SkeletonOnlyCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            SetSkeletonOnly(false);
        }

        /// <summary>
        /// 向服务端提交 driver_UDCAP.skeleton_only 开关
        /// </summary>
        private void SetSkeletonOnly(bool enabled)
        {
            // Changes made by code (flag raised) or while the page is not active are not sent to
            // the service.
            if (_syncingSkeletonOnly || !InPage)
                return;

            // Serializes to {"driver_UDCAP":{"skeleton_only":true}} or the same with false,
            // matching the checkbox state.
            var postData = new Dictionary<string, Dictionary<string, bool>>
            {
                { "driver_UDCAP", new Dictionary<string, bool>
                    {
                        { "skeleton_only", enabled }
                    }
                }
            };
            var postJson = JsonConvert.SerializeObject(postData);

            try
            {
                // Only the skeleton_only key is sent. Other driver_UDCAP values are left to the
                // service.
                HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", postJson);
            }
            catch (Exception)
            {
                // On failure the checkbox is flipped back to !enabled under the flag, so the
                // revert does not post again and the UI keeps the value last accepted.
                _syncingSkeletonOnly = true;
                SkeletonOnlyCheck.IsChecked = !enabled;
                _syncingSkeletonOnly = false;
            }
        }

        /// <summary>
        /// 语言切换的时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index-to-culture mapping here must match the order of items in LanguageSelection
            // and the LanguageIndex mapping in UpdateAppConfigLanguageSetting.
            if (!InPage) return;

            // Obtain the requested culture.
            string requestedCulture = "";

            // Update the chosen dictionary based on the selected index.
            switch (LanguageSelection.SelectedIndex)
            {
                // Each case builds the dictionary's relative URI string and persists the culture
                // code. An index outside 0–2 leaves requestedCulture empty and persists nothing.
                case 0: 
                    requestedCulture = new Uri("/Languages/zh-CN.xaml", UriKind.Relative).ToString();
                    // If the config write throws, the exception propagates out of this handler
                    // before the resource dictionaries are touched, so the displayed language does
                    // not change.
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

            // Locate the previously chosen language dictionary in the list of dictionaries.
            var requestedDictionary = DictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            // When no loaded dictionary's Source matches (for example, with an empty
            // requestedCulture), the resources stay as they were. Removing and re-adding moves the
            // dictionary to the end of MergedDictionaries, and WPF looks keys up from the last
            // merged dictionary first, so its strings take precedence.
            if (requestedDictionary != null)
            {
                // Remove the existing language dictionary so the new one can take effect.
                Application.Current.Resources.MergedDictionaries.Remove(requestedDictionary);
                // Attach the updated language dictionary to simulate a refresh.
                Application.Current.Resources.MergedDictionaries.Add(requestedDictionary);
            }
            // Runs after the dictionaries are reordered, so the FindResource calls from here on
            // resolve in the new language.
            UpdateControllerTitleCache();
            // 重新获取本地化字符串并更新控件
            check_button.Content = (string)FindResource("Setting_CheckVersion");
            // The status stays "latest" only if a check said so, in whichever language it was shown.
            var isLatest = DictionaryList.Any(d => Equals(d["Setting_LatestVersion"], Text_CheckVersion.Text));
            // Any other status text, including a previous error or progress message, is replaced
            // by Setting_Checking.
            Text_CheckVersion.Text = (string)FindResource(isLatest ? "Setting_LatestVersion" : "Setting_Checking");

            // The hand settings window is reloaded only if it has been created.
            _HandSettingWindow?.Reload();

            UpdateNotification.NotifyLanguageChanged();
        }

        /// <summary>
        /// 更新文件中的language字段
        /// </summary>
        /// <param name="valueStr"></param>
        /// <exception cref="Exception"></exception>
        private void UpdateAppConfigLanguageSetting(string valueStr)
        {
            // Errors are logged and rethrown rather than swallowed, so the caller's language
            // switch stops too.
            try
            {

                AppConfigEditor config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Maps the culture code to OSCManager.LanguageIndex as a string: "zh-CN" maps to
                // "0", "en-US" to "1" and "ja-JP" to "2". Any other code leaves LanguageIndex
                // unchanged, but it is still written to the Language setting.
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
                // Stores the culture code itself, not the index.
                config.AppSettings.Settings["Language"].Value = valueStr;
                config.Save();
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// 打开用户协议的界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_UserAppr(object sender, RoutedEventArgs e)
        {
            // The user agreement overlay stays visible until UserAgree_Exit_Btn sets it back to
            // Hidden.
            Grid_UserAgree.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 打开隐私条款的界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_PrivacyAppr(object sender, RoutedEventArgs e)
        {
            // Closed again by Privacy_Exit_Btn.
            Grid_Privacy.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 打开关于我们页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_AboutUs(object sender, RoutedEventArgs e)
        {
            // Uses the _aboutUs field instance rather than creating a window per click. Owner is
            // set so that CenterOwner positions it over this window.
            _aboutUs.Owner = this;
            _aboutUs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Show is non-modal, so the controller window stays usable while the about window is
            // open.
            _aboutUs.Show();
        }

        /// <summary>
        /// 点击检查新版本按钮时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckVersion_Click(object sender, RoutedEventArgs e)
        {
            // Downloaded updates go to the process's current working directory.
            AutoUpdater.DownloadPath = Environment.CurrentDirectory;
            // The update feed address is built over HTTPS from ServiceCollectionExtensions.IP.
            AutoUpdater.Start($"https://{ServiceCollectionExtensions.IP}/udcap/get_autoupdater_xml");
            AutoUpdater.ReportErrors = true;
        }

        /// <summary>
        /// 检测到输入框被聚焦执行的方法   
        /// 该方法可将ReadOnly属性转化为false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the sender is a TextBox that has just lost keyboard focus. Gaining
            // focus does nothing here.
            if (sender is TextBox)
            {
                TextBox tb = sender as TextBox;
                if (!tb.IsKeyboardFocused)
                {
                    // Leaving a VMC or OSC address or port box re-invokes VMC_Checked or
                    // OSC_Checked with null sender and args, and only while that feature's
                    // checkbox is checked. Boxes with other names are ignored.
                    switch (tb.Name)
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
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标移动到查看编辑UI上触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMouseEnter(object sender, MouseEventArgs e)
        {
            // The popup opens while the pointer is over the element and closes in
            // HandleMouseLeave.
            popup.IsOpen = true;
        }

        /// <summary>
        /// 鼠标离开查看编辑UI上触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// 退出用户协议界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserAgree_Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            // Hidden rather than Collapsed, so the grid keeps its layout space.
            Grid_UserAgree.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 退出隐私条例界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Privacy_Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            Grid_Privacy.Visibility = Visibility.Hidden;
        }
        #endregion
        /// <summary>
        /// 显示VRsetting面板，从控制面板打开
        /// </summary>
        private void VRSetting_Show()
        {
            // Showing the panel simply reloads it. ReloadVRSettingDisplay does nothing unless the
            // panel is already visible.
            ReloadVRSettingDisplay();
        }

        public void ReloadVRSettingDisplay()
        {
            // Calls made while the window or the VRSetting panel is not visible are no-ops.
            if (!IsVisible || VRSetting.Visibility != Visibility.Visible)
                return;

            // Forces en-US on the thread so that float.TryParse below reads '.' as the decimal
            // separator regardless of the system locale.
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            // Refreshes appSettings before reading, so values saved since the config was last
            // loaded are picked up.
            AppConfigStore.RefreshSection("appSettings");

            // While this flag is set, assigning PlanSelection.SelectedIndex below does not run
            // ApplyPlanSelection through Plan_SelectionChanged. The finally block clears it even
            // if reading fails.
            _isPlanSelectionInitializing = true;
            try
            {
                if (Current != null)
                {
                    // Current holds the TextBox that last received keyboard focus (set in
                    // GotKeyboardFocus) and may be null.
                    Current.Focusable = true;
                }

                // A missing or unparsable VRSpaceCustom counts as false, leaving Custom as it is.
                bool.TryParse(AppConfigStore.AppSettings["VRSpaceCustom"], out bool isCustom);
                if (isCustom)
                {
                    // The stored string is comma-separated and needs at least Custom.Count
                    // entries. An entry that fails to parse becomes 0, so "0.1,abc,…" loads
                    // Custom[0] = 0.1 and Custom[1] = 0.
                    string[] vrCustomList = AppConfigStore.AppSettings["VRSpaceCustomValueStr"].Split(",");
                    for (int i = 0; i < Custom.Count; i++)
                    {
                        float.TryParse(vrCustomList[i], out float value);
                        Custom[i] = value;
                    }
                }

                // An unparsable index becomes 0, the first plan.
                int.TryParse(AppConfigStore.AppSettings["VRSpaceSelectedIndex"], out int selectedPlan);
                int desiredPlan = selectedPlan;

                // A saved custom plan (4) whose values equal a preset is shown as that preset. For
                // example, saved index 4 with values identical to preset 2 selects plan 2.
                if (selectedPlan == 4 &&
                    VrSpacePresets.TryMatchPreset(Custom, out int matchedPresetIndex))
                {
                    desiredPlan = matchedPresetIndex;
                }

                // SelectionIndex is set by hand because the suppressed Plan_SelectionChanged would
                // normally do it. VRSetting_InitialData then runs with the flag still raised.
                PlanSelection.SelectedIndex = desiredPlan;
                SelectionIndex = desiredPlan;
                VRSetting_InitialData();
            }
            finally
            {
                _isPlanSelectionInitializing = false;
            }
        }
        /// <summary>
        /// 选择vrsetting选项方案时触发，改变页面上具体参数的数值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Plan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the change raised while ReloadVRSettingDisplay sets the selection.
            if (_isPlanSelectionInitializing)
                return;

            // User-driven changes record the index and apply that plan's values.
            SelectionIndex = PlanSelection.SelectedIndex;
            ApplyPlanSelection(SelectionIndex);
        }
        /// <summary>
        /// 当输入框失去焦点时触发，清除焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Input_LostFocus(object sender, MouseButtonEventArgs e)
        {
            // Clicking anything other than a TextBox clears keyboard focus, which makes a focused
            // TextBox raise IsKeyboardFocusedChanged and apply its VMC or OSC edit.
            if (sender is not TextBox)
            {
                Keyboard.ClearFocus();
            }
        }
        /// <summary>
        /// 当TextBox获得键盘焦点时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The as-cast yields null for a non-TextBox sender, so Current can become null.
            TextBox tb = sender as TextBox;
            Current = tb;
        }
        /// <summary>
        /// TextBox的内容发生改变的时候触发，将语言设置为英语
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Forces en-US on every edit, so later parsing in Save and the offset buttons reads
            // '.' as the decimal point.
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;
        }
        /// <summary>
        /// 保存修改的数据到json文件,按钮触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveBtn(object sender, RoutedEventArgs e)
        {
            // The button only delegates. All persistence is in Save.
            Save();
        }

        /// <summary>
        /// LXPos maps to Custom[6] in steps of 0.01.
        /// </summary>
        private void OnLXPos_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            // Copies the selected preset into Custom before editing. With index 4 no case matches,
            // so Custom keeps its current values and edits accumulate on the custom plan.
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // If the text does not parse, Custom has already been overwritten in memory with the
            // preset, but nothing is saved and the selection does not change.
            if (float.TryParse(LXPos.Text, out float value))
            {
                value += 0.01f;
                // Example: preset 1 selected and LXPos "0.10" gives Custom equal to TundraPlan,
                // Custom[6] about 0.11, and text "0.11". The text shows two decimals, while Custom
                // keeps the unrounded float sum.
                LXPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[6] = value;
                // Save runs before the selection moves, so the edited values are stored before the
                // plan is applied.
                Save();
                // Changing the selection to 4 raises Plan_SelectionChanged, which applies plan 4
                // because the initializing flag is not set here. If the selection is already 4, no
                // change event is raised.
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Same as OnLXPos_Max but subtracts 0.01 from Custom[6]. Negative results are accepted,
        /// with no lower bound.
        /// </summary>
        private void OnLXPos_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // Parsing uses the en-US culture set above and formatting uses the invariant culture,
            // so both read and write '.'.
            if (float.TryParse(LXPos.Text, out float value))
            {
                value -= 0.01f;
                LXPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[6] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// LYPos maps to Custom[7] in steps of 0.01.
        /// </summary>
        private void OnLYPos_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // Example: LYPos "0.25" becomes 0.26, is stored in Custom[7], and is saved before the
            // plan switches to 4.
            if (float.TryParse(LYPos.Text, out float value))
            {
                value += 0.01f;
                LYPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[7] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[7] by 0.01, starting from the selected preset's values, or the current
        /// Custom values on plan 4.
        /// </summary>
        private void OnLYPos_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LYPos.Text, out float value))
            {
                value -= 0.01f;
                LYPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[7] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// LZPos maps to Custom[8] in steps of 0.01.
        /// </summary>
        private void OnLZPos_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // An empty or non-numeric box leaves the saved values and the plan selection
            // unchanged.
            if (float.TryParse(LZPos.Text, out float value))
            {
                value += 0.01f;
                LZPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[8] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[8] by 0.01 and then saves and switches to plan 4.
        /// </summary>
        private void OnLZPos_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LZPos.Text, out float value))
            {
                value -= 0.01f;
                LZPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[8] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// LXDeg maps to Custom[9]. Angle entries step by 1 rather than 0.01.
        /// </summary>
        private void OnLXDeg_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LXDeg.Text, out float value))
            {
                value += 1;
                // Whole-degree steps are still shown with two decimals, for example "15.00"
                // becoming "16.00".
                LXDeg.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[9] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[9] by 1 degree. No range is enforced, so the value can go below zero.
        /// </summary>
        private void OnLXDeg_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LXDeg.Text, out float value))
            {
                value -= 1;
                LXDeg.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[9] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// LYDeg maps to Custom[10] in 1-degree steps.
        /// </summary>
        private void OnLYDeg_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LYDeg.Text, out float value))
            {
                value += 1;
                LYDeg.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                // Only index 10 changes. The other entries keep the preset or custom values copied
                // in by the loop.
                Custom[10] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[10] by 1 and persists it before switching to plan 4.
        /// </summary>
        private void OnLYDeg_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LYDeg.Text, out float value))
            {
                value -= 1;
                LYDeg.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[10] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// LZDeg maps to Custom[11] in 1-degree steps.
        /// </summary>
        private void OnLZDeg_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // Example: with preset 0 selected and LZDeg "0", Custom becomes VivePlan with
            // Custom[11] = 1, the text shows "1.00", and the plan switches to 4.
            if (float.TryParse(LZDeg.Text, out float value))
            {
                value += 1;
                LZDeg.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[11] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[11] by 1.
        /// </summary>
        private void OnLZDeg_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            if (float.TryParse(LZDeg.Text, out float value))
            {
                value -= 1;
                LZDeg.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[11] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// RXPos maps to Custom[0]. The right-side entries start at index 0, while the left-side
        /// entries handled here start at index 6.
        /// </summary>
        private void OnRXPos_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // Same parse, step, save and switch sequence as the left position buttons, using a
            // 0.01 step.
            if (float.TryParse(RXPos.Text, out float value))
            {
                value += 0.01f;
                RXPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[0] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[0] by 0.01.
        /// </summary>
        private void OnRXPos_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // With plan 4 already selected, the decrement applies to the existing custom values,
            // and setting SelectedIndex to 4 raises no change event.
            if (float.TryParse(RXPos.Text, out float value))
            {
                value -= 0.01f;
                RXPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[0] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// RYPos maps to Custom[1] in steps of 0.01.
        /// </summary>
        private void OnRYPos_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // Example: RYPos "1.00" becomes "1.01" and Custom[1] holds the float sum.
            if (float.TryParse(RYPos.Text, out float value))
            {
                value += 0.01f;
                RYPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[1] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Decreases Custom[1] by 0.01 and then saves and selects plan 4.
        /// </summary>
        private void OnRYPos_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo currentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }

            // The box text is rewritten only after a successful parse, so an unparsable entry
            // stays as typed.
            if (float.TryParse(RYPos.Text, out float value))
            {
                value -= 0.01f;
                RYPos.Text = value.ToString("F2", CultureInfo.InvariantCulture);
                Custom[1] = value;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
    }
}
