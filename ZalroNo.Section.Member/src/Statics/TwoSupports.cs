namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// Where a beam lands, one span, two supports, positions measured along the beam.
/// </summary>
public sealed record TwoSupports
{
    public TwoSupports(double left_m, double right_m)
    {
        // Rejects NaN, infinities and zero or negative spans, so Span_m is always positive and
        // finite and dividing by it is defined.
        if (!double.IsFinite(left_m) || !double.IsFinite(right_m) || right_m <= left_m)
        {
            throw new ArgumentException(
                $"Two supports need the right one beyond the left one; got {left_m} m and {right_m} m.");
        }
        Left_m = left_m;
        Right_m = right_m;
    }

    public double Left_m { get; }
    public double Right_m { get; }

    public double Span_m => Right_m - Left_m;

    /// <summary>The distance to whichever support sits nearer to <paramref name="x_m"/>.</summary>
    public double DistanceToNearer_m(double x_m) => Math.Min(
        Math.Abs(x_m - Left_m),
        Math.Abs(x_m - Right_m)
    );

    /// <summary>
    /// What a two-support beam's two reactions and its loads' resultants add to, left of a cut.
    /// With <paramref name="includeAtCut"/> what sits exactly at the cut counts as left of it.
    /// </summary>
    internal double ForceLeftOfCut(
        double left_kN, double right_kN, IReadOnlyList<BeamLoad> loads, double x_m,
        bool includeAtCut
    )
    {
        // Counting what sits at the cut as left of it gives the value just right of a support or
        // point load. Excluding it gives the value just left.
        bool LeftOfCut(double at_m) => includeAtCut ? at_m <= x_m : at_m < x_m;

        double fromReactions_kN = 0;
        if (LeftOfCut(Left_m))
        {
            fromReactions_kN += left_kN;
        }
        if (LeftOfCut(Right_m))
        {
            fromReactions_kN += right_kN;
        }

        double fromLoads_kN = 0;
        for (int i = 0; i < loads.Count; i++)
        {
            fromLoads_kN += loads[i].ForceLeftOf_kN(x_m, includeAtCut);
        }

        // Net upward force left of the cut is positive; a lone left reaction gives positive shear.
        return fromReactions_kN - fromLoads_kN;
    }
}
