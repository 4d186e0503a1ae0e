namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The prose <c>ChordAdequacy</c>'s proof appendix prints. Pure function of its argument:
/// the caller knows the peak condition, this class does not rerun the extrema.
/// </summary>
public static class ChordAdequacyCopy
{
    /// <summary>
    /// True gives the full chord-sum text; false gives the peak-moment text, where ΔF_td stays off
    /// the tension chord yet torsion steel is still checked.
    /// </summary>
    public static string Explanation(bool evaluated) => evaluated
        ? "The full $M_{Ed}/z + \\Delta F_{td}$ and torsion's longitudinal steel "
          + "(EC2 6.3.2(3)) are checked against the chord steel."
        : "This section is defined as being at the peak moment: $M_{Ed,max}/z$ caps the "
          + "tension chord's force, so $\\Delta F_{td}$ is not added there and the bending check "
          + "covers that chord. The truss still takes $\\Delta F_{td}$ off the compression chord, "
          + "and torsion's longitudinal steel (EC2 6.3.2(3)) is still checked.";
}
