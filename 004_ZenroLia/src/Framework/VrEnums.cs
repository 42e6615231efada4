namespace ZenroLia.Framework
{
    // The enums below travel over the pipe as numbers; their values must match VelbeDor's
    // Models/VrProtocol.cs.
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
        Both = 3
    }

    /// <summary>
    /// The controller whose pose is read (used only within this process).
    /// </summary>
    public enum VrPoseHand
    {
        Left,
        Right
    }
}
