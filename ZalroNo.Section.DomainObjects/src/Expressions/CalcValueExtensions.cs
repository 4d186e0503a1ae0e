/*
 * Exposes each UnitsNet quantity wrapped in a CalcValue<T> in specific units, so callers can write
 * calc.Kilonewtons instead of calc.Value.Kilonewtons. Each block targets one quantity type, and
 * each property reads the wrapped Value and returns its magnitude in the named unit. UnitsNet does
 * the conversion on every access, and nothing is cached or stored. The results are doubles, so
 * they carry ordinary floating-point rounding. The blocks share no state and can be read in any
 * order.
 */
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Uses C# extension blocks, so the members below appear as instance properties on the matching
/// CalcValue&lt;T&gt; instead of as static helper methods. A property is only offered when T is the
/// quantity type of its block.
/// </summary>
public static class CalcValueExtensions
{
    // -------------------------------------------------------------------------
    // Force
    // -------------------------------------------------------------------------

    extension(CalcValue<Force> calc)
    {
        // Converts from whatever unit the Force was built in. For example, 1 kN gives Kilonewtons
        // 1, Newtons 1000 and Meganewtons 0.001.
        public double Kilonewtons => calc.Value.Kilonewtons;
        public double Newtons => calc.Value.Newtons;
        public double Meganewtons => calc.Value.Meganewtons;
        public double Millinewtons => calc.Value.Millinewtons;
        public double Micronewtons => calc.Value.Micronewtons;
        public double KilogramsForce => calc.Value.KilogramsForce;
        public double TonnesForce => calc.Value.TonnesForce;
        public double Poundals => calc.Value.Poundals;
        // Reports imperial and US customary force units using UnitsNet's fixed conversion factors,
        // regardless of which unit the value was created with.
        public double PoundsForce => calc.Value.PoundsForce;
        public double OunceForce => calc.Value.OunceForce;
        public double KilopoundsForce => calc.Value.KilopoundsForce;
        public double ShortTonsForce => calc.Value.ShortTonsForce;
    }

    // -------------------------------------------------------------------------
    // Torque
    // -------------------------------------------------------------------------

    extension(CalcValue<Torque> calc)
    {
        // Torque combines force and lever arm, so both factors scale the result. For example, 1
        // kN·m gives NewtonMillimeters 1,000,000, because it is 1000 N times 1000 mm.
        public double KilonewtonMeters => calc.Value.KilonewtonMeters;
        public double NewtonMeters => calc.Value.NewtonMeters;
        public double NewtonMillimeters => calc.Value.NewtonMillimeters;
        public double NewtonCentimeters => calc.Value.NewtonCentimeters;
        public double MeganewtonMeters => calc.Value.MeganewtonMeters;
        public double KilonewtonCentimeters => calc.Value.KilonewtonCentimeters;
        public double KilonewtonMillimeters => calc.Value.KilonewtonMillimeters;
        // Converts to units based on kilogram-force and tonne-force through UnitsNet's
        // standard-gravity factors, so the results are not whole multiples of the newton-based
        // values.
        public double KilogramForceMeters => calc.Value.KilogramForceMeters;
        public double KilogramForceCentimeters => calc.Value.KilogramForceCentimeters;
        public double KilogramForceMillimeters => calc.Value.KilogramForceMillimeters;
        public double TonneForceMeters => calc.Value.TonneForceMeters;
        public double TonneForceCentimeters => calc.Value.TonneForceCentimeters;
        public double TonneForceMillimeters => calc.Value.TonneForceMillimeters;
        public double PoundForceFeet => calc.Value.PoundForceFeet;
        public double PoundForceInches => calc.Value.PoundForceInches;
    }

    // -------------------------------------------------------------------------
    // Pressure / Stress
    // -------------------------------------------------------------------------

    extension(CalcValue<Pressure> calc)
    {
        // Works the same way for stress results as for fluid pressure. For example, 1 MPa gives
        // Pascals 1,000,000 and Kilopascals 1000.
        public double Megapascals => calc.Value.Megapascals;
        public double Pascals => calc.Value.Pascals;
        public double Kilopascals => calc.Value.Kilopascals;
        public double Gigapascals => calc.Value.Gigapascals;
        public double Hectopascals => calc.Value.Hectopascals;
        public double Bars => calc.Value.Bars;
        public double Millibars => calc.Value.Millibars;
        public double Atmospheres => calc.Value.Atmospheres;
        public double TechnicalAtmospheres => calc.Value.TechnicalAtmospheres;
        public double PoundsForcePerSquareInch => calc.Value.PoundsForcePerSquareInch;
        public double KilopoundsForcePerSquareInch => calc.Value.KilopoundsForcePerSquareInch;

        // Newtons-per-area variants (useful for stress results)
        public double NewtonsPerSquareMeter => calc.Value.NewtonsPerSquareMeter;
        // Numerically equals Megapascals, because 1 N/mm² is 1 MPa. For example, 250 MPa reads as
        // 250 here.
        public double NewtonsPerSquareMillimeter => calc.Value.NewtonsPerSquareMillimeter;
        public double NewtonsPerSquareCentimeter => calc.Value.NewtonsPerSquareCentimeter;
        public double KilogramsForcePerSquareMeter => calc.Value.KilogramsForcePerSquareMeter;
        public double KilogramsForcePerSquareCentimeter => calc.Value.KilogramsForcePerSquareCentimeter;
        public double KilogramsForcePerSquareMillimeter => calc.Value.KilogramsForcePerSquareMillimeter;
    }

    // -------------------------------------------------------------------------
    // Length
    // -------------------------------------------------------------------------

    extension(CalcValue<Length> calc)
    {
        // Scales by powers of ten across the metric members. For example, 1 m gives Millimeters
        // 1000 and Kilometers 0.001.
        public double Meters => calc.Value.Meters;
        public double Millimeters => calc.Value.Millimeters;
        public double Centimeters => calc.Value.Centimeters;
        public double Kilometers => calc.Value.Kilometers;
        public double Decimeters => calc.Value.Decimeters;
        public double Micrometers => calc.Value.Micrometers;
        public double Nanometers => calc.Value.Nanometers;
        // Converts imperial lengths by fixed factors. For example, 1 m gives roughly 39.37 Inches.
        public double Inches => calc.Value.Inches;
        public double Feet => calc.Value.Feet;
        public double Yards => calc.Value.Yards;
        public double Miles => calc.Value.Miles;
    }

    // -------------------------------------------------------------------------
    // Area
    // -------------------------------------------------------------------------

    extension(CalcValue<Area> calc)
    {
        // The factor is the square of the length factor. For example, 1 m² gives SquareMillimeters
        // 1,000,000.
        public double SquareMeters => calc.Value.SquareMeters;
        public double SquareMillimeters => calc.Value.SquareMillimeters;
        public double SquareCentimeters => calc.Value.SquareCentimeters;
        public double SquareKilometers => calc.Value.SquareKilometers;
        public double SquareDecimeters => calc.Value.SquareDecimeters;
        public double SquareMicrometers => calc.Value.SquareMicrometers;
        public double SquareInches => calc.Value.SquareInches;
        public double SquareFeet => calc.Value.SquareFeet;
        public double SquareYards => calc.Value.SquareYards;
        public double SquareMiles => calc.Value.SquareMiles;
        // Acres and hectares are land-area units, and 1 Hectares equals 10,000 SquareMeters.
        public double Acres => calc.Value.Acres;
        public double Hectares => calc.Value.Hectares;
    }

    // -------------------------------------------------------------------------
    // Volume
    // -------------------------------------------------------------------------

    extension(CalcValue<Volume> calc)
    {
        // The factor is the cube of the length factor. For example, 1 m³ gives CubicMillimeters
        // 1,000,000,000 and Liters 1000.
        public double CubicMeters => calc.Value.CubicMeters;
        public double CubicMillimeters => calc.Value.CubicMillimeters;
        public double CubicCentimeters => calc.Value.CubicCentimeters;
        public double CubicDecimeters => calc.Value.CubicDecimeters;
        public double Liters => calc.Value.Liters;
        public double Milliliters => calc.Value.Milliliters;
        public double Centiliters => calc.Value.Centiliters;
        public double Deciliters => calc.Value.Deciliters;
        public double Hectoliters => calc.Value.Hectoliters;
        public double CubicInches => calc.Value.CubicInches;
        public double CubicFeet => calc.Value.CubicFeet;
        public double CubicYards => calc.Value.CubicYards;
        // US and imperial measures of the same name differ. For example, a US gallon is smaller
        // than an imperial gallon, so the two properties return different numbers for the same
        // volume.
        public double UsGallons => calc.Value.UsGallons;
        public double UsQuarts => calc.Value.UsQuarts;
        public double UsPints => calc.Value.UsPints;
        public double UsOunces => calc.Value.UsOunces;
        public double ImperialGallons => calc.Value.ImperialGallons;
        public double ImperialQuarts => calc.Value.ImperialQuarts;
        public double ImperialPints => calc.Value.ImperialPints;
        public double ImperialOunces => calc.Value.ImperialOunces;
    }

    // -------------------------------------------------------------------------
    // AreaMomentOfInertia
    // -------------------------------------------------------------------------

    extension(CalcValue<AreaMomentOfInertia> calc)
    {
        // The factor is the length factor raised to the fourth power. For example, 1 m⁴ gives
        // MillimetersToTheFourth 1,000,000,000,000, so mm⁴ results for sections can be large.
        public double MetersToTheFourth => calc.Value.MetersToTheFourth;
        public double MillimetersToTheFourth => calc.Value.MillimetersToTheFourth;
        public double CentimetersToTheFourth => calc.Value.CentimetersToTheFourth;
        public double DecimetersToTheFourth => calc.Value.DecimetersToTheFourth;
        public double InchesToTheFourth => calc.Value.InchesToTheFourth;
        public double FeetToTheFourth => calc.Value.FeetToTheFourth;
    }

    // -------------------------------------------------------------------------
    // Angle
    // -------------------------------------------------------------------------

    extension(CalcValue<Angle> calc)
    {
        // Converts between angle units in which one full turn is 2π Radians. For example, π rad
        // gives Degrees 180, Gradians 200 and Revolutions 0.5.
        public double Radians => calc.Value.Radians;
        public double Degrees => calc.Value.Degrees;
        public double Gradians => calc.Value.Gradians;
        public double Revolutions => calc.Value.Revolutions;
        public double Milliradians => calc.Value.Milliradians;
        public double Microradians => calc.Value.Microradians;
    }

    // -------------------------------------------------------------------------
    // Mass  (occasionally useful alongside Force)
    // -------------------------------------------------------------------------

    extension(CalcValue<Mass> calc)
    {
        // Covers mass, which is distinct from the kilogram-force units above. For example, 1 tonne
        // gives Kilograms 1000.
        public double Kilograms => calc.Value.Kilograms;
        public double Grams => calc.Value.Grams;
        public double Milligrams => calc.Value.Milligrams;
        public double Micrograms => calc.Value.Micrograms;
        public double Tonnes => calc.Value.Tonnes;
        public double Pounds => calc.Value.Pounds;
        public double Ounces => calc.Value.Ounces;
        // ShortTons and LongTons are different units of about 907 kg and 1016 kg respectively, so
        // they return different values.
        public double ShortTons => calc.Value.ShortTons;
        public double LongTons => calc.Value.LongTons;
    }
}
