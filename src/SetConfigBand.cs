using System.IO;

namespace Spectre
{
    /// <summary>
    /// Represents a band in a set-config request.
    /// </summary>
    public class SetConfigBand
    {
        /// <summary>
        /// Gets or sets the band identifier.
        /// </summary>
        public byte BandId { get; set; }

        /// <summary>
        /// Gets or sets the spectrum data type.
        /// </summary>
        public SpectrumDataType DataType { get; set; }

        /// <summary>
        /// Gets or sets the exponents packed as bandwidth and frequency exponents.
        /// Low nibble is frequency exponent, high nibble is bandwidth exponent.
        /// </summary>
        public byte Exponents { get; set; }

        /// <summary>
        /// Reserved field.
        /// </summary>
        public byte Reserved { get; set; }

        /// <summary>
        /// Gets or sets the frequency significand.
        /// </summary>
        public float FrequencySignificand { get; set; }

        /// <summary>
        /// Gets or sets the bandwidth significand.
        /// </summary>
        public float BandwidthSignificand { get; set; }

        /// <summary>
        /// Gets or sets the requested resolution.
        /// </summary>
        public ushort Resolution { get; set; }

        /// <summary>
        /// Gets or sets the sweep interval.
        /// </summary>
        public uint SweepInterval { get; set; }

        /// <summary>
        /// Convenience property to create a Frequency instance with the configured center frequency.
        /// </summary>
        public Frequency CenterFrequency => new Frequency { Significand = FrequencySignificand, Exponent = CenterFrequencyExponent };

        /// <summary>
        /// Convenience property to create a Frequency instance with the configured bandwidth.
        /// </summary>
        public Frequency Bandwidth => new Frequency { Significand = BandwidthSignificand, Exponent = BandwidthExponent };

        /// <summary>
        /// Gets the center frequency exponent derived from packed Exponents.
        /// </summary>
        public int CenterFrequencyExponent => (Exponents & 0x0F);

        /// <summary>
        /// Gets the bandwidth exponent derived from packed Exponents.
        /// </summary>
        public int BandwidthExponent => (Exponents >> 4);

        /// <summary>
        /// Write this instance to the provided BinaryWriter.
        /// </summary>
        /// <param name="writer">Target writer.</param>
        public void Write(BinaryWriter writer)
        {
            // Fixed 18-byte layout: four single bytes, two 4-byte floats, a 2-byte resolution and
            // a 4-byte interval. Read must consume the fields in this same order. GetConfigBand
            // appends its fields straight after these, so this length also fixes where they start.
            writer.Write(BandId);
            writer.Write((byte)DataType);
            writer.Write(Exponents);
            writer.Write(Reserved);
            // The exponents byte written above holds both nibbles. For example, 0x63 gives
            // bandwidth exponent 6 and center exponent 3 for these significands, so each exponent
            // can only be 0 to 15.
            writer.WriteBigEndian(FrequencySignificand);
            writer.WriteBigEndian(BandwidthSignificand);
            writer.WriteBigEndian(Resolution);
            writer.WriteBigEndian(SweepInterval);
        }

        /// <summary>
        /// Read this instance from the provided BinaryReader.
        /// </summary>
        /// <param name="reader">Source reader.</param>
        public void Read(BinaryReader reader)
        {
            // If a read fails partway, the properties read before the failure are already
            // overwritten.
            BandId = reader.ReadByte();
            // The byte is cast without a range check, so a value with no named SpectrumDataType
            // member is kept as it is.
            DataType = (SpectrumDataType)reader.ReadByte();
            Exponents = reader.ReadByte();
            Reserved = reader.ReadByte();
            FrequencySignificand = reader.ReadSingleBigEndian();
            BandwidthSignificand = reader.ReadSingleBigEndian();
            Resolution = reader.ReadUInt16BigEndian();
            SweepInterval = reader.ReadUInt32BigEndian();
        }
    }
}
