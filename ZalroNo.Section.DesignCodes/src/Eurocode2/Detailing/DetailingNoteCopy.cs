using System;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The prose the detailing code builds around its arithmetic, named once so a reviewer and a
/// translator meet it in one place rather than wherever a check happens to end. The clause numbers
/// stay inline at each site, where they are greppable against the standard.
/// </summary>
public static class DetailingNoteCopy
{
    /// <summary>
    /// Text between $ signs is math markup. In these regular literals "\\" yields the single
    /// backslash that markup needs, so keep the doubling when editing.
    /// </summary>
    public const string WhollyInTension =
        "The section is wholly in tension, so the minimum takes Expression (7.1) with $\\sigma_s = f_{yk}$ instead of $b_t d$ (9.2.1.1(1)).";

    public const string ClearSpacingK1WithinLayer =
        "Not between horizontal layers, NA.8.2(2)";

    public const string ClearSpacingK1BetweenLayers =
        "Bars in different horizontal layers, NA.8.2(2)";

    public const string CrackingMomentSolve =
        "About the load axis, from the cracking-moment solve.";

    public const string BendingResistanceSolve =
        "About the load axis, from the ULS bending solve.";

    public const string NoMomentResistanceAtAxialLoad
        = "$N_{Ed}$ exceeds the section's axial capacity, so there is no $M_{Rd}$ at this load.";

    public const string AxialCapacityExceeded
        = "$N_{Ed}$ exceeds the section's axial capacity, so there is no $M_{Rd}$ at this load. Reduce $N_{Ed}$ or enlarge the section or its reinforcement.";

    public const string BendingSolveNotConverged
        = "The ULS bending solve did not converge at this load, so $M_{Rd}$ is unknown.";

    public const string NoMomentResistanceAtAxialLoadFragment
        = "$N_{Ed}$ exceeds the section's axial capacity.";

    /// <summary>
    /// It starts in lower case so that it reads as the continuation of a sentence begun elsewhere.
    /// </summary>
    public const string BendingSolveNotConvergedFragment
        = "the ULS bending solve did not converge at this load.";

    // First clause of the tension note, without its recommendation.
    public const string NoBarOnTensionFaceFragment =
        "no bar lies on the face this combination puts in tension.";

    public const string NoBarOnTensionFace =
        "No bar lies on the face this combination puts in tension, so there is no effective depth for $A_{s,min}$.";

    /// <summary>
    /// This is built from NoBarOnTensionFace at compile time, so editing that sentence changes this
    /// one too.
    /// </summary>
    public const string BareTensionFace =
        NoBarOnTensionFace + " Place bars on that face.";
    private const string PlaceBarsOnThatFace = " Place bars on that face.";

    public const string MaximumOutsideLaps =
        "Outside laps. At a lap the limit may be doubled.";

    // A corner counts when a bar of its own lies within 2(c_nom + phi_link) + phi of both faces meeting
    // there; a face at most that length joins the corner beside it.
    public const string CornerBarJudged =
        "A corner counts when a bar of its own lies within $2(c_{nom} + \\phi_{link}) + \\phi$ of both faces meeting there; a face shorter than $2(c_{nom} + \\phi_{link})$ joins the corner beside it. Without links, $\\phi_{link}$ is the EC2 9.5.3(1) minimum.";

    /// <summary>
    /// The 14 mm threshold here matches the one in the heavy-bar lap note and in
    /// ColumnLinksClearOfBoth.
    /// </summary>
    public const string ColumnLinksAtLapOfLightBars =
        "At a lap, not reduced by EC2 9.5.3(4): no bar is over 14 mm.";

    public const string ColumnMinimumAxialTermNotApplied =
        "The Swedish rule sets $A_{s,min}$ from $A_c$ alone: EC2's 0.10·$N_{Ed}$/$f_{yd}$ term does not apply.";

    public const string WallFaceAreaAssumesMinimumControls =
        "Applied as though $A_{s,vmin}$ controls the design.";

    public const string ProvidedReinforcementTensionPartition =
        "Provided reinforcement (tension partition)";

    public const string ProvidedTensionBars =
        "Ordinary reinforcement in the tension zone";

    public const string BondedStrandAreaInTension =
        "bonded pretensioned strands in tension";

    public const string PretensionedEquivalentArea =
        "Equivalent reinforcement area of bonded pretensioned strands";

    public const string ProvidedReinforcementTotal =
        "Provided reinforcement (total)";

    /// <summary>The column note, which speaks of links and the one place they no longer reach.</summary>
    public static string ColumnLinksClearOfBoth(bool annexReduced) =>
        annexReduced
            ? "Clear of a beam, a slab and a lap."
            : "Clear of a beam, a slab and a lap. Near a beam or slab, or at a lap of bars over 14 mm, EC2 9.5.3(4) reduces it by 0.6.";

    /// <summary>
    /// Each link note ends with the same annex sentence, or with nothing when annexReduced is
    /// false.
    /// </summary>
    public static string ColumnLinksNearBeamOrSlab(bool annexReduced) =>
        "Within the column's larger dimension of a beam or slab." + AnnexReductionNotRepeated(annexReduced);

    public static string ColumnLinksAtLapOfHeavyBars(bool annexReduced) =>
        "At a lap of bars over 14 mm. The three links the lap length needs are not checked." + AnnexReductionNotRepeated(annexReduced);

    /// <summary>
    /// Why EC2 9.5.3(3) condition 3 binds a column to the heavy spec: a cross-section area over
    /// 2 % of the gross one, judged at "the considered section, outside laps". Its ratio is the
    /// check beside it; the excluded steel and the column's own concrete it prints here are not.
    /// </summary>
    public static string? ColumnLinksHeavyColumnTrigger(
        (double SteelMm2, double RatePercent, double ConcreteMm2)? steel,
        (double FckMpa, double LimitMpa)? strength)
    {
        // Invariant formatting keeps a decimal point whatever the culture. "0" rounds the areas to
        // whole mm², and "0.##" prints 2 as "2" and 2.5 as "2.5".
        string? steelFragment = steel is { } s
            ? System.FormattableString.Invariant($"$A_s$ = {s.SteelMm2:0} mm² > {s.RatePercent:0.##}·$A_c$ = {s.ConcreteMm2:0} mm²")
            : null;
        // "0.#" keeps at most one decimal, so 30 prints "30" and 32.5 prints "32.5".
        string? strengthFragment = strength is { } f
            ? System.FormattableString.Invariant($"$f_{{ck}}$ = {f.FckMpa:0.#} MPa ≥ {f.LimitMpa:0.#} MPa")
            : null;
        // Either fragment may be absent. The result is null only when both are, so callers must
        // allow for no trigger note at all.
        return (steelFragment, strengthFragment) switch
        {
            ({ } a, { } b) => a + " and " + b + ".",
            ({ } a, null) => a + ".",
            (null, { } b) => b + ".",
            _ => null,
        };
    }

    /// <summary>
    /// It returns an empty string rather than null so callers can always append it. The leading
    /// space separates it from the sentence before.
    /// </summary>
    private static string AnnexReductionNotRepeated(bool annexReduced)
        => annexReduced ? " The national annex's 0.6 is not applied a second time." : "";

    /// <summary>
    /// The sentence that explains the Flexural tension cell; the case name varies with the case
    /// being shown.
    /// </summary>
    public static string FlexuralTensionZone(string caseName, bool topFaceInTension)
    {
        string face = topFaceInTension ? "top" : "bottom";
        string detailed = $"Under {caseName}, the {face} face is in tension.";
        // Past 160 characters the case name is dropped. With "bottom" the detailed sentence is 38
        // characters plus the name, so names over 122 characters fall back. With "top" the limit
        // is 125.
        return detailed.Length <= 160
            ? detailed
            : "The " + face + " face is in tension under this combination.";
    }

    /// <summary>
    /// The sentence that says why a wall's national slenderness waiver of $A_{s,vmin}$ is not applied.
    /// </summary>
    public static string WallSlendernessWaiverNotTaken(double slendernessLimit)
        => System.FormattableString.Invariant($"The national $A_{{s,vmin}}$ = 0 for h/b < {slendernessLimit:0.#} is not applied: the wall's buckling length is not an input.");

    /// <summary>The note on the section's single-bar-area figure, naming the bar.</summary>
    public static string OneBarArea(string diameter)
        => "Area of one Ø" + diameter + " bar";

    /// <summary>"Ø&lt;diameter&gt; at &lt;spacing&gt; mm" — one layer, no count.</summary>
    public static string SlabLayer(string diameter, string spacing)
        => $"Ø{diameter} at {spacing} mm";
}
