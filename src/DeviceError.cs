/*
 * Device error packet body: a 16-bit sequence number, then an error group byte and an error code
 * byte, four bytes in all, with Read consuming the fields in the order Write emits them.
 */
using System.IO;

namespace Spectre;

public class DeviceError : IPacket
{
    public PacketType PacketType => PacketType.DeviceError;
    public int Sequence => SequenceId;

    public ushort SequenceId { get; set; }

    public byte ErrorGroup { get; set; }

    public byte ErrorCode { get; set; }

    /// <inheritdoc />
    public void Write(BinaryWriter writer)
    {
        writer.WriteBigEndian(SequenceId);
        writer.Write(ErrorGroup);
        writer.Write(ErrorCode);
    }

    /// <inheritdoc />
    public void Read(BinaryReader reader)
    {
        SequenceId = reader.ReadUInt16BigEndian();
        ErrorGroup = reader.ReadByte();
        ErrorCode = reader.ReadByte();
    }
}
