/*
 * Base for devices that holds state, serial, port, last update time and latest frames behind
 * protected setters. Its fallback delegates make an unconfigured device report Disconnected on
 * connect and disconnect and return false for any send.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace ZenroLiaLib
{
    public abstract class DeviceBase : IDevice
    {
        /// <summary>
        /// Starts as Disconnected, the zero value of the flags enum.
        /// </summary>
        public DeviceState State { get; protected set; }
        public string SN { get; protected set; } = string.Empty;

        public string PortName { get; protected set; } = string.Empty;
        /// <summary>
        /// Starts at construction time, so DeviceManager's timeout counts from creation until a
        /// subclass updates it.
        /// </summary>
        public DateTime LastUpdate { get; protected set; } = DateTime.Now;
        public Func<DeviceState> Connect { get; protected set; } = DefaultConnect;
        public Func<DeviceState> Disconnect { get; protected set; } = DefaultDisconnect;
        public abstract IFrameParser FrameParser { get;  }
        public abstract IFrameParser V2JoyFrameParser { get; }
        public byte[] LatestFrame { get; protected set; } = Array.Empty<byte>();
        public byte[] LatestV2JoyFrame { get; protected set; } = Array.Empty<byte>();
        public Func<byte[], bool> SendMessage { get; protected set; } = DefaultSendMessage;
        public StringBuilder LatestADC { get; protected set; } = new StringBuilder();
        protected DeviceBase(string port) {
            PortName = port;
        }
        public static DeviceState DefaultConnect() {
            return DeviceState.Disconnected;
        }
        public static DeviceState DefaultDisconnect() {
            return DeviceState.Disconnected;
        }
        static bool DefaultSendMessage(byte[] data) => false;
    }
}
