// Stand-in for the CoreOSC package, which no registry here serves; only the members VelbeDor calls.
// OscMessage is encoded as OSC 1.0 (padded address, type tag string, big-endian int32/float32,
// padded strings, T/F for booleans) and UDPSender sends each packet as one datagram.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CoreOSC;

public abstract class OscPacket
{
    public abstract byte[] GetBytes();
}

public class OscMessage : OscPacket
{
    public OscMessage(string address, params object[] args)
    {
        Address = address;
        Arguments = [.. args];
    }

    public string Address { get; }
    public List<object> Arguments { get; }

    public override byte[] GetBytes()
    {
        var tags = new StringBuilder(",");
        var data = new List<byte>();
        foreach (var arg in Arguments)
        {
            var word = new byte[4];
            switch (arg)
            {
                case int i:
                    tags.Append('i');
                    BinaryPrimitives.WriteInt32BigEndian(word, i);
                    data.AddRange(word);
                    break;
                case float f:
                    tags.Append('f');
                    BinaryPrimitives.WriteSingleBigEndian(word, f);
                    data.AddRange(word);
                    break;
                case string s:
                    tags.Append('s');
                    data.AddRange(Padded(s));
                    break;
                case bool b:
                    tags.Append(b ? 'T' : 'F');
                    break;
                default:
                    throw new ArgumentException($"OSC argument type not supported: {arg?.GetType()}");
            }
        }
        return [.. Padded(Address), .. Padded(tags.ToString()), .. data];
    }

    /// <summary>An OSC string: its bytes, then 1 to 4 zero bytes up to a multiple of 4.</summary>
    private static byte[] Padded(string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        Array.Resize(ref bytes, (bytes.Length + 4) & ~3);
        return bytes;
    }
}

public class UDPSender
{
    private readonly UdpClient _client = new();
    private readonly IPEndPoint _remote;

    public UDPSender(string address, int port) => _remote = new IPEndPoint(IPAddress.Parse(address), port);

    public void Send(OscPacket packet)
    {
        var bytes = packet.GetBytes();
        _client.Send(bytes, bytes.Length, _remote);
    }

    public void Close() => _client.Close();
}
