/*
 * Frames packets on a binary stream as one type byte followed by the packet's own body. ReadPacket
 * maps the type byte to a fresh packet object and lets that object parse its body. WritePacket
 * emits the byte and then the body, mirroring that order.
 */
using System;
using System.IO;

namespace Spectre;

public static class PacketReadWrite
{
    /// <summary>
    /// At end of stream, BinaryReader throws EndOfStreamException rather than returning a value.
    /// </summary>
    public static IPacket ReadPacket(BinaryReader reader)
    {
        // Every packet needs to read the type first to know what packet to expect in the stream.
        var type = (PacketType)reader.ReadByte();

        // Each listed type gets an empty instance whose Read fills it in; an unlisted byte throws
        // InvalidOperationException, and by then the type byte has already been consumed from the
        // stream.
        IPacket packet = type switch
        {
            PacketType.DiscoverRequest => new DiscoverRequest(),
            PacketType.DiscoverConfirm => new DiscoverConfirm(),
            PacketType.StatusRequest => new StatusRequest(),
            PacketType.StatusConfirm => new StatusConfirm(),
            PacketType.SetConfigRequest => new SetConfigRequest(),
            PacketType.SetConfigConfirm => new SetConfigConfirm(),
            PacketType.GetConfigRequest => new GetConfigRequest(),
            PacketType.GetConfigConfirm => new GetConfigConfirm(),
            PacketType.BuiltInTestRequest => new BuiltInTestRequest(),
            PacketType.BuiltInTestConfirm => new BuiltInTestConfirm(),
            PacketType.SleepRequest => new SleepRequest(),
            PacketType.SleepConfirm => new SleepConfirm(),
            PacketType.WakeRequest => new WakeRequest(),
            PacketType.WakeConfirm => new WakeConfirm(),
            PacketType.StartSweepRequest => new StartSweepRequest(),
            PacketType.StartSweepConfirm => new StartSweepConfirm(),
            PacketType.StopSweepRequest => new StopSweepRequest(),
            PacketType.StopSweepConfirm => new StopSweepConfirm(),
            PacketType.SpectrumParcel => new SpectrumParcel(),
            PacketType.RequestError => new RequestError(),
            PacketType.ProtocolError => new ProtocolError(),
            PacketType.DeviceError => new DeviceError(),
            PacketType.ListPresetsRequest => new ListPresetsRequest(),
            PacketType.ListPresetsConfirm => new ListPresetsConfirm(),
            PacketType.SetPresetRequest => new SetPresetRequest(),
            PacketType.SetPresetConfirm => new SetPresetConfirm(),
            PacketType.UpdateRequest => new UpdateRequest(),
            PacketType.UpdateConfirm => new UpdateConfirm(),
            PacketType.ResetRequest => new ResetRequest(),
            PacketType.ResetConfirm => new ResetConfirm(),
            PacketType.RebootRequest => new RebootRequest(),
            PacketType.RebootConfirm => new RebootConfirm(),
            PacketType.PingRequest => new PingRequest(),
            PacketType.PongConfirm => new PongConfirm(),
            PacketType.TerminateRequest => new TerminateRequest(),
            PacketType.TerminateConfirm => new TerminateConfirm(),
            _ => throw new InvalidOperationException($"Unknown packet type: {type}")
        };

        // Only the packet's Read decides how long the body is: RequestError reads nothing and
        // DeviceError reads four bytes. A Read that does not match its Write leaves the stream
        // misaligned for the next packet.
        packet.Read(reader);

        return packet;
    }

    public static void WritePacket(BinaryWriter writer, IPacket packet)
    {
        // Example: a DeviceError is written as its type byte followed by its four body bytes, five
        // bytes in all.
        writer.Write((byte)packet.PacketType);
        packet.Write(writer);
    }
}
