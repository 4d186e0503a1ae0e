namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Defines a unit-bearing display conversion: a power-of-ten scale factor, the label
/// shown next to a value and the UnitsNet enum the conversion targets.
/// </summary>
public sealed record UnitConversion
{
	/// <summary>
	/// The display string the rendering layer emits next to a value, e.g. <c>"kN"</c>,
	/// <c>"MPa"</c>, <c>"kN·m"</c>.
	/// </summary>
	/// <remarks>
	/// Kept as a plain <see cref="string"/> because labels use Unicode glyphs
	/// (<c>m²</c>, <c>m⁴</c>, <c>‰</c>, <c>·</c>).
	/// </remarks>
	public string Label { get; }

	/// <summary>
	/// The scale factor of the conversion; always a power of ten.
	/// </summary>
	public double Factor { get; }

	/// <summary>
	/// The UnitsNet enum that identifies the target unit, e.g.
	/// <c>UnitsNet.Units.ForceUnit.Kilonewton</c>, <c>UnitsNet.Units.PressureUnit.Megapascal</c>.
	/// </summary>
	/// <remarks>
	/// For units without a UnitsNet enum (e.g. <c>‰/m</c>, <c>mm²/mm</c>, <c>%</c>) this
	/// stays <c>null</c> and the rendering layer uses <see cref="Label"/> verbatim.
	/// </remarks>
	public Enum TargetUnit { get; }

	/// <summary>
	/// The conversion factor rendered as a power-of-ten exponent,
	/// e.g. <c>"10^{-3}"</c> for a factor of 1000, or <c>null</c> for an identity
	/// conversion or one whose label already carries the scale.
	/// </summary>
	/// <remarks>
	/// Derived from <see cref="Factor"/>, which is validated at construction to be a
	/// power of ten.
	/// </remarks>
	public string SubstitutionFactor { get; }

	/// <summary>
	/// The constructor is private, so the catalogue below is the closed set of conversions. Every
	/// entry is a static field, so a factor that fails validation throws during type initialization
	/// and surfaces as a TypeInitializationException on first use of the class.
	/// </summary>
	private UnitConversion(string label, double factor, Enum targetUnit, bool labelIsTheScale = false)
	{
		// Label and TargetUnit are stored unchecked. Dimensionless passes null for both, and
		// label-only entries pass null for the unit. Several entries share the same label and unit
		// and differ only in Factor, such as MPa at 1e-3, 1e-6, 1 and 1e3.
		this.Label = label;
		this.Factor = factor;
		this.TargetUnit = targetUnit;
		// The exponent shown is that of 1/Factor: 1000 gives -3 and "10^{-3}", 1.0/1000.0 gives 3
		// and "10^{3}", and 1e6 gives -6. For a factor of 1 the negation yields -0.0, which still
		// compares equal to 0.0, so identity conversions get no substitution factor.
		var exponent = -Math.Log10(factor);
		var rounded = Math.Round(exponent);
		// The tolerance absorbs rounding in Math.Log10 for factors such as 1.0/1000.0 that have no
		// exact binary form. A factor such as 2 (exponent about -0.301) or 2.5e3 fails the check
		// and throws.
		if (Math.Abs(exponent - rounded) > 1e-9)
		{
			// The check runs for every entry, including Permille, whose factor must pass even
			// though labelIsTheScale later suppresses its displayed factor.
			throw new ArgumentException(
				$"A unit conversion scales by a power of ten so its substituted row can show the factor; {factor} is not one.",
				nameof(factor));
		}

		// Identity conversions (dimensionless) and ones whose Label already carries
		// the factor (‰) keep the default and show nothing more.
		this.SubstitutionFactor = rounded == 0.0 || labelIsTheScale ? null : $"10^{{{(int)rounded}}}";
	}

	/// <summary>
	/// Newtons to kilonewtons (k = 1e3).
	/// </summary>
	public static readonly UnitConversion Newtons_to_kN = new UnitConversion("kN", 1000.0, UnitsNet.Units.ForceUnit.Kilonewton);
	/// <summary>
	/// Newton-millimetres to kilonewton-metres (k·m = 1e6).
	/// </summary>
	public static readonly UnitConversion NewtonMm_to_kNm = new UnitConversion("kN·m", 1.0e6, UnitsNet.Units.TorqueUnit.KilonewtonMeter);
	/// <summary>
	/// Metres to millimetres (mm = 1e-3).
	/// </summary>
	public static readonly UnitConversion Metres_to_mm = new UnitConversion("mm", 1.0/1000.0, UnitsNet.Units.LengthUnit.Millimeter);
	/// <summary>
	/// Millimetres to metres (m = 1e3).
	/// </summary>
	public static readonly UnitConversion Millimetres_to_Metres = new UnitConversion("m", 1000.0, UnitsNet.Units.LengthUnit.Meter);
	/// <summary>
	/// kN·mm force-moment to kN·m (k·m = 1e3).
	/// </summary>
	public static readonly UnitConversion KilonewtonMm_to_kNm = new UnitConversion("kN·m", 1000.0, UnitsNet.Units.TorqueUnit.KilonewtonMeter);
	/// <summary>
	/// kN·m/mm to kN (1e-3).
	/// </summary>
	public static readonly UnitConversion KilonewtonMetrePerMm_to_kN = new UnitConversion("kN", 1.0/1000, UnitsNet.Units.ForceUnit.Kilonewton);
	/// <summary>
	/// kN/mm² pressure to MPa (1e-3).
	/// </summary>
	public static readonly UnitConversion KilonewtonPerSquareMm_to_MPa = new UnitConversion("MPa", 1.0e-3, UnitsNet.Units.PressureUnit.Megapascal);
	/// <summary>
	/// kN·m/mm³ to MPa (1e-6).
	/// </summary>
	public static readonly UnitConversion KilonewtonMetrePerCubicMm_to_MPa = new UnitConversion("MPa", 1.0e-6, UnitsNet.Units.PressureUnit.Megapascal);
	/// <summary>
	/// kN/MPa to mm² (1e-3).
	/// </summary>
	public static readonly UnitConversion KilonewtonPerMegapascal_to_SquareMm = new UnitConversion("mm²", 1.0/1000, UnitsNet.Units.AreaUnit.SquareMillimeter);
	/// <summary>
	/// kN·mm/MPa to mm³ (1e-3).
	/// </summary>
	public static readonly UnitConversion KilonewtonMmPerMegapascal_to_CubicMm = new UnitConversion("mm³", 1.0/1000, UnitsNet.Units.VolumeUnit.CubicMillimeter);
	/// <summary>
	/// kN·mm²/MPa to mm⁴ (1e-3).
	/// </summary>
	public static readonly UnitConversion KilonewtonSquareMmPerMegapascal_to_MmToTheFourth = new UnitConversion("mm⁴", 1.0/1000, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth);
	/// <summary>
	/// MPa pressure to GPa (G = 1e3).
	/// </summary>
	public static readonly UnitConversion Megapascals_to_GPa = new UnitConversion("GPa", 1000.0, UnitsNet.Units.PressureUnit.Gigapascal);
	/// <summary>
	/// ‰/mm strain-gradient to ‰/m (1e-3).
	/// </summary>
	public static readonly UnitConversion PermillePerMillimetre_to_PermillePerMetre = new UnitConversion("‰/m", 1.0e-3, null);
	/// <summary>
	/// 1/m to ‰/m (1e-3), the same scale as <see cref="PermillePerMillimetre_to_PermillePerMetre"/>.
	/// </summary>
	public static readonly UnitConversion PerMetre_to_PermillePerMetre = new UnitConversion("‰/m", 1.0e-3, null);
	/// <summary>
	/// 1/mm strain-gradient to 1/m (1e-3).
	/// </summary>
	public static readonly UnitConversion PerMillimetre_to_PerMetre = new UnitConversion("1/m", 1.0e-3, UnitsNet.Units.ReciprocalLengthUnit.InverseMeter);
	/// <summary>
	/// N/mm force-per-length to kN/m (identical values, factor 1).
	/// </summary>
	public static readonly UnitConversion NewtonsPerMillimetre_to_kNPerMetre = new UnitConversion("kN/m", 1.0, UnitsNet.Units.ForcePerLengthUnit.KilonewtonPerMeter);
	/// <summary>
	/// mm²/mm to mm²/m (1e-3).
	/// </summary>
	public static readonly UnitConversion SquareMillimetersPerMillimetre_to_SquareMillimetersPerMetre = new UnitConversion("mm²/m", 1.0e-3, null);
	/// <summary>
	/// kPa pressure to MPa (1e3).
	/// </summary>
	public static readonly UnitConversion Kilopascals_to_MPa = new UnitConversion("MPa", 1000.0, UnitsNet.Units.PressureUnit.Megapascal);

	/// <summary>Force in kilonewtons (kN); identity conversion.</summary>
	public static readonly UnitConversion Kilonewtons = new UnitConversion("kN", 1.0, UnitsNet.Units.ForceUnit.Kilonewton);
	/// <summary>Moment in kN·m; identity conversion.</summary>
	public static readonly UnitConversion KilonewtonMeters = new UnitConversion("kN·m", 1.0, UnitsNet.Units.TorqueUnit.KilonewtonMeter);
	/// <summary>
	/// Pressure in MPa (= N/mm²); identity conversion.
	/// </summary>
	public static readonly UnitConversion Megapascals = new UnitConversion("MPa", 1.0, UnitsNet.Units.PressureUnit.Megapascal);
	/// <summary>
	/// Pressure in GPa; identity conversion.
	/// </summary>
	public static readonly UnitConversion Gigapascals = new UnitConversion("GPa", 1.0, UnitsNet.Units.PressureUnit.Gigapascal);
	/// <summary>
	/// Length in millimetres; identity conversion.
	/// </summary>
	public static readonly UnitConversion Millimeters = new UnitConversion("mm", 1.0, UnitsNet.Units.LengthUnit.Millimeter);
	/// <summary>
	/// Force in newtons (N); identity conversion.
	/// </summary>
	public static readonly UnitConversion Newtons = new UnitConversion("N", 1.0,  UnitsNet.Units.ForceUnit.Newton);

	/// <summary>
	/// Area in mm²; identity conversion.
	/// </summary>
	public static readonly UnitConversion SquareMillimeters = new UnitConversion("mm²", 1.0, UnitsNet.Units.AreaUnit.SquareMillimeter);
	/// <summary>
	/// mm²/mm label without a UnitsNet enum; identity conversion.
	/// </summary>
	public static readonly UnitConversion SquareMillimetersPerMillimetre = new UnitConversion("mm²/mm", 1.0, null);
	/// <summary>
	/// Volume in mm³; identity conversion.
	/// </summary>
	public static readonly UnitConversion CubicMillimeters = new UnitConversion("mm³", 1.0, UnitsNet.Units.VolumeUnit.CubicMillimeter);
	/// <summary>
	/// Second moment of area in mm⁴; identity conversion.
	/// </summary>
	public static readonly UnitConversion MillimetersToTheFourth = new UnitConversion("mm⁴", 1.0, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth);
	/// <summary>
	/// Reciprocal length in 1/m; identity conversion.
	/// </summary>
	public static readonly UnitConversion PerMetre = new UnitConversion("1/m", 1.0, UnitsNet.Units.ReciprocalLengthUnit.InverseMeter);

	/// <summary>Dimensionless display so the calculator's output renders stand-alone without a unit label.</summary>
	public static readonly UnitConversion Dimensionless = new UnitConversion(null!, 1.0, null!);
	/// <summary>‰ unit with explicit symbol for continuation tokens that follow a prefixed value.</summary>
	public static readonly UnitConversion PermilleIdentity = new UnitConversion("‰", 1.0, null);
	/// <summary>
	/// Percent sign as a dimensionless unit label; identity conversion.
	/// </summary>
	public static readonly UnitConversion Percent = new UnitConversion("%", 1.0, null);
	/// <summary>
	/// Pass-through label for durations in days.
	/// </summary>
	public static readonly UnitConversion Days = new UnitConversion("days", 1.0, null);

	/// <summary>
	/// Pass-through label for temperatures expressed in °C.
	/// </summary>
	public static readonly UnitConversion DegreesCelsius = new UnitConversion("°C", 1.0, null);
	/// <summary>
	/// Promille display factor (1 ‰ = 10⁻³). The label already carries the scale, so
	/// no substitution factor is shown.
	/// </summary>
	public static readonly UnitConversion Permille = new UnitConversion("‰", 1.0 / 1000.0, null, true);

	/// <summary>
	/// Newtons to kN/m (k = 1e3).
	/// </summary>
	public static readonly UnitConversion Newtons_to_kNPerMetre = new UnitConversion("kN/m", 1000.0, UnitsNet.Units.ForceUnit.Kilonewton);

	/// <summary>
	/// N·mm to kN·m per metre (k·m = 1e6).
	/// </summary>
	public static readonly UnitConversion NewtonMm_to_kNmPerMetre = new UnitConversion("kN·m/m", 1.0e6, UnitsNet.Units.TorqueUnit.KilonewtonMeter);
	/// <summary>
	/// kN·mm force-moment to kN·m per metre (k·m = 1e3).
	/// </summary>
	public static readonly UnitConversion KilonewtonMm_to_kNmPerMetre = new UnitConversion("kN·m/m", 1000.0, UnitsNet.Units.TorqueUnit.KilonewtonMeter);
	/// <summary>
	/// kN·m/mm to kN/m (1e-3).
	/// </summary>
	public static readonly UnitConversion KilonewtonMetrePerMm_to_kNPerMetre = new UnitConversion("kN/m", 1.0/1000, UnitsNet.Units.ForceUnit.Kilonewton);
	/// <summary>
	/// Distributed force in kN/m; identity conversion.
	/// </summary>
	public static readonly UnitConversion KilonewtonsPerMetre = new UnitConversion("kN/m", 1.0, UnitsNet.Units.ForceUnit.Kilonewton);
	/// <summary>
	/// Moment per length in kN·m/m; identity conversion.
	/// </summary>
	public static readonly UnitConversion KilonewtonMetersPerMetre = new UnitConversion("kN·m/m", 1.0, UnitsNet.Units.TorqueUnit.KilonewtonMeter);
	/// <summary>
	/// mm²/m area-per-length; identity conversion.
	/// </summary>
	public static readonly UnitConversion SquareMillimetersPerMetre = new UnitConversion("mm²/m", 1.0, UnitsNet.Units.AreaUnit.SquareMillimeter);
	/// <summary>
	/// mm³/m volume-per-length; identity conversion.
	/// </summary>
	public static readonly UnitConversion CubicMillimetersPerMetre = new UnitConversion("mm³/m", 1.0, UnitsNet.Units.VolumeUnit.CubicMillimeter);
	/// <summary>
	/// mm⁴/m area-moment-per-length; identity conversion.
	/// </summary>
	public static readonly UnitConversion MillimetersToTheFourthPerMetre = new UnitConversion("mm⁴/m", 1.0, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth);
}
