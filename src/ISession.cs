/*
 * Disposable transport that sends and receives whole packets, in async or blocking form.
 */
using System;
using System.Threading.Tasks;

namespace Spectre;

public interface ISession : IDisposable
{
    Task WritePacketAsync(IPacket pkt);
    void WritePacket(IPacket pkt);

    Task<IPacket> ReadPacketAsync();
    IPacket ReadPacket();
}
