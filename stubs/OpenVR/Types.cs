// Stand-in for the structs and enums of SteamVR's Valve.VR binding (openvr_api.cs) that ZenroLia
// uses; values as in openvr.h.
using System.Runtime.InteropServices;

namespace Valve.VR
{
    public enum EVRInitError { None = 0, Init_HmdNotFound = 108 }

    public enum EVRApplicationType { VRApplication_Other = 0, VRApplication_Scene = 1, VRApplication_Overlay = 2 }

    public enum ETrackedDeviceClass { Invalid = 0, HMD = 1, Controller = 2, GenericTracker = 3, TrackingReference = 4 }

    public enum ETrackedDeviceProperty { Prop_SerialNumber_String = 1002 }

    public enum ETrackedPropertyError { TrackedProp_Success = 0, TrackedProp_BufferTooSmall = 3, TrackedProp_UnknownProperty = 4, TrackedProp_InvalidDevice = 5 }

    public enum ETrackingUniverseOrigin { TrackingUniverseSeated = 0, TrackingUniverseStanding = 1, TrackingUniverseRawAndUncalibrated = 2 }

    public enum EVROverlayError { None = 0, InvalidHandle = 11, KeyInUse = 17, InvalidTexture = 24 }

    public enum VROverlayInputMethod { None = 0, Mouse = 1 }

    [Flags]
    public enum VROverlayFlags { MakeOverlaysInteractiveIfVisible = 1 << 16, SendVRSmoothScrollEvents = 1 << 17 }

    public enum ETextureType { DirectX = 0 }

    public enum EColorSpace { Auto = 0 }

    public enum EVREventType { VREvent_MouseMove = 300, VREvent_MouseButtonDown = 301, VREvent_MouseButtonUp = 302, VREvent_ScrollSmooth = 309, VREvent_Quit = 700 }

    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11;
    }

    public struct HmdVector2_t
    {
        public float v0, v1;
    }

    /// <summary>
    /// Lacks the velocity, angular velocity and tracking result fields of the real struct, so its
    /// layout differs from the native one.
    /// </summary>
    public struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
        public bool bPoseIsValid;
        public bool bDeviceIsConnected;
    }

    public struct Texture_t
    {
        public IntPtr handle;
        public ETextureType eType;
        public EColorSpace eColorSpace;
    }

    public struct VREvent_Mouse_t
    {
        public float x, y;
        public uint button;
    }

    public struct VREvent_Scroll_t
    {
        public float xdelta, ydelta;
    }

    /// <summary>
    /// A union, as in the native struct: the event type says which member holds the data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct VREvent_Data_t
    {
        [FieldOffset(0)] public VREvent_Mouse_t mouse;
        [FieldOffset(0)] public VREvent_Scroll_t scroll;
    }

    public struct VREvent_t
    {
        public uint eventType;
        public uint trackedDeviceIndex;
        public float eventAgeSeconds;
        public VREvent_Data_t data;
    }
}
