using System;
using UnitsNet;

#nullable enable

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
///     Input value wrapper. Lazy-evaluates on first access.
///     Implicit conversion to T allows usage in formulas without explicit Value access.
/// </summary>
public readonly struct CalcInput<T> : ICalcResult where T : IQuantity
{
    private readonly Var _expr;
    private readonly Lazy<T> _value;
    public CalcInput(Var expr, Enum unit)
    {
        _expr = expr;
        // With PublicationOnly, threads that race on first access may each evaluate, and the first
        // result is kept. A failed evaluation is not cached and runs again on the next access. The
        // cast throws if the unit's quantity type is not T.
        _value = new Lazy<T>(() => (T)Quantity.From(expr.Evaluate(), unit),
            System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    /// <summary>Symbol string (e.g. "h").</summary>
    public string Symbol => _expr.ToSymbol();

    /// <summary>Numeric + unit, split with \; SI annotation eagerly, converted value on access.</summary>
    public string Result => _expr.Result;

    /// <summary>Plain text result for terminal display.</summary>
    public string ResultPlainText => _expr.ResultPlainText;

    /// <summary>Evaluated quantity value; computed on first access.</summary>
    public T Value => _value.Value;

    /// <summary>The underlying expression for composition.</summary>
    public Expr Expr => _expr;

    /// <summary>Implicit conversion to T for use in formulas.</summary>
    public static implicit operator T(CalcInput<T> calc) => calc.Value;
}
