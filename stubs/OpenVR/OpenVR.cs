// Stand-in for SteamVR's Valve.VR binding (openvr_api.cs): the OpenVR entry class, IVRSystem and
// IVROverlay, with the SteamVR host's part played by OpenVRHost, a table the caller sets.
using System.Collections.Concurrent;
using System.Text;

namespace Valve.VR
{
    /// <summary>
    /// What the SteamVR runtime would hold; no member of the real API. The caller sets the devices
    /// and queues events; the overlays the client creates are kept here.
    /// </summary>
    public static class OpenVRHost
    {
        public static readonly TrackedDevice[] Devices = new TrackedDevice[OpenVR.k_unMaxTrackedDeviceCount];
        public static readonly ConcurrentQueue<VREvent_t> SystemEvents = new();
        public static readonly ConcurrentDictionary<ulong, OverlayState> Overlays = new();
    }

    /// <summary>
    /// One tracked device slot; Pose is its standing-universe 3x4 matrix.
    /// </summary>
    public sealed class TrackedDevice
    {
        public ETrackedDeviceClass Class;
        public string Serial = string.Empty;
        public HmdMatrix34_t Pose;
        public bool PoseIsValid = true;
        public bool Connected = true;
    }

    public sealed class OverlayState
    {
        public string Key, Name;
        public float WidthInMeters = 1f;
        public VROverlayInputMethod InputMethod;
        public HmdVector2_t MouseScale;
        public VROverlayFlags Flags;
        public ETrackingUniverseOrigin? Origin;
        public uint TrackedDevice;
        public HmdMatrix34_t Transform;
        public Texture_t Texture;
        public bool Visible;
        public readonly ConcurrentQueue<VREvent_t> Events = new();
    }

    public class OpenVR
    {
        public const uint k_unTrackedDeviceIndex_Hmd = 0;
        public const uint k_unMaxTrackedDeviceCount = 64;

        public static CVRSystem System { get; private set; }
        public static CVROverlay Overlay { get; private set; }

        /// <summary>
        /// Succeeds when the host table holds a headset in the HMD slot, as the runtime needs one.
        /// </summary>
        public static CVRSystem Init(ref EVRInitError peError, EVRApplicationType eApplicationType = EVRApplicationType.VRApplication_Scene)
        {
            if (OpenVRHost.Devices[k_unTrackedDeviceIndex_Hmd]?.Class != ETrackedDeviceClass.HMD)
            {
                peError = EVRInitError.Init_HmdNotFound;
                return null;
            }

            peError = EVRInitError.None;
            Overlay = new CVROverlay();
            return System = new CVRSystem();
        }

        public static void Shutdown()
        {
            System = null;
            Overlay = null;
            OpenVRHost.Overlays.Clear();
        }
    }

    public class CVRSystem
    {
        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex)
            => Device(unDeviceIndex)?.Class ?? ETrackedDeviceClass.Invalid;

        /// <summary>
        /// Returns the size the value needs including its terminator, as the native call does.
        /// </summary>
        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            var device = Device(unDeviceIndex);
            pchValue.Clear();
            if (device is null)
            {
                pError = ETrackedPropertyError.TrackedProp_InvalidDevice;
                return 0;
            }
            if (prop != ETrackedDeviceProperty.Prop_SerialNumber_String)
            {
                pError = ETrackedPropertyError.TrackedProp_UnknownProperty;
                return 0;
            }

            var size = (uint)device.Serial.Length + 1;
            pError = size > unBufferSize ? ETrackedPropertyError.TrackedProp_BufferTooSmall : ETrackedPropertyError.TrackedProp_Success;
            if (pError == ETrackedPropertyError.TrackedProp_Success)
                pchValue.Append(device.Serial);
            return size;
        }

        /// <summary>
        /// The table holds standing-universe poses; they are handed out for any origin.
        /// </summary>
        public void GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin eOrigin, float fPredictedSecondsToPhotonsFromNow, TrackedDevicePose_t[] pTrackedDevicePoseArray)
        {
            // The prediction time is ignored too, so poses come back as stored, unlike the
            // runtime, which predicts them forward by that many seconds.
            for (uint i = 0; i < pTrackedDevicePoseArray.Length; i++)
            {
                var device = Device(i);
                pTrackedDevicePoseArray[i] = device is null ? default : new TrackedDevicePose_t
                {
                    mDeviceToAbsoluteTracking = device.Pose,
                    bPoseIsValid = device.PoseIsValid,
                    bDeviceIsConnected = device.Connected
                };
            }
        }

        /// <summary>
        /// uncbVREvent is ignored here, while the real call takes it as the size of the event
        /// struct.
        /// </summary>
        public bool PollNextEvent(ref VREvent_t pEvent, uint uncbVREvent)
            => OpenVRHost.SystemEvents.TryDequeue(out pEvent);

        private static TrackedDevice Device(uint index)
            => index < OpenVR.k_unMaxTrackedDeviceCount ? OpenVRHost.Devices[index] : null;
    }

    public class CVROverlay
    {
        private static ulong _lastHandle;

        public EVROverlayError CreateOverlay(string pchOverlayKey, string pchOverlayName, ref ulong pOverlayHandle)
        {
            if (OpenVRHost.Overlays.Values.Any(o => o.Key == pchOverlayKey))
                return EVROverlayError.KeyInUse;
            pOverlayHandle = Interlocked.Increment(ref _lastHandle);
            OpenVRHost.Overlays[pOverlayHandle] = new OverlayState { Key = pchOverlayKey, Name = pchOverlayName };
            return EVROverlayError.None;
        }

        public EVROverlayError SetOverlayWidthInMeters(ulong ulOverlayHandle, float fWidthInMeters)
            => Set(ulOverlayHandle, o => o.WidthInMeters = fWidthInMeters);

        public EVROverlayError SetOverlayInputMethod(ulong ulOverlayHandle, VROverlayInputMethod eInputMethod)
            => Set(ulOverlayHandle, o => o.InputMethod = eInputMethod);

        public EVROverlayError SetOverlayMouseScale(ulong ulOverlayHandle, ref HmdVector2_t pvecMouseScale)
        {
            var scale = pvecMouseScale;
            return Set(ulOverlayHandle, o => o.MouseScale = scale);
        }

        public EVROverlayError SetOverlayFlag(ulong ulOverlayHandle, VROverlayFlags eOverlayFlag, bool bEnabled)
            => Set(ulOverlayHandle, o => o.Flags = bEnabled ? o.Flags | eOverlayFlag : o.Flags & ~eOverlayFlag);

        public EVROverlayError SetOverlayTransformTrackedDeviceRelative(ulong ulOverlayHandle, uint unTrackedDevice, ref HmdMatrix34_t pmatTrackedDeviceToOverlayTransform)
        {
            var transform = pmatTrackedDeviceToOverlayTransform;
            return Set(ulOverlayHandle, o => (o.Origin, o.TrackedDevice, o.Transform) = (null, unTrackedDevice, transform));
        }

        public EVROverlayError SetOverlayTransformAbsolute(ulong ulOverlayHandle, ETrackingUniverseOrigin eTrackingOrigin, ref HmdMatrix34_t pmatTrackingOriginToOverlayTransform)
        {
            var transform = pmatTrackingOriginToOverlayTransform;
            return Set(ulOverlayHandle, o => (o.Origin, o.Transform) = (eTrackingOrigin, transform));
        }

        public EVROverlayError ShowOverlay(ulong ulOverlayHandle)
            => Set(ulOverlayHandle, o => o.Visible = true);

        public EVROverlayError SetOverlayTexture(ulong ulOverlayHandle, ref Texture_t pTexture)
        {
            var texture = pTexture;
            return texture.handle == IntPtr.Zero ? EVROverlayError.InvalidTexture : Set(ulOverlayHandle, o => o.Texture = texture);
        }

        /// <summary>
        /// As in PollNextEvent, uncbVREvent is ignored, and an unknown handle gives false rather
        /// than an error.
        /// </summary>
        public bool PollNextOverlayEvent(ulong ulOverlayHandle, ref VREvent_t pEvent, uint uncbVREvent)
            => OpenVRHost.Overlays.TryGetValue(ulOverlayHandle, out var overlay) && overlay.Events.TryDequeue(out pEvent);

        private static EVROverlayError Set(ulong handle, Action<OverlayState> change)
        {
            if (!OpenVRHost.Overlays.TryGetValue(handle, out var overlay))
                return EVROverlayError.InvalidHandle;
            change(overlay);
            return EVROverlayError.None;
        }
    }
}
