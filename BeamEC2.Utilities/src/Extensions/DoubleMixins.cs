/*
 * Numeric helpers for doubles: range checks, linear interpolation, rounding to display precision,
 * and formatting as plain text, LaTeX or HTML powers of ten. The display methods share the static
 * NumberFormat, which fixes "." as the decimal separator and a space as the group separator, so
 * their output does not depend on the current culture.
 */
using System;
using System.Globalization;
using MathNet.Numerics;

namespace BeamEC2.Utilities.Extensions
{
    public static class DoubleMixins
    {
        public static double NegativeZeroToZero(this double x)
        {
            // Bit patterns are compared because -0.0 == 0.0 is true, so only an exact negative
            // zero is replaced.
            return BitConverter.DoubleToInt64Bits(x) == BitConverter.DoubleToInt64Bits(-0.0) ? 0.0 : x;
        }


        /// <summary>
        /// Interpolates the output value for a given input value - linear approximation.
        /// </summary>
        /// <param name="x">Input value.</param>
        /// <param name="x1">First point x coordinate.</param>
        /// <param name="x2">Second point x coordinate.</param>
        /// <param name="y1">First point y coordinate.</param>
        /// <param name="y2">Second point y coordinate.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static double LinInterp(double x, double x1, double x2, double y1, double y2)
        {
            switch (x)
            {
                // Any x outside [x1, x2] throws, which means every x throws when x1 > x2.
                case var a when a < x1:
                case var b when b > x2:
                    throw new ArgumentOutOfRangeException(nameof(x));
                default:
                    // When x1 equals x2 the division would be by zero, so y2 is returned instead.
                    // Example: x=2, x1=0, x2=4, y1=10, y2=20 gives 10 + 2/4·10 = 15.
                    return x2 != x1 ? y1 + (x - x1) / (x2 - x1) * (y2 - y1) : y2;
            }
        }
        /// <summary>
        ///     Returns false if value is NaN, PositiveInfinity or NegativeInfinity, otherwise true.
        /// </summary>
        public static bool IsNumeric(this double value) => !(double.IsNaN(value) || double.IsInfinity(value));
        public static bool IsWithin(this double x, double x1, double x2)
            => x >= x1 && x <= x2;
        public static string GetFormatString(this int mandatoryDecimals, int optionalDecimals = 1)
        {
            var mandatory = new string('0', mandatoryDecimals);
            var optional = new string('#', optionalDecimals);
            // Example: mandatory 2 and optional 1 give "#,##0.00#", so 12345.678 prints as "12
            // 345.678" with NumberFormat.
            return "#,##0." + mandatory + optional;
        }
        public static string RoundToDisplayString(this double d, int mandatoryDecimals = 0, int optionalDecimals = 1)
        {
            return d.ToString(GetFormatString(mandatoryDecimals, optionalDecimals), NumberFormat);
        }
        public static string RoundToDisplayStringLatex(this double d, int mandatoryDecimals = 0, int optionalDecimals = 1)
        {
            return d
                .RoundToDisplayString(mandatoryDecimals, optionalDecimals)
                .Replace(" ", @"\,");
        }

        /// <summary>
        /// Public and mutable, so changing it alters every formatting method that passes it.
        /// </summary>
        public static NumberFormatInfo NumberFormat = new()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = " ",
        };
        
        public static string ToHtmlEngineeringNotation(this double @this)
        {
            // Example: 12345 formats as "1.23e+004". The exponent part "+004" parses to 4, giving
            // "1.23 · 10<sup>4</sup>".
            var arr = @this.ToString("e2", NumberFormat).Split('e');
            return arr[0] + " · 10<sup>" + int.Parse(arr[1], NumberStyles.Integer, NumberFormat) + "</sup>";
        }
        public static string ToLatexEngineeringNotation(this double @this)
        {
            var arr = @this.ToString("e2", NumberFormat).Split('e');
            return arr[0] + @" \cdot 10^{ " + int.Parse(arr[1], NumberStyles.Integer, NumberFormat) + " }";
        }
        
        public static double RoundBeforeDisplay(this double d)
        {
            if (!d.IsNumeric())
                return d;
            
            var val = d.Round(4);
            
            
            // NaN and infinities have already been returned unchanged. After the first rounding,
            // magnitudes above 1000 round to whole numbers and smaller ones keep three significant
            // digits.
            val = Math.Abs(val) switch 
            {
                > 1000 => Math.Round(val),
                _ => val.RoundToSignificantDigits(3)
                
            };

            return val;
        }
        
        private static double RoundToSignificantDigits(this double d, int digits)
        {
            if (d == 0)
                return 0;

            // Scale is the power of ten just above the magnitude. Example: 0.012345 has
            // floor(log10) = -2, so scale = 0.1, 0.12345 rounds to 0.123, and the result is about
            // 0.0123. Zero is handled above because Log10(0) is negative infinity.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale * Math.Round(d / scale, digits);
        }
        
        public static double RoundToNearestMultiple(this double d, double multiplier)
        {
            // Example: 7.3 with multiplier 0.5 gives Round(14.6) · 0.5 = 7.5. Math.Round sends
            // midpoints to the even integer, so 0.25 with multiplier 0.5 gives 0.
            return Math.Round(d / multiplier) * multiplier;
        }

        public static double RoundUpToNearestMultiple(this double d, double multiplier)
        {
            return Math.Ceiling(d / multiplier) * multiplier;
        }

        public static double RoundDownToNearestMultiple(this double d, double multiplier)
        {
            return Math.Floor(d / multiplier) * multiplier;
        }

        public static double Abs(this double d) => Math.Abs(d);
        public static double Sqr(this double d) => Math.Pow(d, 2);
        public static double Cub(this double d) => Math.Pow(d, 3);
        public static double Qrtc(this double d) => Math.Pow(d, 4);
        public static double Qntc(this double d) => Math.Pow(d, 5);

        public static double Clamp(this double d, double min, double max) => Math.Clamp(d, min, max);
    }
}
