/*
 * Per-hand position and rotation offsets on X, Y and Z, all starting at zero, serialized as a
 * payload by VrSpaceSettingsCodec.
 */
namespace ZenroLia.Framework
{
    public sealed class VrPoseSettings
    {
        /// <summary>
        /// Property names become snake_case JSON keys, so LeftXOffsetPosition becomes
        /// left_x_offset_position and renaming a property changes the wire format.
        /// </summary>
        public float LeftXOffsetPosition { get; set; } = 0;
        public float LeftYOffsetPosition { get; set; } = 0;
        public float LeftZOffsetPosition { get; set; } = 0;
        public float LeftXOffsetDegrees { get; set; } = 0;
        public float LeftYOffsetDegrees { get; set; } = 0;
        public float LeftZOffsetDegrees { get; set; } = 0;
        public float RightXOffsetPosition { get; set; } = 0;
        public float RightYOffsetPosition { get; set; } = 0;
        public float RightZOffsetPosition { get; set; } = 0;
        public float RightXOffsetDegrees { get; set; } = 0;
        public float RightYOffsetDegrees { get; set; } = 0;
        public float RightZOffsetDegrees { get; set; } = 0;
    }
}
