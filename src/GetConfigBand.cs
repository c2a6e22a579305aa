using System.IO;

namespace Spectre
{
    /// <summary>
    /// Represents a band returned by a get-config request. Inherits SetConfigBand and adds scalar values.
    /// </summary>
    public class GetConfigBand : SetConfigBand
    {
        /// <summary>
        /// Band scalar applied to spectrum values.
        /// </summary>
        public float BandScalar { get; set; }

        /// <summary>
        /// Band offset applied to spectrum values.
        /// </summary>
        public float BandOffset { get; set; }

        /// <summary>
        /// Estimated noise floor for the band.
        /// </summary>
        public float BandNoiseFloor { get; set; }

        /// <summary>
        /// Apply scaling to an array of spectrum values in-place using the band's scalar/offset.
        /// </summary>
        public void Scale(double[] amplitudes)
        {
            // Scales in place as value × BandScalar + BandOffset, with the floats widened to
            // double. For example, scalar 0.5 and offset -100 turn 40 into -80. An empty array is
            // left unchanged.
            for (int i = 0; i < amplitudes.Length; i++)
            {
                amplitudes[i] = (amplitudes[i] * BandScalar) + BandOffset;
            }
        }

        /// <summary>
        /// This hides the base method rather than overriding it. Called through a SetConfigBand
        /// reference, only the 18 base bytes are written. Here the three floats follow, for 30
        /// bytes in all.
        /// </summary>
        public new void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.WriteBigEndian(BandScalar);
            writer.WriteBigEndian(BandOffset);
            writer.WriteBigEndian(BandNoiseFloor);
        }

        /// <summary>
        /// The same hiding rule applies on read. The base fields must come first so the layout
        /// matches Write.
        /// </summary>
        public new void Read(BinaryReader reader)
        {
            base.Read(reader);
            BandScalar = reader.ReadSingleBigEndian();
            BandOffset = reader.ReadSingleBigEndian();
            BandNoiseFloor = reader.ReadSingleBigEndian();
        }
    }
}
