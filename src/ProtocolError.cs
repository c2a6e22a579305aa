/*
 * Protocol error packet body: a 16-bit sequence number followed by one error code byte, three
 * bytes in all, read back in the order Write emits them.
 */
using System.IO;

namespace Spectre;

public class ProtocolError : IPacket
{
    public PacketType PacketType => PacketType.ProtocolError;
    public int Sequence => SequenceId;

    public ushort SequenceId { get; set; }

    public byte ErrorCode { get; set; }

    /// <inheritdoc />
    public void Write(BinaryWriter writer)
    {
        writer.WriteBigEndian(SequenceId);
        writer.Write(ErrorCode);
    }

    /// <inheritdoc />
    public void Read(BinaryReader reader)
    {
        SequenceId = reader.ReadUInt16BigEndian();
        ErrorCode = reader.ReadByte();
    }
}
