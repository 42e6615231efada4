/*
 * Fills OpenVRHost's static device table, starts VrTrackedPoseService over it and checks hand and
 * HMD poses and SpaceCalibrationService outcomes. FakeDriver keeps each offset set it is sent and
 * rewrites both hand matrices in the table, so the calibration sees the effect of every offset it
 * applies. Stages records the reported stages in order, and CancelOn cancels a token when one
 * chosen stage is reported. In the failure test a mover task keeps shifting the right hand, so the
 * calibration never sees it still.
 */
using System.Numerics;
using System.Text.Json;
using Valve.VR;
using Xunit;
using ZenroLia.Framework;
using ZenroLia.Model;
using ZenroLia.Service;
using ZenroLia.Service.Overlay;
using static ZenroLia.Framework.SpaceCalibrationStage;

namespace Program.Tests.Overlay;

/// <summary>
/// 004's pose and calibration jobs against the OpenVR stand-in. Its host table is static, so these
/// tests share one class (xunit runs a class's tests one after another) and reset it each time.
/// </summary>
public sealed class OverlayJobTests
{
    /// <summary>
    /// Table slots of the left and right controllers; every scene puts the HMD in slot 0.
    /// </summary>
    private const uint LeftIndex = 3, RightIndex = 5;
    /// <summary>
    /// Raw hand poses before any offset; FakeDriver.Apply multiplies the current offsets onto these
    /// rotations.
    /// </summary>
    private static readonly Quaternion LeftRaw = Quaternion.CreateFromAxisAngle(Vector3.UnitY, 0.5f);
    private static readonly Quaternion RightRaw = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -0.35f);
    private static readonly Vector3 LeftPosition = new(-0.25f, 1.2f, -0.3f), RightPosition = new(0.25f, 1.2f, -0.1f);

    /// <summary>
    /// Runs before each test, because xunit builds a new instance per test: OpenVR is shut down and
    /// the table emptied so no device or init leaks between tests.
    /// </summary>
    public OverlayJobTests()
    {
        OpenVR.Shutdown();
        Array.Clear(OpenVRHost.Devices);
    }

    [Fact]
    public void TrackedPoses_FindHmdAndHandsBySerial_AndConvertMatrices()
    {
        var hmdRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathF.PI / 2);
        SetDevice(0, ETrackedDeviceClass.HMD, "HMD", hmdRotation, new Vector3(1, 2, 3));
        SetDevice(LeftIndex, ETrackedDeviceClass.Controller, "LHR-E227UD40", LeftRaw, LeftPosition);
        SetDevice(RightIndex, ETrackedDeviceClass.Controller, "LHR-E227UD41", RightRaw, RightPosition);
        // Same serial on a later slot, but not a controller: must not take the left hand.
        SetDevice(7, ETrackedDeviceClass.GenericTracker, "LHR-E227UD40", Quaternion.Identity, Vector3.Zero);

        // The pose service starts only after the table is filled.
        var poses = StartPoseService();

        Assert.True(poses.TryGetHmdPose(out var hmd));
        Assert.Equal(new Vector3(1, 2, 3), hmd.Position);
        // Rotations are compared by angle rather than equality, since q and -q are the same
        // rotation and the matrix round trip is in floats.
        Assert.True(SpaceOffsetMath.AngleDegrees(hmdRotation, hmd.Rotation) < 0.01f);
        Assert.True(poses.TryGetHandPose(VrPoseHand.Left, out var left));
        Assert.Equal(LeftPosition, left.Position);
        Assert.True(SpaceOffsetMath.AngleDegrees(LeftRaw, left.Rotation) < 0.01f);
        Assert.True(poses.TryGetHandPose(VrPoseHand.Right, out var right));
        Assert.Equal(RightPosition, right.Position);
        Assert.True(SpaceOffsetMath.AngleDegrees(RightRaw, right.Rotation) < 0.01f);
    }

    [Fact]
    public async Task SpaceCalibration_RunsToCompleted_AndLinesBothHandsUp()
    {
        // FakeDriver starts with nonzero offsets: left x position 0.05, left y 12 degrees, right z
        // -7 degrees.
        var driver = new FakeDriver();
        var stages = new Stages();

        var result = await new SpaceCalibrationService(driver, StartCalibrationScene(driver), new LogService()).RunAsync(stages, CancellationToken.None);

        Assert.True(result.Success, result.Message);
        Assert.Equal(new[] { Zeroing, Settling, Sampling, Computing, Applying, Verifying, Completed }, stages);
        Assert.True(result.RotationErrorDeg < 1f);
        // The left position offset is still 0.05 after the run.
        Assert.Equal(0.05f, driver.Pose.LeftXOffsetPosition);
    }

    [Fact]
    public async Task SpaceCalibration_Fails_AndRestoresOffsets_WhenHandsMove()
    {
        var driver = new FakeDriver();
        // saved keeps the starting offsets, because each SendCommandAsync assigns a new
        // deserialized Pose instead of changing this one.
        var saved = driver.Pose;
        var poses = StartCalibrationScene(driver);
        using var stop = new CancellationTokenSource();
        // Adds 0.01 to the right hand's x position (m3) every 5 ms until stopped.
        var mover = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                OpenVRHost.Devices[RightIndex].Pose.m3 += 0.01f;
                await Task.Delay(5);
            }
        });
        var stages = new Stages();

        var result = await new SpaceCalibrationService(driver, poses, new LogService()).RunAsync(stages, CancellationToken.None);
        // The mover is stopped only after the run, then awaited so that any exception inside it
        // surfaces.
        stop.Cancel();
        await mover;

        Assert.False(result.Success);
        // The run fails right after Sampling, and Computing is never reported.
        Assert.Equal(new[] { Zeroing, Settling, Sampling, Failed }, stages);
        // Equivalent compares values, so restored offsets pass even as a new object.
        Assert.Equivalent(saved, driver.Pose);
    }

    [Fact]
    public async Task SpaceCalibration_RestoresOffsets_WhenCancelledWhileSettling()
    {
        var driver = new FakeDriver();
        var saved = driver.Pose;
        var poses = StartCalibrationScene(driver);
        using var cancel = new CancellationTokenSource();

        // CancelOn cancels the token as soon as Settling is reported; ThrowsAnyAsync also accepts
        // subclasses such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new SpaceCalibrationService(driver, poses, new LogService()).RunAsync(new CancelOn(Settling, cancel), cancel.Token));

        Assert.Equivalent(saved, driver.Pose);
    }

    /// <summary>
    /// The HMD is placed at height 1.6 and the hands at their raw poses. Apply then turns in the
    /// driver's starting offsets before the pose service starts, so the first poses read already
    /// carry them.
    /// </summary>
    private static IVrTrackedPoseService StartCalibrationScene(FakeDriver driver)
    {
        SetDevice(0, ETrackedDeviceClass.HMD, "HMD", Quaternion.Identity, new Vector3(0, 1.6f, 0));
        SetDevice(LeftIndex, ETrackedDeviceClass.Controller, "LHR-E227UD40", LeftRaw, LeftPosition);
        SetDevice(RightIndex, ETrackedDeviceClass.Controller, "LHR-E227UD41", RightRaw, RightPosition);
        driver.Apply();
        return StartPoseService();
    }

    private static VrTrackedPoseService StartPoseService()
    {
        var error = EVRInitError.None;
        // Must succeed before the service is built; Lifecycle reports ready only once
        // OpenVR.System is set.
        OpenVR.Init(ref error, EVRApplicationType.VRApplication_Overlay);
        Assert.Equal(EVRInitError.None, error);
        var service = new VrTrackedPoseService(new LogService(), new Lifecycle());
        // Fails the test if the service does not report available within 5 s.
        Assert.True(SpinWait.SpinUntil(() => service.IsAvailable, TimeSpan.FromSeconds(5)));
        return service;
    }

    private static void SetDevice(uint index, ETrackedDeviceClass cls, string serial, Quaternion rotation, Vector3 position)
        => OpenVRHost.Devices[index] = new TrackedDevice { Class = cls, Serial = serial, Pose = Matrix(rotation, position) };

    /// <summary>
    /// Row-major 3x4 with the rotation's axes as columns; Matrix4x4 keeps them as rows.
    /// </summary>
    private static HmdMatrix34_t Matrix(Quaternion q, Vector3 p)
    {
        // p fills the fourth column, so m3, m7 and m11 are x, y and z; m3 is what the mover test
        // shifts.
        var m = Matrix4x4.CreateFromQuaternion(q);
        return new HmdMatrix34_t
        {
            m0 = m.M11, m1 = m.M21, m2 = m.M31, m3 = p.X,
            m4 = m.M12, m5 = m.M22, m6 = m.M32, m7 = p.Y,
            m8 = m.M13, m9 = m.M23, m10 = m.M33, m11 = p.Z
        };
    }

    private sealed class Lifecycle : IOpenVrLifecycle
    {
        public bool IsInitialized => OpenVR.System is not null;
    }

    private sealed class Stages : List<SpaceCalibrationStage>, IProgress<SpaceCalibrationStage>
    {
        public void Report(SpaceCalibrationStage value)
        {
            // Locked so that reports coming from more than one thread cannot interleave their Add
            // calls.
            lock (this)
                Add(value);
        }
    }

    private sealed class CancelOn(SpaceCalibrationStage stage, CancellationTokenSource cancel) : IProgress<SpaceCalibrationStage>
    {
        public void Report(SpaceCalibrationStage value)
        {
            if (value == stage)
                cancel.Cancel();
        }
    }

    /// <summary>
    /// Plays VelbeDor and the glove driver: keeps the offsets it is sent and turns each hand in the
    /// host table to raw x offset, the offset an XYZ Euler rotation in degrees.
    /// </summary>
    private sealed class FakeDriver : IVrDeviceDataService
    {
        /// <summary>
        /// Payloads use snake_case lower names, so LeftXOffsetPosition maps to
        /// left_x_offset_position.
        /// </summary>
        private static readonly JsonSerializerOptions Snake = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

        public VrPoseSettings Pose = new() { LeftXOffsetPosition = 0.05f, LeftYOffsetDegrees = 12f, RightZOffsetDegrees = -7f };

        /// <summary>
        /// Empty accessors drop every subscriber, and these events never fire.
        /// </summary>
        public event Action<VrDeviceStatus>? StatusUpdated { add { } remove { } }

        public event Action<VrServerCommand>? ServerCommandReceived { add { } remove { } }

        public bool IsConnected => true;

        public void Start() { }

        public void Stop() { }

        /// <summary>
        /// Hands the current offsets back through the status's Space.Pose.
        /// </summary>
        public Task<VrDeviceStatus> RequestStatusAsync() => Task.FromResult(new VrDeviceStatus { Space = { Pose = Pose } });

        public Task<bool> SendCommandAsync(VrCommand command, CancellationToken cancellationToken = default)
        {
            // Any command other than SetSpaceValues fails the test.
            Assert.Equal(VrCommandType.SetSpaceValues, command.Type);
            Pose = JsonSerializer.Deserialize<VrPoseSettings>(command.Payload, Snake)!;
            Apply();
            return Task.FromResult(true);
        }

        public void Apply()
        {
            // Each hand gets its raw rotation times the offset rotation; its position stays
            // unchanged.
            OpenVRHost.Devices[LeftIndex].Pose = Matrix(LeftRaw * Euler(Pose.LeftXOffsetDegrees, Pose.LeftYOffsetDegrees, Pose.LeftZOffsetDegrees), LeftPosition);
            OpenVRHost.Devices[RightIndex].Pose = Matrix(RightRaw * Euler(Pose.RightXOffsetDegrees, Pose.RightYOffsetDegrees, Pose.RightZOffsetDegrees), RightPosition);
        }

        /// <summary>
        /// Degrees become radians by π/180 (12 degrees gives about 0.209), and the X, Y and Z turns
        /// are multiplied in that order.
        /// </summary>
        private static Quaternion Euler(float x, float y, float z)
            => Quaternion.CreateFromAxisAngle(Vector3.UnitX, x * MathF.PI / 180)
               * Quaternion.CreateFromAxisAngle(Vector3.UnitY, y * MathF.PI / 180)
               * Quaternion.CreateFromAxisAngle(Vector3.UnitZ, z * MathF.PI / 180);
    }
}
