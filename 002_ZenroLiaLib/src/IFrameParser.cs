/*
 * Contract for parsers that are fed raw bytes through FeedAsync and raise OnFrameReceived with
 * each complete frame, while OnDataReceived handlers decide where a frame lies in the buffered
 * bytes.
 */
using System;
using System.Threading.Tasks;
using System.IO.Pipelines;
using System.Buffers;

namespace ZenroLiaLib
{
    public delegate void OnFrameReceivedHandler(byte[] frame);
    /// <summary>
    /// 参数，返回true表示依次检测正确，返回false进行下一次检测并弹出相应结果集
    /// </summary>
    public delegate bool OnDataReceivedHandler(ref ReadOnlySequence<byte> buffer, ref ReadResult result, out ReadOnlySequence<byte> frame);
    public interface IFrameParser:IDisposable
    {
        Task FeedAsync(byte[] data);
        event OnFrameReceivedHandler OnFrameReceived;
        event OnDataReceivedHandler OnDataReceived;
        bool IsDisposed { get; }
    }
}
