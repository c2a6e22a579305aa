/*
 * Read handle over one channel that Module fills and completes.
 */
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Spectre;

public class Subscriber
{
    public PacketType Topic { get; }
    internal readonly Channel<IPacket> channel;

    internal Subscriber(PacketType topic, Channel<IPacket> channel)
    {
        Topic = topic;
        this.channel = channel;
    }

    public Task<IPacket> ReceiveAsync(CancellationToken token = default)
    {
        // Once the channel is completed and drained, this read throws ChannelClosedException.
        return channel.Reader.ReadAsync(token).AsTask();
    }
}
