using System;
using System.Buffers.Binary;
using System.IO;

namespace Spectre
{
    /// <summary>
    /// Big-endian read and write helpers shared by every packet. Each write emits exactly the
    /// value's size (2, 4 or 8 bytes). Each read consumes exactly that many bytes or throws. This
    /// keeps the fixed packet layouts aligned field by field.
    /// </summary>
    public static class BinaryExtensions
    {
        /// <summary>
        /// Write a UInt16 big-endian (network byte order) to the BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary writer target.</param>
        /// <param name="value">The value to write.</param>
        public static void WriteBigEndian(this BinaryWriter writer, ushort value)
        {
            byte[] buffer = new byte[2];
            // Most significant byte first: 0x1234 goes out as 0x12 then 0x34.
            BinaryPrimitives.WriteUInt16BigEndian(buffer, value);
            writer.Write(buffer);
        }

        /// <summary>
        /// Write a UInt32 big-endian (network byte order) to the BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary writer target.</param>
        /// <param name="value">The value to write.</param>
        public static void WriteBigEndian(this BinaryWriter writer, uint value)
        {
            byte[] buffer = new byte[4];
            // Most significant byte first: 1 goes out as 00 00 00 01.
            BinaryPrimitives.WriteUInt32BigEndian(buffer, value);
            writer.Write(buffer);
        }

        /// <summary>
        /// Write a UInt64 big-endian (network byte order) to the BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary writer target.</param>
        /// <param name="value">The value to write.</param>
        public static void WriteBigEndian(this BinaryWriter writer, ulong value)
        {
            byte[] buffer = new byte[8];
            BinaryPrimitives.WriteUInt64BigEndian(buffer, value);
            writer.Write(buffer);
        }

        /// <summary>
        /// Write an Int64 big-endian (network byte order) to the BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary writer target.</param>
        /// <param name="value">The value to write.</param>
        public static void WriteBigEndian(this BinaryWriter writer, long value)
        {
            byte[] buffer = new byte[8];
            // Two's complement, so -1 goes out as eight 0xFF bytes.
            BinaryPrimitives.WriteInt64BigEndian(buffer, value);
            writer.Write(buffer);
        }

        /// <summary>
        /// Write a float (Single) in big-endian (network byte order) to the BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary writer target.</param>
        /// <param name="value">The value to write.</param>
        public static void WriteBigEndian(this BinaryWriter writer, float value)
        {
            // BitConverter returns the bytes in host order. The reversal therefore runs only on
            // little-endian hosts; on big-endian hosts the bytes already match the wire. The IEEE
            // 754 bit pattern itself is not changed.
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            writer.Write(bytes);
        }

        /// <summary>
        /// Write a double (Double) in big-endian (network byte order) to the BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary writer target.</param>
        /// <param name="value">The value to write.</param>
        public static void WriteBigEndian(this BinaryWriter writer, double value)
        {
            // Same host-order handling as the float overload, over 8 bytes.
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            writer.Write(bytes);
        }

        /// <summary>
        /// Read a big-endian UInt16 from the BinaryReader.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <returns>The read value.</returns>
        public static ushort ReadUInt16BigEndian(this BinaryReader reader)
        {
            // ReadBytes returns a shorter array instead of throwing when the stream ends early.
            // This check turns a truncated packet into EndOfStreamException rather than a misread
            // value. The bytes already consumed are not put back into the stream.
            var bytes = reader.ReadBytes(2);
            if (bytes.Length < 2)
            {
                throw new EndOfStreamException("Unable to read 2 bytes for UInt16.");
            }
            return BinaryPrimitives.ReadUInt16BigEndian(bytes);
        }

        /// <summary>
        /// Read a big-endian UInt32 from the BinaryReader.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <returns>The read value.</returns>
        public static uint ReadUInt32BigEndian(this BinaryReader reader)
        {
            var bytes = reader.ReadBytes(4);
            if (bytes.Length < 4)
            {
                throw new EndOfStreamException("Unable to read 4 bytes for UInt32.");
            }
            return BinaryPrimitives.ReadUInt32BigEndian(bytes);
        }

        /// <summary>
        /// Read a big-endian Int64 from the BinaryReader.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <returns>The read value.</returns>
        public static long ReadInt64BigEndian(this BinaryReader reader)
        {
            // Two's complement: eight 0xFF bytes read back as -1.
            var bytes = reader.ReadBytes(8);
            if (bytes.Length < 8)
            {
                throw new EndOfStreamException("Unable to read 8 bytes for UInt64.");
            }
            return BinaryPrimitives.ReadInt64BigEndian(bytes);
        }

        /// <summary>
        /// Read a big-endian UInt64 from the BinaryReader.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <returns>The read value.</returns>
        public static ulong ReadUInt64BigEndian(this BinaryReader reader)
        {
            var bytes = reader.ReadBytes(8);
            if (bytes.Length < 8)
            {
                throw new EndOfStreamException("Unable to read 8 bytes for UInt64.");
            }
            return BinaryPrimitives.ReadUInt64BigEndian(bytes);
        }

        /// <summary>
        /// Read a big-endian Single (float) from the BinaryReader.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <returns>The read value.</returns>
        public static float ReadSingleBigEndian(this BinaryReader reader)
        {
            var bytes = reader.ReadBytes(4);
            if (bytes.Length < 4)
            {
                throw new EndOfStreamException("Unable to read 4 bytes for Single.");
            }
            // The bytes arrive most significant first. Reversing them on little-endian hosts
            // restores the order BitConverter expects. The length check above runs first, so
            // truncated input never reaches BitConverter.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Read a big-endian Double from the BinaryReader.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <returns>The read value.</returns>
        public static double ReadDoubleBigEndian(this BinaryReader reader)
        {
            var bytes = reader.ReadBytes(8);
            if (bytes.Length < 8)
            {
                throw new EndOfStreamException("Unable to read 8 bytes for Double.");
            }
            // Same reversal as the float read, over 8 bytes.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToDouble(bytes, 0);
        }
    }
}
