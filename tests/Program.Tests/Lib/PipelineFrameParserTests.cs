using System.Collections.Concurrent;
using Xunit;
using ZenroLiaLib;

namespace Program.Tests.Lib;

public class PipelineFrameParserTests
{
    // Link-status frame with payload 01 'A' 'B', XOR 0x81 coded, sum 0x0E; and as the parser hands it on.
    static readonly byte[] Wire = [0xAA, 0x55, 0x01, 0x07, 0x00, 0x03, 0x80, 0xC0, 0xC3, 0x0E];
    static readonly byte[] Decoded = [0xAA, 0x55, 0x01, 0x07, 0x00, 0x03, 0x01, 0x41, 0x42, 0x0E];

    static byte[] FirstFrame(PipelineFrameParser parser, params byte[][] feeds)
    {
        var frames = new BlockingCollection<byte[]>();
        parser.OnFrameReceived += frames.Add;
        foreach (var feed in feeds)
        {
            parser.FeedAsync(feed).Wait();
            // The read thread takes the first feed on its own before the next comes.
            SpinWait.SpinUntil(() => parser.CacheLen > 0, 5000);
        }
        Assert.True(frames.TryTake(out var frame, TimeSpan.FromSeconds(10)), "no frame");
        return frame;
    }

    [Fact]
    public void CutsFrameAfterStrayHeaderByteInOneFeed()
    {
        using var parser = new PipelineFrameParser();
        Assert.Equal(Decoded, FirstFrame(parser, [0x01, 0x02, 0xAA, 0x03, .. Wire]));
    }

    [Fact]
    public void KeepsHeaderByteThatEndsAFeed()
    {
        using var parser = new PipelineFrameParser();
        Assert.Equal(Decoded, FirstFrame(parser, [1, 2, 3, 4, 5, 6, 7, .. Wire[..1]], Wire[1..]));
    }

    [Fact]
    public void CopiesFrameThatSpansTwoPipeSegments()
    {
        using var parser = new PipelineFrameParser();
        // The pipe's segments hold 4096 bytes: the first feed leaves 3 free, so the second starts a new one.
        Assert.Equal(Decoded, FirstFrame(parser, [.. new byte[4090], .. Wire[..3]], Wire[3..]));
    }

    [Fact]
    public void SkipsFrameWithBadCheckByte()
    {
        using var parser = new PipelineFrameParser();
        byte[] bad = [.. Wire[..^1], 0x0F];
        Assert.Equal(Decoded, FirstFrame(parser, [.. bad, .. Wire]));
    }

    // A6, length 7 (addr, cmd, 5 body bytes), addr, cmd, body, CRC-16/MODBUS of the body low byte first, 6A.
    static readonly byte[] Joy = [0xA6, 0x00, 0x07, 0x01, 0x01, 0x01, 0x01, 0x02, 0x03, 0x04, 0xB8, 0xCF, 0x6A];

    static PipelineFrameParser JoyParser()
    {
        var parser = new PipelineFrameParser();
        parser.OnDataReceived -= parser.DefaultOnDataReceived;
        parser.OnDataReceived += parser.JoyV2OnDataReceived;
        return parser;
    }

    [Fact]
    public void CutsJoystickFrame()
    {
        using var parser = JoyParser();
        // The joystick reply is not coded: it is handed on as sent.
        Assert.Equal(Joy, FirstFrame(parser, [0x01, 0x02, .. Joy]));
    }

    [Fact]
    public void SkipsJoystickFrameWithBadCrc()
    {
        using var parser = JoyParser();
        byte[] bad = [.. Joy[..9], 0x05, .. Joy[10..]];
        Assert.Equal(Joy, FirstFrame(parser, [.. bad, .. Joy]));
    }
}
