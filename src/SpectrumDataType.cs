/*
 * One-byte codes naming the value types for spectrum data.
 */
namespace Spectre
{
    public enum SpectrumDataType : byte
    {
        Dbm = 0x00,
        Int8 = 0x01,
        Int16 = 0x02,
        Int32 = 0x03,
        Float32 = 0x04,
        Int64 = 0x05,
        Float64 = 0x06
    }
}
