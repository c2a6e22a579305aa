using System.IO;

namespace Spectre
{
    /// <summary>
    /// Confirmation response to a sleep request.
    /// </summary>
    public class SleepConfirm : IPacket, IConfirmPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.SleepConfirm;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Gets whether the request succeeded (Status == 0).
        /// </summary>
        public bool Success => Status == 0;

        /// <summary>
        /// Sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Result status (0 = success).
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 3 bytes: the sequence id, then the status. Success is true only for status 0; every
            // other value counts as failure.
            writer.WriteBigEndian(SequenceId);
            writer.Write(Status);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            Status = reader.ReadByte();
        }
    }
}
