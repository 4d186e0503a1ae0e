using System;
using System.Collections.Generic;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// A leaf: a symbol bound to one UnitsNet quantity, with no children, so every tree walk stops
/// here.
/// </summary>
public record QuantityVar<T>(SymbolDef Symbol, T Quantity) : Expr, IQuantityVar where T : IQuantity
{
    public QuantityVar(string symbol, T quantity) : this((SymbolDef)symbol, quantity) { }
    /// <summary>
    /// Evaluate yields the value in the quantity's own stored unit, unconverted, while every
    /// displayed form converts to the preferred unit first.
    /// </summary>
    public override double Evaluate() => (double)Quantity.Value;
    public override IReadOnlyList<Expr> Children => [];
    public override string ToSymbol() => Symbol.ToLaTeX();
    public string ToSymbolic(string? subscriptSuffix) => Symbol.ToLaTeX(subscriptSuffix);
    /// <summary>
    /// With no preferences given this uses UnitPreferences.Default, the same source as the Result
    /// properties.
    /// </summary>
    public override string ToNumeric(bool showUnits) => ToNumeric(UnitPreferences.Default, showUnits);

    // Routes the value through ConvertTo so it is shown in the preferred unit
    // rather than in the quantity's stored unit.
    protected override double? SubstitutedValue => UnitFormatting.ConvertTo(Quantity, UnitFormatting.GetPreferredUnit<T>(UnitPreferences.Default));

    public override string ToNumeric(UnitPreferences prefs, bool showUnits)
    {
        var targetUnit = UnitFormatting.GetPreferredUnit<T>(prefs);
        return ToNumeric(targetUnit, showUnits);
    }

    /// <summary>
    /// One target unit drives both the converted number and its label, so the two cannot disagree.
    /// </summary>
    public string ToNumeric(Enum targetUnit, bool showUnits)
    {
        var valueInTarget = UnitFormatting.ConvertTo(Quantity, targetUnit);
        var unitString = UnitFormatting.GetUnitString(targetUnit);
        return FormatWithUnit(valueInTarget, unitString, showUnits);
    }

    /// <summary>
    /// The Result family always reads UnitPreferences.Default, never caller preferences, so it can
    /// differ from ToNumeric(prefs, …) when those preferences differ from the default.
    /// </summary>
    public override string Result
    {
        get
        {
            var unit = UnitFormatting.GetPreferredUnit<T>(UnitPreferences.Default);
            var converted = UnitFormatting.ConvertTo(Quantity, unit);
            var unitString = UnitFormatting.GetUnitString(unit);
            return FormatResult(converted, unitString);
        }
    }

    // Plain-text variant of Result: structured token scans (prefix-ratio) see the
    // numeric N.X rather than the \SI LaTeX building blocks.
    public override string ResultPlainText
    {
        get
        {
            var unit = UnitFormatting.GetPreferredUnit<T>(UnitPreferences.Default);
            var converted = UnitFormatting.ConvertTo(Quantity, unit);
            var unitString = UnitFormatting.GetUnitString(unit);
            return FormatResultPlainText(converted, unitString);
        }
    }

    // SVT operand split — see FormatValue. Read by ConversionStep.BuildingBlocks; keeps the
    // emitted body free of preset escapes that vanish inside a formula insert's math container.
    public override string ResultValue
    {
        get
        {
            var unit = UnitFormatting.GetPreferredUnit<T>(UnitPreferences.Default);
            return FormatValue(UnitFormatting.ConvertTo(Quantity, unit));
        }
    }

    // The bare \si* macro for this quantity's preferred unit — the denominator-shape companion
    // ResultValue lacks (ConversionStep.ArithmeticBlocks). Unnormalised: a temperature's °C macro is the
    // delta (kelvin) magnitude, so \si{\celsius} must not rewrite to \kelvin.
    public override string ResultUnit =>
        FormatUnitForLatex(UnitFormatting.GetUnitString(UnitFormatting.GetPreferredUnit<T>(UnitPreferences.Default)));
}
