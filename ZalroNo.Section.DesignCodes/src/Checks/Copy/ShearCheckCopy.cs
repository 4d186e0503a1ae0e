/*
 * Collects the wording for the shear, tension-chord and torsion-chord checks: labels, notes,
 * failure messages and remedies with EC2 clause references. Constants carry the fixed sentences.
 * Methods splice a load case name, prestress instant, symbol pair, torsion clause text or
 * point-load position into a template. The four tension-face messages are static readonly fields,
 * each built at type initialisation by the private NoSteelOnTensionFaceCannotVerify with the
 * equations it names. Point-load positions use the invariant culture, so the decimal point does
 * not follow the user's locale.
 */
using System.Globalization;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

public static class ShearCheckCopy
{
    public const string ShearOverItsResistance = "Design shear force over the shear resistance";

    // Invalid geometry (EC2 6.2.3(6)): the ducts are as wide as or wider than
    // the web, so b_w,nom <= 0 and V_Rd,max is zero.
    public const string WebWidthCollapsed =
        "Invalid geometry: the ducts are as wide as or wider than the web, so the " +
        "nominal web width $b_{w,nom}$ (EC2 6.2.3(6)) reduces to zero.";
    public const string WebWidthCollapsedRemedy =
        "Reduce the duct diameter or widen the web. Adding shear reinforcement cannot " +
        "restore the web-crushing limit $V_{Rd,max}$, which is also zero.";

    // The chord needs longitudinal steel near the tension face. A steelless
    // single-span member can still carry uncracked shear, so neither remedy
    // says that is impossible.
    public const string ChordNoSteelOnTensionFace =
        "The tension face carries no longitudinal steel, so no tension chord carries " +
        "$\\Delta F_{td}$.";
    public const string NoSteelOnTensionFaceRemedy =
        "Add longitudinal steel near the tension face.";
    public const string NoSteelOnTensionFaceOrUncrackedRemedy =
        "Add longitudinal steel near the tension face or, for a single-span member, " +
        "allow uncracked $V_{Rd,c}$ on the Shear page.";

    /// <summary>
    /// Alternative to UncrackedUpperLimitDepth. That method names the face d is measured from,
    /// while this note covers a section with no bonded steel off the centroid to measure to.
    /// </summary>
    public const string UncrackedUpperLimitNotApplied =
        "EC2 6.2.2(6) not applied: no bonded steel away from the centroid to measure $d$ to.";

    public const string ExceedsUpperLimitWithoutShearReinforcement =
        "$V_{Ed}$ exceeds the upper limit $V_{Rd,max}$ for a member without shear " +
        "reinforcement (EC2 6.2.2(6)). Increase the section or the concrete grade.";

    public const string MultiLegStirrupsVerticalOnly =
        "Multi-leg stirrups add vertical legs only, so the weak-axis (Vx) shear is " +
        "resisted by the concrete alone and is checked against $V_{Rd,c}$.";

    public const string AssumedAtPeakMoment = "Section assumed to be at the peak moment.";

    // Chord torsion table: variants without shear reinforcement.
    public const string ChordNotImplementedWithoutShearReinforcement =
        "This check is not implemented for sections without shear reinforcement, where the " +
        "chord tension follows the $a_l = d$ shift rule (EC2 §9.2.1.3(2)) and is larger " +
        "than the truss-model value.";
    public const string ChordBarAnchorageIsTheEngineers =
        "Resistance is the yield of the chord bars, $A_{sl} \\cdot f_{yd}$; their " +
        "anchorage is the engineer's to verify.";
    public const string ChordOnStrainPlane =
        "Checked on the strain plane (EN 1992-1-1:2023 8.2.3(8)); $\\eta$ covers the " +
        "compression chord (Eq. 8.52) as well as the tension chord.";
    // No bending solution exists here, so there is no lever arm to read the
    // steel stress from; this is a real section failure rather than an
    // inconclusive pass.
    public const string ChordBendingCapacityExceeded =
        "The design moment is beyond the bending resistance here, so the section has no " +
        "lever arm and no chord force. Bending fails at this section.";

    public const string ZeroInEveryCombination = "Shear is zero in every ULS combination.";
    /// <summary>
    /// Chord-check variant of ZeroInEveryCombination. It names vertical shear only and states the
    /// consequence: no added tension in the chord.
    /// </summary>
    public const string ChordZeroVerticalShearInEveryCombination =
        "Vertical shear is zero in every ULS combination, so the chord carries no " +
        "additional tension.";
    public const string ChordNoTensionChord =
        "No tension chord under any combination.";
    public const string NotRequiredForSlabs =
        "Not required for slabs per EC2 6.2.1(4).";

    // Uncracked shear: Eq. 6.4.
    public const string UncrackedShearNotEnabled = "Cracked shear: uncracked option off.";

    // Eq. 6.31 (6.3.2(5)) reads the clauses' own resistances
    // (VRd,c from Eq. 6.2; TRd,c at tau = fctd), not Eq. 6.4's shear-only cap.
    public const string Eq631ReadsTheClausesResistances =
        "Eq. 6.31 takes $V_{Rd,c}$ from Eq. 6.2 and $T_{Rd,c}$ at " +
        "$\\tau_{t,i} = f_{ctd}$ whatever the shear regime, EC2 6.3.2(5).";

    /// <summary>
    /// Each "Cracked shear:" banner gives one reason the Eq. 6.4 uncracked resistance was not used.
    /// CrackedInEarlierStage and the two SlsCase methods further down add a stage or SLS case name
    /// to the same prefix.
    /// </summary>
    public const string NoSlsCombinationForUncrackedShear =
        "Cracked shear: no SLS case to justify Eq. 6.4.";
    public const string UncrackedShearDependsOnALoadCase =
        "Cracked shear: Eq. 6.4 depends on $M_{Ed}$, and no load case is stated.";
    /// <summary>
    /// Same verdict as UncrackedShearAppliesToTheMember. Only the ending differs: single span is
    /// assumed here and stated as a property of the member there.
    /// </summary>
    public const string UncrackedShearApplies =
        "Eq. 6.4: all SLS cases below the tensile limit; single-span assumed.";
    public const string UncrackedJudgedByWebShearTension =
        "Uncracked in bending, so judged by Web shear tension (EN 1168 §4.3.3.2.2.1).";
    public const string UncrackedShearAppliesToTheMember =
        "Eq. 6.4: all SLS cases below the tensile limit; single-span member.";

    public const string GoverningShearDirection = "Governing shear direction";

    // Reduction factor for a load close to a support, and its two routes
    // under 6.2.3(8), Expression 6.8 and Expression 6.19.
    public const string LoadNearASupportFactor = "Reduction factor for a load close to a support";
    public const string ShearWithTheLoadsNearASupportReduced =
        "Design shear force with each load close to a support reduced by its factor";
    /// <summary>
    /// States the split 6.2.3(8) requires: only the link demand is reduced by beta, so the
    /// web-crushing check keeps the full V_Ed. Like the other near-support texts, it uses plain
    /// subscripts rather than TeX.
    /// </summary>
    public const string TheLinksTakeTheReducedShear =
        "The links take the reduced V_Ed,red; the strut limit V_Rd,max takes the full " +
        "V_Ed, EC2 6.2.3(8).";
    public const string LinksAcrossTheDirectStrut =
        "Resistance of the links across the direct strut";
    /// <summary>
    /// Third outcome of the near-support rule. With no design shear reinforcement needed, neither
    /// the 6.8 route nor the 6.19 route is used.
    /// </summary>
    public const string TheConcreteCarriesTheShearNearASupport =
        "The concrete carries the shear, so no design shear reinforcement is required " +
        "and 6.2.3(8) does not apply, EC2 6.2.1(3).";
    public const string TheLinksCarryTheFullShear =
        "Judged by Expression 6.8 on the full V_Ed, the more favourable route, so the " +
        "reduction by β is not relied on, EC2 6.2.3(8).";
    /// <summary>
    /// Mirror of TheLinksCarryTheFullShear. Each note names the route that gave the more favourable
    /// result: 6.8 on the full V_Ed, or 6.19 on the reduced V_Ed,red.
    /// </summary>
    public const string TheLinksAcrossTheDirectStrutCarryTheReducedShear =
        "Judged by Expression 6.19 on the reduced V_Ed,red over the links within the " +
        "central 0.75 a_v, the more favourable route, EC2 6.2.3(8).";
    public const string NoLoadNearASupportOnThisSide =
        "No marked point load near a support adds to the shear on this side of the section.";

    // FromThePrestress takes the quantity word, so the same shape serves the
    // axial stress and the moment.
    public static string PrestressAxialStress(PrestressInstant instant) =>
        FromThePrestress("Axial stress", instant);

    /// <summary>
    /// Passes its own source phrase, so with AfterAllLosses it reads "Axial stress from the share
    /// of the prestress bonded at the section after all losses".
    /// </summary>
    public static string BondedPrestressAxialStress(PrestressInstant instant) =>
        FromThePrestress("Axial stress", instant, "the share of the prestress bonded at the section");

    public static string PrestressMoment(PrestressInstant instant) =>
        FromThePrestress("Moment", instant);

    /// <summary>
    /// Builds "quantity from source when". An AtStage instant contributes its When text as given,
    /// and AfterAllLosses contributes the fixed phrase. PrestressMoment with AfterAllLosses gives
    /// "Moment from the prestress after all losses".
    /// </summary>
    private static string FromThePrestress(string quantity, PrestressInstant instant, string source = "the prestress") => instant switch
    {
        PrestressInstant.AtStage at => $"{quantity} from {source} {at.When}",
        PrestressInstant.AfterAllLosses => $"{quantity} from {source} after all losses",
    };

    // The upper bound applies only at prestress transfer, so the note says
    // when it was set.
    public static string UpperTransmissionLengthSet(PrestressInstant.AtStage release) =>
        "Upper design transmission length, set at release, " + release.When;

    /// <summary>
    /// The load case name goes between single quotes as given. This message names net axial tension
    /// as the cause of V_Rd,c falling to zero; ZeroShearResistance names no cause.
    /// </summary>
    public static string NetAxialTensionZeroResistance(string loadCaseName) =>
        $"Net axial tension in load case '{loadCaseName}' reduces the concrete-only shear " +
        "resistance $V_{Rd,c}$ to zero. Add shear reinforcement or reduce the axial tension.";

    public static string ZeroShearResistance(string loadCaseName) =>
        $"Shear resistance is zero for load case '{loadCaseName}'. " +
        "Add shear reinforcement or increase the section.";

    /// <summary>
    /// Filled once when the class is initialised. The same helper is called with the equations each
    /// check relies on, so TrussNoSteelOnTensionFace ends "...so Eq. 6.8 and 6.9 cannot verify the
    /// shear."
    /// </summary>
    public static readonly string NoSteelOnTensionFace =
        NoSteelOnTensionFaceCannotVerify("Eq. 6.2a");

    public static readonly string TrussNoSteelOnTensionFace =
        NoSteelOnTensionFaceCannotVerify("Eq. 6.8 and 6.9");
    public static readonly string TorsionLinksNoSteelOnTensionFace =
        NoSteelOnTensionFaceCannotVerify("Eq. 6.8");
    public static readonly string InteractionNoSteelOnTensionFace =
        NoSteelOnTensionFaceCannotVerify("Eq. 6.9");

    private static string NoSteelOnTensionFaceCannotVerify(string equations) =>
        "The tension face carries no longitudinal steel, so " +
        equations + " cannot verify the shear.";

    /// <summary>
    /// Each symbol gets its own TeX span, with a plain ≤ between them. A demand V/Ed and a
    /// resistance V/Rd,c give "$V_{Ed}$ ≤ $V_{Rd,c}$, no calculated shear reinforcement needed".
    /// </summary>
    public static string ConcreteCarriesTheShear(SymbolDef demand, SymbolDef resistance) =>
        "$" + InlineSymbol(demand) + "$ ≤ $" + InlineSymbol(resistance) +
        "$, no calculated shear reinforcement needed";

    /// <summary>
    /// Unlike ConcreteCarriesTheShear, the whole comparison, including the &gt; sign, sits inside
    /// one TeX span.
    /// </summary>
    public static string LinksCarryTheShear(SymbolDef demand, SymbolDef resistance) =>
        "$" + InlineSymbol(demand) + " > " + InlineSymbol(resistance) + "$, so the links carry the shear";

    /// <summary>
    /// Writes Base_{Subscript} when a subscript is present and the bare Base when Subscript is
    /// null, so a symbol without a subscript prints no empty braces.
    /// </summary>
    private static string InlineSymbol(SymbolDef symbol) =>
        symbol.Subscript is { } sub ? symbol.Base + "_{" + sub + "}" : symbol.Base;

    /// <summary>
    /// In the interpolated string the doubled braces print as single ones, giving $V_{Ed}$ and
    /// $V_{Rd,max}$ in the output.
    /// </summary>
    public static string ExceedsWebCrushing(string loadCaseName) =>
        $"$V_{{Ed}}$ exceeds the web-crushing ceiling $V_{{Rd,max}}$ (EC2 6.2.3(3)) for load case '{loadCaseName}'. " +
        "No stirrup configuration can resist this; " +
        "increase the section or the concrete grade.";

    /// <summary>
    /// Picks the face d is measured from, and the side of the centroid where the counted steel
    /// lies, from the shear axis and from which extreme fibre is in compression.
    /// </summary>
    public static string UncrackedUpperLimitDepth(ShearAxis axis, bool compressionAtMaxFibre)
    {
        // Only Vy and Vx are mapped. Vy pairs the top or bottom face with steel below or above the
        // centroid; Vx pairs the right or left face with steel left or right of it.
        var (face, side) = (axis, compressionAtMaxFibre) switch
        {
            (ShearAxis.Vy, true) => (Face: "the top face", Side: "below"),
            (ShearAxis.Vy, false) => (Face: "the bottom face", Side: "above"),
            (ShearAxis.Vx, true) => (Face: "the right face", Side: "left of"),
            (ShearAxis.Vx, false) => (Face: "the left face", Side: "right of"),
        };
        // Vy with compression at the maximum fibre gives "From the top face to the steel below the
        // centroid, whatever the load case."
        return $"From {face} to the steel {side} the centroid, whatever the load case.";
    }

    /// <summary>
    /// clauses.ChordShare is inserted inside the parentheses as given; the other torsion-chord
    /// notes below do the same.
    /// </summary>
    public static string ChordTorsionAtPeakMoment(TorsionClauses clauses) =>
        "Section assumed to be at the peak moment: $M_{Ed,max}/z$ caps shear's $\\Delta F_{td}$, not " +
        "torsion's longitudinal steel (" + clauses.ChordShare + ").";

    public static string ChordTorsionWithoutShearReinforcement(TorsionClauses clauses) =>
        "Without shear reinforcement the $a_l = d$ shift (EC2 9.2.1.3(2)) is not included; " +
        "torsion's longitudinal steel (" + clauses.ChordShare + ") is checked at the peak " +
        "moment.";

    /// <summary>
    /// Takes its formula text from the reinforcement object instead of TorsionClauses, inserting
    /// LongitudinalFormula as given.
    /// </summary>
    public static string ChordTorsionAlone(TorsionReinforcement reinforcement) =>
        "Each chord is checked for its share of the torsion longitudinal force " +
        "(" + reinforcement.LongitudinalFormula + ") alone.";

    /// <summary>
    /// flag is appended after the comma unchanged and no full stop is added, so it must read as the
    /// rest of the sentence beginning "In load case 'name', ".
    /// </summary>
    public static string LeverFlagInLoadCase(string loadCaseName, string flag) =>
        "In load case '" + loadCaseName + "', " + flag;

    public static string ChordOppositeTheStrands(TorsionClauses clauses) =>
        "Only the chord without strands is checked for its share of the torsion " +
        "steel (" + clauses.ChordShare + "), with no relief from its compression. The " +
        "chord with the strands is not checked for its torsion share; verify it by " +
        "hand.";

    // Cracked-section shear banner, per stage and per SLS case.
    public static string CrackedInEarlierStage(string stage) =>
        "Cracked shear: cracked in " + stage + ".";
    /// <summary>
    /// caseName is quoted as given. The two SLS banners separate a case cracked in bending from one
    /// that only reaches the tensile limit.
    /// </summary>
    public static string SlsCaseCrackedInBending(string caseName) =>
        "Cracked shear: SLS '" + caseName + "' is cracked.";
    public static string SlsCaseReachesTensileStrength(string caseName) =>
        "Cracked shear: SLS '" + caseName + "' reaches the tensile limit.";

    // Point-load column headers.
    public static string DistanceToTheBearingCentre(double x_m) =>
        "distance from the bearing centre to the point load at " +
        x_m.ToString("0.00", CultureInfo.InvariantCulture) + " m";

    /// <summary>
    /// Both point-load headers print x_m in metres with two decimals in the invariant culture, so
    /// 1.5 becomes "1.50 m" in any locale.
    /// </summary>
    public static string ShareOfThePointLoad(double x_m) =>
        "share of the design shear force from the point load at " +
        x_m.ToString("0.00", CultureInfo.InvariantCulture) + " m";

    // Expr 6.19 (Eq. 6.8 over the links within the central 0.75 a_v).
    public static string LinksInTheCentralZone(int count, double length_mm, double x_m) =>
        $"area of the {count} link{(count == 1 ? "" : "s")} within the central 0.75 a_v = " +
        $"{length_mm.ToString("0", CultureInfo.InvariantCulture)} mm " +
        $"of the point load at {x_m.ToString("0.00", CultureInfo.InvariantCulture)} m";

    // EC2 6.2.2(6): beta may not be applied at a support whose anchorage row
    // fails.
    public static string NoReductionAtAnUnanchoredEnd(string end) =>
        "The point load near the " + end + " support is not reduced by β: that end's anchorage " +
        "row does not pass, and EC2 6.2.2(6) allows the reduction only where the " +
        "longitudinal reinforcement is fully anchored at the support.";
}
