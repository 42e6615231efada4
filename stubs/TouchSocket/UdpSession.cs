// Stand-in for the TouchSocket.Core and TouchSocket.Sockets packages, which no registry here
// serves; only the members VelbeDor calls. UdpSession runs over System.Net.Sockets.UdpClient: Start
// binds the configured local port and hands every datagram to Received, Send sends one datagram.
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using TouchSocket.Sockets;

namespace TouchSocket.Core
{
    public class TouchSocketConfig
    {
        internal IPHost? BindIPHost;
        internal Func<UdpDataHandlingAdapter>? UdpDataHandlingAdapter;
    }

    public class ByteBlock
    {
        public ByteBlock(byte[] buffer, int len)
        {
            Buffer = buffer;
            Len = len;
        }

        public byte[] Buffer { get; }
        public int Len { get; }
    }

    public static class JsonExtensions
    {
        public static string ToJsonString(this object obj) => JsonConvert.SerializeObject(obj);
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string? str) => string.IsNullOrEmpty(str);
    }
}

namespace TouchSocket.Sockets
{
    using TouchSocket.Core;

    public class IPHost
    {
        public IPHost(int port) => EndPoint = new IPEndPoint(IPAddress.Any, port);

        public IPEndPoint EndPoint { get; }
    }

    /// <summary>Datagrams pass through unchanged: that is all the normal adapter does.</summary>
    public class UdpDataHandlingAdapter
    {
    }

    public class NormalUdpDataHandlingAdapter : UdpDataHandlingAdapter
    {
    }

    public static class TouchSocketConfigExtension
    {
        public static TouchSocketConfig SetBindIPHost(this TouchSocketConfig config, IPHost host)
        {
            config.BindIPHost = host;
            return config;
        }

        public static TouchSocketConfig SetUdpDataHandlingAdapter(this TouchSocketConfig config, Func<UdpDataHandlingAdapter> adapter)
        {
            config.UdpDataHandlingAdapter = adapter;
            return config;
        }
    }

    public class UdpReceivedDataEventArgs : EventArgs
    {
        public UdpReceivedDataEventArgs(ByteBlock byteBlock)
        {
            ByteBlock = byteBlock;
        }

        public ByteBlock ByteBlock { get; }
    }

    public delegate Task UdpReceivedEventHandler(UdpSession client, UdpReceivedDataEventArgs e);

    public class UdpSession : IDisposable
    {
        private TouchSocketConfig _config = new();
        private UdpClient? _client;

        public UdpReceivedEventHandler? Received { get; set; }

        public void Setup(TouchSocketConfig config) => _config = config;

        public void Start()
        {
            if (_client != null)
                return;
            var client = new UdpClient(_config.BindIPHost?.EndPoint ?? new IPEndPoint(IPAddress.Any, 0));
            _client = client;
            _ = ReceiveLoop(client);
        }

        /// <summary>A datagram sent while the session is stopped is dropped.</summary>
        public void Send(EndPoint endPoint, byte[] buffer) => _client?.Send(buffer, buffer.Length, (IPEndPoint)endPoint);

        public void Stop()
        {
            var client = _client;
            _client = null;
            client?.Dispose();
        }

        public void Dispose() => Stop();

        private async Task ReceiveLoop(UdpClient client)
        {
            while (_client == client)
            {
                try
                {
                    var result = await client.ReceiveAsync();
                    var received = Received;
                    if (received != null)
                        await received(this, new UdpReceivedDataEventArgs(new ByteBlock(result.Buffer, result.Buffer.Length)));
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception)
                {
                    // A port-unreachable report from an earlier send or a failing handler ends
                    // one datagram, not the session.
                }
            }
        }
    }
}
