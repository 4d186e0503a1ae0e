using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// The words the minimum bonded reinforcement for crack control result tree says.
/// </summary>
public static class MinReinforcementCrackControlCopy
{
    /// <summary>
    /// The section is in no state of tension under any evaluated combination, so no minimum is
    /// asked for.
    /// </summary>
    public const string NeverInTension =
        "The section is never in tension under the characteristic SLS combinations.";


    /// <summary>
    /// The section is in no state of tension under the evaluated combinations, and the
    /// imposed-deformation restraint arms govern.
    /// </summary>
    public const string NeverInTensionRestraintGoverns =
        "The section is never in tension under the evaluated combinations; the imposed-deformation restraint arms govern.";

    /// <summary>
    /// On a prestressed section the flagged case is the failing one with the largest
    /// <c>A_{s,min}</c>, not the one with the highest utilisation.
    /// </summary>
    public const string PrestressedGovernsByLargestAsMin =
        "On a prestressed section the flagged case is the failing one owing the largest $A_{s,min}$, not the highest utilisation.";


    /// <summary>Appended when only the imposed-deformation restraint arms were evaluated.</summary>
    public const string OnlyRestraintArmsEvaluated =
        ". Only the imposed-deformation restraint arms were evaluated.";

    /// <summary>The remedy named beside a shortfall.</summary>
    public const string AddBars = "Add bars";

    /// <summary>
    /// The name of the depth the minimum is sized over.
    /// </summary>
    public const string SectionDepth = "section depth";

    /// <summary>
    /// The Step 3 label where only the bonded tendons take up the cracking force.
    /// </summary>
    public const string CrackingForceOverTendons =
        "Cracking force over what the bonded tendons take up";

    /// <summary>The Step 3 label where bars and tendons share it (<see cref="CrackingForceOverTendons"/>).</summary>
    public const string CrackingForceOverBarsAndTendons =
        "Cracking force over what the bars and bonded tendons take up";

    /// <summary>
    /// The prestress alone takes the face past <c>f_ct,eff</c>, so there is no state just before the
    /// first crack; <c>k_c</c> then takes the pure-tension value (EC2 7.3.2(2)).
    /// </summary>
    public const string KcWhereThePrestressCracksTheFace =
        "The prestress alone takes this face past $f_{ct,eff}$, so no state just before the first crack exists; $k_c$ takes the pure-tension value of EC2 7.3.2(2).";

    /// <summary>
    /// No state just before the first crack exists under the case, so <c>k_c</c> takes the
    /// pure-tension value of EC2 7.3.2(2).
    /// </summary>
    public const string KcWhereNoFirstCrackingStateExists =
        "No state just before the first crack exists under this case; $k_c$ takes the pure-tension value of EC2 7.3.2(2).";


    /// <summary>The tensile zone under the named cases is shallower than the cover.</summary>
    public static string TensileZoneShallowerThanCover(string caseNames) =>
        "The tensile zone under " + caseNames + " is shallower than the cover, so no bar lies in it.";

    /// <summary>As <see cref="TensileZoneShallowerThanCover"/>, where the restraint arms govern.</summary>
    public static string TensileZoneShallowerThanCoverRestraintGoverns(string caseNames) =>
        "The tensile zone under " + caseNames + " is shallower than the cover, so no bar lies in it; the imposed-deformation restraint arms govern.";

    /// <summary>The concrete tension stays below the cracking criterion, so no minimum is required.</summary>
    public static string TensionBelowCrackingStress(string criterionPlainLabel, UnitsNet.Pressure sigmaCtP, LimitState evaluated) =>
        FormattableString.Invariant($"The concrete tension stays below {criterionPlainLabel} ({sigmaCtP.Megapascals:0.00} MPa) ") +
        "under the " + CombinationsPhrase(evaluated) +
        " combinations with the prestress at its lower characteristic value, so EC2 7.3.2(4) requires no minimum reinforcement.";

    /// <summary>As <see cref="TensionBelowCrackingStress"/>, quoting the slab's and the topping's criterion apiece.</summary>
    public static string TensionBelowCrackingStressInEachConcrete(
        string criterionPlainLabel,
        UnitsNet.Pressure slabSigmaCtP,
        UnitsNet.Pressure toppingSigmaCtP,
        LimitState evaluated) =>
        FormattableString.Invariant($"The concrete tension stays below {criterionPlainLabel} of the slab ({slabSigmaCtP.Megapascals:0.00} MPa) ") +
        FormattableString.Invariant($"and of the topping ({toppingSigmaCtP.Megapascals:0.00} MPa) ") +
        "under the " + CombinationsPhrase(evaluated) +
        " combinations with the prestress at its lower characteristic value, so EC2 7.3.2(4) requires no minimum reinforcement.";

    /// <summary>
    /// Maps the evaluated limit state to the words set before "combinations". There is no discard
    /// arm, so a LimitState outside these six throws a SwitchExpressionException.
    /// </summary>
    static string CombinationsPhrase(LimitState evaluated) => evaluated switch
    {
        LimitState.SLS_Characteristic => "characteristic SLS",
        LimitState.SLS_Frequent => "frequent SLS",
        LimitState.SLS_QuasiPermanent => "quasi-permanent SLS",
        LimitState.ULS => "ULS",
        LimitState.EQU => "EQU",
        LimitState.ACC => "accidental",
    };

    /// <summary>The dimension a part of a T or box section is measured over.</summary>
    public static string PartDimension(CrackControlKcForm form) => form switch
    {
        CrackControlKcForm.Flange => "flange width",
        CrackControlKcForm.Web => "web depth",
    };

    /// <summary>The concrete the tensile zone takes in, the shortest fitting line first where the zero-stress line tilts.</summary>
    public static string TensileZoneOf(double depth_mm, SlsMinReinforcementCrackControlCalculator.TensileZoneSide side)
    {
        // The width clause is left out when no mean width is known. For example, a mean width of
        // 312.4 gives ", 312 mm wide on average".
        var width = side.MeanWidth_mm is double meanWidth
            ? FormattableString.Invariant($", {meanWidth:0} mm wide on average")
            : "";

        // The tilted wording is offered only when the zero-stress line tilts by at least half a
        // degree. If it runs past the length limit, the level wording is used instead.
        return Fitting(
            Tilts(side)
                ? FormattableString.Invariant($"Concrete between the {Face(side.FaceIsTop)} face and the zero-stress line, tilted {Tilt(side)}° and {depth_mm:0} mm from the face's most stretched corner{width}; voids deducted.")
                : null,
            FormattableString.Invariant($"The concrete between the {Face(side.FaceIsTop)} face and the zero-stress line {depth_mm:0} mm from it{width}, just before cracking; voids deducted."));
    }

    /// <summary>What lies in the tensile zone: the bonded strands, the bars and their area.</summary>
    public static string InTheTensileZone(
        int strands,
        SlsMinReinforcementCrackControlCalculator.TensileZoneSide? side,
        IReadOnlyList<(int, double)> bars,
        double? barArea_mm2)
    {
        // The strand count is quoted only when it is positive. Zero or less falls back to the
        // uncounted wording, because the count is then not meaningful.
        var tendons = strands switch
        {
            1 => "1 bonded strand lies",
            > 1 => $"{strands} bonded strands lie",
            _ => "The bonded tendons lie",
        };

        // Singular or plural follows the total bar count, not the number of size groups. [(1, 12)]
        // reads "1 Ø12 bar lies", and [(2, 12)] reads "2 Ø12 bars lie". No bars, or an unknown
        // area, both give "no bar lies in it".
        var inZone = bars.Count != 0 && barArea_mm2 is double area
            ? Sizes(bars) + (bars.Sum(bar => bar.Item1) == 1 ? " bar lies" : " bars lie") +
              FormattableString.Invariant($" in it, $A_s$ = {area:0} mm²")
            : "no bar lies in it";

        // The depth from the face is quoted only when a side is given and its depth has a value.
        var sentence = side is { } zone && zone.Depth_mm is double depth
            ? FormattableString.Invariant($"{tendons} in the tensile zone, {depth:0} mm from the {Face(zone.FaceIsTop)} face; {inZone}.")
            : tendons + " in the tensile zone; " + inZone + ".";

        // When there is no side, or the tilt is under half a degree, the plain sentence stands and
        // the tilt wordings below are skipped.
        if (side is not { } tilted || !Tilts(tilted))
            return sentence;

        // A default ImmutableArray cannot be enumerated, so it is tested before Select. The result
        // has the same (count, diameter) shape that Sizes takes.
        List<(int, double)> outside = tilted.BarsOutside.IsDefaultOrEmpty
            ? new List<(int, double)>()
            : tilted.BarsOutside.Select(bar => (bar.Count, bar.Phi_mm)).ToList();

        // This form lists the bars past the line by size. For example, (2, 16) and (1, 20) give ",
        // and 2 Ø16 and 1 Ø20 past the zero-stress line".
        var pastSizes = outside.Count == 0 ? "" : ", and " + Sizes(outside) + " past the zero-stress line";
        // Unlike the plain sentence, this opening leaves out the depth, which keeps the tilted
        // wordings short.
        var opening = tendons + " in the tensile zone; " + inZone;
        // This is the shorter form, used when the sized list will not fit. The same bars give ",
        // and 3 more past the zero-stress line".
        var pastCount = outside.Count != 0
            ? $", and {outside.Sum(bar => bar.Item1)} more past the zero-stress line"
            : "";

        // The first candidate within the length limit wins, longest detail first. The strand
        // wording is offered only when the prestress causes the tilt. The plain sentence comes
        // last, so it must fit, or Fitting throws.
        return Fitting(
            tilted.TiltedByThePrestress ? TiltedByTheStrands(pastSizes) : null,
            TiltedLine(pastSizes),
            TiltedLine(pastCount),
            sentence);

        // When no bar lies past the line, a "which" clause would attach to the bars in the zone.
        // So the zero-stress line is named outright.
        string TiltedByTheStrands(string pastLine) => pastLine.Length != 0
            ? $"{opening}{pastLine}, which the off-centre strands tilt {Tilt(tilted)}°."
            : opening + "; the off-centre strands tilt the zero-stress line " + Tilt(tilted) + "°.";

        // Same split as above, for a tilt that is not ascribed to the strands.
        string TiltedLine(string pastLine) => pastLine.Length != 0
            ? $"{opening}{pastLine}, which tilts {Tilt(tilted)}°."
            : opening + "; the zero-stress line tilts " + Tilt(tilted) + "°.";
    }

    /// <summary>
    /// Diameters are rounded to whole millimetres and always written with invariant digits. For
    /// example, [(2, 12), (1, 16.0)] gives "2 Ø12 and 1 Ø16".
    /// </summary>
    static string Sizes(IEnumerable<(int, double)> bars) =>
        string.Join(" and ", bars.Select(bar => FormattableString.Invariant($"{bar.Item1} Ø{bar.Item2:0}")));

    /// <summary>
    /// Returns the first non-null candidate of at most 160 characters. Enumerable.First throws when
    /// none qualifies, so callers put a short fallback last.
    /// </summary>
    static string Fitting(params string?[] candidates) =>
        candidates.First(candidate => candidate != null && !(candidate.Length > 160))!;

    /// <summary>
    /// Tilts under half a degree count as level. The sign is dropped, so a tilt either way counts.
    /// </summary>
    static bool Tilts(SlsMinReinforcementCrackControlCalculator.TensileZoneSide side) =>
        Math.Abs(side.Tilt_deg) >= 0.5;

    /// <summary>
    /// The tilt is quoted without its sign, in whole degrees and invariant digits. For example,
    /// -12.6 is shown as "13".
    /// </summary>
    static string Tilt(SlsMinReinforcementCrackControlCalculator.TensileZoneSide side) =>
        Math.Abs(side.Tilt_deg).ToString("0", System.Globalization.CultureInfo.InvariantCulture);

    static string Face(bool top) => top ? "top" : "bottom";

    /// <summary>No bonded tendon lies in the tensile zone, so bars are owed within it.</summary>
    public static string NoBondedTendonInTheTensileZone(UnitsNet.Length zoneDepth, UnitsNet.Length nearestTendonDepth, UnitsNet.Area barsOwed) =>
        FormattableString.Invariant(
            $"No bonded tendon lies in the tensile zone, which reaches {zoneDepth.Millimeters:0} mm from the tension face (the nearest is {nearestTendonDepth.Millimeters:0} mm from it). {AddBars} within that zone, at least {Math.Ceiling(barsOwed.SquareMillimeters):0} mm².");

    /// <summary>The case the minimum does not cover: a tensile zone reaching the topping of a slab divided into webs and flanges.</summary>
    public static string TensileZoneInTheToppingOfADividedSlabNotImplemented(string caseNames) =>
        "The minimum is not implemented where the tensile zone at first cracking reaches the topping of a slab divided into webs and flanges under EC2 7.3.2(2) (" + caseNames + ").";

    /// <summary>Which part of a T or box section governs the minimum.</summary>
    public static string PartGoverns(CrackControlKcForm part) => part switch
    {
        CrackControlKcForm.Flange =>
            "The flange governs. EC2 7.3.2(2) sizes a T or box section part by part, and a flange takes Eq. 7.3's $k_c$ off its cracking force rather than the web's Eq. 7.2.",
        CrackControlKcForm.Web =>
            "The web governs. EC2 7.3.2(2) sizes a T or box section part by part; the flange is sized on Eq. 7.3's $k_c$ and asked for less than the web did.",
    };
}
