/*
 * Tests Module's sending, its dispatch of incoming packets to per-type, one-time and all-type
 * subscribers, and what subscribers and the peer see when either side ends. Each test gets a fresh
 * pair of connected StreamSessions. The Module wraps the client end, and the test reads and writes
 * whole packets on the accepted end. xUnit constructs the class once per test, so no subscriptions
 * or sockets carry over, and Dispose closes both ends.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Spectre.Tests;

/// <summary>
/// A Module over a StreamSession on loopback TCP, with the test's own StreamSession as the peer.
/// </summary>
public class ModuleTests : IDisposable
{
    private readonly Module module;
    private readonly StreamSession peer;

    public ModuleTests()
    {
        // Port 0 lets the OS choose a free port, which LocalEndpoint then reports for the client
        // to connect to.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        // The synchronous Connect completes against the listen backlog, so AcceptTcpClient can
        // follow on the same thread without blocking forever.
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        peer = new StreamSession(listener.AcceptTcpClient().GetStream());
        // Stopping the listener only refuses new connections and leaves the accepted stream open.
        listener.Stop();
        module = new Module(new StreamSession(client.GetStream()));
    }

    public void Dispose()
    {
        module.Dispose();
        peer.Dispose();
    }

    /// <summary>
    /// The 5-second cancellation makes a lost packet fail the test instead of hanging it.
    /// </summary>
    private static Task<IPacket> Receive(Subscriber subscriber) =>
        subscriber.ReceiveAsync(new CancellationTokenSource(5000).Token);

    /// <summary>
    /// This can only show that nothing arrives within 100 ms. ThrowsAnyAsync also accepts derived
    /// exceptions such as TaskCanceledException.
    /// </summary>
    private static Task NothingArrives(Subscriber subscriber) =>
        Assert.ThrowsAnyAsync<OperationCanceledException>(() => subscriber.ReceiveAsync(new CancellationTokenSource(100).Token));

    [Fact]
    public async Task ASentRequestArrivesAndItsConfirmReachesOneSubscriberOnce()
    {
        // Subscribing before sending means the confirm cannot be dispatched before a subscriber
        // exists.
        var reply = module.SubscribeOne(PacketType.SetConfigConfirm);
        module.Send(new SetConfigRequest { SequenceId = 7, BandCount = 1, MaxTransfer = 64, Bands = [new() { BandId = 3, Resolution = 11 }] });

        var request = Assert.IsType<SetConfigRequest>(await peer.ReadPacketAsync());
        Assert.Equal((7, 64, 3, 11), (request.SequenceId, request.MaxTransfer, request.Bands![0].BandId, request.Bands[0].Resolution));

        // Status 1 is expected to read as not successful. The second confirm (sequence 8) must not
        // reach the one-time subscriber: after its single packet its channel is closed, so the
        // next receive throws ChannelClosedException.
        await peer.WritePacketAsync(new SetConfigConfirm { SequenceId = 7, Status = 1 });
        await peer.WritePacketAsync(new SetConfigConfirm { SequenceId = 8 });
        var confirm = Assert.IsType<SetConfigConfirm>(await Receive(reply));
        Assert.Equal((7, false), (confirm.SequenceId, confirm.Success));
        await Assert.ThrowsAsync<ChannelClosedException>(() => Receive(reply));
    }

    [Fact]
    public async Task SubscribersGetTheirTypeOrEveryTypeUntilUnsubscribed()
    {
        // A packet goes both to the subscriber for its own type and to the all-types subscriber,
        // and in arrival order.
        var pongs = module.Subscribe(PacketType.PongConfirm);
        var all = module.SubscribeAll();
        var errors = module.Subscribe(PacketType.RequestError);

        peer.WritePacket(new PongConfirm { SequenceId = 1 });
        Assert.Equal(1, (await Receive(pongs)).Sequence);
        Assert.Equal(1, (await Receive(all)).Sequence);
        peer.WritePacket(new RequestError());
        Assert.IsType<RequestError>(await Receive(errors));
        Assert.IsType<RequestError>(await Receive(all));
        peer.WritePacket(new PongConfirm { SequenceId = 2 });
        Assert.Equal(2, (await Receive(pongs)).Sequence);
        Assert.Equal(2, (await Receive(all)).Sequence);

        module.Unsubscribe(pongs);
        module.Unsubscribe(all);
        module.Unsubscribe(errors);
        // Once these one-time subscribers have their packets, the dispatches that skipped the others are over.
        var witness = module.SubscribeOne(PacketType.PongConfirm);
        var errorWitness = module.SubscribeOne(PacketType.RequestError);
        peer.WritePacket(new RequestError());
        peer.WritePacket(new PongConfirm { SequenceId = 3 });
        Assert.IsType<RequestError>(await Receive(errorWitness));
        Assert.Equal(3, (await Receive(witness)).Sequence);
        // Unsubscribed subscribers are not completed. Their receives time out with cancellation
        // rather than throwing ChannelClosedException.
        await NothingArrives(pongs);
        await NothingArrives(all);
        await NothingArrives(errors);
    }

    [Fact]
    public async Task WhenThePeerClosesEverySubscriberEnds()
    {
        Subscriber[] subscribers = [module.Subscribe(PacketType.SpectrumParcel), module.SubscribeOne(PacketType.PongConfirm), module.SubscribeAll()];

        // Closing the peer's socket ends the module's reading, and every kind of subscriber is
        // then closed, including the one-time one that never got a packet.
        peer.Dispose();

        foreach (var subscriber in subscribers)
        {
            await Assert.ThrowsAsync<ChannelClosedException>(() => Receive(subscriber));
        }
    }

    [Fact]
    public async Task AfterDisposeSendDoesNothingAndThePeerSeesTheEnd()
    {
        module.Dispose();
        // Send after Dispose is expected not to throw. The peer's next read then hits end of
        // stream.
        module.Send(new PingRequest());

        await Assert.ThrowsAsync<EndOfStreamException>(() => peer.ReadPacketAsync().WaitAsync(TimeSpan.FromSeconds(5)));
    }
}
