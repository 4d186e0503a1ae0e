using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZalroNo.Section.DomainObjects.Expressions;

// ===========================================
// StepExpr - Intermediate calculation result
// ===========================================

/// <summary>
/// An intermediate calculation result. Inherits all NamedExpr behavior but
/// carries a description for the calculation walkthrough.
/// </summary>
public record StepExpr(
    SymbolDef Symbol,
    Expr Inner,
    string Description,
    string? Unit = null,
    int? MandatoryDecimals = null,
    int? OptionalDecimals = null) : NamedExpr(Symbol, Inner, Unit, MandatoryDecimals, OptionalDecimals)
{
    /// <summary>
    /// Exception messages use the description to name the failing step.
    /// </summary>
    public string Description { get; } = Description;

    /// <summary>
    /// Optional Eurocode reference for this step (e.g. "(NA.2.16)").
    /// </summary>
    public string? EurocodeRef { get; init; }

    /// <summary>
    /// The quantity this step is compared against when its min/max selection
    /// is not the step root.
    /// </summary>
    public NamedExpr? GoverningAgainst { get; init; }

    /// <summary>
    /// Whether the governing rows show each computed candidate's substituted numbers.
    /// </summary>
    public bool SubstitutesCandidates { get; init; }

    /// <summary>
    /// The comparison of this step's value against <see cref="GoverningAgainst"/>.
    /// </summary>
    public string GoverningComparisonLine()
    {
        // This throws when no comparison quantity is set.
        var against = GoverningAgainst
            ?? throw new InvalidOperationException($"Step '{Description}' has no GoverningAgainst.");
        var value = Evaluate();
        var againstValue = against.Evaluate();
        // The comparison is on exact doubles, so "=" appears only on exact equality.
        var relation = value > againstValue ? ">" : value < againstValue ? "<" : "=";
        // Both values, including against's, are shown in this step's unit and scale. Evaluate is
        // already scaled, so FormatPresentedOutput takes each value back to the inner base first.
        return $"{Symbol.ToLaTeX()} = {FormatPresentedOutput(value)} {relation} {against.ToSymbol()} = {FormatPresentedOutput(againstValue)} \\,\\,\\, \\checkmark";
    }

    public StepExpr(string symbol, Expr inner, string description, string? unit = null)
        : this((SymbolDef)symbol, inner, description, unit)
    {
    }

    /// <summary>
    /// The inner clamp, looking through one pair of parentheses; null when the
    /// inner is not a clamp.
    /// </summary>
    public ClampExpr? ClampInner =>
        (Inner is Parens parens ? parens.Inner : Inner) as ClampExpr;

    /// <summary>
    /// Whether the clamp fits on one line: its value is a plain variable and a
    /// bound binds.
    /// </summary>
    public bool ClampIsOneLine()
    {
        // This throws when the inner is not a clamp.
        var clamp = RequireClamp();
        return clamp.Value is Var && BoundBites(clamp);
    }

    /// <summary>
    /// The derivation of the clamped value under this step's symbol.
    /// </summary>
    public string ClampEquationLine() => RenderDerivationOf(RequireClamp().Value);

    /// <summary>
    /// A clamp's verdict line: which bound binds and the value it yields, or a
    /// check mark when the value lies within its bounds.
    /// </summary>
    public string ClampVerdictLine()
    {
        var clamp = RequireClamp();
        var stepSymbol = Symbol.ToLaTeX();
        // The comparison names the clamped value's own symbol when it is a variable.
        var valueSymbol = clamp.Value is Var variable ? variable.ToSymbol() : stepSymbol;
        // Bounds are compared in the inner base, before scaling. A value equal to a bound counts
        // as within it.
        var value = clamp.Value.Evaluate();
        // The upper bound is tested first, so it wins if both bounds bind.
        if (clamp.Upper is { } upper && value > upper.Evaluate())
            return $"{valueSymbol} = {FormatPresented(value)} > {FormatPresented(upper.Evaluate())} \\,\\,\\, \\Rightarrow \\,\\,\\, {stepSymbol} = {FormatPresented(upper.Evaluate())}";
        if (clamp.Lower is { } lower && value < lower.Evaluate())
            return $"{valueSymbol} = {FormatPresented(value)} < {FormatPresented(lower.Evaluate())} \\,\\,\\, \\Rightarrow \\,\\,\\, {stepSymbol} = {FormatPresented(lower.Evaluate())}";
        // A clamp with no bounds throws.
        return clamp.Lower is { } lo && clamp.Upper is { } up
            ? $"{FormatPresented(lo.Evaluate())} \\leq {stepSymbol} \\leq {FormatPresented(up.Evaluate())} \\,\\,\\, \\checkmark"
            : clamp.Upper is { } onlyUp
                ? $"{stepSymbol} \\leq {FormatPresented(onlyUp.Evaluate())} \\,\\,\\, \\checkmark"
                : clamp.Lower is { } onlyLo
                    ? $"{stepSymbol} \\geq {FormatPresented(onlyLo.Evaluate())} \\,\\,\\, \\checkmark"
                    : throw new InvalidOperationException("ClampExpr has no bounds.");
    }

    private ClampExpr RequireClamp() =>
        ClampInner ?? throw new InvalidOperationException($"Step '{Description}' inner is not a ClampExpr.");

    /// <summary>
    /// These use the same strict comparisons as ClampVerdictLine, so one-line status and verdict
    /// agree.
    /// </summary>
    private static bool BoundBites(ClampExpr clamp) =>
        (clamp.Upper is { } upper && clamp.Value.Evaluate() > upper.Evaluate())
        || (clamp.Lower is { } lower && clamp.Value.Evaluate() < lower.Evaluate());

    /// <summary>
    /// Only one layer of parentheses is removed.
    /// </summary>
    private Expr UnwrappedInner => Inner is Parens parens ? parens.Inner : Inner;

    /// <summary>
    /// Whether this step selects the governing candidate by min/max.
    /// </summary>
    public bool IsGoverningSelection => UnwrappedInner is MinExpr or MaxExpr;

    /// <summary>
    /// The governing selection as a vector of its candidates and the chosen value.
    /// </summary>
    public string GoverningVectorLine()
    {
        var selection = RequireGoverning();
        var op = selection is MinExpr ? "\\mathrm{min}" : "\\mathrm{max}";
        var value = selection.Evaluate();
        // Only nested selections of the same kind flatten. min(a, min(b, c)) gives rows a, b, c,
        // while min(a, max(b, c)) gives two rows.
        var rows = string.Join(" \\cr ", Flatten(selection, selection is MinExpr).Select(GoverningRow));
        return $"{Symbol.ToLaTeX()} = {op} \\cases{{{rows}}}={FormatPresented(value)}";
    }

    private string GoverningRow(Expr arm)
    {
        // Each candidate is formatted with this step's unit and scale.
        var presented = FormatPresented(arm.Evaluate());
        // A literal limit shows only its number.
        if (IsBareLimit(arm))
            return presented;
        // Names, integrals and named quantities show only name and value, even when candidates are
        // substituted.
        if (SubstitutesCandidates && arm is not (Expressions.Var or IQuantityVar or IntegralExpr or NamedExpr))
            return $"{arm.ToSymbol()} \\, {{=}} \\, {arm.ToNumeric()} \\, {{=}} \\, {presented}";
        return arm.ToSymbol() + " \\, {=} \\, " + presented;
    }

    // A literal limit: a constant, or a variable whose unsubscripted name is a number
    private static bool IsBareLimit(Expr arm)
    {
        if (arm is Const)
            return true;
        // Parsing uses the invariant culture, so the result does not depend on the machine's
        // locale.
        return arm is Var variable
            && variable.Symbol.Subscript is null
            && double.TryParse(variable.Symbol.Base, NumberStyles.Any, CultureInfo.InvariantCulture, out _);
    }

    private Expr RequireGoverning()
    {
        if (UnwrappedInner is not (MinExpr or MaxExpr))
            throw new InvalidOperationException($"Step '{Description}' inner is not a governing min/max.");
        // A root min/max must not also set GoverningAgainst.
        if (GoverningAgainst is not null)
            throw new InvalidOperationException($"Step '{Description}' has a step-root min/max AND GoverningAgainst. Pick one: the vector already shows every candidate, so the verdict would be redundant (and is dropped). GoverningAgainst is for a selection whose min/max is NOT the step root (shear's v_Rd,c vs v_min).");
        return UnwrappedInner;
    }

    // Nested selections of the same kind flatten into one list of candidates
    private static IEnumerable<Expr> Flatten(Expr e, bool min) => e switch
    {
        MinExpr minExpr when min => [.. Flatten(minExpr.A, true), .. Flatten(minExpr.B, true)],
        MaxExpr maxExpr when !min => [.. Flatten(maxExpr.A, false), .. Flatten(maxExpr.B, false)],
        _ => [e],
    };
}
