/*
 * Reassembles spectrum parcels into whole sweeps. Each parcel's bytes are decoded to amplitudes
 * and copied into a buffer at the parcel's index. Once the header's ParcelCount of parcels has
 * arrived, the buffer is queued as a finished sweep. StitchSpectrumParcelsAsync drives one
 * stitcher from a channel and forwards each finished sweep.
 */
using System;
using System.Collections.Generic;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Spectre;

public class StitchedSweep
{
    public ushort SequenceId { get; set; }
    public byte BandId { get; set; }
    public uint Timestamp { get; set; }
    public double[] Amplitudes { get; set; }
}

public class SweepStitcher
{
    /// <summary>
    /// True when the next parcel starts a new sweep, so a fresh buffer is allocated instead of
    /// writing into one already handed out.
    /// </summary>
    private bool next = true;
    private double[] sweep = [];

    private int seen = 0;

    private readonly Queue<StitchedSweep> stitched = new();

    public bool IsEmpty => stitched.Count == 0;

    public StitchedSweep Dequeue() => stitched.Dequeue();

    public void Stitch(IPacket packet)
    {
        // Only objects whose exact type is SpectrumParcel are stitched; every other packet is
        // ignored.
        if (packet.GetType() != typeof(SpectrumParcel)) return;

        var parcel = (SpectrumParcel)packet;
        var amplitudes = parcel.Header.DataType.BytesToAmplitude(parcel.Data!);
        int index = parcel.Header.ParcelIndex;
        int total = parcel.Header.SweepTotal;

        if (next)
        {
            next = false;
            seen = 0;
            // The buffer is sized from the first parcel's SweepTotal; the totals in later parcels
            // are not used.
            sweep = new double[total];
        }

        // Copy current parcel into sweep buffer, provided it fits inside the sweep
        if (index >= 0 && index <= sweep.Length && amplitudes.Length <= sweep.Length - index)
        {
            Array.Copy(amplitudes, 0, sweep, index, amplitudes.Length);
        }

        // A parcel is counted even when it is skipped, and duplicates are not detected, so a sweep
        // can finish with samples still zero.
        seen++;

        // If this is the last parcel, push it to stitched and signal next rotation
        if (seen >= parcel.Header.ParcelCount)
        {
            var done = new StitchedSweep
            {
                BandId = parcel.Header.BandId,
                SequenceId = parcel.SequenceId,
                Timestamp = parcel.Header.Timestamp,
                Amplitudes = sweep
            };
            next = true;

            stitched.Enqueue(done);
        }
    }
}

public static class SweepStitcherExtensions
{
    /// <summary>
    /// Stitches spectrum parcels into complete sweeps.
    /// </summary>
    /// <param name="input">The packets from the spectrum</param>
    /// <param name="output">Output which contains one sweep</param>
    public static async Task StitchSpectrumParcelsAsync(ChannelReader<IPacket> input,
        ChannelWriter<StitchedSweep> output)
    {
        var stitcher = new SweepStitcher();

        // Runs until the input is completed and drained; the output is not completed here.
        while (await input.WaitToReadAsync())
        {
            var packet = await input.ReadAsync();

            stitcher.Stitch(packet);

            while (!stitcher.IsEmpty)
            {
                await output.WriteAsync(stitcher.Dequeue());
            }
        }
    }
}
