using System.IO;

namespace Spectre
{
    /// <summary>
    /// Discovery request packet used to locate peers.
    /// </summary>
    public class DiscoverRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.DiscoverRequest;

        /// <summary>
        /// Gets the sequence number; discovery packets do not have a sequence id.
        /// </summary>
        public int Sequence => -1;

        /// <summary>
        /// Major protocol version.
        /// </summary>
        public byte Major { get; set; }

        /// <summary>
        /// Minor protocol version.
        /// </summary>
        public byte Minor { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // Only the 2-byte version pair, with no sequence id. Sequence reports -1, which no
            // ushort id can equal, so it never matches a numbered packet.
            writer.Write(Major);
            writer.Write(Minor);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Major = reader.ReadByte();
            Minor = reader.ReadByte();
        }
    }
}
