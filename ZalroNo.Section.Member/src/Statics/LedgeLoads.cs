namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// Downward forces, kN/m, handed to the beam's left and right ledges.
/// </summary>
public sealed record LedgeLoads(double Left_kNPerM, double Right_kNPerM)
{
    /// <summary>No load on either ledge.</summary>
    public static LedgeLoads None { get; } = new(0, 0);

    /// <summary>
    /// Adds other scaled by factor, side by side; this record is left unchanged. Factor 1 is a
    /// plain sum.
    /// </summary>
    internal LedgeLoads Plus(LedgeLoads other, double factor) =>
        new(Left_kNPerM + factor * other.Left_kNPerM, Right_kNPerM + factor * other.Right_kNPerM);
}
