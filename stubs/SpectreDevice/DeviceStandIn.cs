using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Spectre;

/// <summary>
/// A stand-in for the spectrum-analyzer device, not the device: it keeps the little state the
/// protocol reports and answers each request through the library's own StreamSession, one
/// connection after another, on 127.0.0.1.
/// </summary>
public class DeviceStandIn : IDisposable
{
    // The calibration of GetConfigBand.Scale's example, and the levels a sweep shows in dBm.
    private const float Scalar = 0.5f, Offset = -100, NoiseFloor = -95, Peak = -40;

    // Long enough between parcels for a subscriber's one-slot channel to keep up.
    private const int ParcelGap = 10;

    private static readonly SupportedBand[] supportedBands =
    [
        // 30 MHz to 3 GHz, and 5.15 to 5.85 GHz: the low nibble is the minimum's exponent.
        new() { MinFrequencySignificand = 30, MaxFrequencySignificand = 3, FrequencyExponents = 0x96 },
        new() { MinFrequencySignificand = 5.15f, MaxFrequencySignificand = 5.85f, FrequencyExponents = 0x99 },
    ];

    private static readonly PresetConfig[] presets =
    [
        // 100 MHz wide 20 MHz, and 2.44 GHz wide 80 MHz: the low nibble is the centre's exponent.
        new() { PresetId = 1, BandCount = 1, Bands = [new() { BandId = 1, DataType = SpectrumDataType.Int16, Exponents = 0x66, FrequencySignificand = 100, BandwidthSignificand = 20, Resolution = 201, SweepInterval = 100 }] },
        new() { PresetId = 2, BandCount = 1, Bands = [new() { BandId = 1, DataType = SpectrumDataType.Float32, Exponents = 0x69, FrequencySignificand = 2.44f, BandwidthSignificand = 80, Resolution = 401, SweepInterval = 100 }] },
    ];

    private static readonly VendorField vendorField = new() { FieldId = 1, FieldSize = 8, FieldData = Encoding.ASCII.GetBytes("stand-in") };

    private readonly TcpListener listener;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private TcpClient? client;
    private CancellationTokenSource? sweeping;

    private SetConfigBand[] bands = [];
    private ushort maxTransfer;
    private long sweepsSinceReset;
    private long resetAt;
    private bool asleep;

    public IPEndPoint EndPoint => (IPEndPoint)listener.LocalEndpoint;

    public DeviceStandIn(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        // Its own thread, since each connection is read with blocking calls.
        Task.Factory.StartNew(Accept, TaskCreationOptions.LongRunning);
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                client = listener.AcceptTcpClient();
                // Parcels go out one by one, not held back to be sent together.
                client.NoDelay = true;
                Serve(client);
            }
        }
        catch (Exception e) when (e is SocketException or InvalidOperationException)
        {
            // The listener was stopped.
        }
    }

    private void Serve(TcpClient connection)
    {
        using var session = new StreamSession(connection.GetStream());
        try
        {
            while (true)
            {
                IPacket request;
                try
                {
                    request = session.ReadPacket();
                }
                catch (InvalidOperationException)
                {
                    // An unknown type has no known length, so the stream cannot be resynchronised.
                    Reply(session, new ProtocolError { ErrorCode = 1 });
                    return;
                }

                var reply = Handle(request);
                Reply(session, reply);

                // The confirm goes out first, so the host sees it before the first parcel.
                if (reply is StartSweepConfirm) StartSweep(session, (StartSweepRequest)request);
                if (request is RebootRequest or TerminateRequest) return;
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            // The host closed the connection.
        }
        finally
        {
            StopSweep();
        }
    }

    private IPacket Handle(IPacket request) => request switch
    {
        DiscoverRequest => new DiscoverConfirm { Major = 1, Minor = 0 },
        StatusRequest r => Status(r.SequenceId),
        SetConfigRequest r => new SetConfigConfirm { SequenceId = r.SequenceId, Status = SetConfig(r.Bands!, r.MaxTransfer) },
        GetConfigRequest r => GetConfig(r.SequenceId),
        ListPresetsRequest r => new ListPresetsConfirm { SequenceId = r.SequenceId, ConfigCount = (byte)presets.Length, Configs = presets },
        SetPresetRequest r => new SetPresetConfirm { SequenceId = r.SequenceId, Status = SetPreset(r.PresetId) },
        StartSweepRequest r when bands.Length == 0 => new DeviceError { SequenceId = r.SequenceId, ErrorGroup = 1, ErrorCode = 1 },
        StartSweepRequest r when asleep => new DeviceError { SequenceId = r.SequenceId, ErrorGroup = 1, ErrorCode = 2 },
        StartSweepRequest r => new StartSweepConfirm { SequenceId = r.SequenceId },
        StopSweepRequest r => new StopSweepConfirm { SequenceId = r.SequenceId, Status = StopSweep() },
        BuiltInTestRequest r => new BuiltInTestConfirm { SequenceId = r.SequenceId },
        SleepRequest r => new SleepConfirm { SequenceId = r.SequenceId, Status = SetAsleep(true) },
        WakeRequest r => new WakeConfirm { SequenceId = r.SequenceId, Status = SetAsleep(false) },
        ResetRequest r => new ResetConfirm { SequenceId = r.SequenceId, Status = Reset() },
        RebootRequest r => new RebootConfirm { SequenceId = r.SequenceId },
        UpdateRequest r => new UpdateConfirm { SequenceId = r.SequenceId, Status = (byte)(r.PackageSize > 0 ? 0 : 1) },
        PingRequest r => new PongConfirm { SequenceId = r.SequenceId },
        TerminateRequest r => new TerminateConfirm { SequenceId = r.SequenceId },
        // Confirms, parcels and errors are not for the device to answer.
        _ => new RequestError(),
    };

    private StatusConfirm Status(ushort sequenceId) => new()
    {
        SequenceId = sequenceId,
        AllowNonPreset = 1,
        // Bandwidth 10 kHz to 100 MHz, resolution 1 kHz to 1 MHz.
        MinBandwidthSignificand = 10,
        MaxBandwidthSignificand = 100,
        BandwidthExponents = 0x63,
        MinResolutionSignificand = 1,
        MaxResolutionSignificand = 1,
        ResolutionExponents = 0x63,
        SupportedBandCount = (byte)supportedBands.Length,
        SupportedBands = supportedBands,
        SweepsSinceReset = Interlocked.Read(ref sweepsSinceReset),
        UptimeSinceReset = clock.ElapsedMilliseconds - resetAt,
        Uptime = clock.ElapsedMilliseconds,
        VendorFieldCount = 1,
        VendorFields = [vendorField],
    };

    private byte SetConfig(SetConfigBand[] requested, ushort transfer)
    {
        if (!requested.All(Fits)) return 1;

        bands = requested;
        maxTransfer = transfer;
        return 0;
    }

    /// <summary>
    /// A band fits when its resolution is above zero and centre ± half its bandwidth lies inside
    /// one supported band.
    /// </summary>
    private static bool Fits(SetConfigBand band)
    {
        var half = band.Bandwidth.Scale(0.5);
        var low = band.CenterFrequency.Subtract(half).AsHz();
        var high = band.CenterFrequency.Add(half).AsHz();
        return band.Resolution > 0 &&
               supportedBands.Any(s => low >= s.MinFrequency.AsHz() && high <= s.MaxFrequency.AsHz());
    }

    private GetConfigConfirm GetConfig(ushort sequenceId)
    {
        var current = bands;
        return new GetConfigConfirm
        {
            SequenceId = sequenceId,
            BandCount = (byte)current.Length,
            MaxTransfer = maxTransfer,
            Bands = current.Select(b => new GetConfigBand
            {
                BandId = b.BandId,
                DataType = b.DataType,
                Exponents = b.Exponents,
                FrequencySignificand = b.FrequencySignificand,
                BandwidthSignificand = b.BandwidthSignificand,
                Resolution = b.Resolution,
                SweepInterval = b.SweepInterval,
                BandScalar = Scalar,
                BandOffset = Offset,
                BandNoiseFloor = NoiseFloor,
            }).ToArray(),
        };
    }

    private byte SetPreset(byte presetId)
    {
        var preset = presets.FirstOrDefault(p => p.PresetId == presetId);
        if (preset == null) return 1;

        bands = preset.Bands!;
        return 0;
    }

    private byte SetAsleep(bool value)
    {
        asleep = value;
        return 0;
    }

    private byte Reset()
    {
        StopSweep();
        bands = [];
        maxTransfer = 0;
        Interlocked.Exchange(ref sweepsSinceReset, 0);
        resetAt = clock.ElapsedMilliseconds;
        return 0;
    }

    private void StartSweep(StreamSession session, StartSweepRequest request)
    {
        StopSweep();
        var stop = sweeping = new CancellationTokenSource();
        var current = bands;
        var transfer = maxTransfer;
        Task.Run(() => Sweep(session, request, current, transfer, stop.Token));
    }

    private byte StopSweep()
    {
        sweeping?.Cancel();
        return 0;
    }

    /// <summary>
    /// A sweep is one pass over every configured band, each cut into parcels headed the way
    /// SweepStitcher reads them.
    /// </summary>
    private async Task Sweep(StreamSession session, StartSweepRequest request, SetConfigBand[] current,
        ushort transfer, CancellationToken token)
    {
        try
        {
            // The samples of a band are the same on every pass.
            var data = current.Select(Samples).ToArray();
            for (int n = 0; n < request.SweepCount; n++)
            {
                for (int b = 0; b < current.Length; b++)
                {
                    var band = current[b];
                    var size = band.DataType.GetSize();
                    // ParcelCount is one byte, so a parcel outgrows MaxTransfer rather than make
                    // a 256th.
                    var perParcel = Math.Max(Math.Max(1, transfer / size), (band.Resolution + 254) / 255);
                    var count = (band.Resolution + perParcel - 1) / perParcel;
                    for (int index = 0; index < band.Resolution; index += perParcel)
                    {
                        var samples = Math.Min(perParcel, band.Resolution - index);
                        await Task.Delay(ParcelGap, token);
                        Reply(session, new SpectrumParcel
                        {
                            SequenceId = request.SequenceId,
                            Header = new SpectrumParcelHeader
                            {
                                BandId = band.BandId,
                                Timestamp = (uint)clock.ElapsedMilliseconds,
                                DataType = band.DataType,
                                ParcelCount = (byte)count,
                                ParcelIndex = (ushort)index,
                                SweepTotal = band.Resolution,
                            },
                            DataCount = (ushort)samples,
                            Data = data[b][(index * size)..((index + samples) * size)],
                        });
                    }
                    // The sweep is finished once its last band is out, before that band's interval.
                    if (b == current.Length - 1) Interlocked.Increment(ref sweepsSinceReset);
                    await Task.Delay((int)band.SweepInterval, token);
                }
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException or ObjectDisposedException)
        {
            // Stopped, or the connection ended.
        }
    }

    /// <summary>
    /// The noise floor everywhere and one peak at the centre sample, in raw units that the band's
    /// calibration scales back to dBm, encoded big-endian as DataTypeExtensions decodes them.
    /// </summary>
    private static byte[] Samples(SetConfigBand band)
    {
        var size = band.DataType.GetSize();
        var data = new byte[band.Resolution * size];
        for (int i = 0; i < band.Resolution; i++)
        {
            var raw = ((i == band.Resolution / 2 ? Peak : NoiseFloor) - Offset) / Scalar;
            var sample = data.AsSpan(i * size, size);
            switch (band.DataType)
            {
                case SpectrumDataType.Int8: sample[0] = (byte)raw; break;
                case SpectrumDataType.Int16: BinaryPrimitives.WriteInt16BigEndian(sample, (short)raw); break;
                case SpectrumDataType.Int32: BinaryPrimitives.WriteInt32BigEndian(sample, (int)raw); break;
                case SpectrumDataType.Int64: BinaryPrimitives.WriteInt64BigEndian(sample, (long)raw); break;
                case SpectrumDataType.Float64: BinaryPrimitives.WriteDoubleBigEndian(sample, raw); break;
                default: BinaryPrimitives.WriteSingleBigEndian(sample, raw); break;
            }
        }
        return data;
    }

    /// <summary>
    /// Sweeps are written from a background task while requests are still answered.
    /// </summary>
    private static void Reply(StreamSession session, IPacket packet)
    {
        lock (session)
        {
            session.WritePacket(packet);
        }
    }

    public void Dispose()
    {
        listener.Stop();
        client?.Dispose();
        StopSweep();
    }
}
