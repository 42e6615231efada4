/*
 * Listens for commands from the device data service and, for a ReturnToMain command, moves the
 * overlay to the main menu view; every other command type is ignored. The handler subscribes once
 * in its constructor. It queues the navigation on the application dispatcher, so the navigation
 * runs on the UI thread whatever thread raised the event. When there is no current Application,
 * the command is dropped.
 */
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using ZenroLia.Common;
using ZenroLia.Framework;
using ZenroLia.Framework.Service;

namespace ZenroLia.Service.Overlay;

[ServiceRegister(Lifetime = ServiceLifetime.Singleton)]
public sealed class OverlayServerCommandHandler
{
    private readonly IOverlayNavigationService _overlayNavigationService;
    private readonly ILogService _log;

    public OverlayServerCommandHandler(
        IVrDeviceDataService dataService,
        IOverlayNavigationService overlayNavigationService,
        ILogService log)
    {
        _overlayNavigationService = overlayNavigationService;
        _log = log;
        dataService.ServerCommandReceived += OnServerCommandReceived;
    }

    private void OnServerCommandReceived(VrServerCommand command)
    {
        if (command.Type != VrServerCommandType.ReturnToMain)
            return;

        _log.Info("收到服务端命令：返回主菜单（空间定位互斥）");
        var dispatcher = Application.Current?.Dispatcher;
        dispatcher?.BeginInvoke(() =>
        {
            _overlayNavigationService.GoTo(GlobalOverlayGuidConst.MenuViewGuid);
        });
    }
}
