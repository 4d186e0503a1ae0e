namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>A literal numeric value, optionally annotated with a unit.</summary>
public record Const(double Value, string? Unit = null) : Expr {

    public override double Evaluate() => Value;

    public override string ToSymbol() => FormatWithUnit(Value, Unit, showUnit: true);

    /// <summary>
    /// A literal is a leaf with no child expressions.
    /// </summary>
    public override IReadOnlyList<Expr> Children => Array.Empty<Expr>();

    /// <summary>A literal always renders with its unit.</summary>
    public override string ToNumeric(bool showUnits) => FormatWithUnit(Value, Unit, showUnit: true);

    protected override double? SubstitutedValue => Value;
}

/// <summary>Unary negation −<paramref name="Inner"/>.</summary>
public record Neg(Expr Inner) : Expr {

    public override double Evaluate() => -Inner.Evaluate();

    /// <summary>
    /// Symbolic form brackets only an additive inner, giving "-\left(a + b\right)"; the numeric
    /// overloads also bracket a negative reading.
    /// </summary>
    public override string ToSymbol() => "-" + Sub.WrapIfAddSub(Inner, Inner.ToSymbol());

    public override IReadOnlyList<Expr> Children => new[] { Inner };

    /// <summary>
    /// Neg(Const(-2)) renders "-\left(-2\right)" rather than "--2".
    /// </summary>
    public override string ToNumeric(bool showUnits) => "-" + Sub.WrapOperand(Inner, Inner.ToNumeric(showUnits));

    public override string ToNumeric(UnitPreferences? prefs, bool showUnits) =>
        "-" + Sub.WrapOperand(Inner, Inner.ToNumeric(prefs, showUnits));
}

/// <summary>Addition <paramref name="Left"/> + <paramref name="Right"/>.</summary>
public record Add(Expr Left, Expr Right) : Expr {

    public override double Evaluate() => Left.Evaluate() + Right.Evaluate();

    /// <summary>
    /// Symbolic addition adds no brackets; only the numeric overloads guard a negative right
    /// operand.
    /// </summary>
    public override string ToSymbol() => $"{Left.ToSymbol()} + {Right.ToSymbol()}";

    public override IReadOnlyList<Expr> Children => new[] { Left, Right };

    /// <summary>A negative right operand is parenthesised so it does not render as "a + -b".</summary>
    public override string ToNumeric(bool showUnits) =>
        $"{Left.ToNumeric(showUnits)} + {Sub.WrapIfNegative(Right.ToNumeric(showUnits))}";

    public override string ToNumeric(UnitPreferences? prefs, bool showUnits) =>
        $"{Left.ToNumeric(prefs, showUnits)} + {Sub.WrapIfNegative(Right.ToNumeric(prefs, showUnits))}";
}

/// <summary>Subtraction <paramref name="Left"/> − <paramref name="Right"/>.</summary>
public record Sub(Expr Left, Expr Right) : Expr {

    public override double Evaluate() => Left.Evaluate() - Right.Evaluate();

    /// <summary>
    /// Only the right side is bracketed: a - (b + c) differs from a - b + c, while the left side of
    /// a left-associative subtraction needs none.
    /// </summary>
    public override string ToSymbol() => $"{Left.ToSymbol()} - {WrapIfAddSub(Right, Right.ToSymbol())}";

    public override IReadOnlyList<Expr> Children => new[] { Left, Right };

    /// <summary>The right operand is parenthesised when it is additive or renders negative, so it does
    /// not render as "a - -b".</summary>
    public override string ToNumeric(bool showUnits) =>
        $"{Left.ToNumeric(showUnits)} - {WrapOperand(Right, Right.ToNumeric(showUnits))}";

    public override string ToNumeric(UnitPreferences? prefs, bool showUnits) =>
        $"{Left.ToNumeric(prefs, showUnits)} - {WrapOperand(Right, Right.ToNumeric(prefs, showUnits))}";

    /// <summary>Parenthesises a rendering that begins with a minus sign (a negative operand).</summary>
    internal static string WrapIfNegative(string rendered) =>
        rendered.StartsWith('-') ? $@"\left({rendered}\right)" : rendered;

    /// <summary>Parenthesises the rendering of an additive (Add/Sub) operand.</summary>
    internal static string WrapIfAddSub(Expr expr, string rendered) =>
        expr is Add or Sub ? $@"\left({rendered}\right)" : rendered;

    /// <summary>Operand atomisation combining both rules: additive operands parenthesise
    /// (<see cref="WrapIfAddSub"/>), negative ones too (<see cref="WrapIfNegative"/>).</summary>
    internal static string WrapOperand(Expr expr, string rendered) =>
        expr is Add or Sub ? WrapIfAddSub(expr, rendered) : WrapIfNegative(rendered);
}

/// <summary>Multiplication <paramref name="Left"/> · <paramref name="Right"/>.</summary>
public record Mul(Expr Left, Expr Right) : Expr {

    public override double Evaluate() => Left.Evaluate() * Right.Evaluate();

    public override IReadOnlyList<Expr> Children => new[] { Left, Right };

    /// <summary>
    /// A product brackets additive factors only; a fraction is already grouped by \frac.
    /// </summary>
    public override string ToSymbol() =>
        $@"{Sub.WrapIfAddSub(Left, Left.ToSymbol())} \cdot {Sub.WrapIfAddSub(Right, Right.ToSymbol())}";

    public override string ToNumeric(bool showUnits) {
        string left = Sub.WrapIfAddSub(Left, Left.ToNumeric(showUnits));
        string right = Sub.WrapIfAddSub(Right, Right.ToNumeric(showUnits));
        return $@"{left} \cdot {right}";
    }

    public override string ToNumeric(UnitPreferences? prefs, bool showUnits) {
        string left = Sub.WrapIfAddSub(Left, Left.ToNumeric(prefs, showUnits));
        string right = Sub.WrapIfAddSub(Right, Right.ToNumeric(prefs, showUnits));
        return $@"{left} \cdot {right}";
    }
}

/// <summary><paramref name="Num"/> / <paramref name="Den"/>, rendered as a LaTeX fraction.</summary>
public record Div(Expr Num, Expr Den) : Expr {

    /// <summary>
    /// A zero denominator follows IEEE double rules and yields infinity or NaN rather than
    /// throwing.
    /// </summary>
    public override double Evaluate() => Num.Evaluate() / Den.Evaluate();

    /// <summary>
    /// \frac groups each operand, so neither side needs brackets.
    /// </summary>
    public override string ToSymbol() =>
        $@"\frac{{{Num.ToSymbol()}}}{{{Den.ToSymbol()}}}";

    public override IReadOnlyList<Expr> Children => new[] { Num, Den };

    public override string ToNumeric(bool showUnits) => $@"\frac{{{Num.ToNumeric(showUnits)}}}{{{Den.ToNumeric(showUnits)}}}";

    public override string ToNumeric(UnitPreferences? prefs, bool showUnits) =>
        $@"\frac{{{Num.ToNumeric(prefs, showUnits)}}}{{{Den.ToNumeric(prefs, showUnits)}}}";

    /// <summary>Forwards the extra decimals into both operands and divides their read values; null when
    /// either operand cannot be widened.</summary>
    public override WidenedNumeric? ToNumericWidened(int extraDecimals) {
        var num = Num.ToNumericWidened(extraDecimals);
        // The denominator is widened only when the numerator succeeded, since the result is null
        // either way.
        var den = num is null ? null : Den.ToNumericWidened(extraDecimals);
        // Double braces in the interpolated verbatim string emit literal LaTeX braces, so a
        // numerator "1.50" over "3.0" becomes "\frac{1.50}{3.0}".
        return num is null || den is null
            ? null : new WidenedNumeric(@$"\frac{{{num.Latex}}}{{{den.Latex}}}", num.Reads / den.Reads);
    }
}
