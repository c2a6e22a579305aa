using System.IO;

namespace Spectre
{
    /// <summary>
    /// Request to list available presets on the node.
    /// </summary>
    public class ListPresetsRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.ListPresetsRequest;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Reserved byte.
        /// </summary>
        private byte Reserved { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 3 bytes: the sequence id, then the reserved byte. Reserved is private: 0 on a new
            // request, or whatever the last Read left in it.
            writer.WriteBigEndian(SequenceId);
            writer.Write(Reserved);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            Reserved = reader.ReadByte();
        }
    }
}
