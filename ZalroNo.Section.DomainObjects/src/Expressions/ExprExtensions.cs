using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>Fluent and rendering extension methods on <see cref="Expr"/>.</summary>
public static class ExprExtensions
{
    /// <summary>True when <paramref name="node"/> is reachable from <paramref name="root"/>
    /// via <see cref="Expr.Children"/>, <paramref name="root"/> itself included. An
    /// identity-keyed visited set walks each node once, so a shared node does not
    /// multiply through the traversal.</summary>
    public static bool Reaches(this Expr root, Expr node) => Visits(root, node, new(ReferenceEqualityComparer.Instance));

    /// <summary>
    /// The identity test runs before the visited check, so the target is still found when it is the
    /// node being entered. A failed Add means that subtree was already searched without a match, so
    /// it is skipped. Recursion depth equals the tree's depth.
    /// </summary>
    private static bool Visits(Expr e, Expr node, HashSet<Expr> visited) =>
        ReferenceEquals(e, node) || (visited.Add(e) && e.Children.Any(c => Visits(c, node, visited)));

    /// <summary>Inline MathJax string for a full derivation line (math + numeric + result).</summary>
    public static string ToMathJax(this Expr expr) => "\\(" + expr.ToFull() + "\\)";

    /// <summary>MathJax string for a full derivation line (math + numeric + result) using
    /// MathJax display block.</summary>
    public static string ToMathJaxBlock(this Expr expr) => "$$\n" + expr.ToFull() + "\n$$";

    /// <summary>MathJax string for a CalculationStep.</summary>
    public static string ToMathJax(this CalculationStep step) => "\\(" + step.ToLaTeX() + "\\)";

    /// <summary>MathJax new-line block for a CalculationStep.</summary>
    public static string ToMathJaxBlock(this CalculationStep step) => "$$\n" + step.ToLaTeX() + "\n$$";

    /// <summary>Multi-line MathJax block for a CalculationReport (using align block).</summary>
    public static string ToMathJaxBlock(this CalculationReport report)
    {
        // An empty report gives an empty string rather than an empty align environment. Each step
        // is one align row, separated by a LaTeX line break.
        return report.Steps.Count > 0
            ? "$$\n\\begin{align}\n" + string.Join(" \\\\\n", report.Steps.Select(s => s.ToLaTeX())) + "\n\\end{align}\n$$"
            : string.Empty;
    }

    /// <summary>
    /// Each step becomes its own display block, separated by a blank line. An empty report gives an
    /// empty string.
    /// </summary>
    public static string ToMathJaxBlocks(this CalculationReport report) =>
        string.Join("\n\n", report.Steps.Select(s => s.ToMathJaxBlock()));

    /// <summary>Renders this node's symbolic LaTeX with every symbol's subscript suffixed
    /// by <paramref name="subscriptSuffix"/>. Used by the concept-graph automation's
    /// substituted step: each variable that stands for a concept's own symbol renders
    /// under the guide's instantiation alongside its value, so the work and its token
    /// agree. Composition mirrors <c>ToSymbol</c>; a node's formatting is
    /// only rewritten where it reaches a <see cref="SymbolDef.ToLaTeX(string)"/>.</summary>
    public static string ToSymbolicWithSuffix(this Expr expr, string subscriptSuffix) => expr switch
    {
        Var v => v.ToSymbolic(subscriptSuffix),
        IQuantityVar q => q.Symbol.ToLaTeX(subscriptSuffix),
        IntegralExpr integral => integral.ToSymbol(),
        NamedExpr named => named.Symbol.ToLaTeX(subscriptSuffix),
        Const cn => cn.ToSymbol(),
        Neg neg => $"-{Sub.WrapIfAddSub(neg.Inner, neg.Inner.ToSymbolicWithSuffix(subscriptSuffix))}",
        Add add => $"{add.Left.ToSymbolicWithSuffix(subscriptSuffix)} + {add.Right.ToSymbolicWithSuffix(subscriptSuffix)}",
        Sub sub => $"{sub.Left.ToSymbolicWithSuffix(subscriptSuffix)} - {Sub.WrapIfAddSub(sub.Right, sub.Right.ToSymbolicWithSuffix(subscriptSuffix))}",
        Mul mul => $"{Sub.WrapIfAddSub(mul.Left, mul.Left.ToSymbolicWithSuffix(subscriptSuffix))} \\cdot {Sub.WrapIfAddSub(mul.Right, mul.Right.ToSymbolicWithSuffix(subscriptSuffix))}",
        Div div => $"\\frac{{{div.Num.ToSymbolicWithSuffix(subscriptSuffix)}}}{{{div.Den.ToSymbolicWithSuffix(subscriptSuffix)}}}",
        SqrtExpr s => @"\sqrt{" + s.Inner.ToSymbolicWithSuffix(subscriptSuffix) + "}",
        PowExpr p => FormatPowWithSuffix(p, subscriptSuffix),
        PowByExpr pb => FormatPowByWithSuffix(pb, subscriptSuffix),
        ExpExpr exp => "e^{" + exp.Inner.ToSymbolicWithSuffix(subscriptSuffix) + "}",
        LnExpr ln => @"\ln\left(" + ln.Inner.ToSymbolicWithSuffix(subscriptSuffix) + @"\right)",
        RoundExpr round => @"\mathrm{round}\left(" + round.Inner.ToSymbolicWithSuffix(subscriptSuffix) + @"\right)",
        MeasuredAtExpr measured => measured.Measure.ToLaTeX(null) + @"\left(" + measured.Argument.ToSymbolicWithSuffix(subscriptSuffix) + @"\right)",
        MinExpr min => $@"\min\left({min.A.ToSymbolicWithSuffix(subscriptSuffix)},\;{min.B.ToSymbolicWithSuffix(subscriptSuffix)}\right)",
        MaxExpr max => $@"\max\left({max.A.ToSymbolicWithSuffix(subscriptSuffix)},\;{max.B.ToSymbolicWithSuffix(subscriptSuffix)}\right)",
        Parens paren => @"\left(" + paren.Inner.ToSymbolicWithSuffix(subscriptSuffix) + @"\right)",
        AbsExpr abs => @"\left| " + abs.Inner.ToSymbolicWithSuffix(subscriptSuffix) + @" \right|",
        EqualFormsExpr eqf => $"{eqf.First.ToSymbolicWithSuffix(subscriptSuffix)} = {eqf.Second.ToSymbolicWithSuffix(subscriptSuffix)}",
        ClampExpr clamp => clamp.AsNest().ToSymbolicWithSuffix(subscriptSuffix),
        _ => throw new NotSupportedException($"ToSymbolicWithSuffix does not know Expr subtype {expr.GetType().Name}; add an arm for it.")
    };

    // The suffixed-variant counterpart to `PowByExpr`'s rendering: same bracket
    // rule, every operand rendered through the suffixed renderer.
    private static string FormatPowByWithSuffix(PowByExpr pb, string subscriptSuffix)
    {
        // The exponent also goes through the suffixed renderer, so symbols in the exponent get the
        // suffix too.
        var renderedBase = ToSymbolicWithSuffix(pb.Base, subscriptSuffix);
        var renderedExponent = ToSymbolicWithSuffix(pb.Exponent, subscriptSuffix);

        // The bracket rule reads the node type, not the rendered text: the symbolic form has no
        // substituted value that could print a leading minus.
        return PowExpr.NeedsParens(pb.Base)
            ? $@"\left( {renderedBase} \right)^{{{renderedExponent}}}"
            : $"{{{renderedBase}}}^{{{renderedExponent}}}";
    }

    // The suffixed-variant counterpart to `PowExpr`'s symbolic rendering.
    private static string FormatPowWithSuffix(PowExpr p, string subscriptSuffix) => p.Exponent switch
    {
        0.5 => @"\sqrt{" + ToSymbolicWithSuffix(p.Base, subscriptSuffix) + "}",
        _ when 1.0 / 3.0 is var third && p.Exponent == third => @"\sqrt[3]{" + ToSymbolicWithSuffix(p.Base, subscriptSuffix) + "}",
        _ => PowExpr.NeedsParens(p.Base)
            ? $@"\left( {ToSymbolicWithSuffix(p.Base, subscriptSuffix)} \right)^{{{p.Exponent:G3}}}"
            : $"{{{ToSymbolicWithSuffix(p.Base, subscriptSuffix)}}}^{{{p.Exponent:G3}}}",
    };

    /// <summary>Renders the node symbolically with every symbol subscripted by
    /// <paramref name="subscriptSuffix"/>, then numerically, then with its
    /// <see cref="Expr.Evaluate"/> value: the concept-graph automation's substituted
    /// step. Composition mirrors <c>ToFull</c>, suffixed on the symbolic form.</summary>
    public static string ToFullWithSuffix(this Expr expr, string subscriptSuffix)
    {
        // Only the symbolic part takes the suffix; the numeric part and the value are the node's
        // own renderings.
        var symbolic = ToSymbolicWithSuffix(expr, subscriptSuffix);
        var numeric = expr.ToNumeric();
        var value = expr.Evaluate();
        // G4 keeps four significant digits and uses the current culture: 1234.567 prints as "1235"
        // and 0.000012345 as "1.235E-05".
        return $"{symbolic} = {numeric} = {value:G4}";
    }
    /// <summary>
    /// There is one overload per quantity type, so the resulting QuantityVar keeps the typed
    /// quantity rather than a general interface.
    /// </summary>
    public static QuantityVar<global::UnitsNet.Pressure> ToExpr(this global::UnitsNet.Pressure p, SymbolDef symbol) =>
        new(symbol, p);

    public static QuantityVar<global::UnitsNet.Length> ToExpr(this global::UnitsNet.Length l, SymbolDef symbol) =>
        new(symbol, l);

    public static QuantityVar<global::UnitsNet.Force> ToExpr(this global::UnitsNet.Force f, SymbolDef symbol) =>
        new(symbol, f);

    public static QuantityVar<global::UnitsNet.Area> ToExpr(this global::UnitsNet.Area a, SymbolDef symbol) =>
        new(symbol, a);

    public static QuantityVar<global::UnitsNet.Torque> ToExpr(this global::UnitsNet.Torque t, SymbolDef symbol) =>
        new(symbol, t);

    public static QuantityVar<global::UnitsNet.Angle> ToExpr(this global::UnitsNet.Angle a, SymbolDef symbol) =>
        new(symbol, a);

    /// <summary>
    /// A bare double has no quantity type, so it becomes a plain Var rather than a QuantityVar.
    /// </summary>
    public static Var ToExpr(this double d, SymbolDef symbol) =>
        new(symbol, d, null);
    public static Expr Squared(this Expr expr) => Expr.Pow(expr, 2);

    public static Expr Cubed(this Expr expr) => Expr.Pow(expr, 3);

    public static Expr Sqrt(this Expr expr) => Expr.Sqrt(expr);

    /// <summary>The absolute value of this expression.</summary>
    public static Expr Abs(this Expr expr) => Expr.Abs(expr);

    /// <summary>Wraps the node as a <see cref="CalcValue{T}"/> in the given
    /// <paramref name="unit"/>.</summary>
    public static CalcValue<T> AsCalcValue<T>(this NamedExpr expr, Enum unit)
        where T : UnitsNet.IQuantity => new(expr, unit);

    /// <summary>As <see cref="AsCalcValue{T}(NamedExpr,Enum)"/>, reading the target unit off the
    /// node's own <see cref="NamedExpr.Conversion"/>.</summary>
    public static CalcValue<T> AsCalcValue<T>(this NamedExpr expr)
        where T : UnitsNet.IQuantity
    {
        // Without a stored conversion there is no target unit to read, so this overload cannot
        // proceed.
        var conversion = expr.Conversion
            ?? throw new InvalidOperationException(
                $"'{expr.ToSymbol()}' has no stored UnitConversion; construct it via Expr.Step/Expr.Named with a named conversion (ADR-0032).");
        // A null target unit marks the dimensionless conversion, which has no unit to hand to a
        // typed CalcValue.
        var unit = conversion.TargetUnit
            ?? throw new InvalidOperationException(
                $"'{expr.ToSymbol()}' uses the dimensionless conversion; it cannot back " +
                $"a CalcValue<{typeof(T).Name}>.");

        // The conversion must target a unit of the quantity the value is typed as.
        if (UnitsNet.Quantity.From(0d, unit) is not T)
        {
            // A zero quantity is built in the target unit only to learn its quantity type. A unit
            // of another quantity fails here rather than pairing a T with a foreign unit.
            throw new InvalidOperationException(
                $"'{expr.ToSymbol()}': conversion '{conversion.Label}' targets {unit.GetType().Name}.{unit}, which is not a {typeof(T).Name} unit.");
        }

        // This is reached only once the unit is shown to build a T.
        return new(expr, unit);
    }

    /// <summary>Utilization of this quantity against its resistance. The inline value is the
    /// bare ratio; the step value is the same ratio rendered as a percentage.</summary>
    public static NamedExpr Utilization(this Expr numerator, Expr denominator) =>
        Expr.Named("η", numerator / denominator) with { Display = RatioDisplay.Percent };

    /// <summary>Names <paramref name="inner"/> as the utilization <c>η</c>.</summary>
    public static NamedExpr Utilization(this Expr inner) => Expr.Named("η", inner);

    /// <summary>The step cited in <paramref name="eurocodeRef"/>.</summary>
    public static StepExpr In(this StepExpr step, string eurocodeRef) => step with { EurocodeRef = eurocodeRef };
}
