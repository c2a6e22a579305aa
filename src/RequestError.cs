using System.IO;

namespace Spectre;

/// <summary>
/// This packet is actually received by host after the products receives a invalid request packet.
///
/// Note: This packet doesn't have sequence.
/// </summary>
public class RequestError : IPacket
{
    /// <summary>
    /// The body is empty, so the packet on the wire is only its type byte.
    /// </summary>
    public PacketType PacketType => PacketType.RequestError;
    /// <summary>
    /// -1 marks the missing sequence, since real IDs are 0 to 65535.
    /// </summary>
    public int Sequence => -1;

    /// <inheritdoc />
    public void Write(BinaryWriter writer)
    {
    }

    /// <inheritdoc />
    public void Read(BinaryReader reader)
    {
    }
}
