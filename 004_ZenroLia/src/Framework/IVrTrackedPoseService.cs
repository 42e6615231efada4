/*
 * Reads tracked HMD and hand poses through Try-style methods that return a success flag.
 */
namespace ZenroLia.Framework
{
    /// <summary>
    /// VR 追踪位姿读取的抽象能力。
    /// </summary>
    public interface IVrTrackedPoseService
    {
        bool IsAvailable { get; }
        bool TryGetHmdPose(out VrPose pose);
        bool TryGetHandPose(VrPoseHand hand, out VrPose pose);
    }
}
