using System.IO;

namespace Spectre
{
    /// <summary>
    /// Packet to request the remote node to configure one or more bands.
    /// </summary>
    public class SetConfigRequest : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.SetConfigRequest;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Gets or sets the sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the number of bands included in this request.
        /// </summary>
        public byte BandCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum transfer size preferred by the host.
        /// </summary>
        public ushort MaxTransfer { get; set; }

        /// <summary>
        /// Gets or sets the configured bands.
        /// </summary>
        public SetConfigBand[]? Bands { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // The header is 5 bytes (sequence 2, count 1, max transfer 2), followed by 18 bytes
            // per band; three bands make 59 bytes. BandCount is written as set, not taken from
            // Bands, so it must equal Bands.Length for a reader to split the bands. A null Bands
            // writes the header alone.
            writer.WriteBigEndian(SequenceId);
            writer.Write(BandCount);
            writer.WriteBigEndian(MaxTransfer);
            if (Bands != null)
            {
                foreach (var band in Bands)
                {
                    band.Write(writer);
                }
            }
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            BandCount = reader.ReadByte();
            MaxTransfer = reader.ReadUInt16BigEndian();
            // A count of zero yields an empty array, never null. If a band read fails, the later
            // slots stay null.
            Bands = new SetConfigBand[BandCount];
            for (int i = 0; i < BandCount; i++)
            {
                var band = new SetConfigBand();
                band.Read(reader);
                Bands[i] = band;
            }
        }
    }
}
