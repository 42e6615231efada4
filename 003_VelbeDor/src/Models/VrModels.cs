/*
 * Plain data-transfer types for the VR protocol: per-hand and play-space status snapshots, pose
 * offsets, and command and message envelopes. Each versioned type defaults ProtocolVersion to
 * VrProtocol.Version. Nested objects are created along with their owner, so a fresh instance has
 * no null parts except VrCommand.ControllerInput and VrMessage.Payload.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VelbeDor.Models
{
    public sealed class VrHandStatus
    {
        public VrHandState State { get; set; }

        public int Battery { get; set; }

        public int Rssi { get; set; }
    }

    public sealed class VrDeviceStatus
    {
        public int ProtocolVersion { get; set; } = VrProtocol.Version;

        public VrHandStatus Left { get; set; } = new();

        public VrHandStatus Right { get; set; } = new();

        public VrSpaceStatus Space { get; set; } = new();
    }

    public sealed class VrSpaceStatus
    {
        public int PresetIndex { get; set; }

        public VrPoseSettings Pose { get; set; } = new();
    }

    public sealed class VrControllerInputRequest
    {
        /// <summary>
        /// Defaults to the right hand when not set.
        /// </summary>
        public VrInputHand Hand { get; set; } = VrInputHand.Right;

        public VrControllerButtons Buttons { get; set; }

        public int HoldMs { get; set; }
    }

    public sealed class VrServerCommand
    {
        public int ProtocolVersion { get; set; } = VrProtocol.Version;

        public VrServerCommandType Type { get; set; }
    }

    public sealed class VrPoseSettings
    {
        /// <summary>
        /// Holds position and degree offsets per hand and per axis, twelve values, all zero by
        /// default.
        /// </summary>
        public float LeftXOffsetPosition { get; set; }

        public float LeftYOffsetPosition { get; set; }

        public float LeftZOffsetPosition { get; set; }

        public float LeftXOffsetDegrees { get; set; }

        public float LeftYOffsetDegrees { get; set; }

        public float LeftZOffsetDegrees { get; set; }

        public float RightXOffsetPosition { get; set; }

        public float RightYOffsetPosition { get; set; }

        public float RightZOffsetPosition { get; set; }

        public float RightXOffsetDegrees { get; set; }

        public float RightYOffsetDegrees { get; set; }

        public float RightZOffsetDegrees { get; set; }
    }

    public sealed class VrCommand
    {
        public int ProtocolVersion { get; set; } = VrProtocol.Version;

        public VrCommandType Type { get; set; }

        public int PresetIndex { get; set; }

        public bool SkeletonOnly { get; set; }

        public string Payload { get; set; } = string.Empty;

        /// <summary>
        /// Stays null unless the caller creates one, unlike the nested objects of the status types.
        /// </summary>
        public VrControllerInputRequest ControllerInput { get; set; }
    }

    public sealed class VrMessage
    {
        public string Type { get; set; } = string.Empty;

        public string? Payload { get; set; }
    }
}
