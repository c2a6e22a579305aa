using System.IO;

namespace Spectre
{
    /// <summary>
    /// Discovery response packet from a peer.
    /// </summary>
    public class DiscoverConfirm : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.DiscoverConfirm;

        /// <summary>
        /// Gets the sequence number; discovery packets do not have a sequence id.
        /// </summary>
        public int Sequence => -1;

        /// <summary>
        /// Peer protocol major version.
        /// </summary>
        public byte Major { get; set; }

        /// <summary>
        /// Peer protocol minor version.
        /// </summary>
        public byte Minor { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // The same 2-byte layout as DiscoverRequest. The -1 Sequence keeps it apart from any
            // numbered reply.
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
