using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.Model;

/// <summary>
/// Short unit helpers used by the design code: SI shorthands for numbers, and report values
/// converted to a chosen unit.
/// </summary>
public static class UnitShorthandMixins
{
    public static Length m<T>(this T value) where T : IConvertible => Length.FromMeters(Convert.ToDouble(value));

    public static Area m2<T>(this T value) where T : IConvertible => Area.FromSquareMeters(Convert.ToDouble(value));

    public static Torque Nm<T>(this T value) where T : IConvertible => Torque.FromNewtonMeters(Convert.ToDouble(value));

    /// <summary>
    /// The greater of the two quantities.
    /// </summary>
    public static TQuantity Max<TQuantity>(this TQuantity a, TQuantity b)
        where TQuantity : IQuantity, IComparable, IComparable<TQuantity> => MathHelper.Max(a, b);

    /// <summary>
    /// The quantity is converted to the given unit first; the label is that unit's abbreviation
    /// unless a symbol is given.
    /// </summary>
    public static UnitValue ToUnitValue<TUnitType>(this IQuantity<TUnitType> quantity, TUnitType unit, int mandatoryDecimals = 0,
        int optionalDecimals = 1, string? customSymbol = null) where TUnitType : struct, Enum
    {
        var converted = quantity.ToUnit(unit);
        return new((double)converted.Value, customSymbol ?? UnitsNetMixins.GetSpecificUnitAbbreviation(converted),
            mandatoryDecimals.GetFormatString(optionalDecimals));
    }
}
