/*
 * Shows a software or firmware update notice with localized texts and raises events when its
 * update or close button is clicked. A static LanguageChanged event, fired on the UI dispatcher by
 * NotifyLanguageChanged, makes each subscribed instance refresh its texts. Instances subscribe
 * when constructed and loaded and unsubscribe when unloaded, and dispatcher shutdown drops all
 * subscribers. Init sets the mode that picks both the tip text and the event the update button
 * raises.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Net.Http;

namespace VelbeDor.Views
{
    /// <summary>
    /// UpdateNotification.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateNotification : UserControl
    {
        public static event EventHandler LanguageChanged;
        static UpdateNotification()
        {
            // 确保在应用退出时清除事件订阅
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.ShutdownStarted += (s, e) =>
                {
                    LanguageChanged = null;
                };
            }
        }
        public UpdateNotification()
        {
            InitializeComponent();
            LanguageChanged += OnLanguageChanged;
            this.Unloaded += (s, e) => LanguageChanged -= OnLanguageChanged;
            // 重新加载时恢复订阅（先移除，避免首次加载时重复订阅）
            this.Loaded += (s, e) => { LanguageChanged -= OnLanguageChanged; LanguageChanged += OnLanguageChanged; };

        }
        public static void NotifyLanguageChanged()
        {
            // Invoke runs the handlers synchronously on the UI thread, so callers on other threads
            // can raise it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LanguageChanged?.Invoke(null, EventArgs.Empty);
            });
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            UpdateUITexts();
        }
        public bool _isFirmware = false;

        public event EventHandler OnClose;
        public event EventHandler OnSoftwareUpdate;
        public event EventHandler OnFirmwareUpdate;

        /// <summary>
        /// A missing resource key makes FindResource throw; the error is logged and the previous
        /// texts stay.
        /// </summary>
        private void UpdateUITexts()
        {
            try
            {
                if (_isFirmware)
                {
                    Text_Tips.Text = (string)FindResource("UpdateNotification_MinFirmwareVersion");
                }
                else
                {
                    Text_Tips.Text = (string)FindResource("UpdateNotification_NewSoftwareVersion");
                }
                UpdateButton.Content = (string)FindResource("UpdateNotification_Update");
                CloseButton.Content = (string)FindResource("UpdateNotification_Close");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "UpdateNotification texts could not be refreshed");
            }
        }

        public void Init(bool isFirmware = false)
        {
            _isFirmware = isFirmware;
            UpdateUITexts();
        }
        /// <summary>
        /// The firmware flag from Init decides which event fires; with no subscriber nothing
        /// happens.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isFirmware)
            {
                OnFirmwareUpdate?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnSoftwareUpdate?.Invoke(this, EventArgs.Empty);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
