using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Prose for the uncracked shear resistance, which §6.2.2(2) takes as the
/// least over the levels of the section.
/// </summary>
public static class UncrackedShearLevelCopy
{
    public const string CentroidalAxis = "Centroidal axis of the gross concrete section.";

    public const string CompositeCentroid =
        "Centroid of the composite section, the topping counted at its own E.";

    public const string MomentOnTheUnitAlone =
        "Moment under the loads on the unit alone (condition I).";

    public const string MomentOnTheComposite =
        "Moment under the loads on the composite section (condition II).";

    /// <summary>
    /// The two-stage summation for a unit topped after it carries load.
    /// </summary>
    public const string StagedSum = """
        Staged: the unit alone carries the loads placed before the topping hardens, the composite section the rest, and the two stresses are summed at each level of the unit's web (EN 1168 Annex F.2.2, EN 1992-1-1 §10.9.3(8)).
        """;

    /// <summary>
    /// The level is rounded to whole millimetres. The axis is placed between $ delimiters, so it
    /// must be a maths symbol. The doubled braces emit the literal braces of the V_{Rd,c}
    /// subscript.
    /// </summary>
    public static string GoverningLevel(string axis, Length level) =>
        $"Least $V_{{Rd,c}}$ over the levels, at ${axis}$ = {level.Millimeters:F0} mm.";

    public static string LevelsScanned(ShearAxis shearAxis, bool compressionAtMaxFibre)
    {
        // The scan starts at the face away from the compression chord. With compression at the
        // maximum fibre it starts at the base for Vy and at the left face for Vx. Any other
        // pairing throws.
        var from = (shearAxis, compressionAtMaxFibre) switch
        {
            (ShearAxis.Vy, true) => "the section base",
            (ShearAxis.Vy, false) => "the section top",
            (ShearAxis.Vx, true) => "the left face",
            (ShearAxis.Vx, false) => "the right face",
            var value => throw new System.Runtime.CompilerServices.SwitchExpressionException(value),
        };

        return $"EN 1992-1-1 §6.2.2(2) takes the least Eq. 6.4 resistance over the levels from {from} to the compression chord.";
    }

    /// <param name="sigma_c">
    /// Positive in compression; the sentence reports it against <c>−f_ctd</c>.
    /// </param>
    public static string CaseCracksTheBand(
        string axis,
        Length level,
        Pressure sigma_c,
        Pressure f_ctd) =>
        $"Cracked shear: $\\sigma_c$ = {DisplayFormat.AsStress(sigma_c.Megapascals)} MPa at ${axis}$ = {level.Millimeters:F0} mm " +
        $"reaches $-f_{{ctd}}$ = {DisplayFormat.AsStress(-f_ctd.Megapascals)} MPa, EC2 §6.2.2(2).";

    /// <summary>
    /// Locates the stress by both section coordinates rather than by a single level. f_ctd is
    /// negated so that the tension limit prints in σ_c's convention, where compression is positive.
    /// </summary>
    public static string CaseCracksTheBandAtAFibre(
        SectionAxisLetters letters,
        Length horizontal,
        Length vertical,
        Pressure sigma_c,
        Pressure f_ctd) =>
        $"Cracked shear: $\\sigma_c$ = {DisplayFormat.AsStress(sigma_c.Megapascals)} MPa at " +
        $"${letters.Horizontal}$ = {horizontal.Millimeters:F0}, ${letters.Vertical}$ = {vertical.Millimeters:F0} mm " +
        $"reaches $-f_{{ctd}}$ = {DisplayFormat.AsStress(-f_ctd.Megapascals)} MPa, §6.2.2(2).";

    public static string WidthAtLevel(string axis, Length level) =>
        $"Concrete width at ${axis}$ = {level.Millimeters:F0} mm.";

    /// <summary>
    /// The first moment of the area beyond a level about the centroidal axis.
    /// </summary>
    public static string FirstMomentBeyondLevel(ShearAxis shearAxis, string axis, Length level) =>
        $"First moment of the area {PositiveSide(shearAxis)} ${axis}$ = {level.Millimeters:F0} mm about the centroidal axis.";

    /// <summary>
    /// The wording is fixed to "above" whatever the shear axis, whereas FirstMomentBeyondLevel
    /// takes its side from the axis.
    /// </summary>
    public static string CompositeFirstMomentBeyondLevel(string axis, Length level) =>
        $"First moment of the composite section above ${axis}$ = {level.Millimeters:F0} mm about its centroid, the topping counted at its own E.";

    /// <summary>
    /// The sign follows NegativeSide: a tendon below the centroid for Vy, or left of it for Vx,
    /// gives a negative moment.
    /// </summary>
    public static string PrestressMoment(ShearAxis shearAxis) =>
        $"The prestress times its lever about the centroidal axis, negative for tendons {NegativeSide(shearAxis)} it.";

    /// <summary>
    /// PositiveSide and NegativeSide must name opposite sides for each axis. Otherwise the
    /// first-moment and prestress sentences would describe conflicting sign conventions.
    /// </summary>
    private static string PositiveSide(ShearAxis shearAxis) => shearAxis switch
    {
        ShearAxis.Vy => "above",
        ShearAxis.Vx => "right of",
        var value => throw new System.Runtime.CompilerServices.SwitchExpressionException(value),
    };

    private static string NegativeSide(ShearAxis shearAxis) => shearAxis switch
    {
        ShearAxis.Vy => "below",
        ShearAxis.Vx => "left of",
        var value => throw new System.Runtime.CompilerServices.SwitchExpressionException(value),
    };
}

/// <summary>
/// The state at one candidate level before its resistance is taken: what the
/// web supplies there and the stresses and first moments the resistance reads.
/// </summary>
/// <param name="GrossWidthMm">
/// The gross concrete width at the level.
/// </param>
/// <param name="SumDuctDiameterMm">
/// The sum of the duct diameters at the level.
/// </param>
/// <param name="FirstMomentMm3">
/// The first moment of the cut-off area about the centroidal axis.
/// </param>
/// <param name="CompositeFirstMomentMm3">
/// The same integral over the composite section, the topping counted at its
/// own <c>E</c>; <c>null</c> where it is not carried.
/// </param>
internal sealed record UncrackedShearLevel(
    double LevelMm,
    double GrossWidthMm,
    double SumDuctDiameterMm,
    double FirstMomentMm3,
    double StressMPa,
    double? CompositeFirstMomentMm3 = null);

/// <summary>
/// The staged loading of a topped unit: the unit alone carries the loads
/// placed on it bare, the composite section the rest (EN 1168 Annex F.2.2,
/// EN 1992-1-1 §10.9.3(8)).
/// </summary>
/// <param name="SlabAloneShearN">
/// The shear carried by the unit alone, in newtons.
/// </param>
/// <param name="SecondMomentMm4">
/// Of the gross section.
/// </param>
/// <param name="CompositeSecondMomentMm4">Of the composite section.</param>
/// <param name="CentroidAboveTheCompositesMm">
/// The distance of the gross section's centroid above the composite's.
/// </param>
/// <param name="FirstMomentAboveTheUnitMm3">
/// The first moment of the composite section above the unit, in millimetres cubed.
/// </param>
internal sealed record LevelStaging(
    double SlabAloneShearN,
    double SecondMomentMm4,
    double CompositeSecondMomentMm4,
    double CentroidAboveTheCompositesMm,
    double FirstMomentAboveTheUnitMm3)
{
    /// <summary>
    /// <c>S₂(a)</c> of the composite section: the unit's own plus the area
    /// beyond the level shifted to the composite's centroid, plus what lies
    /// above the unit.
    /// </summary>
    public double CompositeFirstMomentMm3(
        ShearLevelProfile profile,
        double levelMm,
        double firstMomentMm3) =>
        firstMomentMm3 + profile.AreaAboveMm2(levelMm) * CentroidAboveTheCompositesMm + FirstMomentAboveTheUnitMm3;

    /// <summary>
    /// The staged resistance at a level: the unit-alone shear plus what the
    /// composite section can still take once the unit-alone shear stress is
    /// deducted from the web's capacity.
    /// </summary>
    public double Resistance(
        double reducedWidthMm,
        double firstMomentMm3,
        double compositeFirstMomentMm3,
        double tau_RdMPa) =>
        SlabAloneShearN
        + CompositeSecondMomentMm4 / compositeFirstMomentMm3 *
            (reducedWidthMm * tau_RdMPa
             - SlabAloneShearN * firstMomentMm3 / SecondMomentMm4);
}
