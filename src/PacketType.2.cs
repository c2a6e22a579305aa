/*
 * Defines the one-byte codes that name each message kind. Requests and confirms come in pairs
 * where the confirm code is the request code plus one, as with StatusRequest 0x05 and
 * StatusConfirm 0x06.
 */
namespace Spectre
{
    public enum PacketType : byte
    {
        DiscoverRequest = 0x01,
        DiscoverConfirm = 0x02,

        /// <summary>
        /// The low two bits sort the codes: 01 on every request, 10 on every confirm, 00 on the
        /// three errors, and 11 on SpectrumParcel.
        /// </summary>
        SpectrumParcel = 0x03,
        RequestError = 0x00,
        ProtocolError = 0x04,
        DeviceError = 0x08,

        StatusRequest = 0x05,
        StatusConfirm = 0x06,

        SetConfigRequest = 0x09,
        SetConfigConfirm = 0x0A,

        GetConfigRequest = 0x0D,
        GetConfigConfirm = 0x0E,

        ListPresetsRequest = 0x35,
        ListPresetsConfirm = 0x36,

        UpdateRequest = 0x39,
        UpdateConfirm = 0x3A,

        SetPresetRequest = 0x3D,
        SetPresetConfirm = 0x3E,

        BuiltInTestRequest = 0x11,
        BuiltInTestConfirm = 0x12,

        SleepRequest = 0x15,
        SleepConfirm = 0x16,

        WakeRequest = 0x19,
        WakeConfirm = 0x1A,

        StartSweepRequest = 0x1D,
        StartSweepConfirm = 0x1E,

        StopSweepRequest = 0x21,
        StopSweepConfirm = 0x22,

        ResetRequest = 0x25,
        ResetConfirm = 0x26,

        RebootRequest = 0x29,
        RebootConfirm = 0x2A,

        PingRequest = 0x2D,
        PongConfirm = 0x2E,

        TerminateRequest = 0x31,
        TerminateConfirm = 0x32
    }
}
