/*
 * Constants and enums for VR state messages: the protocol version, the default pipe name, a
 * message size cap, a command message-type tag, and the command, button, hand-state and hand
 * values the messages carry.
 */
using System;

namespace VelbeDor.Models
{
    public static class VrProtocol
    {
        public const int Version = 4;
        public const string DefaultPipeName = @"lorritra\vr_state";
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes.
        /// </summary>
        public const int MaxMessageSize = 1024 * 1024;
        public const string ServerCommandMessageType = "server_command";
    }

    public enum VrCommandType
    {
        Unknown,
        SetSpacePreset,
        SetSpaceValues,
        SetSkeletonOnly,
        CloseMenu,
        InjectControllerInput,
    }

    public enum VrServerCommandType
    {
        Unknown,
        ReturnToMain
    }

    /// <summary>
    /// Each button has its own bit, so pressed buttons combine with bitwise OR, for example A |
    /// Trigger = 2 | 16 = 18.
    /// </summary>
    [Flags]
    public enum VrControllerButtons
    {
        None = 0,
        System = 1 << 0,
        A = 1 << 1,
        B = 1 << 2,
        Joystick = 1 << 3,
        Trigger = 1 << 4,
        Grab = 1 << 5,
        Trackpad = 1 << 6,
        Pinch = 1 << 7
    }
    

    public enum VrHandState
    {
        Disconnected,
        AdapterConnected,
        HandConnected,
        Working
    }

    public enum VrInputHand
    {
        Left = 1,
        Right = 2,
        /// <summary>
        /// Both is 3, the same number as Left | Right (1 | 2).
        /// </summary>
        Both = 3
    }

  
}
