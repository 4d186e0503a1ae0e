using System;

using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Utilities.Extensions;
public static class UnitsNetMixins {
    [System.Diagnostics.DebuggerStepThrough]
    public static Length Meters<T>(this T value)
        where T : notnull => Length.FromMeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Length Millimeters<T>(this T value)
        where T : notnull => Length.FromMillimeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Area SquareMeters<T>(this T value)
        where T : notnull => Area.FromSquareMeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Area SquareMillimeters<T>(this T value)
        where T : notnull => Area.FromSquareMillimeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Force Newtons<T>(this T value)
        where T : notnull => Force.FromNewtons(Convert.ToDouble(value));

    /// <summary>
    /// The unit is kept as given, so 12.Kilonewtons() stays 12 kN. The label-free ToUnitValue then
    /// writes kN, so convert to newtons first if a report needs an N label.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static Force Kilonewtons<T>(this T value)
        where T : notnull => Force.FromKilonewtons(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Torque NewtonMeters<T>(this T value)
        where T : notnull => Torque.FromNewtonMeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Torque KilonewtonMeters<T>(this T value)
        where T : notnull => Torque.FromKilonewtonMeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Pressure Pascals<T>(this T value)
        where T : notnull => Pressure.FromPascals(Convert.ToDouble(value));

    /// <summary>
    /// A decimal or long argument passes through double. Digits beyond what a double holds, about
    /// 15 to 17 significant digits, are rounded away before the quantity is built.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static Pressure Megapascals<T>(this T value)
        where T : notnull => Pressure.FromMegapascals(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Pressure Gigapascals<T>(this T value)
        where T : notnull => Pressure.FromGigapascals(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static ForcePerLength NewtonsPerMeter<T>(this T value)
        where T : notnull => ForcePerLength.FromNewtonsPerMeter(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static ForcePerLength KilonewtonsPerMeter<T>(this T value)
        where T : notnull => ForcePerLength.FromKilonewtonsPerMeter(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Density KilogramsPerCubicMeter<T>(this T value)
        where T : notnull => Density.FromKilogramsPerCubicMeter(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Mass Kilograms<T>(this T value)
        where T : notnull => Mass.FromKilograms(Convert.ToDouble(value));

    /// <summary>
    /// Every quantity type these factories build has an arm in GetSpecificUnitAbbreviation, so the
    /// label-free ToUnitValue works on each of them. RotationalStiffness has an arm there but no
    /// factory in this class.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static AreaMomentOfInertia MetersToTheFourth<T>(this T value)
        where T : notnull => AreaMomentOfInertia.FromMetersToTheFourth(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Volume CubicMeters<T>(this T value)
        where T : notnull => Volume.FromCubicMeters(Convert.ToDouble(value));

    [System.Diagnostics.DebuggerStepThrough]
    public static Angle Radians<T>(this T value)
        where T : notnull => Angle.FromRadians(Convert.ToDouble(value));

    /// <summary>
    /// Returns the abbreviation of the quantity's current unit, not the base unit, e.g. "mm" for a
    /// length held in millimeters. A quantity type missing from this list throws, so any new
    /// quantity type used with ToUnitValue needs an arm here.
    /// </summary>
    public static string GetSpecificUnitAbbreviation(IQuantity quantity) => quantity.Unit switch {
        LengthUnit unit => Length.GetAbbreviation(unit),
        ForceUnit unit => Force.GetAbbreviation(unit),
        PressureUnit unit => Pressure.GetAbbreviation(unit),
        AreaUnit unit => Area.GetAbbreviation(unit),
        AreaMomentOfInertiaUnit unit => AreaMomentOfInertia.GetAbbreviation(unit),
        ForcePerLengthUnit unit => ForcePerLength.GetAbbreviation(unit),
        RotationalStiffnessUnit unit => RotationalStiffness.GetAbbreviation(unit),
        AngleUnit unit => Angle.GetAbbreviation(unit),
        TorqueUnit unit => Torque.GetAbbreviation(unit),
        DensityUnit unit => Density.GetAbbreviation(unit),
        MassUnit unit => Mass.GetAbbreviation(unit),
        VolumeUnit unit => Volume.GetAbbreviation(unit),
        _ => throw new ArgumentException("Unit type not supported or mismatched type"),
    };

    /// <summary>
    /// Labels the value with the unit it is currently held in, so convert the quantity first if a
    /// report needs a particular unit.
    /// </summary>
    public static UnitValue ToUnitValue<TUnitType>(this IQuantity<TUnitType> quantity, int mandatoryDecimals = 0, int optionalDecimals = 1, string comment = "")
        where TUnitType : struct, Enum => quantity.ToUnitValue(GetSpecificUnitAbbreviation(quantity), mandatoryDecimals, optionalDecimals, comment);

    /// <summary>
    /// The value is taken as stored, so the given unit label must match the quantity's current
    /// unit. No conversion is made.
    /// </summary>
    public static UnitValue ToUnitValue<TUnitType>(this IQuantity<TUnitType> quantity, string unit, int mandatoryDecimals = 0, int optionalDecimals = 1, string comment = "")
        where TUnitType : struct, Enum => new((double)quantity.Value, unit, mandatoryDecimals.GetFormatString(optionalDecimals), comment);

    /// <summary>
    /// An empty unit string gives a dimensionless value.
    /// </summary>
    public static UnitValue ToUnitValue(this double value, int mandatoryDecimals = 0, int optionalDecimals = 1, string comment = "") => value.ToUnitValue("", mandatoryDecimals, optionalDecimals, comment);

    /// <summary>
    /// The dimensionless overload forwards here with an empty label. The value and label are stored
    /// as given, with no check that the label matches any unit, and GetFormatString turns the two
    /// decimal counts into the format string.
    /// </summary>
    public static UnitValue ToUnitValue(this double value, string unit, int mandatoryDecimals = 0, int optionalDecimals = 1, string comment = "") => new(value, unit, mandatoryDecimals.GetFormatString(optionalDecimals), comment);
}
