/*
 * Helpers for comparing and rounding UnitsNet quantities, mainly Length. Range checks and interval
 * overlap use plain strict or non-strict comparisons. The AboutEqual overloads share one
 * relative-tolerance rule, and the AboutEqualOr methods build on it so that values a rounding
 * error apart still count as equal.
 */
using System;

using UnitsNet;

namespace BeamEC2.Utilities.Extensions;
public static class LengthMixin {
    public static bool Overlaps((Length, Length) first, (Length, Length) second) {
        // Ends are strict, so intervals that only touch do not overlap: (0 m, 2 m) and (2 m, 4 m)
        // give false.
        return first.Item1 < second.Item2 && first.Item2 > second.Item1;
    }

    public static bool IsWithinInclusive(this Length @this, Length lowerBound, Length upperBound) {
        return @this >= lowerBound && @this <= upperBound;
    }

    public static bool IsWithinExclusive(this Length @this, Length lowerBound, Length upperBound) {
        return @this > lowerBound && @this < upperBound;
    }

    public static bool IsNumeric(this Length @this) => @this.As(Length.BaseUnit).IsNumeric();

    public static bool AboutEqualOrGreater(this Length @this, Length y) => @this > y || @this.AboutEqual(y);
    public static bool AboutEqualOrSmaller(this Length @this, Length y) => @this < y || @this.AboutEqual(y);

    /// <summary>
    /// Floor rounds toward minus infinity: 7.5 m with 2 m gives floor(3.75) = 3, so 6 m, and -1 m
    /// with 2 m gives -2 m.
    /// </summary>
    public static Length RoundDownToNearestMultiple(this Length @this, Length multiplier) => Math.Floor(@this / multiplier) * multiplier;

    public static bool AboutEqual(this Length @this, Length y) {
        // The tolerance is 1e-12 of the larger magnitude, e.g. 1000 m against 1000.0000000005 m
        // differ by 5e-10 m, within 1e-9 m, so equal; when both are zero the tolerance is zero and
        // only exact equality passes.
        var tolerance = UnitMath.Max(@this.Abs(), y.Abs()) * 1e-12d;
        return (@this - y).Abs() <= tolerance;
    }

    public static bool AboutEqual(this Force @this, Force y) {
        var tolerance = UnitMath.Max(@this.Abs(), y.Abs()) * 1e-12d;
        return (@this - y).Abs() <= tolerance;
    }

    public static bool AboutEqual(this Torque @this, Torque y) {
        var tolerance = UnitMath.Max(@this.Abs(), y.Abs()) * 1e-12d;
        return (@this - y).Abs() <= tolerance;
    }

    public static bool AboutEqual(this Mass @this, Mass y) {
        var tolerance = UnitMath.Max(@this.Abs(), y.Abs()) * 1e-12d;
        return (@this - y).Abs() <= tolerance;
    }

    public static bool AboutEqual(this RotationalStiffness @this, RotationalStiffness y) {
        var tolerance = UnitMath.Max(@this.Abs(), y.Abs()) * 1e-12d;
        return (@this - y).Abs() <= tolerance;
    }

    public static bool AboutEqual(this Pressure @this, Pressure y) {
        var tolerance = UnitMath.Max(@this.Abs(), y.Abs()) * 1e-12d;
        return (@this - y).Abs() <= tolerance;
    }
}
