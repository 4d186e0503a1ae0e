using System.Collections.Generic;

namespace ZalroNo.Section.DomainObjects.Expressions;

// ===========================================
// IntegralExpr - Area integral of stress (output)
// ===========================================

/// <summary>
/// Represents a computed integral result from stress over a cross-section area.
/// E.g., ∫ σ_ck,n dA = 1.6 MPa × m²
/// </summary>
public record IntegralExpr(
    string Integrand,
    double Value,
    string? Unit = null) : Expr
{
    /// <summary>
    /// The value is stored, not recomputed from the integrand.
    /// </summary>
    public string Integrand { get; } = Integrand;
    public double Value { get; } = Value;
    public string? Unit { get; } = Unit;

    // Output only - not a variable
    public override double Evaluate() => Value;

    /// <summary>
    /// The integrand is inserted as given, so it must already be LaTeX.
    /// </summary>
    public override string ToSymbol() => $"\\int_A {Integrand}";

    /// <summary>
    /// An integral is a leaf with no children.
    /// </summary>
    public override IReadOnlyList<Expr> Children => [];

    public override string ToNumeric(bool showUnits) =>
        FormatWithUnit(Value, Unit, showUnits);

    /// <summary>
    /// No stated decimals or scale factor applies, unlike NamedExpr.
    /// </summary>
    public override string Result =>
        FormatResult(Value, Unit);

    public override string ResultPlainText =>
        FormatResultPlainText(Value, Unit);

    // LaTeX for the result's unit component — "MPa·m²" → "MPa \cdot m^{2}" —
    // as NamedExpr does
    public override string? ResultUnit =>
        Unit is not null ? FormatUnitForLatex(Unit) : null;
}
