using System.IO;

namespace Spectre
{
    /// <summary>
    /// Request to set a preset on the node.
    /// </summary>
    public class SetPresetRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.SetPresetRequest;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// The preset identifier to activate.
        /// </summary>
        public byte PresetId { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 3 bytes. The preset id sits where the other requests carry their reserved byte.
            writer.WriteBigEndian(SequenceId);
            writer.Write(PresetId);
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            PresetId = reader.ReadByte();
        }
    }
}
