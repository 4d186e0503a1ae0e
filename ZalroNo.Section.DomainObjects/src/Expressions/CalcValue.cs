using System;
using UnitsNet;

#nullable enable

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
///     Result of evaluating a calculated expression.
///     Lazy-evaluates on first access and implicitly converts to T for use in formulas.
/// </summary>
public readonly struct CalcValue<T> : ICalcResult where T : IQuantity
{
    private readonly NamedExpr _expr;
    private readonly Lazy<T> _value;

    /// <summary>The underlying named expression.</summary>
    public Expr Expr => _expr;
    public CalcValue(NamedExpr expr, Enum unit)
    {
        _expr = expr;
        // Evaluation is deferred and uses the same PublicationOnly rules as CalcInput. The unit
        // enum must belong to quantity type T, or the cast fails on first access.
        _value = new Lazy<T>(() => (T)Quantity.From(expr.Evaluate(), unit),
            System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    /// <summary>LaTeX symbol name (e.g. \sigma_\phi, F_comp).</summary>
    public string Symbol => _expr.ToSymbol();

    /// <summary>Symbolic LaTeX representation of the expression formula.</summary>
    public string Symbolic => _expr.Symbolic;

    /// <summary>Numeric LaTeX representation with current design parameters substituted.</summary>
    public string Numeric => _expr.Numeric;

    /// <summary>Evaluated result string with \; \mathrm{SI_Name} annotation, eager.</summary>
    public string Result => _expr.Result;

    /// <summary>Plain text result with unicode SI annotation for terminal display.</summary>
    public string ResultPlainText => _expr.ResultPlainText;

    /// <summary>Evaluated quantity value; computed on first access.</summary>
    public T Value => _value.Value;

    /// <summary>Implicit conversion to T allows using CalcResult in formulas without explicit Value access.</summary>
    public static implicit operator T(CalcValue<T> calc)
    {
        return calc.Value;
    }

    /// <summary>
    /// The result keeps the evaluated unit. For example, 12 kN / 4 gives 3 kN. A divisor of zero
    /// follows double arithmetic and gives infinity or NaN.
    /// </summary>
    public static T operator /(CalcValue<T> calc, double divisor)
    {
        var v = calc.Value;
        return (T)Quantity.From((double)v.Value / divisor, v.Unit);
    }

    /// <summary>
    /// Scaling keeps the evaluated unit. For example, 2.5 m * 2 gives 5 m.
    /// </summary>
    public static T operator *(CalcValue<T> calc, double multiplier)
    {
        var v = calc.Value;
        return (T)Quantity.From((double)v.Value * multiplier, v.Unit);
    }

    public static T operator *(double multiplier, CalcValue<T> calc)
    {
        // This uses the operator above, so both operand orders give the same result.
        return calc * multiplier;
    }
}
