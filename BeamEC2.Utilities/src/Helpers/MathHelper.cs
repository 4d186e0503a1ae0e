using System;
using System.Diagnostics;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Utilities.Helpers
{
    /// <summary>
    /// The debugger steps over these small unit-aware wrappers instead of into them. Min, Max and
    /// Clamp take quantities that may be in different units and leave the comparison to UnitsNet.
    /// Abs drops only the sign.
    /// </summary>
    [DebuggerStepThrough]
    public static class MathHelper
    {
        /// <summary>
        /// When the keys compare equal, a is returned. b is returned only when CompareTo reports
        /// exactly -1.
        /// </summary>
        public static XKey Max(XKey a, XKey b)
            => a.CompareTo(b) == -1 ? b : a;

        /// <summary>
        /// The area is converted to its base unit first. NaN and infinities stay non-numeric
        /// whatever unit they were given in.
        /// </summary>
        public static bool IsNumeric(this Area value) => value.As(Area.BaseUnit).IsNumeric();


        /// <summary>
        /// Returns the smaller of two values.
        /// </summary>
        /// <typeparam name="TQuantity"></typeparam>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        /// <returns>The smaller of the two quantities.</returns>
        public static TQuantity Min<TQuantity>(TQuantity a, TQuantity b)
            where TQuantity : IQuantity, IComparable, IComparable<TQuantity>
            => UnitMath.Min(a, b);

        /// <summary>
        /// Returns the greater of two values.
        /// </summary>
        /// <typeparam name="TQuantity"></typeparam>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        /// <returns>The greater of the two quantities.</returns>
        public static TQuantity Max<TQuantity>(TQuantity a, TQuantity b)
            where TQuantity : IQuantity, IComparable, IComparable<TQuantity>
            => UnitMath.Max(a, b);

        /// <summary>
        /// Returns the same value as is passed in if it lies between the min and max, or the appropriate bounding value.
        /// </summary>
        /// <typeparam name="TQuantity"></typeparam>
        /// <param name="val">The value to be clamped.</param>
        /// <param name="min">Lower bound for the value.</param>
        /// <param name="max">Upper bound for the value.</param>
        /// <returns>The value, unless it lies outside the min and max values, in which case the relevant value
        /// is returned instead.</returns>
        public static TQuantity Clamp<TQuantity>(TQuantity val, TQuantity min, TQuantity max)
            where TQuantity : IQuantity, IComparable, IComparable<TQuantity>
            => UnitMath.Clamp(val, min, max);

        /// <summary>
        /// Returns the absolute value of the quantity, i.e. ignoring the sign.
        /// </summary>
        /// <param name="val">The value for which to calculate the absolute value.</param>
        /// <returns>The absolute value of the quantity.</returns>
        public static TQuantity Abs<TQuantity>(TQuantity val)
            where TQuantity : IQuantity
            => val.Abs();
    }
}
