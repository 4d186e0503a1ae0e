using System.Globalization;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Narration for the pre-tensioned bond block: how much of each strand's prestress the bond has
/// carried by each bonded length, and whether the anchorage is what caps it.
/// </summary>
public static class PrestressBondCopy
{
    /// <summary>
    /// A space a line break does not fall at.
    /// </summary>
    const char   NoBreak = '\u00A0';

    /// <summary>
    /// These labels are shown as they stand. Backslashes are doubled so that the LaTeX receives a
    /// single one, as in $l_{\mathrm{pt2}}$.
    /// </summary>
    public const string AnchorageNotChecked = "Anchorage not checked: the section is uncracked";
    public const string PeakTensionAtLpt2 = "Prestress at $l_{\\mathrm{pt2}}$.";
    public const string SectionUncracked = "Section uncracked";
    public const string HowCloseToCracking = "How close the section is to cracking";
    public const string TendonStressAfterAllLosses = "Tendon stress after all losses";
    public const string CrackingProximityGoverns =
        "Governed by how close the section is to cracking: once cracked, the anchorage caps the strands.";
    public const string CrackedAtTheCrackingMoment = "Strands at their anchorage cap, at the cracking moment";
    public const string MomentAtCracking = "shifted design moment at cracking";
    public const string MomentAtCrackingFormed =
        "The combination's moments and shear scaled, $N_{\\mathrm{Ed}}$ held, until $\\sigma_{ct}$ reaches $f_{ctk,0.05}$, then moved by the tensile force shift.";
    public const string CappedResistance = "resistance, strands at anchorage cap";
    public const string CrackingIsTheLimit =
        "Cracking is the limit: once cracked, the end fails with the strands at their anchorage cap, so how close the section is to cracking counts.";
    public const string CrackingIsNotALimit =
        "Cracking is not a limit: once cracked, the end still holds with the strands at their anchorage cap.";
    public const string LargerOfUncrackedAndCapped =
        "η is the larger of the uncracked section and the strands at their anchorage cap against the shifted moment; closeness to cracking stands beside it.";
    public const string OnTheUncrackedSection = "Uncracked section, prestress at $l_{\\mathrm{pt2}}$, moment not shifted";
    public const string OnTheCappedStrands = "Strands at their anchorage cap, against the shifted moment";
    public const string UncrackedOnCappedStrands = "Section uncracked; also read with the strands at their anchorage cap";
    public const string SectionCracked = "Section cracked";
    public const string ShiftWithVerticalLinks = "Vertical links: $\\cot\\alpha = 0$.";
    public const string ShiftWithoutShearReinforcement = "No shear reinforcement.";
    public const string NoTensionSideReinforcement = "No bar or strand on the side $M_x$ puts in tension.";
    public const string OnceCrackedOutline = "Once cracked";

    /// <summary>The bonded share read at the lower transmission length; null where fully bonded.</summary>
    public static string? AtLowerBound(Expr share, BondedLengths l_x) => Line(share, l_x, "$l_{\\mathrm{pt1}}$");

    /// <summary>The bonded share read at the upper transmission length; null where fully bonded.</summary>
    public static string? AtUpperBound(Expr share, BondedLengths l_x) => Line(share, l_x, "$l_{\\mathrm{pt2}}$");

    /// <summary>The bonded share read at the less favourable of the two transmission lengths;
    /// <paramref name="lowerGoverned"/> says which one that is.</summary>
    public static string? AtLessFavourable(Expr share, BondedLengths l_x, bool lowerGoverned) =>
        Line(share, l_x, (lowerGoverned ? "$l_{\\mathrm{pt1}}$" : "$l_{\\mathrm{pt2}}$") + ", less favourable");

    /// <summary>
    /// The characteristic prestress value drawn, marked as the less favourable one.
    /// </summary>
    public static string AtCharacteristic(CharacteristicPrestressReading read) =>
        DrawnAt(read) + ", less favourable";

    /// <summary>
    /// The characteristic prestress value drawn: <c>P_{k,inf}</c> or <c>P_{k,sup}</c> as its factor on the mean force.
    /// </summary>
    public static string DrawnAt(CharacteristicPrestressReading read) =>
        string.Create(CultureInfo.InvariantCulture,
            $"Prestress at $P_{{k,\\mathrm{{{(read.Lower ? "inf" : "sup")}}}}}${NoBreak}={NoBreak}{read.R:0.00}{NoBreak}·{NoBreak}${read.Mean.Force.ToLaTeX()}$");

    /// <summary>Two sentences into one line: the bond's sits before the case's. Null where either has none.</summary>
    public static string? Join(string? bond, string? characteristic) =>
        bond is null ? characteristic : characteristic is null ? bond : $"{bond}. {characteristic}";

    /// <summary>The anchorage sentence: the strands are capped by their anchorage at the bonded lengths.</summary>
    public static string AnchorageCapped(BondedLengths l_x) =>
        "Strands capped by their anchorage at " + Stated(l_x);

    /// <summary>
    /// The anchorage sentence with the shift of the design moment, <paramref name="a_l"/>.
    /// </summary>
    public static string AnchorageCapped(BondedLengths l_x, UnitsNet.Length a_l) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{AnchorageCapped(l_x)}, $M_{{\\mathrm{{Ed}}}}$ shifted by $a_l$ = {a_l.Millimeters:F0} mm");

    /// <summary>
    /// Join the anchorage sentence to the share line, or stand alone where there is none.
    /// </summary>
    public static string? WithAnchorage(string? shareLine, string anchorage) =>
        shareLine is null ? anchorage : $"{shareLine}. {anchorage}";

    /// <summary>
    /// Writes the bonded-share sentence for one bound, or null when the share shows as fully
    /// bonded.
    /// </summary>
    static string? Line(Expr share, BondedLengths l_x, string bound)
    {
        // The share is read as a fraction of the full prestress. For example, 0.734 yields
        // "Prestress 73 % bonded", with a narrow no-break space before the percent sign.
        var ζ1 = share.Evaluate();

        // Fully bonded, to the rounding shown, gets no line.
        return Math.Round(ζ1 * 100) >= 100
            ? null
            : string.Create(CultureInfo.InvariantCulture,
                $"Prestress {ζ1 * 100:F0}\u202F% bonded at {Stated(l_x)} ({bound}){BondStartsHere(l_x)}");
    }

    /// <summary>
    /// Where individual layers differ, which ones nothing is bonded to yet.
    /// Empty where the bonds are uniform.
    /// </summary>
    static string BondStartsHere(BondedLengths l_x)
    {
        // Uniform bonds never get a clause. Otherwise, only layers whose bonded length is zero or
        // less are named, numbered from 1. When no layer qualifies, the result is empty.
        if (l_x.AreUniform || l_x.PerLayer.Select((l, i) => (l, i)).Where(layer => layer.l <= UnitsNet.Length.Zero)
                .Select(layer => $"$l_{{x,{layer.i + 1}}}$").ToList() is not { Count: > 0 } zero)
            return "";

        // The names are joined with commas and a final "and". For example, layers 1, 3 and 4 read
        // "$l_{x,1}$, $l_{x,3}$ and $l_{x,4}$".
        var named = zero.Count == 1
            ? zero[0]
            : string.Join(", ", zero.Take(zero.Count - 1)) + " and " + zero[^1];

        // This starts with ". " because it is appended straight after the bound in parentheses in
        // Line.
        return $". The strands of {named} start their bond at this section";
    }

    /// <summary>
    /// When the bonds are uniform, only the first layer is quoted, so PerLayer must hold at least
    /// one entry. Otherwise, every layer is quoted in order.
    /// </summary>
    static string Stated(BondedLengths l_x) => l_x.AreUniform
        ? string.Create(CultureInfo.InvariantCulture, $"$l_x$ = {l_x.PerLayer[0].Millimeters:F0} mm")
        : string.Join(", ", l_x.PerLayer.Select((l, i) =>
            string.Create(CultureInfo.InvariantCulture, $"$l_{{x,{i + 1}}}$ = {l.Millimeters:F0} mm")));
}
