/*
 * Reads headset and controller poses from OpenVR when callers ask for them. A background loop
 * started by the constructor runs every second. When OpenVR is initialized, it scans the device
 * slots for the two controllers with the configured serial numbers, caches their slot indices and
 * sets the availability flag; otherwise, or if either controller is missing, it clears all three.
 * Headset reads use the fixed headset slot and need only an initialized OpenVR, while hand reads
 * use the cached slot and rescan once if that read fails.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Valve.VR;
using ZenroLia.Framework;
using ZenroLia.Model;

namespace ZenroLia.Service.Overlay;

/// <summary>
/// VR 追踪设备位姿服务。
/// 通过 OpenVR 查询 HMD 与左右手柄的当前位姿，供协议 API 消费。
/// 手柄位姿按序列号解析（LHR-E227UD40 为左，LHR-E227UD41 为右），
/// 槽位索引缓存并在丢失时自动重查。后台每 1 秒刷新缓存。
/// </summary>
[ServiceRegister(ParentType = typeof(IVrTrackedPoseService), Lifetime = ServiceLifetime.Singleton)]
public sealed class VrTrackedPoseService : IVrTrackedPoseService
{
    /// <summary>
    /// Exact serial numbers, compared ordinally against each controller's Prop_SerialNumber_String.
    /// </summary>
    private const string LeftSerial = "LHR-E227UD40";
    private const string RightSerial = "LHR-E227UD41";

    private readonly ILogService _log;
    private readonly IOpenVrLifecycle _openVr;
    /// <summary>
    /// True only when the last scan found both controllers; it is volatile because the refresh loop
    /// writes it while callers read it.
    /// </summary>
    private volatile bool _available;
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Cached slot indices; InvalidIndex means not found, and TryReadPose rejects it.
    /// </summary>
    private uint _left = InvalidIndex;
    private uint _right = InvalidIndex;

    public VrTrackedPoseService(ILogService log, IOpenVrLifecycle openVr)
    {
        _log = log;
        _openVr = openVr;
        // The refresh loop is fire-and-forget, so hand reads report unavailable until its first
        // RefreshCache completes.
        _ = Task.Run(() => RefreshLoopAsync(_cts.Token));
    }

    public bool IsAvailable => _available;

    /// <summary>
    /// 读取 HMD 当前位姿，包含绝对世界坐标系下的平移与旋转。
    /// </summary>
    public bool TryGetHmdPose(out VrPose pose)
    {
        pose = default;
        // Unlike hand reads, this does not check _available, so the headset pose works even when a
        // controller is missing.
        if (!TryGetSystem(out var system))
        {
            return false;
        }

        return TryReadPose(system, OpenVR.k_unTrackedDeviceIndex_Hmd, out pose);
    }

    /// <summary>
    /// 读取指定手柄当前位姿，包含绝对世界坐标系下的平移与旋转。
    /// 缓存索引失效时自动重新解析一次。
    /// </summary>
    public bool TryGetHandPose(VrPoseHand hand, out VrPose pose)
    {
        pose = default;
        if (!_available || !TryGetSystem(out var system))
        {
            return false;
        }

        // Tries the cached slot first; a disconnected device or a controller that moved to another
        // slot makes this read fail.
        var index = hand == VrPoseHand.Left ? _left : _right;
        if (TryReadPose(system, index, out pose))
        {
            return true;
        }

        // One fresh scan per failed read; the new indices are stored only when both controllers
        // are found.
        if (TryResolveIndices(system, out var left, out var right))
        {
            _left = left;
            _right = right;
            index = hand == VrPoseHand.Left ? left : right;
            return TryReadPose(system, index, out pose);
        }

        // Fails while either controller is absent; the refresh loop keeps scanning every second.
        return false;
    }

    private async Task RefreshLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                RefreshCache();
            }
            catch (Exception ex)
            {
                // Any exception marks the service unavailable, but the loop keeps running, so a
                // later pass can recover.
                _log.Debug($"刷新追踪设备缓存失败: {ex.Message}");
                _available = false;
            }

            try
            {
                // ConfigureAwait(false) keeps the loop on the thread pool.
                await Task.Delay(RefreshInterval, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    private void RefreshCache()
    {
        // Without a ready system both indices are reset, so stale slots are never read.
        if (!_openVr.IsInitialized || !TryGetSystem(out var system))
        {
            _available = false;
            _left = InvalidIndex;
            _right = InvalidIndex;
            return;
        }

        if (TryResolveIndices(system, out var left, out var right))
        {
            _left = left;
            _right = right;
            _available = true;
            return;
        }

        // Reached when either controller is missing; a single hand that was found is not kept.
        _available = false;
        _left = InvalidIndex;
        _right = InvalidIndex;
    }

    private bool TryGetSystem([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out CVRSystem? system)
    {
        system = null;

        // OpenVR 未初始化时读取 OpenVR.System 会触发原生 API 加载失败，必须先确认就绪。
        if (!_openVr.IsInitialized)
        {
            return false;
        }

        // Reading OpenVR.System can still throw; the error is logged and treated as not ready.
        try
        {
            system = OpenVR.System;
            return system is not null;
        }
        catch (Exception ex)
        {
            _log.Debug($"获取 OpenVR System 失败: {ex.Message}");
            return false;
        }
    }

    private static bool TryResolveIndices(CVRSystem system, out uint left, out uint right)
    {
        left = InvalidIndex;
        right = InvalidIndex;
        try
        {
            // Walks every slot below k_unMaxTrackedDeviceCount and looks only at controllers; if
            // two controllers share a serial, the higher slot wins because a later match
            // overwrites an earlier one.
            for (uint i = 0; i < OpenVR.k_unMaxTrackedDeviceCount; i++)
            {
                if (system.GetTrackedDeviceClass(i) != ETrackedDeviceClass.Controller)
                {
                    continue;
                }

                var serial = ReadSerial(system, i);
                if (string.Equals(serial, LeftSerial, StringComparison.Ordinal))
                {
                    left = i;
                }
                else if (string.Equals(serial, RightSerial, StringComparison.Ordinal))
                {
                    right = i;
                }
            }
        }
        catch (Exception)
        {
            // Any OpenVR error turns the whole scan into a failure, whatever partial indices were
            // already set.
            return false;
        }

        // True only when both serials were found, for example left at slot 3 and right at slot 4.
        return left != InvalidIndex && right != InvalidIndex;
    }

    private static string ReadSerial(CVRSystem system, uint index)
    {
        // Uses a fixed 128-character buffer; when the property read fails an empty string is
        // returned, which then matches neither serial.
        var buffer = new StringBuilder(SerialBufferSize);
        var error = ETrackedPropertyError.TrackedProp_Success;
        system.GetStringTrackedDeviceProperty(
            index,
            ETrackedDeviceProperty.Prop_SerialNumber_String,
            buffer,
            SerialBufferSize,
            ref error);

        return error != ETrackedPropertyError.TrackedProp_Success ? string.Empty : buffer.ToString();
    }

    private static bool TryReadPose(CVRSystem system, uint index, out VrPose pose)
    {
        pose = default;
        if (index == InvalidIndex)
        {
            return false;
        }

        try
        {
            // Fetches every device's pose in one call and picks out one slot; a prediction time of
            // zero asks for the current pose, in the standing tracking space.
            var poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
            system.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0f, poses);

            var devicePose = poses[index];
            // Both flags must hold, so a device that is connected but has lost tracking reports no
            // pose.
            if (!devicePose.bPoseIsValid || !devicePose.bDeviceIsConnected)
            {
                return false;
            }

            pose = ToVrPose(devicePose.mDeviceToAbsoluteTracking);
            return true;
        }
        catch (Exception)
        {
            // An out-of-range index or a native error comes back as false rather than an
            // exception.
            return false;
        }
    }

    private static VrPose ToVrPose(HmdMatrix34_t matrix)
    {
        // HmdMatrix34_t is a row-major 3x4 matrix, so m3, m7 and m11 form its translation column;
        // for example, a headset 1.6 m up at the origin has m7 = 1.6 and position (0, 1.6, 0).
        var position = new Vector3(matrix.m3, matrix.m7, matrix.m11);

        // OpenVR 矩阵列是 OpenXR 位姿轴序：+X 右、+Y 上、-Z 前。
        var xAxis = new Vector3(matrix.m0, matrix.m4, matrix.m8);
        var yAxis = new Vector3(matrix.m1, matrix.m5, matrix.m9);
        var zAxis = new Vector3(matrix.m2, matrix.m6, matrix.m10);

        // The three basis columns go to SpaceOffsetMath.FromAxes to build the rotation half of the
        // pose.
        return new VrPose(position, SpaceOffsetMath.FromAxes(xAxis, yAxis, zAxis));
    }

    /// <summary>
    /// Character capacity used when reading a serial number.
    /// </summary>
    private const int SerialBufferSize = 128;
    /// <summary>
    /// uint.MaxValue lies far beyond k_unMaxTrackedDeviceCount, so it can never be a real slot.
    /// </summary>
    private const uint InvalidIndex = uint.MaxValue;
    /// <summary>
    /// Period between cache refreshes in the background loop.
    /// </summary>
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(1);
}
