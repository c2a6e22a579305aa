namespace Spectre;

/// <summary>
/// Confirms with a status byte expose it as Success.
/// </summary>
public interface IConfirmPacket : IPacket
{
    /// <summary>
    /// True if all operations executed successfully
    /// </summary>
    bool Success { get; }
}
