/*
 * Offers range, overlap and min/max helpers for XKey values, which compare both with each other
 * and with Length.
 */
using UnitsNet;

namespace BeamEC2.Utilities.Extensions;
public static class XKeyMixins {
    public static bool Overlaps((XKey, XKey) first, (XKey, XKey) second) {
        // Strict ends: keys that only touch do not overlap.
        return first.Item1 < second.Item2 && first.Item2 > second.Item1;
    }

    public static bool IsWithin(this XKey @this, XKey lowerBound, XKey upperBound) {
        return @this >= lowerBound && @this <= upperBound;
    }

    public static bool IsWithin(this XKey @this, Length lowerBound, Length upperBound) {
        return @this >= lowerBound && @this <= upperBound;
    }

    /// <summary>
    /// On a tie in X, b is returned.
    /// </summary>
    public static XKey Min(XKey a, XKey b) => a.X < b.X ? a : b;

    /// <summary>
    /// On a tie in X, b is returned.
    /// </summary>
    public static XKey Max(XKey a, XKey b) => a.X > b.X ? a : b;
}
