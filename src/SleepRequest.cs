using System.IO;

namespace Spectre
{
    /// <summary>
    /// Request node to enter sleep mode.
    /// </summary>
    public class SleepRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.SleepRequest;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Sleep duration.
        /// </summary>
        public uint Duration { get; set; }

        /// <summary>
        /// Reserved byte.
        /// </summary>
        private byte Reserved { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 7 bytes. The reserved byte sits between the sequence id and Duration, not after them
            // as the property order suggests. Read must keep the same order.
            writer.WriteBigEndian(SequenceId);
            writer.Write(Reserved);
            writer.WriteBigEndian(Duration);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            Reserved = reader.ReadByte();
            Duration = reader.ReadUInt32BigEndian();
        }
    }
}
