using System.IO;

namespace Spectre
{
    /// <summary>
    /// Request node to start sweeping.
    /// </summary>
    public class StartSweepRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.StartSweepRequest;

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
        /// Number of sweeps to perform.
        /// </summary>
        public ushort SweepCount { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 5 bytes, with the reserved byte ahead of SweepCount. SweepCount goes out in 2 bytes,
            // so it holds up to 65535. Reserved is public here and is written exactly as set.
            writer.WriteBigEndian(SequenceId);
            writer.Write(Reserved);
            writer.WriteBigEndian(SweepCount);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            Reserved = reader.ReadByte();
            SweepCount = reader.ReadUInt16BigEndian();
        }
    }
}
