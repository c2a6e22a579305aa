/*
 * Contract for every wire packet: its type tag, its sequence, and how its body is serialized.
 */
using System.IO;

namespace Spectre;

public interface IPacket
{
    PacketType PacketType { get; }
        
    int Sequence { get; }

    void Write(BinaryWriter writer);

    void Read(BinaryReader reader);
}
