// Stand-in for the host app's ByteBuffer: a big-endian byte buffer, written then sent, or received then read.
using System.Buffers.Binary;
using System.IO;

public class ByteBuffer
{
    readonly MemoryStream stream;

    public ByteBuffer() { stream = new MemoryStream(); }

    public ByteBuffer(byte[] data) { stream = new MemoryStream(data); }

    public void WriteByte(byte v) { stream.WriteByte(v); }

    public void WriteShort(ushort v)
    {
        byte[] b = new byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(b, v);
        stream.Write(b, 0, 2);
    }

    public void WriteUInt(int v)
    {
        byte[] b = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(b, v);
        stream.Write(b, 0, 4);
    }

    public void WriteBytes(byte[] v) { stream.Write(v, 0, v.Length); }

    public byte ReadByte()
    {
        int v = stream.ReadByte();
        if (v < 0) throw new EndOfStreamException();
        return (byte)v;
    }

    public ushort ReadShort() { return BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2)); }

    public int ReadInt() { return BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4)); }

    public byte[] ReadBytes(int count)
    {
        byte[] b = new byte[count];
        int n = 0;
        while (n < count)
        {
            int r = stream.Read(b, n, count - n);
            if (r == 0) throw new EndOfStreamException();
            n += r;
        }
        return b;
    }

    /// <summary>The whole buffer, whatever has been read.</summary>
    public byte[] ToBytes() { return stream.ToArray(); }
}
