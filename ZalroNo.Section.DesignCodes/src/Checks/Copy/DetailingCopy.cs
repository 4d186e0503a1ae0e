using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// The cut-line wording of the checks that read a member's detailing: the bar spacing, the
/// links, the cover and the wall reinforcement.
/// </summary>
public static class DetailingCopy
{
    /// <summary>The region-size condition attached to the stricter slab spacing limit.</summary>
    public const string SlabMaxSpacingRegionHint = "On: stricter limit min(2h, 250 mm). Off: min(3h, 400 mm).";

    public const string NeedsTwoBars = "Needs at least two bars";

    public const string NoBarPairToEvaluate = "No bar pair to evaluate";

    public const string NeedsTwoTendons = "Needs at least two tendons";

    public const string StrandsAcceptedAsPlaced = "Not checked: the strands are accepted as placed.";

    public const string StrandCoverAcceptedAsPlaced = "Strand cover not checked: the strands are accepted as placed.";

    public const string NoLinksToBend = "No links to bend";

    /// <summary>
    /// The leading and trailing spaces are part of the text, so it can be joined between a name and
    /// its reason without extra spacing.
    /// </summary>
    public const string MinimumUnknown = " unknown: ";

    /// <summary>
    /// CompressionMemberWithoutLinks also appends this sentence, so a change here changes both
    /// lines.
    /// </summary>
    public const string NoCornerLinks = "EC2 9.5.3(6) requires a link around every corner bar, and none is placed.";

    public const string NoStirrupsProvided = "No stirrups provided.";

    public const string WallHorizontalBarsNotChecked = "EC2 9.6.3 horizontal reinforcement is not checked.";

    public const string MinimumClearSpacingName = "Min. clear spacing";

    public const string SlabMinimumClearSpacingName = "Minimum clear spacing";

    public const string SlabMaximumBarSpacingName = "Maximum bar spacing";

    /// <summary>
    /// TendonCoverNotCheckedWithReasons puts this sentence first and joins the annex reasons after
    /// it with single spaces.
    /// </summary>
    public const string TendonCoverNotChecked = "Tendon durability cover is not checked under this national annex.";

    /// <returns>For example, “Treated as a compression member in ULS BC1: N_Ed = 1500 kN.”</returns>
    public static string TreatedAsCompressionMember(string caseName, double n_kN, string forceUnit)
        => FormattableString.Invariant(
            $"Treated as a compression member in {caseName}: $N_{{Ed}}$ = {Math.Abs(n_kN):0.#} {forceUnit}.");

    /// <summary>The compression coverage when the case also sits in tension: the primary line and the flexural minimum it is checked alongside.</summary>
    public static string AlsoFlexural(string compressionLine, string flexuralCaseName)
        => compressionLine
            + " The EC2 9.2.1.1 minimum of " + flexuralCaseName + " is checked too, and the larger governs.";

    /// <summary>The How line for the compression-member minimum over every bar, met or not met.</summary>
    /// <param name="asMinStepCitation">A citation shown instead of the clause's full citation when it differs from the clause's bare reference; <see langword="null"/> keeps the full citation.</param>
    public static string CompressionMemberMinimumOverAllBars(string clause,
        string? asMinStepCitation, double total, double minimum, string unit, bool met, bool governingMet)
    {
        // A failing total reads "not met either" whatever governingMet is. The word "also" appears
        // only when both the governing check and this one are met.
        if (!met)
        {
            return FormattableString.Invariant(
                $"{Cite(clause, asMinStepCitation)} is not met either: {total:F0} < {minimum:F0} {unit} over all bars.");
        }

        return FormattableString.Invariant(
            $"{Cite(clause, asMinStepCitation)} is {(governingMet ? "also " : "")}met: {total:F0} ≥ {minimum:F0} {unit} over all bars.");
    }

    /// <returns><paramref name="citation"/> when given and different from the clause's bare reference; otherwise the clause's full citation.</returns>
    private static string Cite(string clause, string? citation) =>
        citation is not null && citation != DesignCheckClause.Reference(clause)
            ? citation
            : DesignCheckClause.Full(clause);

    /// <summary>The compression regime's How line when a column is too small to carry its links.</summary>
    public static string CompressionMemberWithoutLinks(string regimeLine) => regimeLine + " " + NoCornerLinks;

    /// <summary>Appends the ultimate-shear basis to a shear line, e.g. <c>UnderShear("Shear is within C₁.", "V_{Ed}")</c>
    /// is <c>Shear is within C₁. under $V_{Ed}$</c>.</summary>
    /// <param name="description">The governing check's own reason.</param>
    /// <param name="shearLatex">LaTeX of the governing ultimate V_Ed.</param>
    public static string UnderShear(string description, string shearLatex)
        => $"{description} under ${shearLatex}$";

    /// <summary>The links verdict's How opener, e.g. <c>Under $V_{Ed}$, which governs: area 678 mm²/m, spacing 200.0 mm.</c></summary>
    public static string LinksUnderShear(string shearLatex, bool governs, string arms)
        => governs
            ? $"Under ${shearLatex}$, which governs: {arms}."
            : $"Under ${shearLatex}$: {arms}.";

    /// <summary>For example, “Treated as a wall in SLS QP: N_Ed = 500 kN.”</summary>
    public static string TreatedAsWall(string caseName, double n_kN, string forceUnit)
        => FormattableString.Invariant(
            $"Treated as a wall in {caseName}: $N_{{Ed}}$ = {Math.Abs(n_kN):0.#} {forceUnit}.");
    /// <summary>
    /// There is no default arm, so a population added later without an arm here throws
    /// SwitchExpressionException at run time.
    /// </summary>
    public static string ClearSpacingBetween(ClearSpacingPopulation population) => population switch
    {
        ClearSpacingPopulation.LongitudinalBars => "between bars",
        ClearSpacingPopulation.SuccessiveLinks => "between successive links",
        ClearSpacingPopulation.LinkLegs => "between link legs",
    };
    /// <param name="piece">What was tested.</param>
    public static string CoverPieceGoverns(CoverPiece piece) =>
        "The " + piece.Match(
            () => "bar",
            () => "link",
            () => "tendon",
            () => "section") + " governs.";

    /// <summary>The invalid-geometry verdict line.</summary>
    /// <param name="piece">What has no concrete cover; null means a bar or strand has none.</param>
    public static string NoConcreteCover(string? piece) =>
        piece is null ? "Invalid geometry: a bar or strand has no concrete cover." : "Invalid geometry: the " + piece + " has no concrete cover.";

    /// <summary>The How line for strands laid out short of the exposed cover in a published layout.</summary>
    /// <param name="layout">The pattern's layout name.</param>
    /// <param name="shortfalls">The offending strands.</param>
    /// <param name="strandCount">The pattern's strand count.</param>
    /// <returns>For example, “One strand has 35 mm exposed cover, 45 mm required. Strands sit as drawn in Layout A.”</returns>
    public static string PublishedLayoutShortOfExposedCover(
        string layout, IReadOnlyList<CoverShortfall> shortfalls, int strandCount)
    {
        // Min and Max throw on an empty list, so callers must pass at least one shortfall. The
        // overload below only calls this with a non-empty list.
        var lowest = FormatMillimetres(shortfalls.Min(shortfall => shortfall.Provided_mm));
        var highest = FormatMillimetres(shortfalls.Max(shortfall => shortfall.Provided_mm));
        // Compares the formatted text, not the doubles. So 35.02 and 35.04 both print "35" and
        // show as one value, not a range.
        var provided = lowest == highest
            ? lowest + " mm"
            : lowest + " to " + highest + " mm";
        // Only the largest requirement is quoted, so one figure covers every offending strand.
        var required = FormatMillimetres(shortfalls.Max(shortfall => shortfall.Required_mm)) + " mm";
        // The all-strands arm is tested before the constant 1. So a one-strand pattern with its
        // only strand short reads "Exposed cover is …", not "One strand has …".
        var headline = shortfalls.Count switch
        {
            var count when count == strandCount => $"Exposed cover is {provided}, {required} required.",
            1 => $"One strand has {provided} exposed cover, {required} required.",
            var count => $"{count} strands have {provided} exposed cover, {required} required.",
        };
        return headline + " Strands sit as drawn in " + layout + ".";
    }

    /// <summary>
    /// "0.#" drops a trailing zero, so 35.0 prints "35" and 32.46 prints "32.5".
    /// </summary>
    private static string FormatMillimetres(double mm) => FormattableString.Invariant($"{mm:0.#}");

    /// <summary>The tendon-cover Not-checked line followed by the annex's own reasons.</summary>
    public static string TendonCoverNotCheckedWithReasons(IReadOnlyList<string> annexReasons) =>
        string.Join(" ", [TendonCoverNotChecked, .. annexReasons]);

    /// <returns>The exposed-cover How line for a cover result held under producer's test evidence, or <see langword="null"/> when there is no such evidence or no exposed shortfall.</returns>
    public static string? PublishedLayoutShortOfExposedCover(CoverAdequacyResult cover)
    {
        var evidence = cover.UnderTestEvidence;
        // Without test evidence there is no published layout to describe, so there is no line.
        if (evidence is null)
        {
            return null;
        }

        // Returns null when there are no exposed shortfalls. This also keeps the empty list away
        // from the Min and Max calls above.
        return evidence.ExposedShortfalls.Count != 0
            ? PublishedLayoutShortOfExposedCover(evidence.Layout, evidence.ExposedShortfalls, evidence.StrandCount)
            : null;
    }

    /// <returns>The waived splitting-cover shortfalls, worst first, e.g. “32.0 &lt; 40 mm - EN 1168 §4.3.1.2.2”, or <see langword="null"/> when there are none.</returns>
    public static string? SplittingShortfalls(CoverAdequacyResult cover)
    {
        // Ranked by required over provided cover, so 40 over 32 mm (1.25) comes before 45 over 40
        // mm (1.125). A zero provided cover with a positive requirement gives +∞ and sorts first.
        var shortfalls = (cover.UnderTestEvidence?.SplittingWaived ?? Array.Empty<CoverShortfall>())
            .OrderByDescending(shortfall => shortfall.Required_mm / shortfall.Provided_mm)
            .Select(shortfall => FormattableString.Invariant($"{shortfall.Provided_mm:F1} < {shortfall.Required_mm:0.##} mm"))
            .ToList();
        // Null rather than an empty string when nothing was waived, so callers can leave the line
        // out.
        return shortfalls.Count != 0
            ? string.Join(", ", shortfalls) + " - EN 1168 §4.3.1.2.2"
            : null;
    }

    /// <summary>The tendon-spacing test-evidence attribution: whose pattern the strands are, and the clause that permits it.</summary>
    public static string TendonSpacingTestEvidenceLatitude(ProducersEvidence evidence) =>
        Attribution(evidence) +
        ". EC2 8.10.1.2(1) permits this layout where test results show satisfactory ultimate behaviour.";

    /// <summary>The same attribution for the splitting cover (EN 1168 §4.3.1.2.2).</summary>
    public static string SplittingCoverTestEvidenceLatitude(ProducersEvidence evidence) =>
        Attribution(evidence) +
        ". EN 1168 §4.3.1.2.2 sets its splitting cover only in the absence of calculations or tests.";

    /// <returns>The attribution followed by the durability cover's lack of a test-evidence exception.</returns>
    public static string DurabilityCoverOnAPublishedLayout(ProducersEvidence evidence) =>
        Attribution(evidence) + ". EC2 4.4.1.2 durability cover makes no exception for the " +
        "producer's tests.";

    /// <summary>The attribution alone, as a sentence.</summary>
    public static string SpallingTestEvidenceLatitude(ProducersEvidence evidence) =>
        Attribution(evidence) + ".";

    /// <summary>The label for a test-backed allowance's source: "by test, producer's sheet" for a
    /// published pattern, "by test, as stated by the engineer" for an engineer's assertion.</summary>
    public static string ByTestLabel(ProducersEvidence evidence) => evidence switch
    {
        ProducersEvidence.Published => "by test, producer's sheet",
        ProducersEvidence.StatedByTheEngineer => "by test, as stated by the engineer",
    };

    /// <summary>Joins <paramref name="whatTheTestsCarry"/> to <see cref="ByTestLabel"/>.</summary>
    public static string ByTest(string whatTheTestsCarry, ProducersEvidence evidence) =>
        whatTheTestsCarry + "; " + ByTestLabel(evidence);

    /// <summary>Whose pattern the strands are: the published pattern's attribution, or the producer the engineer names.</summary>
    private static string Attribution(ProducersEvidence evidence) => evidence switch
    {
        ProducersEvidence.Published published => PublishedPatternAttribution(published.Pattern),
        ProducersEvidence.StatedByTheEngineer statedByTheEngineer =>
            "These strands are " + statedByTheEngineer.Producer + "'s own pattern, as stated by the engineer",
    };

    /// <summary>The published-pattern phrasing of <see cref="Attribution"/>, naming the manufacturer and drawing where known.</summary>
    private static string PublishedPatternAttribution(PublishedPattern pattern)
    {
        // A missing drawing number gives only "<rung> pattern".
        var layout = pattern.DrawingNumber is null ? pattern.Rung + " pattern" : pattern.Rung + " pattern from drawing " + pattern.DrawingNumber;
        // A missing manufacturer falls back to "the <layout>".
        var name = pattern.Manufacturer is null ? "the " + layout : pattern.Manufacturer + "'s " + layout;
        // There is no closing full stop, because every caller appends either ". " and a clause
        // sentence or a bare ".".
        return "These strands are " + name;
    }
}
