namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// A leaf expression node representing a variable with a symbol and numeric value.
/// </summary>
public record Var : Expr, ISymbolicExpr
{
    /// <summary>
    /// A null unit means no unit is ever shown, and ResultUnit is null.
    /// </summary>
    public Var(SymbolDef symbol, double value, string unit = null)
    {
        Symbol = symbol;
        Value = value;
        Unit = unit;
    }

    /// <summary>
    /// Convenience constructor accepting a plain string symbol, converted to a
    /// <see cref="SymbolDef"/>.
    /// </summary>
    public Var(string symbol, double value, string unit = null)
        : this((SymbolDef)symbol, value, unit) { }

    public SymbolDef Symbol { get; }

    public double Value { get; }

    public string Unit { get; }

    public override double Evaluate() => Value;

    public override string ToSymbol() => Symbol.ToLaTeX();

    /// <summary>
    /// No children, so the collection and dependency walks stop at a Var.
    /// </summary>
    public override IReadOnlyList<Expr> Children => [];

    public string ToSymbolic(string subscriptSuffix) =>
        Symbol.ToLaTeX(subscriptSuffix);

    /// <summary>
    /// Renders the numeric representation of this variable.
    /// The unit is shown when <paramref name="showUnits"/> or <see cref="AlwaysShowUnit"/> is <see langword="true"/>.
    /// </summary>
    public override string ToNumeric(bool showUnits)
    {
        // Ratio display takes precedence over the decimal settings and the unit, so the unit is
        // never shown in ratio mode.
        if (Display != RatioDisplay.None)
            return Expr.FormatRatio(Value, Display);

        // OptionalDecimals applies only when MandatoryDecimals is set, and counts as 0 when
        // absent.
        if (MandatoryDecimals != null)
            return Expr.FormatWithUnit(Expr.FormatValueWithDecimals(Value, MandatoryDecimals.Value, OptionalDecimals ?? 0), Unit, showUnits || AlwaysShowUnit);
        return Expr.FormatWithUnit(Value, Unit, showUnits || AlwaysShowUnit);
    }

    public override string Result =>
        Display != RatioDisplay.None
            ? Expr.FormatRatio(Value, Display)
            : MandatoryDecimals != null
                ? Expr.FormatResult(Expr.FormatValueWithDecimals(Value, MandatoryDecimals.Value, OptionalDecimals ?? 0), Unit)
                : Expr.FormatResult(Value, Unit);

    /// <summary>
    /// The plain-text ratio is formatted without unit decoration.
    /// </summary>
    public override string ResultPlainText =>
        Display != RatioDisplay.None
            ? Expr.FormatRatio(Value, Display, latex: false)
            : MandatoryDecimals != null
                ? Expr.FormatResultPlainText(Expr.FormatValueWithDecimals(Value, MandatoryDecimals.Value, OptionalDecimals ?? 0), Unit)
                : Expr.FormatResultPlainText(Value, Unit);

    public override string ResultValue =>
        Display != RatioDisplay.None
            ? Expr.FormatRatio(Value, Display)
            : MandatoryDecimals != null
                ? Expr.FormatValueWithDecimals(Value, MandatoryDecimals.Value, OptionalDecimals ?? 0)
                : Unit != null ? Expr.FormatValueForUnit(Value, Unit) : Expr.FormatValue(Value);

    public override string ResultUnit =>
        Unit != null ? Expr.FormatUnitForLatex(Unit) : null;

    /// <summary>
    /// A ratio-displayed value supplies no substituted value (null).
    /// </summary>
    protected override double? SubstitutedValue => Display == RatioDisplay.None ? Value : null;

    /// <summary>
    /// Mandatory decimal digits.
    /// </summary>
    public int? MandatoryDecimals { get; init; }

    /// <summary>
    /// Additional optional decimal digits.
    /// </summary>
    public int? OptionalDecimals { get; init; }

    /// <summary>
    /// Whether to display the unit even when units are not requested.
    /// </summary>
    public bool AlwaysShowUnit { get; init; } = false;

    /// <summary>
    /// Annotation text for the step, validated by <c>CalculationAnnotation.Validate</c>.
    /// </summary>
    public string Annotation { get; init => field = CalculationAnnotation.Validate(value); } = null;

    /// <summary>
    /// A footnote contributed to this symbol.
    /// </summary>
    public string Explanation { get; init; } = null;

    /// <summary>
    /// Optional display label for the symbol.
    /// </summary>
    public string Label { get; init; } = null;

    /// <summary>
    /// How the value is displayed as a ratio; <see cref="RatioDisplay.None"/> shows the plain value.
    /// </summary>
    public RatioDisplay Display { get; init; }
}
