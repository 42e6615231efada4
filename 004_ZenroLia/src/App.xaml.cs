using System.Globalization;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using ZenroLia.Common;
using ZenroLia.Framework;
using ZenroLia.Framework.Service;
using ZenroLia.Service.Overlay;
using ZenroLia.Views;

namespace ZenroLia
{
    /// <summary>
    /// VelbeDor starts this process as ZenroLia.exe --pipe udcap\vr_state. There is no main window: the UI is
    /// rendered off-screen into a SteamVR overlay.
    /// </summary>
    public partial class App : Application
    {
        private ServiceProvider? _provider;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var language = CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? "zh-CN" : "en-US";
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"/Languages/{language}.xaml", UriKind.Relative) });

            // VrIpcClient reads the pipe name when it is constructed, so the startup arguments are stored
            // before the services are created.
            FrameDataService.Instance.StartupArgs = e.Args;
            _provider = new ServiceCollection().AutoRegServices(new[] { typeof(App).Assembly }).BuildServiceProvider();

            var root = new OverlayRoot();
            _provider.GetRequiredService<SteamVrOverlayService>().Start(root);
            var navigation = _provider.GetRequiredService<IOverlayNavigationService>();
            navigation.AttachHost(root);
            navigation.Init();
            // Subscribes to the server's commands when constructed.
            _provider.GetRequiredService<OverlayServerCommandHandler>();
            _provider.GetRequiredService<IVrDeviceDataService>().Start();
            // Starts the pose cache refresh when constructed.
            _provider.GetRequiredService<IVrTrackedPoseService>();
            navigation.GoTo(GlobalOverlayGuidConst.MenuViewGuid);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposing the container stops the IPC client and the overlay (through their Dispose).
            _provider?.Dispose();
            base.OnExit(e);
        }
    }
}
