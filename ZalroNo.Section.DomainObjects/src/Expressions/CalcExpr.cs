using System;

#nullable enable

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
///     A plain calculation result. Lazy-evaluates on first access.
///     Implicit conversion to double allows using CalcResult directly
///     in Quantity.From, formulas, and comparisons without explicit .Value access.
/// </summary>
public readonly struct CalcExpr
{
    private readonly Expr _expr;
    private readonly Lazy<double> _value;

    public CalcExpr(Expr expr, double siConversionFactor = 1.0)
    {
        _expr = expr;
        // The evaluated value is divided by the factor. For example, 2500 with a factor of 1000
        // gives 2.5. This Lazy uses the default thread-safe mode, so an exception thrown on first
        // access is cached and thrown again.
        _value = new Lazy<double>(() => expr.Evaluate() / siConversionFactor);
    }

    /// <summary>Creates a CalcResult from a constant value with no symbolic derivation.</summary>
    public static CalcExpr FromValue(double value) => new(new Const(value), 1.0);

    /// <summary>The underlying expression.</summary>
    public Expr Expr => _expr;

    /// <summary>Evaluated value in SI; computed on first access.</summary>
    public double Value => _value.Value;

    /// <summary>Implicit conversion to double for use in Quantity.From, formulas, and comparisons.</summary>
    public static implicit operator double(CalcExpr calc) => calc.Value;
}
