using System.Text;

namespace ZenroLiaLib
{
    /// <summary>
    /// Connected is Identifying plus LinkUp, so HasFlag(Identifying) is true for both.
    /// </summary>
    [Flags]
    public enum DeviceState {
        Disconnected = 0b00,
        /// <summary>
        /// 链路连通，但未检测到数据
        /// </summary>
        LinkUp = 0b01,
        /// <summary>
        /// 链路连通，正在识别设备类型
        /// </summary>
        Identifying = 0b10,
        /// <summary>
        /// 已经连通，识别出设备类型，设备正常
        /// </summary>
        Connected = Identifying | LinkUp,
        Fault = 0b100,
        /// <summary>
        /// 已连通且正在收到数据帧
        /// </summary>
        Reading = 0b1000 | Connected
    }
    [Flags]
    public enum DeviceType
    {
        // 数据手套
        Glove = 0b1,
        // 其他类型
        Other = 0b10
    }
    public interface IDevice
    {
        // serial string
        string SN { get; }
        // port with driver host
        string PortName { get; }
        // device state
        DeviceState State { get; }
        /// <summary>
        /// The manager compares this with its timeout to decide when to drop the device.
        /// </summary>
        DateTime LastUpdate { get; }
        // function
        Func<DeviceState> Connect { get; }
        Func<DeviceState> Disconnect { get; }
        IFrameParser FrameParser { get; }
        IFrameParser V2JoyFrameParser { get; }
        byte[] LatestFrame { get; }
        byte[] LatestV2JoyFrame { get; }
        /// <summary>
        /// Returns false when the message was not sent.
        /// </summary>
        Func<byte[], bool> SendMessage { get; }
        // other
        StringBuilder LatestADC { get; }
    }
}
