using System.Collections.Generic;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DomainObjects.Expressions;

// ===========================================
// NamedExpr - Labeled quantity with evaluation
// ===========================================

/// <summary>
/// A named quantity: a symbol bound to an inner expression, with an optional
/// unit and stated decimals for its result.
/// </summary>
public record NamedExpr(
    SymbolDef Symbol,
    Expr Inner,
    string? Unit = null,
    int? MandatoryDecimals = null,
    int? OptionalDecimals = null) : Expr, ICalculatedExpr, ISymbolicExpr
{
    /// <summary>
    /// The components are redeclared get-only, so a "with" expression cannot change Symbol, Inner,
    /// Unit or either decimals count.
    /// </summary>
    public SymbolDef Symbol { get; } = Symbol;
    public Expr Inner { get; } = Inner;
    public string? Unit { get; } = Unit;
    public int? MandatoryDecimals { get; } = MandatoryDecimals;
    public int? OptionalDecimals { get; } = OptionalDecimals;

    /// <summary>
    /// The string converts to a SymbolDef through its explicit conversion, and both decimals counts
    /// stay null.
    /// </summary>
    public NamedExpr(string symbol, Expr inner, string? unit = null)
        : this((SymbolDef)symbol, inner, unit)
    {
    }

    /// <summary>
    /// Conversion factor from the inner (SI) value to the presented unit:
    /// dividing the inner value by this gives the presented value.
    /// 1.0 for ordinary named results.
    /// </summary>
    private readonly double unitScaleFactor = 1.0;

    /// <summary>
    /// Evaluate divides by this factor, so a zero factor gives infinity or NaN. Example: an inner
    /// 2500000 with factor 1000000 presents as 2.5.
    /// </summary>
    public double UnitScaleFactor
    {
        get => unitScaleFactor;
        internal init => unitScaleFactor = value;
    }

    /// <summary>
    /// Provenance of a unit-converting init; its substitution factor is appended
    /// to the substituted numbers. Null for plain named results.
    /// </summary>
    public UnitConversion? Conversion { get; internal init; }

    private sealed class EvaluatedValue(NamedExpr? of, double value)
    {
        /// <summary>
        /// Its owner is null, so it never passes the identity check in Evaluate.
        /// </summary>
        public static readonly EvaluatedValue None = new(null, 0);

        public NamedExpr? Of { get; } = of;
        public double Value { get; } = value;

        // Every cached value compares equal, so the cache never affects record equality.
        public override bool Equals(object? obj) => obj is EvaluatedValue;
        /// <summary>
        /// A constant hash keeps GetHashCode consistent with an Equals that is true for every
        /// instance.
        /// </summary>
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// <see cref="Evaluate"/> memoised by (this). The identity check, not a
    /// content key, carries the invariant: a cached value must never cross
    /// a "with" copy (new instance, fails the check).
    /// </summary>
    private EvaluatedValue _evaluated = EvaluatedValue.None;

    /// <summary>
    /// Once a value is cached, this instance returns it for its whole lifetime.
    /// </summary>
    public override double Evaluate()
    {
        var cached = _evaluated;
        if (ReferenceEquals(cached.Of, this))
            return cached.Value;
        // The cached value is already scaled to the presented unit.
        var value = Inner.Evaluate() / UnitScaleFactor;
        _evaluated = new EvaluatedValue(this, value);
        return value;
    }

    /// <summary>
    /// An optional annotation shown beside this named element in its derivation
    /// (e.g. the material for a concrete A_c).
    /// </summary>
    public string? Annotation
    {
        get => annotation;
        init => annotation = CalculationAnnotation.Validate(value);
    }

    private readonly string? annotation;

    /// <summary>
    /// An optional explanation rendered with this named element in its
    /// derivation.
    /// </summary>
    public string? Explanation
    {
        get => explanation;
        init => explanation = value;
    }

    private readonly string? explanation;

    /// <summary>
    /// How a dimensionless value displays in a derivation: Decimal (default) or
    /// Ratio.
    /// </summary>
    public RatioDisplay Display
    {
        get => display;
        init => display = value;
    }

    private readonly RatioDisplay display;

    public override IReadOnlyList<Expr> Children => [Inner];

    public override string ToSymbol() => Symbol.ToLaTeX();

    /// <summary>
    /// Symbolic expression with unevaluated constants (e.g. "(0.80 \cdot 9)/11").
    /// </summary>
    public string Symbolic => Inner.ToSymbol();

    /// <summary>
    /// Numeric expression with evaluated constants (e.g. "7.2/11").
    /// </summary>
    public string Numeric => Substituted(Inner, Inner.ToNumeric());

    /// <summary>The substituted numbers, followed by the conversion's
    /// substitution factor when there is one ("= body \cdot factor").</summary>
    internal string Substituted(Expr body, string numeric) =>
        Conversion?.SubstitutionFactor is { } factor
            ? Sub.WrapIfAddSub(body, numeric) + @" \cdot " + factor
            : numeric;

    public override string ToNumeric(bool showUnits)
    {
        // Ratio display wins over decimals and unit, and it ignores showUnits.
        if (Display == RatioDisplay.Ratio)
            return FormatRatio(Evaluate(), Display);
        if (MandatoryDecimals is null)
            return FormatWithUnit(Evaluate(), Unit, showUnits);
        return FormatWithUnit(FormatWithCustomDecimals(Evaluate()), Unit, showUnits);
    }

    public override string ToDerivation()
    {
        // A constant has no formula or substitution stage, so only its result is shown.
        if (Inner is Const)
            return $"{Symbol.ToLaTeX()} = {Result}";
        // A bare name or integral goes straight to its result
        if (Inner is Expressions.Var or IQuantityVar or IntegralExpr)
            return $"{Symbol.ToLaTeX()} = {FormulaStage(Inner)}{Result}";
        // Composite: formula, substituted numbers and result
        return $"{Symbol.ToLaTeX()} = {FormulaStage(Inner)}{Numeric} = {Result}";
    }

    /// <summary>
    /// Derivation line for a given body under this entry's symbol: formula
    /// stage, substituted numbers and the presented result.
    /// </summary>
    protected string RenderDerivationOf(Expr body)
    {
        // This mirrors ToDerivation for any body, so the result is formatted from body's own
        // value, not from this entry's cached one.
        if (body is Const)
            return $"{Symbol.ToLaTeX()} = {FormatPresented(body.Evaluate())}";
        if (body is Expressions.Var or IQuantityVar or IntegralExpr)
            return $"{Symbol.ToLaTeX()} = {FormulaStage(body)}{FormatPresented(body.Evaluate())}";
        return $"{Symbol.ToLaTeX()} = {FormulaStage(body)}{Substituted(body, body.ToNumeric())} = {FormatPresented(body.Evaluate())}";
    }

    // The body's own name as the formula stage — skipped when it is already
    // this entry's symbol
    private string FormulaStage(Expr body)
    {
        // Names are compared as LaTeX strings, which avoids a line like "x = x = ...".
        var bodyName = body.ToSymbol();
        return bodyName != Symbol.ToLaTeX() ? bodyName + " = " : "";
    }

    /// <summary>
    /// Formats a value already in the presented unit, by taking it back to the
    /// inner base first.
    /// </summary>
    protected string FormatPresentedOutput(double outputValue)
        => FormatPresented(outputValue * UnitScaleFactor);

    /// <summary>
    /// Formats a value in the inner (SI) base as the Result shows it: scaled,
    /// with its decimals and unit.
    /// </summary>
    protected string FormatPresented(double innerValue)
    {
        // Example: with factor 1000, an inner 2500 presents as 2.5.
        var value = innerValue / UnitScaleFactor;
        if (Display == RatioDisplay.Ratio)
            return FormatRatio(value, Display);
        return Unit is not null
            ? $"{FormatWithCustomDecimals(value)} \\, {FormatUnitForLatex(Unit)}"
            : FormatWithCustomDecimals(value);
    }

    /// <summary>
    /// When only mandatory decimals are stated, optional decimals count as zero.
    /// </summary>
    private string FormatWithCustomDecimals(double value)
        => MandatoryDecimals is null
            ? FormatValueForUnit(value, Unit)
            : DisplayDecimals.StatedDecimalsForLatex(value, MandatoryDecimals.Value, OptionalDecimals ?? 0, DisplayDecimals.LatexNumberFormat);

    /// <summary>
    /// This agrees with FormatPresented on the inner value, because Evaluate has already applied
    /// the scale factor.
    /// </summary>
    public override string Result
    {
        get
        {
            if (Display == RatioDisplay.Ratio)
                return FormatRatio(Evaluate(), Display);
            if (Unit is not null)
                return FormatWithCustomDecimals(Evaluate()) + $" \\, {FormatUnitForLatex(Unit)}";
            return FormatWithCustomDecimals(Evaluate());
        }
    }

    public override string ResultPlainText
    {
        get
        {
            // The false selects plain-text output instead of LaTeX.
            if (Display == RatioDisplay.Ratio)
                return FormatRatio(Evaluate(), Display, false);
            if (Unit is not null)
                return PlainNumber(FormatWithCustomDecimals(Evaluate())) + $" {FormatUnitForPlainText(Unit)}";
            return PlainNumber(FormatWithCustomDecimals(Evaluate()));
        }
    }

    /// <summary>
    /// This is the number alone, with no unit.
    /// </summary>
    public override string ResultValue => Display == RatioDisplay.Ratio
        ? FormatRatio(Evaluate(), Display)
        : FormatWithCustomDecimals(Evaluate());

    // LaTeX form of the unit, or null without one
    public override string? ResultUnit =>
        Unit is not null ? FormatUnitForLatex(Unit) : null;

    protected override double? SubstitutedValue =>
        // A ratio is not a substitutable magnitude: it must never join a
        // substitution check for a homonymous quantity.
        Display == RatioDisplay.Ratio ? null : Evaluate();
}
