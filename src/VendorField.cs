using System.IO;

namespace Spectre
{
    /// <summary>
    /// Represents a generic vendor-defined field with an id, size and payload.
    /// </summary>
    public class VendorField
    {
        /// <summary>
        /// Vendor field identifier.
        /// </summary>
        public ushort FieldId { get; set; }

        /// <summary>
        /// Size in bytes of the FieldData payload.
        /// </summary>
        public ushort FieldSize { get; set; }

        /// <summary>
        /// Binary payload contained in the vendor field.
        /// </summary>
        public byte[]? FieldData { get; set; }

        /// <summary>
        /// Write this field to the provided writer.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // A 4-byte header, then the payload. FieldSize is written as set, so it must equal
            // FieldData.Length for a reader to find the next field. A null FieldData writes the
            // header alone.
            writer.WriteBigEndian(FieldId);
            writer.WriteBigEndian(FieldSize);
            if (FieldData != null)
            {
                writer.Write(FieldData);
            }
        }

        /// <summary>
        /// Read this field from the provided reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            FieldId = reader.ReadUInt16BigEndian();
            FieldSize = reader.ReadUInt16BigEndian();
            // ReadBytes returns fewer bytes without throwing if the stream ends early. FieldData
            // can therefore end up shorter than FieldSize.
            FieldData = reader.ReadBytes(FieldSize);
        }
    }
}
