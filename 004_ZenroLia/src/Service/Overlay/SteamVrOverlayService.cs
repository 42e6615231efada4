using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Valve.VR;
using ZenroLia.Framework;

namespace ZenroLia.Service.Overlay;

/// <summary>
/// SteamVR overlay host: initializes OpenVR as an overlay application (retrying every 3 seconds until it
/// is ready), creates the overlay, renders the current page each frame through OverlayRenderSurface into
/// a texture for the overlay, and passes the VR cursor and scroll events to IOverlayContent. The overlay
/// normally follows the headset (HUD); in world panel mode it stays where it was in front of the headset
/// at the time of the switch.
/// </summary>
[ServiceRegister(Lifetime = ServiceLifetime.Singleton)]
public sealed class SteamVrOverlayService : IOverlayPanelController, IOpenVrLifecycle, IDisposable
{
    private const string OverlayKey = "zenrolia.hud";
    private const float PanelDistance = 1.5f;
    private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(33);
    private static readonly TimeSpan InitRetryInterval = TimeSpan.FromSeconds(3);

    private readonly OverlayRenderSurface _surface;
    private readonly ILogService _log;
    private DispatcherTimer? _timer;
    private IOverlayContent? _content;
    private ulong _handle;
    private DateTime _nextInit;
    private Point _cursor;
    private volatile bool _initialized;

    public SteamVrOverlayService(OverlayRenderSurface surface, ILogService log)
    {
        _surface = surface;
        _log = log;
    }

    public bool IsInitialized => _initialized;

    public bool IsWorldOverlayOpen { get; private set; }

    public event EventHandler? WorldOverlayStateChanged;

    /// <summary>
    /// Called on the UI thread: rendering and event dispatch both run on that thread's Dispatcher.
    /// </summary>
    public void Start(IOverlayContent content)
    {
        _content = content;
        _surface.Initialize();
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
        if (_initialized && _surface.Render(_content!.Visual))
        {
            var texture = new Texture_t { handle = _surface.TextureHandle, eType = ETextureType.DirectX, eColorSpace = EColorSpace.Auto };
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
            _log.Debug($"等待 SteamVR: {error} {overlayError}");
            if (error == EVRInitError.None)
                OpenVR.Shutdown();
            _nextInit = DateTime.UtcNow + InitRetryInterval;
            return false;
        }

        var overlay = OpenVR.Overlay;
        var mouseScale = new HmdVector2_t { v0 = _surface.Width, v1 = _surface.Height };
        overlay.SetOverlayWidthInMeters(_handle, 1.2f);
        overlay.SetOverlayInputMethod(_handle, VROverlayInputMethod.Mouse);
        overlay.SetOverlayMouseScale(_handle, ref mouseScale);
        overlay.SetOverlayFlag(_handle, VROverlayFlags.MakeOverlaysInteractiveIfVisible, true);
        overlay.SetOverlayFlag(_handle, VROverlayFlags.SendVRSmoothScrollEvents, true);
        _initialized = true;
        PlaceOverlay();
        overlay.ShowOverlay(_handle);
        _log.Info("SteamVR overlay 已就绪");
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
                _log.Info("SteamVR 退出，关闭 overlay");
                Application.Current.Shutdown();
                return;
            }
        }

        while (OpenVR.Overlay.PollNextOverlayEvent(_handle, ref ev, size))
        {
            // Mouse coordinates are scaled to pixels by MouseScale with the origin at the bottom left; WPF's
            // origin is at the top left.
            var position = new Point(ev.data.mouse.x, _surface.Height - ev.data.mouse.y);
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
        // PanelDistance metres straight ahead in the headset's coordinate system (-Z is forward).
        var transform = new HmdMatrix34_t { m0 = 1, m5 = 1, m10 = 1, m11 = -PanelDistance };
        if (!IsWorldOverlayOpen)
        {
            OpenVR.Overlay.SetOverlayTransformTrackedDeviceRelative(_handle, OpenVR.k_unTrackedDeviceIndex_Hmd, ref transform);
            return;
        }

        var poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
        OpenVR.System.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0f, poses);
        // World pose = headset pose × the translation above: the rotation is unchanged and the translation
        // gains -PanelDistance times the headset's Z axis (the third column).
        transform = poses[OpenVR.k_unTrackedDeviceIndex_Hmd].mDeviceToAbsoluteTracking;
        transform.m3 -= PanelDistance * transform.m2;
        transform.m7 -= PanelDistance * transform.m6;
        transform.m11 -= PanelDistance * transform.m10;
        OpenVR.Overlay.SetOverlayTransformAbsolute(_handle, ETrackingUniverseOrigin.TrackingUniverseStanding, ref transform);
    }
}
