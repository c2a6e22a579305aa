using System.IO;

namespace Spectre
{
    /// <summary>
    /// Represents a supported frequency band descriptor (min/max frequency and exponent).
    /// </summary>
    public class SupportedBand
    {
        /// <summary>
        /// Minimum supported frequency significand.
        /// </summary>
        public float MinFrequencySignificand { get; set; }

        /// <summary>
        /// Maximum supported frequency significand.
        /// </summary>
        public float MaxFrequencySignificand { get; set; }

        /// <summary>
        /// Frequency exponents: low nibble for the min value, high nibble for the max value.
        /// </summary>
        public byte FrequencyExponents { get; set; }

        /// <summary>
        /// Reserved byte.
        /// </summary>
        private byte Reserved { get; set; }

        /// <summary>
        /// Convenience: min frequency as a Frequency struct.
        /// </summary>
        public Frequency MinFrequency => new Frequency { Significand = MinFrequencySignificand, Exponent = (FrequencyExponents & 0x0F) };

        /// <summary>
        /// Convenience: max frequency as a Frequency struct.
        /// </summary>
        public Frequency MaxFrequency => new Frequency { Significand = MaxFrequencySignificand, Exponent = (FrequencyExponents >> 4) };

        /// <summary>
        /// Write this band descriptor to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 10 bytes: both significands first, then the shared exponent byte and the reserved
            // byte. The low nibble pairs with the minimum and the high nibble with the maximum.
            // For example, 0x93 gives exponent 3 for the minimum and 9 for the maximum.
            writer.WriteBigEndian(MinFrequencySignificand);
            writer.WriteBigEndian(MaxFrequencySignificand);
            writer.Write(FrequencyExponents);
            writer.Write(Reserved);
        }

        /// <summary>
        /// Read this band descriptor from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            // Read in the same order as Write. The reserved byte must be consumed so the next band
            // starts on its own first byte.
            MinFrequencySignificand = reader.ReadSingleBigEndian();
            MaxFrequencySignificand = reader.ReadSingleBigEndian();
            FrequencyExponents = reader.ReadByte();
            Reserved = reader.ReadByte();
        }
    }
}
