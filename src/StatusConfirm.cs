using System.IO;

namespace Spectre
{
    /// <summary>
    /// Comprehensive status and configuration report for a spectrum analyzer node.
    /// </summary>
    public class StatusConfirm : IPacket
    {
        /// <summary>
        /// Gets the packet type.
        /// </summary>
        public PacketType PacketType => PacketType.StatusConfirm;

        /// <summary>
        /// Gets the sequence identifier (alias for SequenceId).
        /// </summary>
        public int Sequence => SequenceId;

        /// <summary>
        /// Sequence identifier.
        /// </summary>
        public ushort SequenceId { get; set; }

        /// <summary>
        /// Whether this node accepts band configurations that do not match existing presets.
        /// </summary>
        public byte AllowNonPreset { get; set; }

        /// <summary>
        /// Private padding. It is set only by Read, so Write sends back what was read, or 0.
        /// </summary>
        private byte Reserved1 { get; set; }

        /// <summary>
        /// Minimum bandwidth significand (used with BandwidthExponents).
        /// </summary>
        public float MinBandwidthSignificand { get; set; }

        /// <summary>
        /// Maximum bandwidth significand (used with BandwidthExponents).
        /// </summary>
        public float MaxBandwidthSignificand { get; set; }

        /// <summary>
        /// Minimum resolution significand (used with ResolutionExponents).
        /// </summary>
        public float MinResolutionSignificand { get; set; }

        /// <summary>
        /// Maximum resolution significand (used with ResolutionExponents).
        /// </summary>
        public float MaxResolutionSignificand { get; set; }

        /// <summary>
        /// Exponents packed for bandwidth min/max: low nibble = min exponent, high nibble = max exponent.
        /// </summary>
        public byte BandwidthExponents { get; set; }

        /// <summary>
        /// Exponents packed for resolution min/max: low nibble = min exponent, high nibble = max exponent.
        /// </summary>
        public byte ResolutionExponents { get; set; }

        /// <summary>
        /// A second private padding byte, with the same rule as Reserved1.
        /// </summary>
        private byte Reserved2 { get; set; }

        /// <summary>
        /// Number of supported bands in the following array.
        /// </summary>
        public byte SupportedBandCount { get; set; }

        /// <summary>
        /// Supported band entries.
        /// </summary>
        public SupportedBand[]? SupportedBands { get; set; }

        /// <summary>
        /// Minimum sweep interval supported.
        /// </summary>
        public long MinSweepInterval { get; set; }

        /// <summary>
        /// Number of recorded sweeps since reset.
        /// </summary>
        public long SweepsSinceReset { get; set; }

        /// <summary>
        /// Uptime since last reset.
        /// </summary>
        public long UptimeSinceReset { get; set; }

        /// <summary>
        /// Total uptime.
        /// </summary>
        public long Uptime { get; set; }

        /// <summary>
        /// Number of vendor fields in this packet.
        /// </summary>
        public ushort VendorFieldCount { get; set; }

        /// <summary>
        /// Vendor fields array.
        /// </summary>
        public VendorField[]? VendorFields { get; set; }

        /// <summary>
        /// Convenience: minimum bandwidth as a Frequency.
        /// </summary>
        public Frequency MinBandwidth => new Frequency { Significand = MinBandwidthSignificand, Exponent = (BandwidthExponents & 0x0F) };

        /// <summary>
        /// Convenience: maximum bandwidth as a Frequency.
        /// </summary>
        public Frequency MaxBandwidth => new Frequency { Significand = MaxBandwidthSignificand, Exponent = (BandwidthExponents >> 4) };

        /// <summary>
        /// Convenience: minimum resolution as a Frequency.
        /// </summary>
        public Frequency MinResolution => new Frequency { Significand = MinResolutionSignificand, Exponent = (ResolutionExponents & 0x0F) };

        /// <summary>
        /// Convenience: maximum resolution as a Frequency.
        /// </summary>
        public Frequency MaxResolution => new Frequency { Significand = MaxResolutionSignificand, Exponent = (ResolutionExponents >> 4) };

        /// <summary>
        /// Write this packet to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // The fixed part is 24 bytes, up to and including the band count. Then come 10 bytes
            // per supported band, four 8-byte counters, a 2-byte vendor count, and each vendor
            // field as 4 bytes plus its payload. Two bands and no vendor fields make 24 + 20 + 32
            // + 2 = 78 bytes.
            writer.WriteBigEndian(SequenceId);
            writer.Write(AllowNonPreset);
            writer.Write(Reserved1);
            writer.WriteBigEndian(MinBandwidthSignificand);
            writer.WriteBigEndian(MaxBandwidthSignificand);
            writer.WriteBigEndian(MinResolutionSignificand);
            writer.WriteBigEndian(MaxResolutionSignificand);
            // Both exponent bytes put the minimum in the low nibble and the maximum in the high
            // nibble. For example, 0x52 read as BandwidthExponents gives MinBandwidth exponent 2
            // and MaxBandwidth exponent 5.
            writer.Write(BandwidthExponents);
            writer.Write(ResolutionExponents);
            writer.Write(Reserved2);
            writer.Write(SupportedBandCount);
            // SupportedBandCount and VendorFieldCount are written as set. Each must equal its
            // array's length, or a reader takes the counters from band or vendor bytes. A null
            // array writes only its count.
            if (SupportedBands != null)
            {
                foreach (var b in SupportedBands)
                {
                    b.Write(writer);
                }
            }
            // Signed 64-bit values; a negative number goes out as two's complement.
            writer.WriteBigEndian(MinSweepInterval);
            writer.WriteBigEndian(SweepsSinceReset);
            writer.WriteBigEndian(UptimeSinceReset);
            writer.WriteBigEndian(Uptime);
            writer.WriteBigEndian(VendorFieldCount);
            if (VendorFields != null)
            {
                foreach (var vf in VendorFields)
                {
                    vf.Write(writer);
                }
            }
        }

        /// <summary>
        /// Read this packet from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            SequenceId = reader.ReadUInt16BigEndian();
            AllowNonPreset = reader.ReadByte();
            Reserved1 = reader.ReadByte();
            MinBandwidthSignificand = reader.ReadSingleBigEndian();
            MaxBandwidthSignificand = reader.ReadSingleBigEndian();
            MinResolutionSignificand = reader.ReadSingleBigEndian();
            MaxResolutionSignificand = reader.ReadSingleBigEndian();
            BandwidthExponents = reader.ReadByte();
            ResolutionExponents = reader.ReadByte();
            Reserved2 = reader.ReadByte();
            SupportedBandCount = reader.ReadByte();
            // Up to 255 bands; zero gives an empty array. The counters follow the last band
            // directly, so every band must be read before they can be reached.
            SupportedBands = new SupportedBand[SupportedBandCount];
            for (int i = 0; i < SupportedBandCount; i++)
            {
                var sb = new SupportedBand();
                sb.Read(reader);
                SupportedBands[i] = sb;
            }
            MinSweepInterval = reader.ReadInt64BigEndian();
            SweepsSinceReset = reader.ReadInt64BigEndian();
            UptimeSinceReset = reader.ReadInt64BigEndian();
            Uptime = reader.ReadInt64BigEndian();
            VendorFieldCount = reader.ReadUInt16BigEndian();
            // Up to 65535 fields; zero gives an empty array. If a read fails partway, the earlier
            // properties are already set and the remaining slots stay null.
            VendorFields = new VendorField[VendorFieldCount];
            for (int i = 0; i < VendorFieldCount; i++)
            {
                var vf = new VendorField();
                // A field cut short by the end of the stream is kept short without an error. Any
                // field after it then fails to read.
                vf.Read(reader);
                VendorFields[i] = vf;
            }
        }
    }
}
