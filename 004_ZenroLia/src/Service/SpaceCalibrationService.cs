/*
 * Calibrates the rotation offsets of the two controllers. It checks that poses are available,
 * reads the device status, and requires protocol version 4. It then keeps the current pose
 * settings, sends them with the rotation offsets cleared, waits, and samples both hands and the
 * headset while they are held still. It computes new offsets with SpaceOffsetMath, sends them, and
 * measures the remaining angle error. Progress is reported at each stage, and failures come back
 * as a result with a message and a NaN error. After the clearing command, any failed send,
 * sampling or computation, and any cancellation, sends the saved settings back; a failed
 * verification keeps the applied values.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ZenroLia.Framework;
using ZenroLia.Model;

namespace ZenroLia.Service;

/// <summary>
/// 传统空间校准服务：暂存 → 清零旋转偏移 → 静止采样 → 计算 → 下发并校验。
/// </summary>
[ServiceRegister(ParentType = typeof(ISpaceCalibrationService), Lifetime = ServiceLifetime.Singleton)]
public sealed class SpaceCalibrationService(
    IVrDeviceDataService dataService,
    IVrTrackedPoseService poseService,
    ILogService log) : ISpaceCalibrationService
{
    /// <summary>
    /// 24 samples spaced 20 ms apart take roughly half a second; verification reads 8 samples,
    /// roughly 160 ms.
    /// </summary>
    private const int SampleCount = 24;
    private const int VerifySampleCount = 8;
    private static readonly TimeSpan SampleInterval = TimeSpan.FromMilliseconds(20);
    /// <summary>
    /// After each settings command this pause runs before any pose is read.
    /// </summary>
    private static readonly TimeSpan SettleDelay = TimeSpan.FromMilliseconds(450);
    /// <summary>
    /// Status is polled every 200 ms for up to 3 s, which allows at most about 15 requests.
    /// </summary>
    private static readonly TimeSpan StatusWaitTimeout = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan StatusPollInterval = TimeSpan.FromMilliseconds(200);

    public async Task<SpaceCalibrationResult> RunAsync(
        IProgress<SpaceCalibrationStage>? progress,
        CancellationToken cancellationToken)
    {
        // These early exits come before any command is sent, so there is nothing to restore.
        if (!poseService.IsAvailable)
        {
            progress?.Report(SpaceCalibrationStage.Failed);
            return Failure("未找到目标控制器");
        }

        var status = await WaitForStatusAsync(cancellationToken).ConfigureAwait(false);
        if (status is null)
        {
            progress?.Report(SpaceCalibrationStage.Failed);
            return Failure("无法获取当前设备状态");
        }

        if (status.ProtocolVersion != 4)
        {
            progress?.Report(SpaceCalibrationStage.Failed);
            return Failure("协议版本不匹配");
        }

        // When the status carries no pose settings, a default VrPoseSettings serves both as the
        // base for the new values and as the restore value.
        var saved = status.Space?.Pose ?? new VrPoseSettings();
        progress?.Report(SpaceCalibrationStage.Zeroing);
        try
        {
            if (!await SendAsync(ZeroRotation(saved), cancellationToken).ConfigureAwait(false))
            {
                progress?.Report(SpaceCalibrationStage.Failed);
                return Failure("下发清零偏移失败");
            }

            progress?.Report(SpaceCalibrationStage.Settling);
            await DelayAsync(SettleDelay, cancellationToken).ConfigureAwait(false);

            progress?.Report(SpaceCalibrationStage.Sampling);
            var (sampled, error, sample) = await SampleAsync(cancellationToken).ConfigureAwait(false);
            if (!sampled)
            {
                await RestoreAsync(saved, cancellationToken).ConfigureAwait(false);
                progress?.Report(SpaceCalibrationStage.Failed);
                return Failure(error ?? "采样失败");
            }

            progress?.Report(SpaceCalibrationStage.Computing);
            // The target rotation computed here is also the reference that VerifyAsync later
            // measures both hands against.
            if (!SpaceOffsetMath.TryComputeOffsets(sample, out var offset, out var target, out var computeError))
            {
                await RestoreAsync(saved, cancellationToken).ConfigureAwait(false);
                progress?.Report(SpaceCalibrationStage.Failed);
                return Failure(computeError ?? "计算偏移失败");
            }

            log.Info($"校准采样: leftRot={Format(sample.LeftRotation)} rightRot={Format(sample.RightRotation)}");
            log.Info($"目标旋转={Format(target)} 偏移(度): L={Format(offset.Left)} R={Format(offset.Right)}");

            // The saved position offsets carry over unchanged, and only the rotation degrees are
            // replaced.
            var applied = WithRotation(saved, offset);
            progress?.Report(SpaceCalibrationStage.Applying);
            if (!await SendAsync(applied, cancellationToken).ConfigureAwait(false))
            {
                await RestoreAsync(saved, cancellationToken).ConfigureAwait(false);
                progress?.Report(SpaceCalibrationStage.Failed);
                return Failure("下发校准值失败");
            }

            progress?.Report(SpaceCalibrationStage.Verifying);
            await DelayAsync(SettleDelay, cancellationToken).ConfigureAwait(false);
            var verifyError = await VerifyAsync(target, cancellationToken).ConfigureAwait(false);
            log.Info($"校准校验角度误差: {verifyError:0.00}°");

            // A NaN error means a pose was lost during verification and counts as a failure. A
            // failed result still returns the applied settings, and no restore is sent.
            var ok = !float.IsNaN(verifyError) && verifyError <= SpaceOffsetMath.VerifyThresholdDegrees;
            progress?.Report(ok ? SpaceCalibrationStage.Completed : SpaceCalibrationStage.Failed);
            return ok
                ? new SpaceCalibrationResult(true, null, applied, verifyError)
                : new SpaceCalibrationResult(false, $"校准后误差过大（{verifyError:0.0}°），请重试", applied, verifyError);
        }
        catch (OperationCanceledException)
        {
            // A cancel after the zeroing command went out puts the saved offsets back before it is
            // passed on; otherwise the controllers would keep zero rotation offsets.
            await RestoreAsync(saved, cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Returns the first non-null status; it returns null only when every request within the 3 s
    /// window returned null.
    /// </summary>
    private async Task<VrDeviceStatus?> WaitForStatusAsync(CancellationToken cancellationToken)
    {
        var deadline = DateTime.UtcNow + StatusWaitTimeout;
        while (DateTime.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var status = await dataService.RequestStatusAsync().ConfigureAwait(false);
            if (status is not null)
                return status;
            await DelayAsync(StatusPollInterval, cancellationToken).ConfigureAwait(false);
        }

        return null;
    }

    /// <summary>
    /// One missing hand or headset pose aborts the whole sampling with a default sample, and
    /// RunAsync then restores the saved offsets.
    /// </summary>
    private async Task<(bool success, string? error, SpaceSample sample)> SampleAsync(CancellationToken cancellationToken)
    {
        var leftPositions = new List<Vector3>(SampleCount);
        var rightPositions = new List<Vector3>(SampleCount);
        var leftRotations = new List<Quaternion>(SampleCount);
        var rightRotations = new List<Quaternion>(SampleCount);
        var hmdRotations = new List<Quaternion>(SampleCount);

        for (var i = 0; i < SampleCount; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!poseService.TryGetHandPose(VrPoseHand.Left, out var left)
                || !poseService.TryGetHandPose(VrPoseHand.Right, out var right)
                || !poseService.TryGetHmdPose(out var hmd))
            {
                return (false, "目标控制器或头显位姿不可用", default);
            }

            leftPositions.Add(left.Position);
            leftRotations.Add(left.Rotation);
            rightPositions.Add(right.Position);
            rightRotations.Add(right.Rotation);
            hmdRotations.Add(hmd.Rotation);
            await DelayAsync(SampleInterval, cancellationToken).ConfigureAwait(false);
        }

        // Each sample is compared with the first one, not with its neighbour. A slow drift
        // therefore fails once its total exceeds the limits, even when every single step is small.
        for (var i = 1; i < SampleCount; i++)
        {
            if (SpaceOffsetMath.AngleDegrees(leftRotations[0], leftRotations[i]) > SpaceOffsetMath.MaxMotionDegrees
                || SpaceOffsetMath.AngleDegrees(rightRotations[0], rightRotations[i]) > SpaceOffsetMath.MaxMotionDegrees
                || Vector3.Distance(leftPositions[0], leftPositions[i]) > SpaceOffsetMath.MaxMotionMeters
                || Vector3.Distance(rightPositions[0], rightPositions[i]) > SpaceOffsetMath.MaxMotionMeters)
            {
                return (false, "检测到移动，请保持静止后重试", default);
            }
        }

        var sample = new SpaceSample(
            Average(leftPositions),
            AverageRotation(leftRotations),
            Average(rightPositions),
            AverageRotation(rightRotations),
            AverageRotation(hmdRotations));
        return (true, null, sample);
    }

    /// <summary>
    /// The returned error is the larger of the two hands' errors. For example, left 0.8° and right
    /// 2.1° give 2.1°, so both hands must be within the threshold.
    /// </summary>
    private async Task<float> VerifyAsync(Quaternion target, CancellationToken cancellationToken)
    {
        var leftRotations = new List<Quaternion>(VerifySampleCount);
        var rightRotations = new List<Quaternion>(VerifySampleCount);
        for (var i = 0; i < VerifySampleCount; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!poseService.TryGetHandPose(VrPoseHand.Left, out var left)
                || !poseService.TryGetHandPose(VrPoseHand.Right, out var right))
            {
                return float.NaN;
            }

            leftRotations.Add(left.Rotation);
            rightRotations.Add(right.Rotation);
            await DelayAsync(SampleInterval, cancellationToken).ConfigureAwait(false);
        }

        var leftError = SpaceOffsetMath.AngleDegrees(AverageRotation(leftRotations), target);
        var rightError = SpaceOffsetMath.AngleDegrees(AverageRotation(rightRotations), target);
        return MathF.Max(leftError, rightError);
    }

    /// <summary>
    /// The cancellation check after the send makes a cancel that arrives during the send throw,
    /// even if the send itself succeeded.
    /// </summary>
    private async Task<bool> SendAsync(VrPoseSettings pose, CancellationToken cancellationToken)
    {
        var command = VrSpaceSettingsCodec.BuildSetValuesCommand(pose);
        var ok = await dataService.SendCommandAsync(command, cancellationToken).ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
        return ok;
    }

    /// <summary>
    /// The caller's token is not used. The restore gets its own 3 s token, so it still runs after a
    /// cancellation, and its errors are only logged so the original failure or cancellation is what
    /// the caller sees.
    /// </summary>
    private async Task RestoreAsync(VrPoseSettings saved, CancellationToken cancellationToken)
    {
        log.Warn("校准未完成，恢复原偏移");
        try
        {
            using var restoreCts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            await SendAsync(saved, restoreCts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            log.Error("恢复原偏移失败", ex);
        }
    }

    /// <summary>
    /// Only the position offsets are copied, so the rotation fields keep the VrPoseSettings
    /// defaults.
    /// </summary>
    private static VrPoseSettings ZeroRotation(VrPoseSettings source) => new()
    {
        LeftXOffsetPosition = source.LeftXOffsetPosition,
        LeftYOffsetPosition = source.LeftYOffsetPosition,
        LeftZOffsetPosition = source.LeftZOffsetPosition,
        RightXOffsetPosition = source.RightXOffsetPosition,
        RightYOffsetPosition = source.RightYOffsetPosition,
        RightZOffsetPosition = source.RightZOffsetPosition
    };

    private static VrPoseSettings WithRotation(VrPoseSettings source, VrPoseRotationOffset offset) => new()
    {
        LeftXOffsetPosition = source.LeftXOffsetPosition,
        LeftYOffsetPosition = source.LeftYOffsetPosition,
        LeftZOffsetPosition = source.LeftZOffsetPosition,
        RightXOffsetPosition = source.RightXOffsetPosition,
        RightYOffsetPosition = source.RightYOffsetPosition,
        RightZOffsetPosition = source.RightZOffsetPosition,
        LeftXOffsetDegrees = offset.Left.X,
        LeftYOffsetDegrees = offset.Left.Y,
        LeftZOffsetDegrees = offset.Left.Z,
        RightXOffsetDegrees = offset.Right.X,
        RightYOffsetDegrees = offset.Right.Y,
        RightZOffsetDegrees = offset.Right.Z
    };

    /// <summary>
    /// This is a plain arithmetic mean. In this class the list always holds SampleCount entries,
    /// because a missing pose returns before averaging.
    /// </summary>
    private static Vector3 Average(List<Vector3> values)
    {
        var sum = Vector3.Zero;
        foreach (var value in values)
            sum += value;
        return sum / values.Count;
    }

    /// <summary>
    /// q and −q describe the same rotation, so each quaternion is flipped onto the side of the
    /// first one before the components are summed. Without this, q and −q would sum to zero. A
    /// near-zero sum falls back to the first rotation, and any other sum is normalized. The list
    /// must not be empty.
    /// </summary>
    private static Quaternion AverageRotation(List<Quaternion> values)
    {
        var reference = values[0];
        var sum = Vector4.Zero;
        foreach (var value in values)
        {
            var aligned = Quaternion.Dot(value, reference) < 0f ? Quaternion.Negate(value) : value;
            sum += new Vector4(aligned.X, aligned.Y, aligned.Z, aligned.W);
        }

        var average = new Quaternion(sum.X, sum.Y, sum.Z, sum.W);
        return average.LengthSquared() < 1e-8f ? reference : Quaternion.Normalize(average);
    }

    /// <summary>
    /// On cancellation Task.Delay throws TaskCanceledException, an OperationCanceledException,
    /// which the handler in RunAsync catches to restore the saved offsets.
    /// </summary>
    private static async Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
    }

    private static string Format(Vector3 v) => $"({v.X:0.000}, {v.Y:0.000}, {v.Z:0.000})";

    private static string Format(Quaternion q) => $"({q.X:0.000}, {q.Y:0.000}, {q.Z:0.000}, {q.W:0.000})";

    /// <summary>
    /// A failure carries no settings and a NaN error, the same NaN that RunAsync treats as a failed
    /// verification.
    /// </summary>
    private static SpaceCalibrationResult Failure(string message) => new(false, message, null, float.NaN);
}
