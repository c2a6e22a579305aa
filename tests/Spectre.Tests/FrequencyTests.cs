/*
 * Checks that Frequency values convert between Hz, kHz, MHz and GHz, that arithmetic keeps a
 * significand paired with a decimal exponent, and that packet types build frequencies by splitting
 * one packed exponent byte into two nibbles. Every double comparison allows for floating-point
 * rounding.
 */
namespace Spectre.Tests;

public class FrequencyTests
{
    [Fact]
    public void UnitsConvertBothWays()
    {
        // The third argument asks xUnit to compare to 9 decimal places, so rounding in the unit
        // conversion does not fail the test.
        Assert.Equal(2400, Frequency.FromGHz(2.4).AsMHz(), 9);
        Assert.Equal(2.4, Frequency.FromMHz(2400).AsGHz(), 9);
        Assert.Equal(1500, Frequency.FromMHz(1.5).AsKHz(), 9);
        Assert.Equal(1.5, Frequency.FromKHz(1500).AsMHz(), 9);
        Assert.Equal(2500, Frequency.FromKHz(2.5).AsHz(), 9);
        Assert.Equal(2.5, Frequency.FromHz(2500).AsKHz(), 9);
    }

    [Fact]
    public void ArithmeticKeepsOrAddsExponents()
    {
        // 1e9 plus 500e6 is expected as 1.5 at exponent 9, so the sum is expressed at the GHz
        // exponent rather than being normalised to Hz.
        var sum = Frequency.FromGHz(1).Add(Frequency.FromMHz(500));
        Assert.Equal((1.5, 9), (sum.Significand, sum.Exponent));

        var difference = Frequency.FromMHz(100).Subtract(Frequency.FromKHz(500));
        Assert.Equal((99.5, 6), (difference.Significand, difference.Exponent));

        // Multiplying adds the exponents: 2e6 times 3e3 gives significand 2 times 3 = 6 and
        // exponent 6 + 3 = 9.
        var product = Frequency.FromMHz(2).Multiply(Frequency.FromKHz(3));
        Assert.Equal((6.0, 9), (product.Significand, product.Exponent));

        // Scaling by a plain factor changes only the significand, 20 times 0.5 = 10, and the MHz
        // exponent 6 stays.
        var scaled = Frequency.FromMHz(20).Scale(0.5);
        Assert.Equal((10.0, 6), (scaled.Significand, scaled.Exponent));
    }

    [Fact]
    public void PacketFrequenciesTakeTheLowNibbleForMinOrCentreAndTheHighForMaxOrBandwidth()
    {
        // 0x52 gives low nibble 2 for the minimum (10e2) and high nibble 5 for the maximum
        // (100e5); 0x63 gives 3 and 6 for resolution.
        var status = new StatusConfirm
        {
            MinBandwidthSignificand = 10, MaxBandwidthSignificand = 100, BandwidthExponents = 0x52,
            MinResolutionSignificand = 1, MaxResolutionSignificand = 2, ResolutionExponents = 0x63,
        };
        Assert.Equal((10.0, 2), (status.MinBandwidth.Significand, status.MinBandwidth.Exponent));
        Assert.Equal((100.0, 5), (status.MaxBandwidth.Significand, status.MaxBandwidth.Exponent));
        Assert.Equal((1.0, 3), (status.MinResolution.Significand, status.MinResolution.Exponent));
        Assert.Equal((2.0, 6), (status.MaxResolution.Significand, status.MaxResolution.Exponent));

        // 0x96 gives 30e6 = 30 MHz for the minimum and 3e9 = 3000 MHz for the maximum.
        var supported = new SupportedBand { MinFrequencySignificand = 30, MaxFrequencySignificand = 3, FrequencyExponents = 0x96 };
        Assert.Equal(30, supported.MinFrequency.AsMHz(), 9);
        Assert.Equal(3000, supported.MaxFrequency.AsMHz(), 9);

        // 0x69 puts the centre frequency at exponent 9 (2.5e9 = 2500 MHz) and the bandwidth at
        // exponent 6 (20e6 = 20 MHz).
        var band = new SetConfigBand { FrequencySignificand = 2.5f, BandwidthSignificand = 20, Exponents = 0x69 };
        Assert.Equal((9, 6), (band.CenterFrequencyExponent, band.BandwidthExponent));
        Assert.Equal(2500, band.CenterFrequency.AsMHz(), 9);
        Assert.Equal(20, band.Bandwidth.AsMHz(), 9);
    }
}
