/*
 * Classifies a packet type by its lowest two bits, whose values 0 to 3 map to Error, Request,
 * Confirm and Parcel.
 */
using System;

namespace Spectre;

[Flags]
public enum PacketKind : byte
{
    Error,
    Request,
    Confirm,
    Parcel,
}

public static class PacketTypeExtensions
{
    public static PacketKind GetKind(this PacketType type)
    {
        // Example: a type byte of 6 masks to 6 & 0b11 = 2, which is Confirm.
        return (PacketKind)((byte)type & 0b11);
    }

    public static bool IsRequest(this PacketType type) => type.GetKind() == PacketKind.Request;
    public static bool IsConfirm(this PacketType type) => type.GetKind() == PacketKind.Confirm;
    public static bool IsParcel(this PacketType type) => type.GetKind() == PacketKind.Parcel;
    public static bool IsError(this PacketType type) => type.GetKind() == PacketKind.Error;
}
