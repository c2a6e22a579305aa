using System.IO;

namespace Spectre
{
    /// <summary>
    /// Confirmation packet for a set-config request.
    /// </summary>
    public class SetConfigConfirm : IPacket, IConfirmPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.SetConfigConfirm;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Gets whether the request was successful.
        /// </summary>
        public bool Success => Status == 0;

        /// <summary>
        /// Gets or sets the sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the status code (0 = success).
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 3 bytes: the sequence id, then the status.
            writer.WriteBigEndian(SequenceId);
            writer.Write(Status);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            // Status is kept raw. Success is true only for 0, and every other value counts as
            // failure.
            SequenceId = reader.ReadUInt16BigEndian();
            Status = reader.ReadByte();
        }
    }
}
