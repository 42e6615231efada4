/*
 * Reads fields of a received frame at fixed offsets: address at 2, command at 3, data type at 4,
 * payload length at 5 and payload from 6.
 */
using System;
using System.Linq;

namespace ZenroLiaLib
{
    public class OriginDataParser
    {
        private byte[] _frame;

        public byte[] OriginFrame
        {
            get
            {
                return _frame;
            }
            set
            {
                _frame = value;
            }
        }

        public OriginDataParser(byte[] frame)
        {
            _frame = frame;
        }

        public byte GetCommandType()
        {
            return _frame[3];
        }

        public byte GetAddress()
        {
            return _frame[2];
        }

        public byte GetDataType()
        {
            return _frame[4];
        }

        public byte GetDataLen()
        {
            return _frame[5];
        }

        public byte[] GetData()
        {
            var memory = _frame.AsSpan();
            // Copies GetDataLen bytes starting at offset 6. A length running past the frame end
            // throws ArgumentOutOfRangeException, and a length of 0 gives an empty array.
            memory = memory.Slice(6, GetDataLen());
            return memory.ToArray();
        }
    }
}
