/*
 * A device with no frame parsers whose connect and disconnect delegates come from two static
 * hooks, falling back to the base defaults that report Disconnected.
 */
namespace ZenroLiaLib
{
    /// <summary>
    /// 默认设备类，该类不作为协议解析或创建可用的，应继承父类进行解析
    /// </summary>
    public class DefaultDevice : DeviceBase
    {
        public static Func<DeviceState>? DefaultConnectFunc;
        public static Func<DeviceState>? DefaultDisconnectFunc;
        public DefaultDevice(string port) : base(port)
        {
            LastUpdate = DateTime.Now;
            // The hooks are copied here, so changing them affects only devices created afterwards.
            Connect = DefaultConnectFunc ?? DefaultConnect;
            Disconnect = DefaultDisconnectFunc ?? DefaultDisconnect;
        }

        public override IFrameParser FrameParser { get { return null; } }
        public override IFrameParser V2JoyFrameParser { get { return null; } }
    }
}
