using System.IO;

namespace Spectre
{
    /// <summary>
    /// Represents a preset configuration returned by a list presets request.
    /// </summary>
    public class PresetConfig
    {
        /// <summary>
        /// Gets or sets the preset identifier.
        /// </summary>
        public byte PresetId { get; set; }

        /// <summary>
        /// Gets or sets the number of bands included in this preset.
        /// </summary>
        public byte BandCount { get; set; }

        /// <summary>
        /// Gets or sets the bands that define this preset.
        /// </summary>
        public SetConfigBand[]? Bands { get; set; }

        /// <summary>
        /// Write this instance to the provided BinaryWriter.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // 2 bytes (id, count), then 18 bytes per band, so a one-band preset takes 20 bytes. No
            // total length comes first, so a reader reaches the next preset only by parsing every
            // band. BandCount must therefore equal Bands.Length.
            writer.Write(PresetId);
            writer.Write(BandCount);
            if (Bands != null)
            {
                foreach (var band in Bands)
                {
                    band.Write(writer);
                }
            }
        }

        /// <summary>
        /// Read this instance from the provided BinaryReader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            PresetId = reader.ReadByte();
            BandCount = reader.ReadByte();
            // At most 255 bands. A count of zero gives an empty array, and a failed read leaves
            // the later slots null.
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
