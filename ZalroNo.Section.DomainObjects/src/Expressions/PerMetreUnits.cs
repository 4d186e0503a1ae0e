/*
 * Chooses between total and per-metre unit conversions and short column labels from one flag, so a
 * caller picks once and reads matching pairs. Because the constructor is private, Total and
 * PerMetre are the only instances, and For maps a bool onto them.
 */
namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>The post-process conversions a per-metre integrator espouses, in one place.</summary>
public sealed class PerMetreUnits
{
    public static readonly PerMetreUnits Total = new(false);
    public static readonly PerMetreUnits PerMetre = new(true);
    /// <summary>
    /// For(true) returns PerMetre and For(false) returns Total, so instances picked with the same
    /// flag are the same object.
    /// </summary>
    public static PerMetreUnits For(bool perMetre) => perMetre ? PerMetre : Total;

    private readonly bool _perMetre;
    private PerMetreUnits(bool perMetre) => _perMetre = perMetre;

    public bool IsPerMetre => _perMetre;

    /// <summary>
    /// Every conversion property returns the total variant when the flag is false and the per-metre
    /// variant when true; for example, Moment gives NewtonMm_to_kNm for Total.
    /// </summary>
    public UnitConversion Force => !_perMetre ? UnitConversion.Newtons_to_kN : UnitConversion.Newtons_to_kNPerMetre;
    public UnitConversion ForceKn => !_perMetre ? UnitConversion.Kilonewtons : UnitConversion.KilonewtonsPerMetre;
    public UnitConversion ForceFromKnmPerMm => !_perMetre ? UnitConversion.KilonewtonMetrePerMm_to_kN : UnitConversion.KilonewtonMetrePerMm_to_kNPerMetre;
    public UnitConversion Moment => !_perMetre ? UnitConversion.NewtonMm_to_kNm : UnitConversion.NewtonMm_to_kNmPerMetre;
    public UnitConversion MomentKnm => !_perMetre ? UnitConversion.KilonewtonMeters : UnitConversion.KilonewtonMetersPerMetre;
    public UnitConversion MomentFromKnMm => !_perMetre ? UnitConversion.KilonewtonMm_to_kNm : UnitConversion.KilonewtonMm_to_kNmPerMetre;
    public UnitConversion Area => !_perMetre ? UnitConversion.SquareMillimeters : UnitConversion.SquareMillimetersPerMetre;
    public UnitConversion FirstMoment => !_perMetre ? UnitConversion.CubicMillimeters : UnitConversion.CubicMillimetersPerMetre;
    public UnitConversion SecondMoment => !_perMetre ? UnitConversion.MillimetersToTheFourth : UnitConversion.MillimetersToTheFourthPerMetre;

    // Short forms, not UnitString(): this is cell/column text.
    public string AreaLabel => !_perMetre ? "mm²" : "mm²/m";
    /// <summary>
    /// Each label matches the conversion for the same quantity under the same flag, so a change to
    /// one side needs the same change to the other.
    /// </summary>
    public string ForceLabel => !_perMetre ? "kN" : "kN/m";
    public string FirstMomentLabel => !_perMetre ? "mm³" : "mm³/m";
    public string SecondMomentLabel => !_perMetre ? "mm⁴" : "mm⁴/m";
    public string MomentLabel => !_perMetre ? "kNm" : "kNm/m";
}
