using System.Diagnostics;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.NumericExtensions;

/// <summary>
/// Provides extension methods for converting numeric values to common UnitsNet unit types, such as length,
/// force, pressure, and volume, enabling fluent unit conversions on double and int values.
/// </summary>
/// <remarks>These extension methods simplify working with physical quantities by allowing expressive
/// conversions from numeric values to strongly-typed unit instances. All methods are safe for concurrent use,
/// as they operate on value types. Use these methods to improve code clarity when handling unit-based
/// calculations.</remarks>
[DebuggerStepThrough]
public static class UnitsNetExtensions
{
    #region Length Meters & Millimeters Extensions
    #region double

    /// <summary>
    /// Creates a length unit from a double value representing meters.
    /// </summary>
    /// <param name="value">The numeric value expressed in meters.</param>
    /// <returns>A length unit representing the specified number of meters.</returns>
    #region Length.Meters
    public static Length Meters(this double value) => Length.FromMeters(value);
    #endregion

    /// <summary>
    /// Creates a length unit from the specified number of millimeters.
    /// </summary>
    /// <param name="value">The numeric value representing the length in millimeters.</param>
    /// <returns>A length unit representing the specified number of millimeters.</returns>
    #region Length.Millimeters
    public static Length Millimeters(this double value) => Length.FromMillimeters(value);
    #endregion

    #endregion double
    #region int

    /// <summary>
    /// Converts the specified integer value to a Length instance representing the same number of meters.
    /// </summary>
    /// <param name="value">The integer value to convert, interpreted as meters.</param>
    /// <returns>A Length instance representing the specified number of meters.</returns>
    #region Length.Meters
    public static Length Meters(this int value) => Length.FromMeters(value);
    #endregion

    /// <summary>
    /// Converts the specified integer value from millimeters to a Length instance.
    /// </summary>
    /// <param name="value">The integer value representing the length in millimeters.</param>
    /// <returns>A Length instance representing the equivalent length in millimeters.</returns>
    #region Length.Millimeters
    public static Length Millimeters(this int value) => Length.FromMillimeters(value);
    #endregion

    #endregion int
    #endregion Length Meters & Millimeters Extensions
    #region Force Newtons & Kilonewtons Extensions
    #region double

    /// <summary>
    /// Creates a force value from a number of newtons.
    /// </summary>
    /// <param name="value">The numeric value expressed in newtons.</param>
    /// <returns>A force value representing the specified number of newtons.</returns>
    #region Force.Newtons
    public static Force Newtons(this double value) => Force.FromNewtons(value);
    #endregion

    /// <summary>
    /// Creates a force value from a number of kilonewtons.
    /// </summary>
    /// <param name="value">The number of kilonewtons.</param>
    /// <returns>A force value representing the specified number of kilonewtons.</returns>
    #region Force.Kilonewtons
    public static Force Kilonewtons(this double value) => Force.FromKilonewtons(value);
    #endregion

    #endregion double
    #region int

    /// <summary>
    /// Converts the specified number of newtons to a Force object.
    /// </summary>
    /// <param name="value">The number of newtons to convert.</param>
    /// <returns>A Force object representing the specified number of newtons.</returns>
    #region Force.Newtons
    public static Force Newtons(this int value) => Force.FromNewtons(value);
    #endregion

    /// <summary>
    /// Converts the specified number of kilonewtons to a Force instance.
    /// </summary>
    /// <param name="value">The number of kilonewtons to convert.</param>
    /// <returns>A Force instance representing the specified number of kilonewtons.</returns>
    #region Force.Kilonewtons
    public static Force Kilonewtons(this int value) => Force.FromKilonewtons(value);
    #endregion 

    #endregion int
    #endregion Force Newtons & Kilonewtons Extensions
    #region Pressure Pascals, Megapascals & Gigapascals Extensions
    #region double

    /// <summary>
    /// Converts a numeric value representing pressure in pascals to a Pressure instance.
    /// </summary>
    /// <param name="value">The numeric value to convert, expressed in pascals (Pa).</param>
    /// <returns>A Pressure instance representing the specified pressure in pascals.</returns>
    #region Pressure.Pascals
    public static Pressure Pascals(this double value) => Pressure.FromPascals(value);
    #endregion

    /// <summary>
    /// Converts a value in megapascals (MPa) to a Pressure object.
    /// </summary>
    /// <param name="value">The pressure value, in megapascals.</param>
    /// <returns>A Pressure object representing the specified value in megapascals.</returns>
    #region Pressure.Megapascals
    public static Pressure Megapascals(this double value) => Pressure.FromMegapascals(value);
    #endregion

    /// <summary>
    /// Creates a pressure measurement from the specified number of gigapascals (GPa).
    /// </summary>
    /// <param name="value">A double-precision floating-point number representing the pressure in gigapascals.</param>
    /// <returns>A Pressure object representing the specified pressure in gigapascals.</returns>
    #region Pressure.Gigapascals
    public static Pressure Gigapascals(this double value) => Pressure.FromGigapascals(value);
    #endregion

    #endregion double
    #region int

    /// <summary>
    /// Converts the specified numeric value to a Pressure object representing pressure in pascals.
    /// </summary>
    /// <param name="value">The numeric value to convert, expressed in pascals (Pa).</param>
    /// <returns>A Pressure object representing the specified pressure in pascals.</returns>
    #region Pressure.Pascals
    public static Pressure Pascals(this int value) => Pressure.FromPascals(value);
    #endregion

    /// <summary>
    /// Converts the specified pressure value in megapascals (MPa) to a Pressure object.
    /// </summary>
    /// <param name="value">The pressure value, in megapascals.</param>
    /// <returns>A Pressure object representing the specified value in megapascals.</returns>
    #region Pressure.Megapascals
    public static Pressure Megapascals(this int value) => Pressure.FromMegapascals(value);
    #endregion

    /// <summary>
    /// Converts a pressure value expressed in gigapascals (GPa) to a Pressure instance.
    /// </summary>
    /// <param name="value">The pressure value, in gigapascals, to convert.</param>
    /// <returns>A Pressure instance representing the specified pressure in gigapascals.</returns>
    #region Pressure.Gigapascals
    public static Pressure Gigapascals(this int value) => Pressure.FromGigapascals(value);
    #endregion

    #endregion int
    #endregion Pressure Pascals, Megapascals & Gigapascals Extensions
    #region ForcePerLength KilonewtonsPerMeter Extensions
    #region doule KilonewtonsPerMeter Extensions
    /// <summary>
    /// Converts a value expressed in kilonewtons per meter to a ForcePerLength instance.
    /// </summary>
    /// <param name="value">The numeric value, in kilonewtons per meter, to convert.</param>
    /// <returns>A ForcePerLength instance representing the specified value in kilonewtons per meter.</returns>
    #region ForcePerLength.KilonewtonsPerMeter
    public static ForcePerLength KilonewtonsPerMeter(this double value) => ForcePerLength.FromKilonewtonsPerMeter(value);
    #endregion
    #endregion double
    #region int KilonewtonsPerMeter Extensions
    /// <summary>
    /// Converts the specified numeric value, expressed in kilonewtons per meter, into a ForcePerLength object.
    /// </summary>
    /// <param name="value">The numeric value to convert, representing force per unit length in kilonewtons per meter.</param>
    /// <returns>A ForcePerLength object representing the specified value in kilonewtons per meter.</returns>
    #region ForcePerLength.KilonewtonsPerMeter
    public static ForcePerLength KilonewtonsPerMeter(this int value) => ForcePerLength.FromKilonewtonsPerMeter(value);
    #endregion
    #endregion int
    #endregion ForcePerLength KilonewtonsPerMeter Extensions
    #region Torque NewtonMeters & KilonewtonMeters Extensions
    #region double

    /// <summary>
    /// Converts a numeric value, representing torque in newton meters, to a Torque object.
    /// </summary>
    /// <param name="value">The torque value in newton meters to convert.</param>
    /// <returns>A Torque object representing the specified value in newton meters.</returns>
    #region Torque.NewtonMeters
    public static Torque NewtonMeters(this double value) => Torque.FromNewtonMeters(value);
    #endregion

    /// <summary>
    /// Converts the specified torque value in kilonewton-meters to an equivalent torque measurement.
    /// </summary>
    /// <param name="value">The torque value, expressed in kilonewton-meters (kN·m), to convert.</param>
    /// <returns>A Torque object representing the specified value in kilonewton-meters.</returns>
    #region Torque.KilonewtonMeters
    public static Torque KilonewtonMeters(this double value) => Torque.FromKilonewtonMeters(value);
    #endregion

    #endregion double
    #region int

    /// <summary>
    /// Converts the specified numeric value, representing newton meters, into an equivalent torque value.
    /// </summary>
    /// <param name="value">The numeric value, in newton meters, to convert to a torque value.</param>
    /// <returns>A Torque instance representing the specified value in newton meters.</returns>
    #region Torque.NewtonMeters
    public static Torque NewtonMeters(this int value) => Torque.FromNewtonMeters(value);
    #endregion

    /// <summary>
    /// Converts the specified numeric value, expressed in kilonewton meters, into an equivalent torque value.
    /// </summary>
    /// <param name="value">The numeric value to convert, representing torque in kilonewton meters (kN·m).</param>
    /// <returns>A Torque instance representing the specified value in kilonewton meters.</returns>
    #region Torque.KilonewtonMeters
    public static Torque KilonewtonMeters(this int value) => Torque.FromKilonewtonMeters(value);
    #endregion

    #endregion int
    #endregion Torque NewtonMeters & KilonewtonMeters Extensions
    #region Area SquareMeters & SquareMillimeters Extensions
    #region double   

    /// <summary>
    /// Converts a value expressed in square meters to an Area instance.
    /// </summary>
    /// <param name="value">The numeric value representing the area in square meters.</param>
    /// <returns>An Area instance representing the specified value in square meters.</returns>
    #region Area.SquareMeters
    public static Area SquareMeters(this double value) => Area.FromSquareMeters(value);
    #endregion

    /// <summary>
    /// Converts a numeric value representing an area in square millimeters to an Area instance.
    /// </summary>
    /// <param name="value">The numeric value representing the area in square millimeters.</param>
    /// <returns>An Area instance representing the specified value in square millimeters.</returns>
    #region Area.SquareMillimeters
    public static Area SquareMillimeters(this double value) => Area.FromSquareMillimeters(value);
    #endregion

    #endregion double
    #region int

    /// <summary>
    /// Converts the specified numeric value, representing an area in square meters, to an Area instance.
    /// </summary>
    /// <param name="value">The numeric value to convert, expressed in square meters.</param>
    /// <returns>An Area instance representing the specified area in square meters.</returns>
    #region Area.SquareMeters
    public static Area SquareMeters(this int value) => Area.FromSquareMeters(value);
    #endregion

    /// <summary>
    /// Converts a numeric value representing an area in square millimeters to an Area instance.
    /// </summary>
    /// <param name="value">The area, in square millimeters, to convert.</param>
    /// <returns>An Area instance representing the specified area in square millimeters.</returns>
    #region Area.SquareMillimeters
    public static Area SquareMillimeters(this int value) => Area.FromSquareMillimeters(value);
    #endregion

    #endregion int
    #endregion Area SquareMeters & SquareMillimeters Extensions
    #region Volume CubicMeters & CubicMillimeters Extensions
    #region double   

    /// <summary>
    /// Converts a value expressed in cubic meters to a Volume instance.
    /// </summary>
    /// <param name="value">The numeric value representing the volume in cubic meters.</param>
    /// <returns>A Volume object representing the specified value in cubic meters.</returns>
    #region Volume.CubicMeters
    public static Volume CubicMeters(this double value) => Volume.FromCubicMeters(value);
    #endregion

    /// <summary>
    /// Converts a numeric value representing a volume in cubic millimeters to a Volume instance.
    /// </summary>
    /// <param name="value">The numeric value representing the volume in cubic millimeters.</param>
    /// <returns>A Volume instance representing the specified value in cubic millimeters.</returns>
    #region Volume.CubicMillimeters
    public static Volume CubicMillimeters(this double value) => Volume.FromCubicMillimeters(value);
    #endregion

    #endregion double
    #endregion Volume CubicMeters & CubicMillimeters Extensions
    #region Density KilogramsPerCubicMeter Extensions
    #region doule

    /// <summary>
    /// Converts a numeric value representing density in kilograms per cubic meter to a Density instance.
    /// </summary>
    /// <param name="value">The density value, in kilograms per cubic meter, to convert.</param>
    /// <returns>A Density instance representing the specified value in kilograms per cubic meter.</returns>
    #region Density.KilogramsPerCubicMeter
    public static Density KilogramsPerCubicMeter(this double value) => Density.FromKilogramsPerCubicMeter(value);
    #endregion
    #endregion double
    #region int

    /// <summary>
    /// Converts the specified numeric value, expressed in kilograms per cubic meter, to a Density instance.
    /// </summary>
    /// <param name="value">The numeric value representing density in kilograms per cubic meter.</param>
    /// <returns>A Density instance representing the specified value in kilograms per cubic meter.</returns>
    #region Density.KilogramsPerCubicMeter
    public static Density KilogramsPerCubicMeter(this int value) => Density.FromKilogramsPerCubicMeter(value);
    #endregion
    #endregion int
    #endregion Density KilogramsPerCubicMeter Extensions
    #region AreaMomentOfInertia MetersToTheFourth & MillimetersToTheFourth Extensions
    #region double

    /// <summary>
    /// Converts a double-precision floating-point number to an AreaMomentOfInertia instance representing the area moment of inertia in meters to the fourth power.
    /// </summary>
    /// <param name="value">A double-precision floating-point number that represents the area moment of inertia in meters to the fourth power.</param>
    /// <returns>An instance of AreaMomentOfInertia initialized with the specified value in meters to the fourth power.</returns>
    #region AreaMomentOfInertia.MetersToTheFourth
    public static AreaMomentOfInertia MetersToTheFourth(this double value) => AreaMomentOfInertia.FromMetersToTheFourth(value);
    #endregion

    /// <summary>
    /// Converts a value in millimeters to the fourth power to an AreaMomentOfInertia instance.
    /// </summary>
    /// <param name="value">A double-precision floating-point number that represents the area moment of inertia in millimeters to the fourth power.</param>
    /// <returns>An instance of AreaMomentOfInertia initialized with the specified value in millimeters to the fourth power.</returns>
    #region AreaMomentOfInertia.MillimetersToTheFourth
    public static AreaMomentOfInertia MillimetersToTheFourth(this double value) => AreaMomentOfInertia.FromMillimetersToTheFourth(value);
    #endregion
    #endregion double

    #endregion AreaMomentOfInertia MetersToTheFourth & MillimetersToTheFourth Extensions
    #region Angle Radians & Degrees Extensions
    #region double

    /// <summary>
    /// Converts a numeric value representing the length of a portion of a circle expressed in radians to an equivalent Angle.
    /// </summary>
    /// <param name="value">A double-precision floating-point number that represents the length of a portion of a circle of radius one, in radians.</param>
    /// <returns>An Angle instance whose value is the same as the specified number of radians.</returns>
    #region Angle.Radians
    public static Angle Radians(this double value) => Angle.FromRadians(value);
    #endregion

    /// <summary>
    /// Converts a value expressed in degrees to the equivalent angle.
    /// </summary>
    /// <param name="value">A double-precision floating-point number that represents an angle expressed in degrees.</param>
    /// <returns>An Angle instance whose value is the same as the specified number of degrees.</returns>
    #region Angle.Degrees
    public static Angle Degrees(this double value) => Angle.FromDegrees(value);
    #endregion

    #endregion double
    #region int

    /// <summary>
    /// Converts a numeric value representing the length of a portion of a circle expressed in radians to an equivalent Angle.
    /// </summary>
    /// <param name="value">An integer that represents the length of a portion of the circumference of a circle as a fraction of its radius, expressed in radians.</param>
    /// <returns>An Angle instance whose value is the same as the specified number of radians.</returns>
    #region Angle.Radians
    public static Angle Radians(this int value) => Angle.FromRadians(value);
    #endregion

    /// <summary>
    /// Converts a numeric value representing degrees to an equivalent Angle object.
    /// </summary>
    /// <param name="value">An integer that represents an angle expressed in degrees.</param>
    /// <returns>An Angle instance whose value is the same as the specified number of degrees.</returns>
    #region Angle.Degrees
    public static Angle Degrees(this int value) => Angle.FromDegrees(value);
    #endregion

    #endregion int
    #endregion Angle Radians & Degrees Extensions
    #region Torque Pow & Sqrt Extensions
    /// <summary>
    /// Raises the torque value to the specified power.
    /// </summary>
    /// <param name="this">The torque value to exponentiate.</param>
    /// <param name="pow">The exponent to which the torque value is raised.</param>
    /// <returns>A new Torque object representing the result of the exponentiation operation.</returns>
    public static Torque Pow(this Torque @this, int pow)
        => new(@this.Value.Pow(pow), @this.Unit);

    /// <summary>
    /// Returns a new torque value representing the square root of the specified torque.
    /// </summary>
    /// <param name="this">The torque value for which to compute the square root.</param>
    /// <returns>A torque object containing the square root of the input value, expressed in the same unit.</returns>
    public static Torque Sqrt(this Torque @this)
        => new(@this.Value.Sqrt(), @this.Unit);

    #endregion Torque Pow & Sqrt Extensions
}
