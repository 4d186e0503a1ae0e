using System.Globalization;
using System.Linq;

using UnitsNet;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// User-facing copy of the web-flange longitudinal shear verification (EN 1992-1-1 Section 6.2.4).
/// </summary>
public static class WebFlangeShearCheckCopy {

    /// <summary>
    /// The label of the transverse bars crossing the flange where it meets the web. Colon-free;
    /// the label style adds the colon.
    /// </summary>
    public const string BarsLabel = "Flange bars Ø / s";

    /// <summary>The label of the flange bars' steel.</summary>
    public const string BarSteelLabel = "Flange bar steel";

    /// <summary>The tooltip of the flange bar fields; one value serves every flange.</summary>
    public const string TransverseBarsToolTip =
        "Transverse bars in the flange, crossing where the flange meets the web. "
        + "One value serves every flange of the section.";

    /// <summary>The caption of the figure <see cref="ShowFlangeFigure"/> opens; EC2 Figure 6.7.</summary>
    public const string FlangeFigureCaption =
        "EC2 Fig. 6.7: Notations for the connection between flange and web";

    /// <summary>The command that shows EC2 Figure 6.7.</summary>
    public const string ShowFlangeFigure = "Show EC2 Fig. 6.7";

    /// <summary>The title of the strut angle in the flange.</summary>
    public const string FlangeStrutAngleTitle = "Strut angle in the flange";

    /// <summary>Explains that the flange strut angle is set apart from the web's.</summary>
    public const string FlangeStrutAngleExplanation = "The angle of the compression struts in the flange where "
        + "it meets the web, set apart from the web's $\\theta$.";

    /// <summary>The command that explains the flange strut angle.</summary>
    public const string ShowFlangeStrutAngle = "About the flange strut angle";

    /// <summary>The grade is chosen on the Shear Reinforcement page.</summary>
    public const string FlangeGradeToolTip = "The bar grade is picked on the Shear Reinforcement page.";

    /// <summary>The tooltip of the flange bar spacing: both faces are counted in one spacing.</summary>
    public const string FlangeSpacingToolTip = "Spacing along the member axis over all the transverse bars, "
        + "both faces counted: Ø12 s150 in each face is s75. The check needs both boxes.";

    /// <summary>Shown when the longitudinal shear needs transverse reinforcement and no flange bars are entered; EC2 6.2.4.</summary>
    public const string EnterMemberFlangeBars = "The longitudinal shear requires transverse reinforcement. "
        + "Enter the flange bars in the Links menu.";

    /// <summary>Shown when the design moment in the interval exceeds the bending resistance.</summary>
    public const string MemberFlangeBeyondBendingResistance = "The design moment at a section in the interval is "
        + "beyond the bending resistance there, so the flange force has no value.";

    /// <summary>Shown when the flange force cannot be determined in the interval.</summary>
    public const string MemberFlangeForceUnresolved = "The flange force could not be determined at a section in the interval.";

    /// <summary>The shear comes from the change in longitudinal force in one outstand.</summary>
    public const string MemberFlangeShearDemand =
        "The shear comes from the change in longitudinal force in one flange outstand.";

    /// <summary>The shorter transmission length governs, so the anchorage cap does not apply.</summary>
    public const string ShorterTransmissionGoverns = "The shorter transmission length $l_{\\mathrm{pt1}}$ governs. "
        + "The anchorage cap, built on $l_{\\mathrm{pt2}}$ by Eq. (8.21), does not apply.";

    /// <summary>The moment zero falls inside the bearing, so the panel ends at the support axis.</summary>
    public const string MomentZeroAtTheSupportAxis = "The moment zero falls inside the bearing, so the "
        + "panel ends at the support axis.";

    public const string MemberFlangeShearLeft = "The left outstand governs.";

    /// <summary>The ledge tie's bar area is combined with the shear; anchorage is not verified.</summary>
    public const string LedgeTieCombinedAnchorageNotVerified = "The ledge tie's bar area is combined with this shear. "
        + "Anchorage of the transverse bars beyond the outstand is not verified.";

    /// <summary>
    /// This is the whole area placed, before any part is held for the ledge tie.
    /// </summary>
    public const string FlangeBarsPlaced = "Flange bar area placed";

    /// <summary>
    /// This pairs with BarsLeftForTheShearExplanation: the shear counts min(a_prov, 2(a_prov −
    /// A_s,req)). With a_prov 500 and A_s,req 150, min(500, 700) = 500. With A_s,req 300, min(500,
    /// 400) = 400.
    /// </summary>
    public const string BarsLeftForTheShear = "Flange bar area the shear may count";

    /// <summary>Why the shear counts less than the bar area placed when the flange bars also tie the ledge.</summary>
    public const string BarsLeftForTheShearExplanation = "The flange bars also tie the ledge. They hold the greater "
        + "of the shear area and half of it plus the tie area, so the shear counts $\\min(a_{prov},\\ 2(a_{prov} - A_{s,req}))$.";

    /// <summary>
    /// This mirrors MemberFlangeShearLeft. Only the outstand that governs is named.
    /// </summary>
    public const string MemberFlangeShearRight = "The right outstand governs.";

    /// <summary>Shown when the shear exceeds the limit that needs no transverse reinforcement and no bars are entered.</summary>
    public const string EnterFlangeTransverseReinforcement =
        "The longitudinal shear between flange and web exceeds the limit that needs no "
        + "transverse reinforcement. Enter the flange transverse bars in this row's settings "
        + "to verify them.";

    /// <summary>The demand is the local shear flow; no averaging over a length per §6.2.4(3).</summary>
    public const string DemandIsTheLocalShearFlow = "The demand is the longitudinal shear flow this section's $V_{Ed}$ "
        + "produces, $V_{Ed}/z$ times the flange share. Averaging over a length $\\Delta x$ per §6.2.4(3) is not applied.";

    /// <summary>Transverse bending and anchorage of the transverse bars are not verified.</summary>
    public const string TransverseBendingAndAnchorageNotVerified = "Transverse bending of the flange is not combined with this "
        + "shear, and anchorage of the transverse bars beyond the outstand is not verified.";

    /// <summary>The stated bars are all the transverse bars in the flange, both faces in one spacing.</summary>
    public const string StatedBarsAreTheWholeCrossing = "The stated Ø and spacing are all the transverse bars in the flange: "
        + "bars in both faces are entered as one spacing, Ø12 s150 in each face as Ø12 s75.";

    /// <summary>The modelled flange width is taken as effective; EC2 5.3.2.1.</summary>
    public const string FlangeWidthIsTakenAsEffective =
        "The modelled flange width is taken as the effective width; the §5.3.2.1 reduction is not applied.";

    /// <summary>
    /// This is the outcome that ExemptionHolds justifies: v_Ed is within k·f_ctd.
    /// </summary>
    public const string NoTransverseReinforcementRequired =
        "No transverse reinforcement beyond that required for flexure is needed in the flange.";

    /// <summary>The shear stress is within <c>k·f_ctd</c>, so no transverse reinforcement is needed.</summary>
    public const string ExemptionHolds = "$v_{Ed}$ ≤ $k \\cdot f_{ctd}$, no transverse reinforcement needed";

    /// <summary>The shear stress exceeds <c>k·f_ctd</c>, so the flange bars carry the shear.</summary>
    public const string FlangeBarsCarryTheShear = "$v_{Ed} > k \\cdot f_{ctd}$, so the flange bars carry the shear";

    /// <summary>No tension element sits in the flange outstands, so no longitudinal shear acts; EC2 6.2.4.</summary>
    public const string FlangeCarriesNoTension = "No tension bars or bonded strands sit in the flange outstands "
        + "under the governing case, so the flange carries no tension and no longitudinal shear acts between "
        + "flange and web.";

    /// <summary>No shear acts at the section, so the shear flow is zero.</summary>
    public const string NoShearAtThisSection = "No shear acts at this section under the governing case, "
        + "so the shear flow between flange and web is zero.";

    /// <summary>
    /// These are the step titles of the demand: the shear flow, then the flange share that scales
    /// it, as DemandIsTheLocalShearFlow words it.
    /// </summary>
    public const string ShearFlowStep = "Longitudinal shear flow at this section";

    public const string FlangeShareStep = "Flange share of the chord force";

    /// <summary>
    /// This is one outstand's part of the compression flange. WiderCompressionOutstandShare names
    /// the wider outstand.
    /// </summary>
    public const string CompressionOutstandShare = "One outstand of the compression flange";

    public const string WiderCompressionOutstandShare = "The wider outstand of the compression flange";

    /// <summary>
    /// This is a yield-force ratio. An outstand holding 200 kN of 800 kN over all tension elements
    /// takes 0.25.
    /// </summary>
    public const string TensionOutstandShare =
        "Design yield force in one outstand over that of all tension elements";

    /// <summary>
    /// This stands in for TensionOutstandShare when the partition holds no tension element, so that
    /// ratio has no denominator.
    /// </summary>
    public const string NoTensionElementShare = "No tension element in this case's partition";

    /// <summary>
    /// This is invariant and keeps up to two decimals with trailing zeros dropped: 2.50 prints
    /// "2.5" and 1.0 prints "1". It formats the entered and the used cot θ_f.
    /// </summary>
    static string Coefficient(double value) =>
        value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// This keeps at least one decimal, so range limits read as coefficients: 1.0 prints "1.0", 2
    /// prints "2.0" and 1.25 prints "1.25".
    /// </summary>
    static string Bound(double value) =>
        value.ToString("0.0#", CultureInfo.InvariantCulture);

    /// <summary>The bar diameter's caption, or a note that it is not entered.</summary>
    public static string DiameterCaption(double? diameter_mm) => diameter_mm is { } d
        ? $"Ø{d:0.##}" : "Ø not entered";

    /// <summary>The bar spacing's caption, or a note that it is not entered.</summary>
    public static string SpacingCaption(double? spacing_mm) => spacing_mm is { } s
        ? $"s{s:0.##}" : "s not entered";

    /// <summary>
    /// This prefixes a description that is already formatted. No number is formatted here, so
    /// culture and rounding come from the caller.
    /// </summary>
    public static string DrawnBars(string bars) => "Flange bars " + bars;

    /// <summary>Shown when the entered <c>cot θ_f</c> exceeds the limit for the flange and a lower value is used.</summary>
    public static string CotThetaFClamped(double entered, double used, bool atCompressionFlange) =>
        $"$\\cot\\theta_f$ = {Coefficient(entered)} exceeds the limit for a "
        + $"{(atCompressionFlange ? "compression" : "tension")} flange, "
        + $"so {Coefficient(used)} is used.";

    /// <summary>The permitted <c>cot θ_f</c> ranges at compression and tension flanges (EC2 6.2.4(4)).</summary>
    public static string CotThetaFRanges(
        CotThetaFRange compression, CotThetaFRange tension) =>
        $"EC2 6.2.4(4): {Bound(compression.Min)} to {Bound(compression.Max)} at a compression "
        + $"flange, {Bound(tension.Min)} to {Bound(tension.Max)} at a tension flange. "
        + $"A hogging case caps a higher value at {Bound(tension.Max)}.";

    /// <summary>Names the governing flange; both flanges are evaluated under every case.</summary>
    public static string GoverningFlange(string flange) =>
        "The " + flange + " governs; both flanges are evaluated under every case.";
}
