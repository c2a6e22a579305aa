using System.IO;

namespace Spectre
{
    /// <summary>
    /// Response packet containing the node's configured bands.
    /// </summary>
    public class GetConfigConfirm : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.GetConfigConfirm;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Gets or sets the sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the number of bands in this response.
        /// </summary>
        public byte BandCount { get; set; }

        /// <summary>
        /// Gets or sets the node's max transfer size (as reported).
        /// </summary>
        public ushort MaxTransfer { get; set; }

        /// <summary>
        /// Gets or sets the returned bands.
        /// </summary>
        public GetConfigBand[]? Bands { get; set; }

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // Same 5-byte header as SetConfigRequest, but each band takes 30 bytes because it adds
            // scalar, offset and noise floor; two bands make 65 bytes. BandCount must equal
            // Bands.Length. A null Bands writes the header alone.
            writer.WriteBigEndian(SequenceId);
            writer.Write(BandCount);
            writer.WriteBigEndian(MaxTransfer);
            if (Bands != null)
            {
                foreach (var band in Bands)
                {
                    // The loop variable is typed GetConfigBand, so the hiding Write that adds the
                    // three floats is the one that runs.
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
            // A count of zero gives an empty array. If a band read fails, the later slots stay
            // null.
            Bands = new GetConfigBand[BandCount];
            for (int i = 0; i < BandCount; i++)
            {
                var band = new GetConfigBand();
                band.Read(reader);
                Bands[i] = band;
            }
        }
    }
}
