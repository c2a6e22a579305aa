/*
 * Checks, for each PacketType value, that GetKind and the four Is helpers agree with the suffix of
 * the enum name. It also checks that each request value is odd and has a defined confirm one above
 * it.
 */
using System;

namespace Spectre.Tests;

public class PacketKindTests
{
    [Fact]
    public void EachTypeHasTheKindItsNameAndValueGive()
    {
        foreach (var type in Enum.GetValues<PacketType>())
        {
            var name = type.ToString();
            // Any name without a Request, Confirm or Error suffix is expected to be a parcel.
            var expected = name.EndsWith("Request") ? PacketKind.Request
                : name.EndsWith("Confirm") ? PacketKind.Confirm
                : name.EndsWith("Error") ? PacketKind.Error
                : PacketKind.Parcel;
            Assert.Equal(expected, type.GetKind());
            Assert.Equal([expected == PacketKind.Request, expected == PacketKind.Confirm, expected == PacketKind.Parcel, expected == PacketKind.Error],
                [type.IsRequest(), type.IsConfirm(), type.IsParcel(), type.IsError()]);

            // Requests are odd and their confirms are the request plus one.
            if (expected == PacketKind.Request)
            {
                Assert.Equal(1, (byte)type % 2);
                Assert.True(((PacketType)((byte)type + 1)).IsConfirm());
                Assert.True(Enum.IsDefined((PacketType)((byte)type + 1)));
            }
        }
        // Pins SpectrumParcel explicitly, since the loop derives its expectation from the same
        // naming rule.
        Assert.Equal(PacketKind.Parcel, PacketType.SpectrumParcel.GetKind());
    }
}
