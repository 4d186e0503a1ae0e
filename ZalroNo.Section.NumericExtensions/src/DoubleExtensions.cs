using System.Diagnostics;
using System.Numerics;

namespace ZalroNo.Section.NumericExtensions;

/// <summary>
/// Provides extension methods for performing additional operations on double instances.
/// </summary>
/// <remarks>Use these extension methods to enhance or simplify common mathematical operations involving
/// double values.</remarks>
[DebuggerStepThrough]
public static class DoubleExtensions
{
    #region Sqrt
    /// <summary>
    /// Returns the square root of the specified non-negative number.
    /// </summary>
    /// <remarks>If the argument is NaN or negative, the method returns NaN. The result is rounded to the
    /// nearest representable double-precision floating-point number.</remarks>
    /// <param name="d">The value for which to compute the square root. Must be greater than or equal to zero.</param>
    /// <returns>The square root of d.</returns>
    public static double Sqrt(this double d) => Math.Sqrt(d);
    #endregion Sqrt
    #region Abs
    /// <summary>
    /// Returns the absolute value of the specified double-precision floating-point number.
    /// </summary>
    /// <param name="d">A double-precision floating-point number.</param>
    /// <returns>The absolute value of d.</returns>
    public static double Abs(this double d) => Math.Abs(d);
    #endregion Abs
    #region Clamp
    /// <summary>
    /// Constrains a value to be within a specified range.
    /// </summary>
    /// <param name="d">The value to be constrained.</param>
    /// <param name="min">The minimum of the range to constrain d to.</param>
    /// <param name="max">The maximum of the range to constrain d to.</param>
    /// <returns>
    /// d if it falls between min and max (inclusive);
    /// min if it is less than min;
    /// max if it is greater than max.
    /// </returns>
    public static double Clamp(this double d, double min, double max) => Math.Clamp(d, min, max);
    #endregion Clamp
    #region Pow
    /// <summary>
    /// Raises a specified double-precision floating-point number to the power specified by another double-precision floating-point number.
    /// </summary>
    /// <param name="d">A double-precision floating-point number to be raised to a power.</param>
    /// <param name="exponent">A double-precision floating-point number that specifies a power.</param>
    /// <returns>The number d raised to the power exponent.</returns>
    public static double Pow(this double d, double exponent) => Math.Pow(d, exponent);
    #endregion Pow
    #region Round
    /// <summary>
    /// Rounds a double-precision floating-point value to the specified number of fractional digits, rounding midpoint values to the nearest even number.
    /// </summary>
    /// <param name="d">A double-precision floating-point number to be rounded.</param>
    /// <param name="digits">The number of fractional digits in the return value.</param>
    /// <returns>The double-precision floating-point number nearest to d that has a number of fractional digits equal to digits.</returns>
    public static double Round(this double d, int digits) => Math.Round(d, digits);
    #endregion Round
    #region Sum Tuple Of (double, double, double)
    /// <summary>
    /// Each tuple component is summed on its own, left to right in sequence order, starting from
    /// (0, 0, 0). For example, [(1, 2, 3), (4, 5, 6)] gives (5, 7, 9), and an empty sequence
    /// returns (0, 0, 0). A NaN or infinity in one component affects only that component of the
    /// result. The sequence is enumerated once, and a null source throws from Aggregate. Double
    /// addition is not associative, so reordering the input can change the low bits of each sum.
    /// </summary>
    extension(IEnumerable<(double, double, double)> source)
    {
        /// <summary>
        /// Computes the sum of each corresponding element in all of the specified sequences of double-precision floating-point numbers.
        /// </summary>
        /// <param name="source">A sequence of 3-tuples of double-precision floating-point numbers to be summed.</param>
        /// <returns>A 3-tuple of double-precision floating-point numbers sum.</returns>
        public (double, double, double) Sum()
            => source.Aggregate(
                (0d, 0d, 0d),
                (current, item) => (current.Item1 + item.Item1, current.Item2 + item.Item2, current.Item3 + item.Item3));
    }
    #endregion Sum Tuple Of (double, double, double)
    #region IsCloseTo
    /// <summary>
    /// Determines whether the specified value is within a relative or absolute tolerance of the expected value.
    /// </summary>
    /// <param name="actual">The value to compare against the expected value.</param>
    /// <param name="expected">The reference value used to evaluate closeness.</param>
    /// <param name="relTol">The maximum allowable relative difference between actual and expected.</param>
    /// <param name="absTol">The maximum allowable absolute difference between actual and expected. This value should be nonnegative.</param>
    /// <returns>true if the difference between actual and expected is less than or equal to the maximum of the relative and absolute tolerances; otherwise, false.</returns>
    public static bool IsCloseTo(this double actual, double expected, double relTol = 1.0e-09, double absTol = 1.0e-09)
        => Math.Abs(actual - expected) <= Math.Max(relTol * Math.Max(Math.Abs(actual), Math.Abs(expected)), absTol);
    #endregion IsCloseTo
}
