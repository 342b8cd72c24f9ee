// Packet.cs

using System.IO;
using System.Net.Sockets;

namespace Master_LORVAREL.Tools;

/// <summary>
/// Frame layout: marker byte 192 (0xC0), command byte, two-byte big-endian size, then Size data
/// bytes, so a 3-byte payload gives a 7-byte frame.
/// </summary>
public struct Packet
{
    public byte Command;
    public ushort Size;
    public byte[] Data;

    public Packet(byte command, byte[] data)
    {
        Command = command;
        Size = (ushort)data.Length;
        Data = data;
    }

    public byte[] ToBytes()
    {
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write((byte)192);
                writer.Write(Command);
                var sizeBytes = BitConverter.GetBytes(Size);
                // On a little-endian host this puts the high byte first, e.g. Size 300 is written
                // as 01 2C, which is what FromStream expects.
                Array.Reverse(sizeBytes);
                writer.Write(sizeBytes, 0, 2);
                if (Size > 0) writer.Write(Data);
            }

            return ms.ToArray();
        }
    }

    public static Packet FromStream(NetworkStream stream)
    {
        var reader = new BinaryReader(stream);

        var packetStart = reader.ReadByte();
        // Any other first byte aborts the read; unlike TcpClientWrapper.ReadPacket, this method
        // does not skip ahead to the next marker.
        if (packetStart != 192) throw new Exception("Invalid packet header");

        var command = reader.ReadByte();
        var sizeBytes = reader.ReadBytes(2);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(sizeBytes);
        var size = BitConverter.ToUInt16(sizeBytes, 0);
        // If the stream ends early, ReadBytes returns a shorter array and the packet's Size
        // follows that array's length.
        var data = reader.ReadBytes(size);

        return new Packet(command, data);
    }
}
