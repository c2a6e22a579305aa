using System.IO;

namespace Spectre
{
    /// <summary>
    /// Request packet to read currently configured bands from a node.
    /// </summary>
    public class GetConfigRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.GetConfigRequest;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Gets or sets the sequence identifier.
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
            // 3 bytes: the sequence id, then the reserved byte. Reserved is private and set only
            // by Read, so a new request writes 0 and a read one writes back what it read.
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
