using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Valve.VR;
using ZenroLia.Framework;

namespace ZenroLia.Service.Overlay;

/// <summary>
/// SteamVR overlay 宿主：以 overlay 应用初始化 OpenVR（未就绪时每 3 秒重试），创建 overlay，
/// 每帧把当前页面经 OverlayRenderSurface 渲染成纹理交给 overlay，并把 VR 光标与滚动事件转给
/// IOverlayContent。平时 overlay 跟随头显（HUD），世界面板模式下固定在切换时头显前方的位置。
/// </summary>
[ServiceRegister(Lifetime = ServiceLifetime.Singleton)]
public sealed class SteamVrOverlayService(OverlayRenderSurface surface, ILogService log)
    : IOverlayPanelController, IOpenVrLifecycle, IDisposable
{
    private const string OverlayKey = "zenrolia.hud";
    private const float PanelDistance = 1.5f;
    private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(33);
    private static readonly TimeSpan InitRetryInterval = TimeSpan.FromSeconds(3);

    private DispatcherTimer? _timer;
    private IOverlayContent? _content;
    private ulong _handle;
    private DateTime _nextInit;
    private Point _cursor;
    private volatile bool _initialized;

    public bool IsInitialized => _initialized;

    public bool IsWorldOverlayOpen { get; private set; }

    public event EventHandler? WorldOverlayStateChanged;

    /// <summary>
    /// 在 UI 线程调用：渲染与事件分发都在该线程的 Dispatcher 上进行。
    /// </summary>
    public void Start(IOverlayContent content)
    {
        _content = content;
        surface.Initialize();
        _timer = new DispatcherTimer(FrameInterval, DispatcherPriority.Render, OnTick, Dispatcher.CurrentDispatcher);
    }

    public void ToggleWorldOverlay()
    {
        IsWorldOverlayOpen = !IsWorldOverlayOpen;
        if (_initialized)
            PlaceOverlay();
        WorldOverlayStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _timer?.Stop();
        if (_initialized)
        {
            _initialized = false;
            OpenVR.Shutdown();
        }
    }

    private void OnTick(object? sender, EventArgs e)
    {
        if (!_initialized && (DateTime.UtcNow < _nextInit || !TryInit()))
            return;

        PollEvents();
        if (_initialized && surface.Render(_content!.Visual))
        {
            var texture = new Texture_t { handle = surface.TextureHandle, eType = ETextureType.DirectX, eColorSpace = EColorSpace.Auto };
            OpenVR.Overlay.SetOverlayTexture(_handle, ref texture);
        }
    }

    private bool TryInit()
    {
        var error = EVRInitError.None;
        OpenVR.Init(ref error, EVRApplicationType.VRApplication_Overlay);
        var overlayError = error == EVRInitError.None ? OpenVR.Overlay.CreateOverlay(OverlayKey, "ZenroLia", ref _handle) : EVROverlayError.None;
        if (error != EVRInitError.None || overlayError != EVROverlayError.None)
        {
            log.Debug($"等待 SteamVR: {error} {overlayError}");
            if (error == EVRInitError.None)
                OpenVR.Shutdown();
            _nextInit = DateTime.UtcNow + InitRetryInterval;
            return false;
        }

        var overlay = OpenVR.Overlay;
        var mouseScale = new HmdVector2_t { v0 = surface.Width, v1 = surface.Height };
        overlay.SetOverlayWidthInMeters(_handle, 1.2f);
        overlay.SetOverlayInputMethod(_handle, VROverlayInputMethod.Mouse);
        overlay.SetOverlayMouseScale(_handle, ref mouseScale);
        overlay.SetOverlayFlag(_handle, VROverlayFlags.MakeOverlaysInteractiveIfVisible, true);
        overlay.SetOverlayFlag(_handle, VROverlayFlags.SendVRSmoothScrollEvents, true);
        _initialized = true;
        PlaceOverlay();
        overlay.ShowOverlay(_handle);
        log.Info("SteamVR overlay 已就绪");
        return true;
    }

    private void PollEvents()
    {
        var ev = new VREvent_t();
        var size = (uint)Marshal.SizeOf<VREvent_t>();
        while (OpenVR.System.PollNextEvent(ref ev, size))
        {
            if (ev.eventType == (uint)EVREventType.VREvent_Quit)
            {
                log.Info("SteamVR 退出，关闭 overlay");
                Application.Current.Shutdown();
                return;
            }
        }

        while (OpenVR.Overlay.PollNextOverlayEvent(_handle, ref ev, size))
        {
            // 鼠标坐标按 MouseScale 换算为像素，原点在左下角；WPF 原点在左上角。
            var position = new Point(ev.data.mouse.x, surface.Height - ev.data.mouse.y);
            switch ((EVREventType)ev.eventType)
            {
                case EVREventType.VREvent_MouseMove:
                    _cursor = position;
                    _content!.OnVrMouseMove(position);
                    break;
                case EVREventType.VREvent_MouseButtonDown:
                    _content!.OnVrMouseButton(true, position);
                    break;
                case EVREventType.VREvent_MouseButtonUp:
                    _content!.OnVrMouseButton(false, position);
                    _content.OnVrClick(position);
                    break;
                case EVREventType.VREvent_ScrollSmooth:
                    _content!.OnVrScroll(ev.data.scroll.ydelta, _cursor);
                    break;
            }
        }
    }

    private void PlaceOverlay()
    {
        // 头显坐标系中正前方 PanelDistance 米（-Z 为前）。
        var transform = new HmdMatrix34_t { m0 = 1, m5 = 1, m10 = 1, m11 = -PanelDistance };
        if (!IsWorldOverlayOpen)
        {
            OpenVR.Overlay.SetOverlayTransformTrackedDeviceRelative(_handle, OpenVR.k_unTrackedDeviceIndex_Hmd, ref transform);
            return;
        }

        var poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
        OpenVR.System.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0f, poses);
        // 世界位姿 = 头显位姿 × 上面的平移：旋转不变，平移加上头显 Z 轴（第 3 列）的 -PanelDistance 倍。
        transform = poses[OpenVR.k_unTrackedDeviceIndex_Hmd].mDeviceToAbsoluteTracking;
        transform.m3 -= PanelDistance * transform.m2;
        transform.m7 -= PanelDistance * transform.m6;
        transform.m11 -= PanelDistance * transform.m10;
        OpenVR.Overlay.SetOverlayTransformAbsolute(_handle, ETrackingUniverseOrigin.TrackingUniverseStanding, ref transform);
    }
}
