/*
 * Defines the calibration stages and the service that runs one full calibration, reporting each
 * stage through IProgress and taking a cancellation token.
 */
using System.Threading;

namespace ZenroLia.Framework
{
    /// <summary>
    /// 校准流程阶段枚举。
    /// </summary>
    public enum SpaceCalibrationStage
    {
        /// <summary>
        /// Idle is 0, and later members number upward in declaration order.
        /// </summary>
        Idle = 0,
        Zeroing,
        Settling,
        Sampling,
        Computing,
        Applying,
        Verifying,
        Completed,
        Failed
    }

    /// <summary>
    /// 空间位置校准编排服务接口。
    /// </summary>
    public interface ISpaceCalibrationService
    {
        /// <summary>
        /// 跑一次完整校准流程。
        /// </summary>
        Task<SpaceCalibrationResult> RunAsync(IProgress<SpaceCalibrationStage> progress, CancellationToken cancellationToken);
    }
}
