/*
 * Immutable payload for one device read. It carries the raw data string, when it was read, which
 * hand, the device serial number and a frame id, and the constructor fixes all of them.
 * Subscribers to IDeviceManager.DeviceRead receive it through the DeviceReadEventHandler delegate.
 */
using System;
using System.Buffers;
using VelbeDor.Models;
using static System.Net.Mime.MediaTypeNames;


namespace VelbeDor.Events
{
    public class DeviceReadEventArgs : EventArgs
    {
        public string Data { get; }
        /// <summary>
        /// Items starts as an empty array rather than null, so a handler can loop over it without a
        /// null check.
        /// </summary>
        public int[] Items { get; private set; } = Array.Empty<int>();
        public DateTime ReadTime { get; }
        public HandType HandType { get; }
        public string SerialNum { get; }
        public long FrameId { get; }

        public DeviceReadEventArgs(string data, DateTime read_time, HandType handType, string serialNum, long frameId)
        {
            Data = data;
            ReadTime = read_time;
            HandType = handType;
            SerialNum = serialNum;
            FrameId = frameId;
        }

        private void ParseData()
        {
            // 使用 ArrayPool 避免频繁分配内存
            var spanData = Data.AsSpan();
            int[] tempArray = ArrayPool<int>.Shared.Rent(32); // 预估最大容量
            int count = 0;

            // 手动实现 Split，避免产生临时数组
            while (true)
            {
                int commaIndex = spanData.IndexOf(',');
                if (commaIndex < 0)
                {
                    tempArray[count++] = int.Parse(spanData);
                    break;
                }

                tempArray[count++] = int.Parse(spanData.Slice(0, commaIndex));
                spanData = spanData.Slice(commaIndex + 1);
            }

            Items = new int[count];
            Array.Copy(tempArray, Items, count);
            ArrayPool<int>.Shared.Return(tempArray);
        }
    }

}
