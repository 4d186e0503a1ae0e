/*
 * Defines min, max, clamp, equal-forms and parenthesis nodes for the expression tree, each
 * evaluating to a double and rendering LaTeX in symbolic and numeric forms. MinExpr and MaxExpr
 * hold two operands, but rendering flattens nested chains of the same kind into one argument list,
 * so min(min(a, b), c) prints as a single min of three arguments. ClampExpr stores optional bounds
 * and hands every evaluation and rendering to a MaxExpr/MinExpr nest that it builds again on each
 * call. EqualFormsExpr chains equal forms for display through its Second operand.
 */
using System;
using System.Linq;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>min(A, B, …) → Math.Min</summary>
public record MinExpr(Expr A, Expr B) : Expr
{
    public override double Evaluate() => Math.Min(A.Evaluate(), B.Evaluate());

    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [A, B];
    
    /// <summary>
    /// A comma followed by the LaTeX thick space, placed between rendered arguments.
    /// </summary>
    private const string ArgSeparator = @",\;";
    private System.Collections.Generic.IEnumerable<Expr> Args() => Flatten(this);

    /// <summary>
    /// A MinExpr contributes the flattened arguments of A and then of B, and any other node yields
    /// itself, so MinExpr(MinExpr(x, y), z) gives x, y, z in left-to-right order; a MaxExpr inside
    /// stays one argument.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<Expr> Flatten(Expr e) => e is MinExpr m
        ? new System.Collections.Generic.List<Expr> { }.Concat(Flatten(m.A)).Concat(Flatten(m.B))
        : new[] { e };

    public override string ToSymbol()               =>$@"\mathrm{{min}}\left({string.Join(ArgSeparator, Args().Select(a => a.ToSymbol()))}\right)";
    public override string ToNumeric(bool showUnits)=> $@"\mathrm{{min}}\left({string.Join(ArgSeparator, Args().Select(a => a.ToNumeric(showUnits)))}\right)";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $@"\mathrm{{min}}\left({string.Join(ArgSeparator, Args().Select(a => a.ToNumeric(prefs, showUnits)))}\right)";
}
/// <summary>max(A, B, …) → Math.Max</summary>
public record MaxExpr(Expr A, Expr B) : Expr
{
    public override double Evaluate() => Math.Max(A.Evaluate(), B.Evaluate());

    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [A, B];
    private const string ArgSeparator = @",\;";
    private System.Collections.Generic.IEnumerable<Expr> Args() => Flatten(this);

    /// <summary>
    /// Same flattening as MinExpr, but only nested MaxExpr nodes are merged, so MaxExpr(x,
    /// MaxExpr(y, z)) renders as max of x, y and z.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<Expr> Flatten(Expr e) => e is MaxExpr m
        ? new System.Collections.Generic.List<Expr> { }.Concat(Flatten(m.A)).Concat(Flatten(m.B))
        : new[] { e };

    public override string ToSymbol()               =>$@"\mathrm{{max}}\left({string.Join(ArgSeparator, Args().Select(a => a.ToSymbol()))}\right)";
    public override string ToNumeric(bool showUnits)=> $@"\mathrm{{max}}\left({string.Join(ArgSeparator, Args().Select(a => a.ToNumeric(showUnits)))}\right)";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $@"\mathrm{{max}}\left({string.Join(ArgSeparator, Args().Select(a => a.ToNumeric(prefs, showUnits)))}\right)";
}

public record ClampExpr : Expr
{
    public Expr Value { get; }
    public Expr? Lower { get; }
    public Expr? Upper { get; }

    // Requires at least one bound present
    public ClampExpr(Expr value, Expr? lower = null, Expr? upper = null)
    {
        if (lower is null && upper is null)
            throw new ArgumentException("A ClampExpr needs at least one bound (lower and/or upper).");
        Value = value;
        Lower = lower;
        Upper = upper;
    }

    // Lower only → max(value, lower);  Upper only → min(value, upper);  both → min(max(value, lower), upper)
    internal Expr AsNest()
    {
        // Max is applied before Min, so when the lower bound exceeds the upper the upper wins:
        // value 5, lower 10, upper 3 gives max(5, 10) = 10, then min(10, 3) = 3. With both bounds
        // the inner MaxExpr is not flattened into the min, so it renders as min(max(v, l), u).
        Expr nest = Value;
        if (Lower is not null) nest = new MaxExpr(nest, Lower);
        if (Upper is not null) nest = new MinExpr(nest, Upper);
        return nest;
    }

    /// <summary>
    /// Absent bounds are dropped, so a clamp with only an upper bound has two children, value then
    /// upper.
    /// </summary>
    public override System.Collections.Generic.IReadOnlyList<Expr> Children =>new[] { Value, Lower, Upper }.OfType<Expr>().ToArray();
    
    /// <summary>
    /// A fresh nest is built on every call, so changes to how AsNest combines the bounds reach
    /// evaluation and all renderings alike.
    /// </summary>
    public override double Evaluate() => AsNest().Evaluate();
    public override string ToSymbol() => AsNest().ToSymbol();
    public override string ToNumeric(bool showUnits) => AsNest().ToNumeric(showUnits);
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => AsNest().ToNumeric(prefs, showUnits);
}
/// <summary>
/// Renders as “Form = Form = Form …” with the first operand as the displayed value & the only one evaluated
/// </summary>
public record EqualFormsExpr(Expr First, Expr Second) : Expr
{ 
    /// <summary>
    /// Flattens only along Second: EqualFormsExpr(a, EqualFormsExpr(b, c)) gives [a, b, c], while
    /// an EqualFormsExpr in First stays a single entry.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Expr> Forms =>Second is EqualFormsExpr nested ? [First, ..nested.Forms] : [First, Second];
    public override double Evaluate() => First.Evaluate();

    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [First, Second];

    /// <summary>
    /// Rendering recurses through Second, so a nested chain prints as a = b = c without grouping.
    /// </summary>
    public override string ToSymbol() => $"{First.ToSymbol()} = {Second.ToSymbol()}";
    public override string ToNumeric(bool showUnits)=> $"{First.ToNumeric(showUnits)} = {Second.ToNumeric(showUnits)}";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $"{First.ToNumeric(prefs, showUnits)} = {Second.ToNumeric(prefs, showUnits)}";
}
/// <summary>Parenthesized sub-expression: evaluates to the inner value, renders in parentheses</summary>
public record Parens(Expr Inner) : Expr
{
    public override double Evaluate() => Inner.Evaluate();
    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [Inner];
    public override string ToSymbol() => $@"\left({Inner.ToSymbol()}\right)";
    public override string ToNumeric(bool showUnits)=> $@"\left({Inner.ToNumeric(showUnits)}\right)";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $@"\left({Inner.ToNumeric(prefs, showUnits)}\right)";
}
