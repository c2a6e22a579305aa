using System.IO;

namespace Spectre
{
    /// <summary>
    /// Confirmation response for list presets request.
    /// </summary>
    public class ListPresetsConfirm : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.ListPresetsConfirm;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Number of preset configurations included.
        /// </summary>
        public byte ConfigCount { get; set; }

        /// <summary>
        /// Preset configurations returned by the node.
        /// </summary>
        public PresetConfig[]? Configs { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // A 3-byte header, then each preset back to back. Two presets of one and three bands
            // take 3 + 20 + 56 = 79 bytes. ConfigCount must equal Configs.Length. A null Configs
            // writes the header alone.
            writer.WriteBigEndian(SequenceId);
            writer.Write(ConfigCount);
            if (Configs != null)
            {
                foreach (var cfg in Configs)
                {
                    cfg.Write(writer);
                }
            }
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            ConfigCount = reader.ReadByte();
            // At most 255 presets. Zero gives an empty array. A failed read leaves the later slots
            // null.
            Configs = new PresetConfig[ConfigCount];
            for (int i = 0; i < ConfigCount; i++)
            {
                var cfg = new PresetConfig();
                cfg.Read(reader);
                Configs[i] = cfg;
            }
        }
    }
}
