/*
 * Round-trips every packet type through PacketReadWrite over in-memory streams. Packets holds one
 * sample of each type, checked against the PacketType enum one for one; the round-trip theory
 * compares decoded fields through JSON and re-encodes to the same bytes. Three layouts are then
 * checked byte by byte, and unknown type bytes and truncated bodies must throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Spectre.Tests;

public class CodecTests
{
    /// <summary>
    /// Reserved 7 is the nonzero value the re-encode check needs; a zero there would match even if
    /// the byte were not carried through.
    /// </summary>
    private static readonly SetConfigBand band = new()
    {
        BandId = 2, DataType = SpectrumDataType.Float32, Exponents = 0x66, Reserved = 7, FrequencySignificand = 100.5f,
        BandwidthSignificand = 20, Resolution = 401, SweepInterval = 250,
    };

    private static readonly GetConfigBand calibrated = new()
    {
        BandId = 3, DataType = SpectrumDataType.Int16, Exponents = 0x69, FrequencySignificand = 2.44f,
        BandwidthSignificand = 80, Resolution = 101, SweepInterval = 50, BandScalar = 0.5f, BandOffset = -100,
        BandNoiseFloor = -95,
    };

    /// <summary>
    /// With vendorFields 0 the vendor list is empty, giving the 79 bytes the layout test expects.
    /// SweepsSinceReset -1 checks the sign, and both uptimes exceed 2^32, so a field narrower than
    /// 64 bits could not carry them.
    /// </summary>
    private static StatusConfirm Status(ushort vendorFields) => new()
    {
        SequenceId = 0x1234, AllowNonPreset = 1, MinBandwidthSignificand = 1, MaxBandwidthSignificand = 100,
        MinResolutionSignificand = 2, MaxResolutionSignificand = 3, BandwidthExponents = 0x63, ResolutionExponents = 0x63,
        SupportedBandCount = 2,
        SupportedBands =
        [
            new() { MinFrequencySignificand = 30, MaxFrequencySignificand = 3, FrequencyExponents = 0x96 },
            new() { MinFrequencySignificand = 5.15f, MaxFrequencySignificand = 5.85f, FrequencyExponents = 0x99 },
        ],
        MinSweepInterval = 10, SweepsSinceReset = -1, UptimeSinceReset = 1234567890123, Uptime = 9876543210,
        VendorFieldCount = vendorFields,
        VendorFields = vendorFields == 0 ? [] : [new() { FieldId = 9, FieldSize = 3, FieldData = [1, 2, 3] }],
    };

    /// <summary>
    /// Counts match their arrays, such as BandCount 2 with two bands, and each packet has its own
    /// sequence id, so a mix-up between packets or fields shows in the comparison.
    /// </summary>
    public static TheoryData<IPacket> Packets() =>
    [
        new DiscoverRequest { Major = 1, Minor = 2 },
        new DiscoverConfirm { Major = 3, Minor = 4 },
        new StatusRequest { SequenceId = 5 },
        Status(1),
        new SetConfigRequest { SequenceId = 6, BandCount = 2, MaxTransfer = 512, Bands = [band, band] },
        new SetConfigConfirm { SequenceId = 7, Status = 1 },
        new GetConfigRequest { SequenceId = 8 },
        new GetConfigConfirm { SequenceId = 9, BandCount = 2, MaxTransfer = 256, Bands = [calibrated, calibrated] },
        new BuiltInTestRequest { SequenceId = 10 },
        new BuiltInTestConfirm { SequenceId = 11, Status = 2 },
        new SleepRequest { SequenceId = 12, Duration = 60000 },
        new SleepConfirm { SequenceId = 13, Status = 3 },
        new WakeRequest { SequenceId = 14 },
        new WakeConfirm { SequenceId = 15, Status = 4 },
        new StartSweepRequest { SequenceId = 16, Reserved = 1, SweepCount = 300 },
        new StartSweepConfirm { SequenceId = 17, Status = 5 },
        new StopSweepRequest { SequenceId = 18, Reserved = 2 },
        new StopSweepConfirm { SequenceId = 19, Status = 6 },
        new SpectrumParcel
        {
            SequenceId = 20, DataCount = 2, Data = [0, 1, 0, 2],
            Header = new() { BandId = 1, Timestamp = 123456, DataType = SpectrumDataType.Int16, ParcelCount = 3, ParcelIndex = 4, SweepTotal = 6 },
        },
        new RequestError(),
        new ProtocolError { SequenceId = 21, ErrorCode = 7 },
        new DeviceError { SequenceId = 22, ErrorGroup = 8, ErrorCode = 9 },
        new ListPresetsRequest { SequenceId = 23 },
        new ListPresetsConfirm
        {
            SequenceId = 24, ConfigCount = 2,
            Configs = [new() { PresetId = 1, BandCount = 1, Bands = [band] }, new() { PresetId = 2, BandCount = 2, Bands = [band, band] }],
        },
        new SetPresetRequest { SequenceId = 25, PresetId = 2 },
        new SetPresetConfirm { SequenceId = 26, Status = 10 },
        new UpdateRequest { SequenceId = 27, PackageSize = 0x01020304 },
        new UpdateConfirm { SequenceId = 28, Status = 11 },
        new ResetRequest { SequenceId = 29 },
        new ResetConfirm { SequenceId = 30, Status = 12 },
        new RebootRequest { SequenceId = 31 },
        new RebootConfirm { SequenceId = 32, Status = 13 },
        new PingRequest { SequenceId = 33 },
        new PongConfirm { SequenceId = 34, Status = 14 },
        new TerminateRequest { SequenceId = 35, Reason = 15 },
        new TerminateConfirm { SequenceId = 36, Status = 16 },
    ];

    private static byte[] Encode(IPacket packet)
    {
        var stream = new MemoryStream();
        PacketReadWrite.WritePacket(new BinaryWriter(stream), packet);
        return stream.ToArray();
    }

    private static IPacket Decode(byte[] bytes) => PacketReadWrite.ReadPacket(new BinaryReader(new MemoryStream(bytes)));

    [Fact]
    public void EveryPacketTypeIsCovered()
    {
        // Both sides are sorted, so list order does not matter, but a missing or duplicated type
        // makes the sequences differ. TheoryData rows enumerate as object arrays, hence the cast.
        Assert.Equal(Enum.GetValues<PacketType>().Order(), Packets().Cast<object[]>().Select(p => ((IPacket)p[0]).PacketType).Order());
    }

    [Theory]
    [MemberData(nameof(Packets))]
    public void EveryPacketReadsBackWithItsTypeAndFields(IPacket packet)
    {
        var bytes = Encode(packet);
        var read = Decode(bytes);

        Assert.Equal(packet.GetType(), read.GetType());
        Assert.Equal((byte)packet.PacketType, bytes[0]);
        // JSON of the runtime type compares every public field without each packet class needing
        // its own equality.
        Assert.Equal(JsonSerializer.Serialize(packet, packet.GetType()), JsonSerializer.Serialize(read, read.GetType()));
        // Private reserved bytes are written back as read.
        Assert.Equal(bytes, Encode(read));
    }

    [Fact]
    public void LayoutsAreTheDocumentedBigEndianOnes()
    {
        var status = Encode(Status(0));
        // One type byte and 78 of body; the first nine bytes are the type, sequence 0x1234 high
        // byte first, AllowNonPreset 1, a zero byte and 1.0f.
        Assert.Equal(1 + 78, status.Length);
        Assert.Equal([0x06, 0x12, 0x34, 0x01, 0x00, 0x3F, 0x80, 0x00, 0x00], status[..9]);
        // The band count closes the 24-byte fixed part; the first band's 30.0f follows it.
        Assert.Equal(2, status[24]);
        Assert.Equal([0x41, 0xF0, 0x00, 0x00], status[25..29]);
        // SweepsSinceReset -1 as two's complement, after MinSweepInterval.
        Assert.Equal([0, 0, 0, 0, 0, 0, 0, 10, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF], status[45..61]);

        var config = Encode(new GetConfigConfirm { BandCount = 1, Bands = [calibrated] });
        // A type byte, five bytes before the band, and 30 for the band: 18 base bytes and three
        // 4-byte floats.
        Assert.Equal(1 + 5 + 30, config.Length);
        // Resolution 101 and interval 50 close the 18 base bytes; scalar 0.5f starts the three floats.
        Assert.Equal([0x00, 0x65, 0x00, 0x00, 0x00, 0x32, 0x3F, 0x00, 0x00, 0x00], config[18..28]);

        var parcel = Encode(new SpectrumParcel
        {
            SequenceId = 1, DataCount = 1, Data = [0xAB, 0xCD],
            Header = new() { BandId = 2, Timestamp = 0x01020304, DataType = SpectrumDataType.Int16, ParcelCount = 5, ParcelIndex = 0x0607, SweepTotal = 0x0809 },
        });
        // Type 3, sequence 00 01, band 2, timestamp 01 02 03 04, the data type byte, parcel count
        // 5, index 06 07, total 08 09, data count 00 01, then the raw samples: header fields in
        // declared order, each high byte first.
        Assert.Equal([0x03, 0, 1, 2, 1, 2, 3, 4, 2, 5, 6, 7, 8, 9, 0, 1, 0xAB, 0xCD], parcel);
    }

    [Theory]
    [InlineData(0x07)]
    [InlineData(0xFF)]
    public void AnUnknownTypeByteThrows(byte type)
    {
        // Three zero bytes follow, so the throw comes from the type byte and not from a short
        // stream.
        Assert.Throws<InvalidOperationException>(() => Decode([type, 0, 0, 0]));
    }

    [Fact]
    public void ABodyCutShortAnywhereThrowsEndOfStream()
    {
        var bytes = Encode(Status(0));
        // Every prefix from empty to one byte short; the empty case lacks even the type byte and
        // must still give EndOfStreamException.
        for (int length = 0; length < bytes.Length; length++)
        {
            Assert.Throws<EndOfStreamException>(() => Decode(bytes[..length]));
        }
    }
}
