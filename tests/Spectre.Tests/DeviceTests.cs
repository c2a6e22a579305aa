/*
 * Each test gets a fresh DeviceStandIn on an OS-chosen port and a Module connected to it, both
 * disposed afterwards, so bands, sleep flag and counters start at their initial values. Ask
 * subscribes for one reply type, sends, waits at most five seconds and checks the reply's type and
 * that it echoes the request's sequence id. The tests cover discovery, status, configuration,
 * presets, a stitched two-sweep run, control commands and error replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Spectre.Tests;

/// <summary>
/// The jobs a program runs through Module and StreamSession, against the device stand-in started
/// in-process on port 0.
/// </summary>
public class DeviceTests : IDisposable
{
    private readonly DeviceStandIn device = new(0);
    /// <summary>
    /// Not readonly: the reboot test replaces it with a new connection.
    /// </summary>
    private Module module;

    public DeviceTests()
    {
        module = Connect();
    }

    public void Dispose()
    {
        module.Dispose();
        device.Dispose();
    }

    private Module Connect()
    {
        var client = new TcpClient();
        client.Connect(device.EndPoint);
        return new Module(new StreamSession(client.GetStream()));
    }

    /// <summary>
    /// The five-second token turns a missing reply into an OperationCanceledException that fails
    /// the test instead of hanging it.
    /// </summary>
    private static Task<IPacket> Receive(Subscriber subscriber) =>
        subscriber.ReceiveAsync(new CancellationTokenSource(5000).Token);

    private async Task<T> Ask<T>(IPacket request, PacketType reply) where T : IPacket
    {
        var subscriber = module.SubscribeOne(reply);
        module.Send(request);
        var packet = Assert.IsType<T>(await Receive(subscriber));
        // The DeviceStandIn copies each request's SequenceId into its confirm; this checks it
        // survives the round trip.
        Assert.Equal(request.Sequence, packet.Sequence);
        return packet;
    }

    /// <summary>
    /// A 20 MHz band with exponents 0x66 as in the example, so the centre is in MHz: at 100 it
    /// spans 90 to 110 MHz, inside the 30 MHz to 3 GHz supported band. The 10 ms interval keeps
    /// sweeps short.
    /// </summary>
    private static SetConfigBand Band(byte id, SpectrumDataType type, float centreMHz, ushort resolution) => new()
    {
        BandId = id, DataType = type, Exponents = 0x66, FrequencySignificand = centreMHz, BandwidthSignificand = 20,
        Resolution = resolution, SweepInterval = 10,
    };

    private Task<SetConfigConfirm> SetConfig(ushort maxTransfer, params SetConfigBand[] bands) =>
        Ask<SetConfigConfirm>(new SetConfigRequest { SequenceId = 3, BandCount = (byte)bands.Length, MaxTransfer = maxTransfer, Bands = bands },
            PacketType.SetConfigConfirm);

    [Fact]
    public async Task DiscoverGivesTheProtocolVersion()
    {
        var confirm = await Ask<DiscoverConfirm>(new DiscoverRequest { Major = 1 }, PacketType.DiscoverConfirm);

        Assert.Equal((1, 0), (confirm.Major, confirm.Minor));
    }

    [Fact]
    public async Task StatusReportsLimitsBandsCountersAndVendorFields()
    {
        var status = await Ask<StatusConfirm>(new StatusRequest { SequenceId = 1 }, PacketType.StatusConfirm);

        Assert.Equal(status.SupportedBands!.Length, status.SupportedBandCount);
        Assert.Equal(status.VendorFields!.Length, status.VendorFieldCount);
        Assert.Equal(30, status.SupportedBands[0].MinFrequency.AsMHz(), 3);
        Assert.Equal(3000, status.SupportedBands[0].MaxFrequency.AsMHz(), 3);
        Assert.True(status.MinBandwidth.AsHz() < status.MaxBandwidth.AsHz());
        Assert.Equal(0, status.SweepsSinceReset);
        // UptimeSinceReset is computed first and Uptime read from the clock after it, and resetAt
        // starts at 0, so Uptime is never smaller.
        Assert.True(status.Uptime >= status.UptimeSinceReset);
    }

    [Fact]
    public async Task SetConfigIsReadBackWithCalibrationAndAnOutOfRangeBandIsRefused()
    {
        // Band 1 spans 90 to 110 MHz and band 2 490 to 510 MHz, both inside the first supported
        // band, so the whole request is accepted.
        Assert.True((await SetConfig(128, Band(1, SpectrumDataType.Int16, 100, 101), Band(2, SpectrumDataType.Float32, 500, 51))).Success);
        // 2.99 to 3.01 GHz runs past the supported band's 3 GHz.
        var refused = await SetConfig(64, Band(9, SpectrumDataType.Int8, 3000, 11));
        // A refused request leaves the earlier config in place, as the read-back below shows with
        // 2 bands and MaxTransfer 128.
        Assert.Equal(1, refused.Status);

        var config = await Ask<GetConfigConfirm>(new GetConfigRequest { SequenceId = 4 }, PacketType.GetConfigConfirm);
        Assert.Equal((2, 128), (config.BandCount, config.MaxTransfer));
        var bands = config.Bands!;
        Assert.Equal([1, 2], bands.Select(b => b.BandId));
        Assert.Equal(500, bands[1].CenterFrequency.AsMHz(), 3);
        Assert.Equal((SpectrumDataType.Float32, 51), (bands[1].DataType, bands[1].Resolution));
        Assert.All(bands, b => Assert.Equal((0.5f, -100f, -95f), (b.BandScalar, b.BandOffset, b.BandNoiseFloor)));
    }

    [Fact]
    public async Task APresetIsListedAndSetAndAnUnknownOneRefused()
    {
        var presets = await Ask<ListPresetsConfirm>(new ListPresetsRequest { SequenceId = 5 }, PacketType.ListPresetsConfirm);
        Assert.Equal(presets.Configs!.Length, presets.ConfigCount);
        var preset = presets.Configs[1];

        Assert.True((await Ask<SetPresetConfirm>(new SetPresetRequest { SequenceId = 6, PresetId = preset.PresetId }, PacketType.SetPresetConfirm)).Success);
        // Id 99 is not listed, so the reply is Status 1 and the bands from the previous preset
        // stay.
        Assert.Equal(1, (await Ask<SetPresetConfirm>(new SetPresetRequest { SequenceId = 7, PresetId = 99 }, PacketType.SetPresetConfirm)).Status);

        var config = await Ask<GetConfigConfirm>(new GetConfigRequest { SequenceId = 8 }, PacketType.GetConfigConfirm);
        Assert.Equal(preset.Bands!.Select(b => (b.BandId, b.Resolution, b.FrequencySignificand)),
            config.Bands!.Select(b => (b.BandId, b.Resolution, b.FrequencySignificand)));
    }

    [Theory]
    [InlineData(SpectrumDataType.Int16)]
    [InlineData(SpectrumDataType.Float32)]
    public async Task ASweepOfTwoIsStitchedAndScaledToTheNoiseFloorWithAPeakAtTheCentre(SpectrumDataType type)
    {
        // MaxTransfer 40 over 51 samples: Int16 at 2 bytes gives 20 per parcel, so parcels of 20,
        // 20 and 11; Float32 at 4 bytes gives 10, so six parcels, the last with one sample.
        await SetConfig(40, Band(1, type, 100, 51));
        var config = await Ask<GetConfigConfirm>(new GetConfigRequest { SequenceId = 9 }, PacketType.GetConfigConfirm);
        var parcels = module.Subscribe(PacketType.SpectrumParcel);

        Assert.True((await Ask<StartSweepConfirm>(new StartSweepRequest { SequenceId = 10, SweepCount = 2 }, PacketType.StartSweepConfirm)).Success);
        // Parcels come a few ms apart, so the checks wait until both sweeps are in.
        var stitcher = new SweepStitcher();
        var sweeps = new List<StitchedSweep>();
        while (sweeps.Count < 2)
        {
            stitcher.Stitch(await Receive(parcels));
            while (!stitcher.IsEmpty) sweeps.Add(stitcher.Dequeue());
        }

        foreach (var sweep in sweeps)
        {
            config.Bands![0].Scale(sweep.Amplitudes);
            // Each parcel carries the StartSweepRequest's sequence id, 10, which the stitched
            // sweep keeps.
            Assert.Equal((1, 10, 51), (sweep.BandId, sweep.SequenceId, sweep.Amplitudes.Length));
            // Sample 25 is 51 / 2, the peak. The device encodes (-40 + 100) / 0.5 = 120 there and
            // (-95 + 100) / 0.5 = 10 elsewhere, which Scale with scalar 0.5 and offset -100 maps
            // back.
            Assert.Equal(-40, sweep.Amplitudes[25]);
            Assert.All(sweep.Amplitudes.Where((_, i) => i != 25), a => Assert.Equal(-95, a));
        }

        Assert.True((await Ask<StopSweepConfirm>(new StopSweepRequest { SequenceId = 11 }, PacketType.StopSweepConfirm)).Success);
        var status = await Ask<StatusConfirm>(new StatusRequest { SequenceId = 12 }, PacketType.StatusConfirm);
        // Each pass counts once its last band is out, so two passes read 2.
        Assert.Equal(2, status.SweepsSinceReset);
    }

    [Fact]
    public async Task ControlCommandsAreConfirmedAndTerminateEndsTheSession()
    {
        Assert.True((await Ask<BuiltInTestConfirm>(new BuiltInTestRequest { SequenceId = 20 }, PacketType.BuiltInTestConfirm)).Success);
        Assert.True((await Ask<SleepConfirm>(new SleepRequest { SequenceId = 21, Duration = 1000 }, PacketType.SleepConfirm)).Success);
        Assert.True((await Ask<WakeConfirm>(new WakeRequest { SequenceId = 22 }, PacketType.WakeConfirm)).Success);
        Assert.True((await Ask<UpdateConfirm>(new UpdateRequest { SequenceId = 23, PackageSize = 4096 }, PacketType.UpdateConfirm)).Success);
        // PackageSize 0 makes the DeviceStandIn answer Status 1.
        Assert.False((await Ask<UpdateConfirm>(new UpdateRequest { SequenceId = 24 }, PacketType.UpdateConfirm)).Success);
        Assert.True((await Ask<PongConfirm>(new PingRequest { SequenceId = 25 }, PacketType.PongConfirm)).Success);

        // A band is set first so the reset has something to clear; BandCount 0 below shows it did.
        await SetConfig(0, Band(1, SpectrumDataType.Int8, 100, 11));
        Assert.True((await Ask<ResetConfirm>(new ResetRequest { SequenceId = 26 }, PacketType.ResetConfirm)).Success);
        var config = await Ask<GetConfigConfirm>(new GetConfigRequest { SequenceId = 27 }, PacketType.GetConfigConfirm);
        Assert.Equal(0, config.BandCount);

        // Reboot closes the connection; the device then takes the next one.
        Assert.True((await Ask<RebootConfirm>(new RebootRequest { SequenceId = 28 }, PacketType.RebootConfirm)).Success);
        // The DeviceStandIn serves one connection after another, so the new connection is taken
        // once the old one's session has returned.
        module.Dispose();
        module = Connect();

        var all = module.SubscribeAll();
        Assert.True((await Ask<TerminateConfirm>(new TerminateRequest { SequenceId = 29 }, PacketType.TerminateConfirm)).Success);
        Assert.IsType<TerminateConfirm>(await Receive(all));
        // After terminate the DeviceStandIn closes the connection, and the next receive ends with
        // ChannelClosedException rather than the timeout.
        await Assert.ThrowsAsync<ChannelClosedException>(() => Receive(all));
    }

    [Fact]
    public async Task ErrorRepliesReachSubscribers()
    {
        // A confirm sent to the device falls to Handle's default arm, which answers RequestError
        // with no sequence id, so Subscribe and Receive are used rather than Ask and its sequence
        // check.
        var errors = module.Subscribe(PacketType.RequestError);
        module.Send(new PongConfirm { SequenceId = 30 });
        Assert.IsType<RequestError>(await Receive(errors));

        var nothingConfigured = await Ask<DeviceError>(new StartSweepRequest { SequenceId = 31, SweepCount = 1 }, PacketType.DeviceError);
        Assert.NotEqual(0, nothingConfigured.ErrorCode);

        // Handle checks for no bands before sleep, so a band is configured first for the asleep
        // error to show, with a code different from the first.
        await SetConfig(0, Band(1, SpectrumDataType.Int8, 100, 11));
        await Ask<SleepConfirm>(new SleepRequest { SequenceId = 32 }, PacketType.SleepConfirm);
        var asleep = await Ask<DeviceError>(new StartSweepRequest { SequenceId = 33, SweepCount = 1 }, PacketType.DeviceError);
        Assert.NotEqual(nothingConfigured.ErrorCode, asleep.ErrorCode);
    }
}
