using System;
using System.IO;
using System.Threading.Tasks;

namespace Spectre;

/// <summary>
/// A session over a stream the caller has opened (a socket's or a serial port's); it owns the
/// stream and disposes it. One reader and one writer at a time, as Module's two loops are.
/// </summary>
public class StreamSession : ISession
{
    private readonly Stream stream;
    private readonly BinaryReader reader;
    private readonly MemoryStream buffer = new();
    private readonly BinaryWriter writer;

    public StreamSession(Stream stream)
    {
        this.stream = stream;
        reader = new BinaryReader(stream);
        // The packet is built in memory so that its many small field writes leave in one piece,
        // and so that nothing is left half-written to flush when the stream is gone.
        writer = new BinaryWriter(buffer);
    }

    public void WritePacket(IPacket pkt)
    {
        buffer.SetLength(0);
        PacketReadWrite.WritePacket(writer, pkt);
        stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
        stream.Flush();
    }

    public Task WritePacketAsync(IPacket pkt) => Task.Run(() => WritePacket(pkt));

    /// <summary>
    /// Blocks until a whole packet has arrived; the end of the stream throws.
    /// </summary>
    public IPacket ReadPacket() => PacketReadWrite.ReadPacket(reader);

    public async Task<IPacket> ReadPacketAsync()
    {
        // A zero-byte read waits for data without taking any, so that no thread is held while the
        // line is idle; the rest of a packet follows its type byte closely.
        _ = await stream.ReadAsync(Memory<byte>.Empty);
        return ReadPacket();
    }

    /// <summary>
    /// Closing the stream is what ends a read blocked in ReadPacketAsync.
    /// </summary>
    public void Dispose()
    {
        reader.Dispose();
        writer.Dispose();
        stream.Dispose();
    }
}
