// The library's example: runs each step of the protocol against a device (or the stand-in in
// stubs/) over TCP, through Module and StreamSession.
using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Channels;
using Spectre;

// Parses a host, port and optional band, connects over TCP and steps the device through discovery,
// status, presets, setting and reading back one band, a two-sweep run, stop and ping, printing
// each reply. Requests go through Ask, one reply each; parcels arrive on a standing subscription
// and SweepStitcher joins them into sweeps. A socket error, a five-second timeout or a closed
// channel exits with 1.
double centre = 100, bandwidth = 20;
ushort resolution = 101;
var invariant = CultureInfo.InvariantCulture;
// Takes 2 or 5 arguments; the && chain applies only when there are 5, so with 2 the defaults above
// stand. The invariant culture makes "100.5" parse the same under every locale.
if (args.Length is not (2 or 5) || !int.TryParse(args[1], out var port) || args.Length == 5 &&
    !(double.TryParse(args[2], invariant, out centre) && double.TryParse(args[3], invariant, out bandwidth) &&
      ushort.TryParse(args[4], out resolution) && centre > 0 && bandwidth > 0 && resolution > 0))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- HOST PORT [CENTRE_MHZ BANDWIDTH_MHZ RESOLUTION]");
    return 1;
}

using var tcp = new TcpClient();
ushort sequence = 0;

try
{
    await tcp.ConnectAsync(args[0], port);
    using var module = new Module(new StreamSession(tcp.GetStream()));

    var discover = (DiscoverConfirm)await Ask(module, new DiscoverRequest { Major = 1 }, PacketType.DiscoverConfirm);
    Console.WriteLine($"Protocol version {discover.Major}.{discover.Minor}");

    var status = (StatusConfirm)await Ask(module, new StatusRequest { SequenceId = ++sequence }, PacketType.StatusConfirm);
    foreach (var supported in status.SupportedBands!)
    {
        Console.WriteLine($"Supported band {supported.MinFrequency.AsMHz():0.###} to {supported.MaxFrequency.AsMHz():0.###} MHz");
    }
    Console.WriteLine($"Sweeps since reset: {status.SweepsSinceReset}");

    var presets = (ListPresetsConfirm)await Ask(module, new ListPresetsRequest { SequenceId = ++sequence }, PacketType.ListPresetsConfirm);
    Console.WriteLine($"Presets: {string.Join(", ", presets.Configs!.Select(p => $"{p.PresetId} ({p.BandCount} band(s))"))}");

    // Both exponents 6, so the significands are in MHz.
    var band = new SetConfigBand
    {
        BandId = 1, DataType = SpectrumDataType.Int16, Exponents = 0x66, FrequencySignificand = (float)centre,
        BandwidthSignificand = (float)bandwidth, Resolution = resolution, SweepInterval = 50,
    };
    // MaxTransfer counts bytes per parcel at the DeviceStandIn: 128 over 2-byte Int16 samples
    // gives 64, so the default 101 samples come as parcels of 64 and 37.
    var set = (IConfirmPacket)await Ask(module, new SetConfigRequest { SequenceId = ++sequence, BandCount = 1, MaxTransfer = 128, Bands = [band] }, PacketType.SetConfigConfirm);
    Console.WriteLine($"Set config: {(set.Success ? "accepted" : "refused")}");

    // Runs even after a refusal, so the bands printed and swept are whatever the device reports
    // holding.
    var config = (GetConfigConfirm)await Ask(module, new GetConfigRequest { SequenceId = ++sequence }, PacketType.GetConfigConfirm);
    foreach (var configured in config.Bands!)
    {
        Console.WriteLine($"Band {configured.BandId}: {configured.CenterFrequency.AsMHz()} MHz, {configured.Bandwidth.AsMHz()} MHz wide, " +
                          $"{configured.Resolution} samples, scalar {configured.BandScalar}, offset {configured.BandOffset}");
    }
    // The DeviceStandIn answers a sweep start with no bands by DeviceError, so Ask would wait five
    // seconds for a StartSweepConfirm that never comes.
    if (config.BandCount == 0)
    {
        Console.WriteLine("No band is configured, so there is nothing to sweep.");
        return 1;
    }

    // Subscribed before the start request so the first parcels are queued, and kept open until
    // both sweeps are read.
    var parcels = module.Subscribe(PacketType.SpectrumParcel);
    var start = (IConfirmPacket)await Ask(module, new StartSweepRequest { SequenceId = ++sequence, SweepCount = 2 }, PacketType.StartSweepConfirm);
    Console.WriteLine($"Start sweep: {(start.Success ? "started" : "refused")}");

    var stitcher = new SweepStitcher();
    // The count rises in the inner loop, since one parcel can complete a sweep; each parcel wait
    // has its own five-second limit.
    for (int sweeps = 0; sweeps < 2;)
    {
        stitcher.Stitch(await parcels.ReceiveAsync(new CancellationTokenSource(5000).Token));
        while (!stitcher.IsEmpty)
        {
            var sweep = stitcher.Dequeue();
            var amplitudes = sweep.Amplitudes;
            // Scale works on the array in place, which is why the same array is then searched for
            // the minimum and maximum.
            config.Bands.First(b => b.BandId == sweep.BandId).Scale(amplitudes);
            var max = amplitudes.Max();
            // IndexOf gives the first sample at the maximum; with the DeviceStandIn's single peak
            // at Resolution / 2, 101 samples put it at 50.
            Console.WriteLine($"Sweep {++sweeps}, band {sweep.BandId}: {amplitudes.Length} samples, min {amplitudes.Min()} dBm, " +
                              $"max {max} dBm, peak at {Array.IndexOf(amplitudes, max)}");
        }
    }
    module.Unsubscribe(parcels);

    var stop = (IConfirmPacket)await Ask(module, new StopSweepRequest { SequenceId = ++sequence }, PacketType.StopSweepConfirm);
    Console.WriteLine($"Stop sweep: {(stop.Success ? "stopped" : "refused")}");
    var pong = (IConfirmPacket)await Ask(module, new PingRequest { SequenceId = ++sequence }, PacketType.PongConfirm);
    Console.WriteLine($"Ping: {(pong.Success ? "pong" : "failed")}");
    return 0;
}
catch (Exception e) when (e is SocketException or OperationCanceledException or ChannelClosedException)
{
    Console.Error.WriteLine($"The device gave no expected reply: {e.Message}");
    return 1;
}

// Subscribing before sending means a quick reply cannot be missed.
static async Task<IPacket> Ask(Module module, IPacket request, PacketType reply)
{
    // The reply is taken by type alone, not by sequence id; a timeout surfaces as
    // OperationCanceledException, caught above.
    var subscriber = module.SubscribeOne(reply);
    module.Send(request);
    return await subscriber.ReceiveAsync(new CancellationTokenSource(5000).Token);
}
