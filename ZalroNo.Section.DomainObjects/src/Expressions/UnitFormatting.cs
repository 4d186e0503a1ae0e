using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Internal helper for unit formatting operations used by the quantities system.
/// </summary>
internal static class UnitFormatting
{
	/// <summary>
	/// Converts a UnitsNet unit enum value to its human-readable string abbreviation.
	/// </summary>
	/// <param name="unit">The UnitsNet unit enum value (e.g. <c>AreaUnit.SquareMeter</c>).</param>
	/// <returns>The display abbreviation (e.g. <c>m²</c>), or the enum member's name for
	/// units without a fixed abbreviation.</returns>
	public static string GetUnitString(Enum unit)
	{
		// Each arm is a typed constant pattern, so it matches only an enum of that type with that
		// value, and two unit enums sharing an underlying number cannot collide. Unlisted units
		// fall back to the member name, e.g. "KilonewtonPerMeter". The unit must not be null,
		// since the discard arm calls ToString on it.
		return unit switch
		{
			AreaUnit.SquareCentimeter => "cm²",
			AreaUnit.SquareMeter => "m²",
			AreaUnit.SquareMillimeter => "mm²",
			LengthUnit.Centimeter => "cm",
			LengthUnit.Millimeter => "mm",
			LengthUnit.Meter => "m",
			VolumeUnit.CubicCentimeter => "cm³",
			VolumeUnit.CubicMillimeter => "mm³",
			VolumeUnit.CubicMeter => "m³",
			AreaMomentOfInertiaUnit.MillimeterToTheFourth => "mm⁴",
			AreaMomentOfInertiaUnit.MeterToTheFourth => "m⁴",
			PressureUnit.Megapascal => "MPa",
			PressureUnit.MeganewtonPerSquareMeter => "MPa",
			PressureUnit.Kilopascal => "kPa",
			PressureUnit.Pascal => "Pa",
			PressureUnit.NewtonPerSquareMillimeter => "N/mm²",
			PressureUnit.Gigapascal => "GPa",
			ForceUnit.Kilonewton => "kN",
			ForceUnit.Newton => "N",
			ForceUnit.Meganewton => "MN",
			TorqueUnit.KilonewtonMeter => "kN·m",
			TorqueUnit.KilonewtonMillimeter => "kN·mm",
			TorqueUnit.NewtonMeter => "N·m",
			TorqueUnit.NewtonMillimeter => "N·mm",
			AngleUnit.Degree => "°",
			AngleUnit.Radian => "rad",
			_ => unit.ToString(),
		};
	}

	/// <summary>
	/// Gets the preferred unit from <see cref="UnitPreferences"/> for the given
	/// <see cref="IQuantity"/>'s type.
	/// </summary>
	/// <typeparam name="T">The quantity type (e.g. <c>Length</c>, <c>Area</c>).</typeparam>
	/// <param name="prefs">The unit preferences configuration.</param>
	/// <returns>The unit enum value to display, e.g. <c>LengthUnit.Millimeter</c>.</returns>
	public static Enum GetPreferredUnit<T>(UnitPreferences prefs) where T : IQuantity
	{
		// Dispatch is by the simple type name of T, not by the type itself. A quantity type
		// without an arm here throws NotSupportedException at run time rather than failing to
		// compile.
		return typeof(T).Name switch
		{
			nameof(Area) => prefs.Area,
			nameof(Length) => prefs.Length,
			nameof(Volume) => prefs.Volume,
			nameof(AreaMomentOfInertia) => prefs.AreaMomentOfInertia,
			nameof(Pressure) => prefs.Pressure,
			nameof(Force) => prefs.Force,
			nameof(Torque) => prefs.Torque,
			nameof(Angle) => prefs.Angle,
			_ => throw new NotSupportedException("Unit preferences not defined for " + typeof(T).Name),
		};
	}

	/// <summary>
	/// Converts the given UnitsNet <see cref="IQuantity"/> to the target display unit.
	/// </summary>
	/// <typeparam name="T">The quantity type (e.g. <c>Length</c>, <c>Area</c>).</typeparam>
	/// <param name="quantity">The quantity value to convert.</param>
	/// <param name="targetUnit">The target display unit enum (e.g. <c>LengthUnit.Millimeter</c>).</param>
	/// <returns>The quantity value expressed in the target unit.</returns>
	public static double ConvertTo<T>(T quantity, Enum targetUnit) where T : IQuantity
	{
		// Only the number is returned and the unit is dropped: a Length of 2 m with
		// LengthUnit.Millimeter gives 2000. A target unit from a different quantity makes UnitsNet
		// throw.
		return quantity.As(targetUnit);
	}
}
