/*
 * Decodes raw spectrum sample bytes into doubles according to a sample data type, and gives each
 * type's width in bytes. Every multi-byte type is read big-endian, and both methods throw
 * ArgumentException for a type they do not list.
 */
using System;
using System.Buffers.Binary;

namespace Spectre;

public static class DataTypeExtensions
{
    /// <summary>
    /// Get the size of one sample in bytes
    /// </summary>
    public static int GetSize(this SpectrumDataType type)
    {
        return type switch
        {
            SpectrumDataType.Int8 => 1,
            SpectrumDataType.Int16 => 2,
            SpectrumDataType.Int32 or SpectrumDataType.Float32 or SpectrumDataType.Dbm => 4,
            SpectrumDataType.Int64 or SpectrumDataType.Float64 => 8,
            _ => throw new ArgumentException("Unknown data type")
        };
    }

    /// <summary>
    /// Returns one value per whole sample, and trailing bytes that do not fill a sample are
    /// ignored: 10 bytes of Int32 give 2 values, and the last 2 bytes are dropped.
    /// </summary>
    public static double[] BytesToAmplitude(this SpectrumDataType type, byte[] data)
    {
        switch (type)
        {
            // Dbm samples are decoded exactly as Float32, so no unit conversion happens here.
            case SpectrumDataType.Dbm:
            case SpectrumDataType.Float32:
                var amp_f32 = new double[data.Length / 4];

                for (int i = 0; i < amp_f32.Length; i++)
                {
                    var intRepresentation = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(i * 4, 4));
                    // The big-endian read gives the float's bit pattern as an int, and GetBytes
                    // puts it back in host byte order, so ToSingle reinterprets those bits
                    // correctly on either endianness.
                    var doubleRepresentation = (double)BitConverter.ToSingle(BitConverter.GetBytes(intRepresentation), 0);

                    amp_f32[i] = doubleRepresentation;
                }

                return amp_f32;

            // Int8 bytes are signed, so 0xFF becomes -1, not 255.
            case SpectrumDataType.Int8:
                var amp_i8 = new double[data.Length];

                for (int i = 0; i < data.Length; i++)
                {
                    // no endian conversion needed
                    amp_i8[i] = (sbyte)data[i];
                }

                return amp_i8;

            case SpectrumDataType.Int16:
                var amp_i16 = new double[data.Length / 2];

                for (int i = 0; i < amp_i16.Length; i++)
                {
                    amp_i16[i] = BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(i * 2, 2));
                }

                return amp_i16;

            case SpectrumDataType.Int32:
                var amp_i32 = new double[data.Length / 4];

                for (int i = 0; i < amp_i32.Length; i++)
                {
                    amp_i32[i] = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(i * 4, 4));
                }

                return amp_i32;

            case SpectrumDataType.Float64:
                var amp_f64 = new double[data.Length / 8];

                for (int i = 0; i < amp_f64.Length; i++)
                {
                    var int64Value = BinaryPrimitives.ReadInt64BigEndian(data.AsSpan(i * 8, 8));
                    // The 64 bits are reinterpreted directly as a double, with no numeric
                    // conversion.
                    amp_f64[i] = BitConverter.Int64BitsToDouble(int64Value);
                }

                return amp_f64;

            case SpectrumDataType.Int64:
                var amp_i64 = new double[data.Length / 8];

                for (int i = 0; i < amp_i64.Length; i++)
                {
                    // Converting a long to double rounds values whose magnitude is beyond 2^53.
                    amp_i64[i] = BinaryPrimitives.ReadInt64BigEndian(data.AsSpan(i * 8, 8));
                }

                return amp_i64;

            default:
                throw new ArgumentException("Unknown data type");
        }
    }
}
