using System;
using static System.FormattableString;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

// The wording of the lap checks, and the text they share.
public static class LapCopy
{
    public const string OnlyLappedBars = "Only lapped bars, which may touch";

    /// <summary>
    /// A blank line between paragraphs of wording.
    /// </summary>
    public const string ParagraphBreak = "\n\n";

    /// <summary>
    /// Invariant keeps a decimal point in any culture. The text between dollar signs is LaTeX math.
    /// With a clear gap of 62.4 mm and a limit of 50 mm, the text reports 12.4 mm added to the lap
    /// length.
    /// </summary>
    public static string GapOverLimit(LapGapOverLimit gap) =>
        Invariant($"The lapped bars at ({gap.X1:F0}, {gap.Y1:F0}) and ({gap.X2:F0}, {gap.Y2:F0}) mm are {gap.Clear_mm:F1} mm apart: ")
        + Invariant($"EC2 8.7.2(3) adds the {gap.LapLengthIncrease_mm:F1} mm over min($4\\phi$, 50 mm) to $l_0$.");

    // The share of lapped bars in one face over the EC2 8.7.2(4) limit, and the layers they sit in.
    public static string LayeredShareOverLimit(LayeredLapShareOverLimit over) =>
        Invariant($"{PercentOverLimit(over.LappedShare, over.Limit):0}\u00A0% of the {FaceName(over.Face)} bars are lapped, in {over.Layers} layers; ")
        + Invariant($"EC2 8.7.2(4) allows {over.Limit * 100:0}\u00A0%.");

    // Rounded to a whole per cent, and up where the rounding would otherwise hide the excess:
    // the figure shown must exceed the limit shown beside it.
    private static double PercentOverLimit(double share, double limit)
    {
        // With a share of 0.504 and a limit of 0.5, rounding gives 50, which equals the rounded
        // limit. Ceiling then shows 51. A share of 0.506 rounds to 51 directly.
        var shown = Math.Round(share * 100, MidpointRounding.AwayFromZero);
        return shown > Math.Round(limit * 100, MidpointRounding.AwayFromZero)
            ? shown
            : Math.Ceiling(share * 100);
    }

    /// <summary>
    /// There is no default arm, so any other face value throws a SwitchExpressionException.
    /// </summary>
    private static string FaceName(LappedFace face) => face switch
    {
        LappedFace.BottomFace => "bottom",
        LappedFace.TopFace => "top"
    };

    // The transverse steel asked for at a lap group (EC2 8.7.4.1(3)).
    public static string TransverseSteel(TransverseSteelAtLaps steel)
    {
        // The share is rounded to a whole per cent.
        var lapped = Invariant($"{steel.LappedShare * 100:0} % of the bars are lapped at $\\phi$ = {steel.LappedDiameter_mm:0} mm");
        // The doubled braces in the interpolated string print as the single braces LaTeX needs in
        // A_{st}.
        var required = Invariant($"$\\Sigma A_{{st}}$ ≥ {steel.OneLappedBarArea_mm2:0} mm² over the outer thirds of $l_0$");
        return (steel.FormedByLinksOrUBars is { } adjacent
                ? Invariant($"{lapped}, adjacent laps {adjacent.Distance_mm:0} mm apart, within $10\\phi$: EC2 8.7.4.1(3) asks for links or U-bars with {required}.")
                : lapped + ": EC2 8.7.4.1(3) asks for transverse steel with " + required + ".")
            + " $\\Sigma A_{st}$ is checked along the lap length, not at this section.";
    }
}

// The arguments of the wordings, each passed as one record.

/// <summary>A lap whose bars sit farther apart than EC2 8.7.2(3) allows: each lapped bar's
/// centre, the clear gap between the two, and the limit it exceeds, all in millimetres.</summary>
public sealed record LapGapOverLimit(
    double X1, double Y1, double X2, double Y2, double Clear_mm, double Limit_mm)
{
    /// <summary>
    /// The gap's excess over the limit, which is the amount added to the lap length. A clear gap of
    /// 70 mm against 50 mm gives 20 mm.
    /// </summary>
    public double LapLengthIncrease_mm => Clear_mm - Limit_mm;
}

/// <summary>The adjacent-lap reading of <see cref="TransverseSteelAtLaps"/>: the distance between
/// two adjacent laps and the 10ϕ limit it lies within.</summary>
public sealed record AdjacentLapsWithinTenDiameters(double Distance_mm, double Limit_mm);

/// <summary>Transverse steel at a lap group (EC2 8.7.4.1(3)): the share of the bars lapped, the
/// diameter of the lapped bars and the area of one lapped bar. FormedByLinksOrUBars is set where
/// adjacent laps lie within 10ϕ of each other; the steel must then be formed by links or
/// U-bars.</summary>
public sealed record TransverseSteelAtLaps(
    double LappedShare, double LappedDiameter_mm, double OneLappedBarArea_mm2,
    AdjacentLapsWithinTenDiameters? FormedByLinksOrUBars);
