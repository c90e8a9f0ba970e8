// Stand-in for the TelvoNo client's network types (TelvoNo.Net), written from what the Bridge
// game type calls: a message is a run of parameters, each a type byte, a length and the bytes.
using System.Collections.Generic;

namespace TelvoNo.Net
{
    public class Parameter
    {
        public byte[] content;
        public int type;

        public Parameter(byte[] content, int type)
        {
            this.content = content;
            this.type = type;
        }
    }

    public class ByteBuilder
    {
        private List<byte> bytes = new List<byte>();

        public ByteBuilder() { }
        internal ByteBuilder(byte[] message) { bytes.AddRange(message); }

        public int Length { get { return bytes.Count; } }

        public void AddParameter(byte[] content, int type)
        {
            bytes.Add((byte)type);
            bytes.AddRange(ClientInfo.IntToBytes(content.Length));
            bytes.AddRange(content);
        }

        public Parameter GetParameter(ref int pos)
        {
            int type = bytes[pos];
            byte[] content = Read(pos + 5, ClientInfo.GetInt(Read(pos + 1, 4), 0, 4));
            pos += 5 + content.Length;
            return new Parameter(content, type);
        }

        public byte[] Read(int start, int length)
        {
            return bytes.GetRange(start, length).ToArray();
        }

        public void Clear()
        {
            bytes.Clear();
        }
    }

    public class ClientInfo
    {
        public static byte[] IntToBytes(int value)
        {
            return UintToBytes((uint)value);
        }

        public static byte[] UintToBytes(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        // Big-endian, as written by IntToBytes.
        public static int GetInt(byte[] bytes, int offset, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
                value = (value << 8) | bytes[offset + i];
            return value;
        }
    }
}
