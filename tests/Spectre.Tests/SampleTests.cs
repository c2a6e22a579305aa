/*
 * Checks each SpectrumDataType's sample width in bytes and its big-endian decoding of raw bytes
 * into doubles. A value outside the enum's members must throw ArgumentException from both the
 * width and the decoding.
 */
using System;

namespace Spectre.Tests;

public class SampleTests
{
    /// <summary>
    /// Trailing bytes that don't make a whole sample are dropped. For Int16, FF FE gives -2, 01 00
    /// gives 256, and the lone 05 is ignored. For Float32, 3F C0 00 00 is 1.5 and C2 BE 00 00 is
    /// -95.
    /// </summary>
    [Theory]
    [InlineData(SpectrumDataType.Int8, new byte[] { 0xFF, 0x01 }, new double[] { -1, 1 })]
    [InlineData(SpectrumDataType.Int16, new byte[] { 0xFF, 0xFE, 0x01, 0x00, 0x05 }, new double[] { -2, 256 })]
    [InlineData(SpectrumDataType.Int32, new byte[] { 0, 0, 0, 1, 0xFF, 0xFF, 0xFF, 0xFF, 9, 9 }, new double[] { 1, -1 })]
    [InlineData(SpectrumDataType.Int64, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFE, 1, 2, 3 }, new double[] { -2 })]
    [InlineData(SpectrumDataType.Float32, new byte[] { 0x3F, 0xC0, 0, 0, 0xC2, 0xBE, 0, 0, 1 }, new double[] { 1.5, -95 })]
    // Dbm is decoded as Float32.
    [InlineData(SpectrumDataType.Dbm, new byte[] { 0x3F, 0xC0, 0, 0, 0xC2, 0xBE, 0, 0 }, new double[] { 1.5, -95 })]
    [InlineData(SpectrumDataType.Float64, new byte[] { 0x3F, 0xF8, 0, 0, 0, 0, 0, 0, 0xFF }, new double[] { 1.5 })]
    public void SamplesAreDecodedBigEndianDroppingTrailingBytes(SpectrumDataType type, byte[] data, double[] expected)
    {
        Assert.Equal(expected, type.BytesToAmplitude(data));
    }

    [Theory]
    [InlineData(SpectrumDataType.Dbm, 4)]
    [InlineData(SpectrumDataType.Int8, 1)]
    [InlineData(SpectrumDataType.Int16, 2)]
    [InlineData(SpectrumDataType.Int32, 4)]
    [InlineData(SpectrumDataType.Float32, 4)]
    [InlineData(SpectrumDataType.Int64, 8)]
    [InlineData(SpectrumDataType.Float64, 8)]
    public void EachTypeHasItsSampleSize(SpectrumDataType type, int size)
    {
        Assert.Equal(size, type.GetSize());
    }

    [Fact]
    public void AnUnknownTypeThrows()
    {
        // The cast produces a value the test treats as not being a defined member.
        var unknown = (SpectrumDataType)0x7F;
        Assert.Throws<ArgumentException>(() => unknown.GetSize());
        Assert.Throws<ArgumentException>(() => unknown.BytesToAmplitude([0, 0, 0, 0]));
    }
}
