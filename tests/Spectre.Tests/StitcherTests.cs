/*
 * Checks that SweepStitcher copies each SpectrumParcel's samples into a SweepTotal-long buffer at
 * its ParcelIndex and hands the sweep over once ParcelCount parcels are seen. It also checks that
 * the channel helper forwards finished sweeps and ends when its input completes. Last, it checks
 * that GetConfigBand.Scale rescales amplitudes in place.
 */
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Spectre.Tests;

public class StitcherTests
{
    /// <summary>
    /// count, index and total fill ParcelCount, ParcelIndex and SweepTotal. Int8 makes each byte
    /// one amplitude, and the fixed BandId, Timestamp and SequenceId let tests check what the sweep
    /// carries over.
    /// </summary>
    private static SpectrumParcel Parcel(byte count, ushort index, ushort total, params byte[] samples) => new()
    {
        SequenceId = 4,
        Header = new() { BandId = 2, Timestamp = 99, DataType = SpectrumDataType.Int8, ParcelCount = count, ParcelIndex = index, SweepTotal = total },
        DataCount = (ushort)samples.Length,
        Data = samples,
    };

    [Fact]
    public void ParcelsArePlacedAtTheirIndexAndASweepIsHandedOverOnceAllAreSeen()
    {
        var stitcher = new SweepStitcher();

        // Indexes 4, 0 and 2 with 1, 2 and 2 samples fill all 5 slots. The ping is ignored, and
        // after two of the three parcels nothing is queued yet.
        stitcher.Stitch(Parcel(3, 4, 5, 5));
        stitcher.Stitch(new PingRequest());
        stitcher.Stitch(Parcel(3, 0, 5, 1, 2));
        Assert.True(stitcher.IsEmpty);
        stitcher.Stitch(Parcel(3, 2, 5, 3, 4));

        var sweep = stitcher.Dequeue();
        Assert.Equal([1, 2, 3, 4, 5], sweep.Amplitudes);
        Assert.Equal((2, 4, 99u), (sweep.BandId, sweep.SequenceId, sweep.Timestamp));
        Assert.True(stitcher.IsEmpty);

        // The next parcel starts a new sweep.
        stitcher.Stitch(Parcel(1, 0, 2, 7, 8));
        Assert.Equal([7, 8], stitcher.Dequeue().Amplitudes);
    }

    [Fact]
    public void AParcelThatDoesNotFitIsSkippedButCounted()
    {
        var stitcher = new SweepStitcher();

        // Index 3 plus 2 samples would run past total 4, so it is skipped. It still counts toward
        // ParcelCount 2, so the next parcel completes the sweep and leaves slots 2 and 3 at 0.
        stitcher.Stitch(Parcel(2, 3, 4, 9, 9));
        stitcher.Stitch(Parcel(2, 0, 4, 1, 2));

        Assert.Equal([1, 2, 0, 0], stitcher.Dequeue().Amplitudes);
    }

    [Fact]
    public async Task StitchingAChannelWritesEachSweepAndEndsWithTheInput()
    {
        var input = Channel.CreateUnbounded<IPacket>();
        var output = Channel.CreateUnbounded<StitchedSweep>();
        // The task starts reading before anything is written and runs until the input is
        // completed.
        var stitching = SweepStitcherExtensions.StitchSpectrumParcelsAsync(input.Reader, output.Writer);

        input.Writer.TryWrite(Parcel(2, 0, 2, 1));
        input.Writer.TryWrite(new PongConfirm());
        input.Writer.TryWrite(Parcel(2, 1, 2, 2));
        input.Writer.TryWrite(Parcel(1, 0, 1, 3));
        // Completing the writer is what lets the stitching task end. The pong in between yields
        // nothing.
        input.Writer.Complete();
        await stitching.WaitAsync(System.TimeSpan.FromSeconds(5));

        Assert.True(output.Reader.TryRead(out var first));
        Assert.True(output.Reader.TryRead(out var second));
        Assert.False(output.Reader.TryRead(out _));
        Assert.Equal([1, 2], first.Amplitudes);
        Assert.Equal([3], second.Amplitudes);
    }

    [Fact]
    public void ScaleAppliesScalarThenOffset()
    {
        // Each amplitude becomes amplitude times scalar plus offset: 40 × 0.5 − 100 = −80 and 120
        // × 0.5 − 100 = −40.
        var band = new GetConfigBand { BandScalar = 0.5f, BandOffset = -100 };
        double[] amplitudes = [40, 0, 120];

        band.Scale(amplitudes);

        Assert.Equal([-80, -100, -40], amplitudes);
    }
}
