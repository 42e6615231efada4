/*
 * Plain data types for device status and server messages: per-hand state, battery and RSSI, the
 * active space preset with its pose offsets, and controller-input requests.
 */
namespace ZenroLia.Framework
{
    public enum StaggerOrder { Sequential, Random }

    public sealed class VrHandStatus
    {
        public VrHandState State { get; set; }
        public int Battery { get; set; }
        public int Rssi { get; set; }
    }

    public sealed class VrDeviceStatus
    {
        /// <summary>
        /// The protocol version defaults to 4, the same default as in VrServerCommand and
        /// VrCommand.
        /// </summary>
        public int ProtocolVersion { get; set; } = 4;
        /// <summary>
        /// Nested objects are created up front, so a new status never starts with null hands or
        /// space.
        /// </summary>
        public VrHandStatus Left { get; set; } = new VrHandStatus();
        public VrHandStatus Right { get; set; } = new VrHandStatus();
        public VrSpaceStatus Space { get; set; } = new VrSpaceStatus();
    }

    public sealed class VrSpaceStatus
    {
        public int PresetIndex { get; set; } = 0;
        public VrPoseSettings Pose { get; set; } = new VrPoseSettings();
    }

    public sealed class VrControllerInputRequest
    {
        public VrInputHand Hand { get; set; } = VrInputHand.Right;
        public VrControllerButtons Buttons { get; set; }
        public int HoldMs { get; set; }
    }

    public sealed class VrServerCommand
    {
        public int ProtocolVersion { get; set; } = 4;
        public VrServerCommandType Type { get; set; }
    }
}
