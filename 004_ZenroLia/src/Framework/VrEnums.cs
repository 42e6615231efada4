namespace ZenroLia.Framework
{
    // 以下枚举以数值经管道传输，取值必须与 VelbeDor 的 Models/VrModels.2.cs 一致。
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
    /// 读取位姿的手柄（仅本进程内使用）。
    /// </summary>
    public enum VrPoseHand
    {
        Left,
        Right
    }
}
