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
    /// VelbeDor 以 ZenroLia.exe --pipe udcap\vr_state 启动本进程。没有主窗口：界面离屏渲染到 SteamVR overlay。
    /// </summary>
    public partial class App : Application
    {
        private ServiceProvider? _provider;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var language = CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? "zh-CN" : "en-US";
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"/Languages/{language}.xaml", UriKind.Relative) });

            // VrIpcClient 构造时读取管道名，所以启动参数要在创建服务之前写入。
            FrameDataService.Instance.StartupArgs = e.Args;
            _provider = new ServiceCollection().AutoRegServices(new[] { typeof(App).Assembly }).BuildServiceProvider();

            var root = new OverlayRoot();
            _provider.GetRequiredService<SteamVrOverlayService>().Start(root);
            var navigation = _provider.GetRequiredService<IOverlayNavigationService>();
            navigation.AttachHost(root);
            navigation.Init();
            // 构造时订阅服务端命令。
            _provider.GetRequiredService<OverlayServerCommandHandler>();
            _provider.GetRequiredService<IVrDeviceDataService>().Start();
            // 构造时启动位姿缓存刷新。
            _provider.GetRequiredService<IVrTrackedPoseService>();
            navigation.GoTo(GlobalOverlayGuidConst.MenuViewGuid);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 释放容器即停止 IPC 客户端与 overlay（两者的 Dispose）。
            _provider?.Dispose();
            base.OnExit(e);
        }
    }
}
