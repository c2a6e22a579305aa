using System.IO;

namespace Spectre
{
    /// <summary>
    /// Request node to stop sweeping.
    /// </summary>
    public class StopSweepRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.StopSweepRequest;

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
        public byte Reserved { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 3 bytes. Reserved is public here, written exactly as set, and 0 unless assigned.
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
