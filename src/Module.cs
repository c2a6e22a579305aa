/*
 * Multiplexes one session between many callers. Send queues outgoing packets, which a background
 * loop writes. A second loop reads incoming packets and copies each into the channels of matching
 * subscribers. Both loops start in the constructor and share the syncLock-guarded subscriber lists
 * and the closed flag. When either loop ends, or Dispose is called, Close disposes the session and
 * completes the queue and the listed subscriber channels, so waiting receivers stop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Spectre;

public class Module : IDisposable
{
    private readonly object syncLock = new();

    private readonly Channel<IPacket> inputChannel;

    /// <summary>
    /// Persistent subscriptions per packet type, receiving each matching packet until removed.
    /// </summary>
    private readonly Dictionary<PacketType, List<Channel<IPacket>>> subscribers;
    /// <summary>
    /// Subscriptions that get the first matching packet and are then completed and dropped.
    /// </summary>
    private readonly Dictionary<PacketType, List<Channel<IPacket>>> oneTimeSubscribers;
    private readonly List<Channel<IPacket>> allSubscribers;

    /// <summary>
    /// Exceptions caught by the read and write loops are queued here instead of escaping the
    /// background tasks.
    /// </summary>
    private readonly Channel<Exception> errors;
    private readonly ISession session;
    private bool closed;

    public Module(ISession session)
    {
        this.session = session;
            
        // Initialize channels.
        inputChannel = Channel.CreateBounded<IPacket>(50);
        subscribers = new();
        oneTimeSubscribers = new();
        allSubscribers = new();
        errors = Channel.CreateUnbounded<Exception>();
        closed = false;

        // Make seperate read and write tasks.
        Task.Run(DoWrite);
        Task.Run(DoRead);
    }

    public void Send(IPacket packet)
    {
        if (closed) return;

        // With the default full mode, TryWrite returns false while 50 packets are waiting or after
        // the queue is completed, and in that case the packet is not sent.
        inputChannel.Writer.TryWrite(packet);
    }

    public Subscriber Subscribe(PacketType topic)
    {
        lock (syncLock)
        {
            // Capacity is one and dispatch does not wait, so while a packet is still unread, later
            // packets for this subscriber are dropped.
            var channel = Channel.CreateBounded<IPacket>(1);

            if (!subscribers.ContainsKey(topic))
            {
                subscribers[topic] = new List<Channel<IPacket>>();
            }

            subscribers[topic].Add(channel);
            // Subscribing after Close hands back an already completed channel, so ReceiveAsync
            // fails at once rather than waiting for a packet.
            if (closed) channel.Writer.Complete();

            return new Subscriber(topic, channel);
        }
    }

    public Subscriber SubscribeOne(PacketType topic)
    {
        lock (syncLock)
        {
            var channel = Channel.CreateBounded<IPacket>(1);

            if (!oneTimeSubscribers.ContainsKey(topic))
            {
                oneTimeSubscribers[topic] = new List<Channel<IPacket>>();
            }

            oneTimeSubscribers[topic].Add(channel);
            if (closed) channel.Writer.Complete();

            return new Subscriber(topic, channel);
        }
    }

    public Subscriber SubscribeAll()
    {
        lock (syncLock)
        {
            var channel = Channel.CreateBounded<IPacket>(1);
            allSubscribers.Add(channel);
            if (closed) channel.Writer.Complete();

            return new Subscriber(PacketType.RequestError, channel);
        }
    }

    public void Unsubscribe(Subscriber subscriber)
    {
        lock (syncLock)
        {
            // Zero marks an all-packet subscription, but a RequestError subscription has it too, so
            // the list must hold the channel; one-time subscriptions are not searched here.
            if ((byte)subscriber.Topic == 0 && allSubscribers.Contains(subscriber.channel))
            {
                allSubscribers.RemoveAll(ch => ReferenceEquals(ch, subscriber.channel));
            }
            else if (subscribers.TryGetValue(subscriber.Topic, out var list))
            {
                // This only removes the channel; it is not completed here.
                list.RemoveAll(ch => ReferenceEquals(ch, subscriber.channel));
            }
        }
    }

    private async Task DoWrite()
    {
        try
        {
            // See if anything is in the queue.
            while (await inputChannel.Reader.WaitToReadAsync())
            {
                var toWrite = await inputChannel.Reader.ReadAsync();

                try
                {
                    await session.WritePacketAsync(toWrite);
                } 
                catch (Exception e)
                {
                    // A failed write is recorded, and the loop moves on to the next queued packet.
                    await errors.Writer.WriteAsync(e);
                }
            }
        } 
        finally
        {
            // Reached once the queue is completed and drained; Close then returns early because
            // closed is already set.
            Close();
        }
    }

    private async Task DoRead()
    {
        try
        {
            // closed is checked only between reads, so the flag does not interrupt a read already
            // in progress.
            while (!closed)
            {
                var packet = await session.ReadPacketAsync();

                DispatchPacket(packet);
            }
        } 
        catch (Exception e)
        {
            // Any read or dispatch failure ends the loop; it is recorded here, and finally then
            // shuts the whole Module down.
            await errors.Writer.WriteAsync(e);
        } 
        finally
        {
            Close();
        }
    }
        
    private void DispatchPacket(IPacket packet)
    {
        // Try to dispatch this packet.
        lock (syncLock)
        {
            // First try one-time subscribers and remove them
            if (oneTimeSubscribers.TryGetValue(packet.PacketType, out var oneTime))
            {
                foreach (var sub in oneTime)
                {
                    sub.Writer.TryWrite(packet);
                    // Completing the channel after its one packet makes a second ReceiveAsync fail
                    // instead of waiting.
                    sub.Writer.Complete();
                }
                oneTimeSubscribers.Remove(packet.PacketType);
            }

            // Then persistent subscribers
            if (subscribers.TryGetValue(packet.PacketType, out var subs))
            {
                foreach (var sub in subs)
                {
                    sub.Writer.TryWrite(packet);
                }
            }

            // Finally all-subscribers
            foreach (var sub in allSubscribers)
            {
                sub.Writer.TryWrite(packet);
            }
        }
    }

    /// <summary>
    /// Idempotent by the closed flag, under syncLock because both loops and Dispose call it.
    /// </summary>
    private void Close()
    {
        lock (syncLock)
        {
            if (closed) return;

            closed = true;

            session.Dispose();
            // Completing the queue lets the write loop end.
            inputChannel.Writer.TryComplete();

            foreach (var subscriber in allSubscribers)
            {
                subscriber.Writer.Complete();
            }

            foreach (var subs in subscribers.Values)
            foreach (var subscriber in subs)
            {
                subscriber.Writer.Complete();
            }

            foreach (var subs in oneTimeSubscribers.Values)
            foreach (var subscriber in subs)
            {
                subscriber.Writer.Complete();
            }
        }
    }

    public void Dispose()
    {
        Close();
    }
}
