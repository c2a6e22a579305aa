/*
 * Represents a frequency as Significand × 10^Exponent hertz without normalizing, so FromMHz(2.4)
 * stays {2.4, 6}. The As* methods rescale by the exponent difference, while Add and Subtract
 * rescale the other operand into this value's exponent and keep that exponent in the result.
 */
using System;

namespace Spectre
{
    public struct Frequency
    {
        public static Frequency FromGHz(double ghz)
        {
            return new Frequency { Significand = ghz, Exponent = 9 };
        }

        public static Frequency FromMHz(double mhz)
        {
            return new Frequency { Significand = mhz, Exponent = 6 };
        }

        public static Frequency FromKHz(double khz)
        {
            return new Frequency { Significand = khz, Exponent = 3 };
        }

        public static Frequency FromHz(double hz)
        {
            return new Frequency { Significand = hz, Exponent = 0 };
        }

        /// <summary>
        /// A default Frequency is {0, 0}, which is 0 Hz.
        /// </summary>
        public double Significand { get; set; }

        public int Exponent { get; set; }

        public double AsGHz()
        {
            // Example: {2.4, 6} gives 2.4 × 10^(6 − 9) = 0.0024 GHz.
            return Significand * Math.Pow(10, Exponent - 9);
        }

        public double AsMHz()
        {
            return Significand * Math.Pow(10, Exponent - 6);
        }

        public double AsKHz()
        {
            return Significand * Math.Pow(10, Exponent - 3);
        }

        public double AsHz()
        {
            return Significand * Math.Pow(10, Exponent);
        }

        public Frequency Add(Frequency other)
        {
            // Example: FromGHz(1).Add(FromMHz(500)) gives a difference of 6 − 9 = −3, so 500
            // becomes 0.5 and the result is {1.5, 9}.
            var exponentDifference = -(Exponent - other.Exponent);
            var otherNormalized = other.Significand * Math.Pow(10, exponentDifference);

            return new Frequency
            {
                Significand = Significand + otherNormalized,
                Exponent = Exponent
            };
        }

        public Frequency Subtract(Frequency other)
        {
            var exponentDifference = -(Exponent - other.Exponent);
            var otherNormalized = other.Significand * Math.Pow(10, exponentDifference);

            return new Frequency
            {
                Significand = Significand - otherNormalized,
                Exponent = Exponent
            };
        }

        public Frequency Multiply(Frequency other)
        {
            // Significands multiply and exponents add, so {2, 3} times {4, 6} is {8, 9}.
            return new Frequency
            {
                Significand = Significand * other.Significand,
                Exponent = Exponent + other.Exponent
            };
        }

        public Frequency Scale(double scalar)
        {
            return new Frequency
            {
                Significand = Significand * scalar,
                Exponent = Exponent,
            };
        }

        public override string ToString()
        {
            // Prints the unnormalized form, so FromMHz(2.4) prints as 2.4 * 10^6.
            return $"{Significand} * 10^{Exponent}";
        }
    }
}
