using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
///   The report's prose for a decompression check: where the critical stress is read and
///   the verdict.
/// </summary>
public static class DecompressionCopy
{
    /// <summary>
    ///   The work line of a requirement: EC2 7.3.1 at a bonded tendon or duct, Norwegian
    ///   NA.7.1N at a depth from a tendon or duct.
    /// </summary>
    /// <param name="at">
    ///   The most tensile point of the uncracked concrete, with the layout's axes.
    /// </param>
    public static string CriticalStressRead(DecompressionFibre at, DecompressionRequirement requirement)
        => requirement switch
        {
            DecompressionRequirement.Ec2Table71N => ReadAt(at, requirement.Depth),
            DecompressionRequirement.NorwegianTableNA71N norwegian => DeltaCDev(norwegian.Depth) + " from the outline of a tendon or duct, " + norwegian.Citation + ".",
        };

    /// <summary>
    ///   The separate reading location for the Norwegian annex's requirement; null for EC2's.
    /// </summary>
    /// <param name="at">
    ///   The most tensile point the engine reads, for its formatting.
    /// </param>
    public static string? CriticalStressReadAt(DecompressionFibre at, DecompressionRequirement requirement)
        => requirement switch
        {
            DecompressionRequirement.Ec2Table71N => null,
            DecompressionRequirement.NorwegianTableNA71N => "Most tensile uncracked stress at $P_k$, read numerically at " + Fibre(at) + ".",
        };

    /// <summary>
    ///   The verdict of the decompression check for one requirement.
    /// </summary>
    /// <param name="criticalConcreteStress">
    ///   The critical concrete stress across the fibres the requirement reads; compression reads below zero.
    /// </param>
    /// <param name="checkedUnder">
    ///   What the check ran under, named in the Norwegian annex's verdict.
    /// </param>
    public static string Verdict(
        DecompressionRequirement requirement,
        string checkedUnder,
        string governingCaseName,
        Pressure criticalConcreteStress,
        bool isPassing)
    {
        // The pattern always binds, so the wording follows isPassing alone, never the sign of
        // criticalConcreteStress.
        var interaction = "in compression (decompressed)" is var compressed && isPassing
            ? compressed
            : "in tension (decompression lost)";
        // F2 rounds to hundredths, e.g. -1.234 MPa reads "-1.23 MPa". Per the stated formula, σc =
        // 0 gives η = 1 and σc = fctm gives η = 2.
        var computed = $"Governing case " +
                       $"'{governingCaseName}': σc,crit = {criticalConcreteStress.Megapascals:F2} MPa ({interaction}). " +
                       $"η = max(0, 1 + σc,crit/fctm) (η ≤ 1 means decompressed; η = 2 at the cracking threshold σc = fctm).";

        // There is no discard arm, so a requirement matching neither case throws
        // SwitchExpressionException at run time.
        return requirement switch
        {
            DecompressionRequirement.Ec2Table71N => $"EC2 7.3.1 decompression: the concrete within {requirement.Depth.Millimeters:F0} mm of every " +
                           $"bonded tendon or duct must stay in compression. {computed}",
            DecompressionRequirement.NorwegianTableNA71N { Citation: var citation } => $"{citation} decompression: the concrete within Δc,dev = " +
                                                              $"{requirement.Depth.Millimeters:F0} mm " +
                                                              $"of every bonded tendon or duct must stay in compression under {checkedUnder}. {computed}",
        };
    }

    /// <summary>
    /// Non-breaking spaces keep symbol, value and unit on one line in the rendered report. The
    /// depth is rounded to whole millimetres.
    /// </summary>
    private static string DeltaCDev(Length depth)
        => $"$\\Delta c_{{dev}}$\u00a0=\u00a0{depth.Millimeters:F0}\u00a0mm";

    private static string ReadAt(DecompressionFibre at, Length depth)
        => $"Most tensile uncracked stress at $P_k$, read numerically at " +
           $"{Fibre(at)}, {depth.Millimeters:F0} mm from the outline of a bonded tendon or duct.";

    /// <summary>
    /// Horizontal coordinate first, then vertical, each labelled with the layout's own axis name.
    /// </summary>
    private static string Fibre(DecompressionFibre at)
        => Coordinate(at.Axes.Horizontal, at.X) + ", " + Coordinate(at.Axes.Vertical, at.Y);

    /// <summary>
    /// The axis name is wrapped in $ so it renders as math. For example, axis "y" at 125.4 mm reads
    /// "$y$ = 125 mm".
    /// </summary>
    private static string Coordinate(string axis, Length value)
        => $"${axis}$\u00a0=\u00a0{value.Millimeters:F0}\u00a0mm";
}
