using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Insights;

/// <summary>
/// Builds the insight's drill-down strings from its live <see cref="Expressions.Expr"/> root. The
/// turning-point <i>overview</i> carries a single mathematical formula per insight: <see cref="Formula"/> for
/// post-hoc results/derived values and <see cref="FormulaWithDefinition{T}"/> for governing checks,
/// both rendered little-endian (symbol first, value last). The symbolic/substituted
/// <i>details</i> projection still reads <c>Root.ToSymbol()</c>/<c>Root.Result</c> via
/// <c>AnnotationView</c>. <see cref="MaxPlainTextLength"/> is grandfathered for the four graphic-anchored
/// flat findings (optimizer/concrete-only/steel-only/single-role) and the two synthetic overview rollups
/// (Unmodelled caution / Bar failure rollup) that never carry an
/// <see cref="DesignInsight.Root"/> tree.
/// </summary>
/// <remarks>
/// <para><b>The non-dimensionless-only invariant is now vacuous for overview callers.</b>
/// <see cref="Formula"/> and <see cref="FormulaWithDefinition{T}"/> (through <c>CalcValue&lt;T&gt;</c>, whose
/// <c>T : IQuantity</c>) both render <i>every</i> overview insight non-dimensionless.</para>
///
/// <para><b>Best-only by construction on every path.</b> Both insert factories speak of the <i>set result</i>
/// (<c>root.Result</c>) or the <i>definition</i> (<c>root.Definition</c>), never a governing-case scan.
/// Governing-case selection is the owning quantity's job (<c>DesignCalculator</c>'s per-quantity
/// <c>GoverningX</c> factories); the formula inserts do not re-scan.</para>
/// </remarks>
public static class InsightHeadline
{
    /// <summary>Maximum rendered length applied to the grandfathered surfaces (the four graphic-anchored flat
    /// findings and the two synthetic overview-only rollups). Kept after the overview retrofit so those
    /// surfaces still share one named cap rather than duplicating magic numbers; the retrofitted overview
    /// rows no longer consume it.</summary>
    public const int MaxPlainTextLength = 12;

    /// <summary>The turning-point overview's single mathematical formula per insight —
    /// <c>root.ToSymbol() = root.Result</c>, the full set form (symbolic first, value last, little-endian).
    /// <see cref="Expr.Result"/> already carries its own <c>[unit]</c> (e.g.
    /// <c>30 [mm]</c>, <c>4/3</c> dimensionless), so no caller-supplied display unit is taken. Used by
    /// <b>post-hoc results and derived values</b> where this insight <i>is</i> the definition: the structural
    /// adequacy headlines (<c>MinBarSpacing</c> / <c>GaugeFitCmin</c>), the bar provenance rollups, the
    /// neutral-axis notice, and the torsion section. <see cref="Expr.Result"/> is already the display-unit
    /// string like every read site, so single-source unit conversion holds.</summary>
    public static string Formula(Expressions.Expr root) => $"{root.ToSymbol()} = {root.Result}";

    /// <summary>The overview formula for <b>governing checks</b> (the
    /// governing-check embodiment of the turning-point-overview formula rule, superseding the prior
    /// <c>"&lt;Name&gt; governs ([ULS 1])"</c> action shape):
    /// <c>root.Symbol = root.Symbolic = root.Result</c> — symbol = definition = set result, verb-less,
    /// little-endian. The form is always <c>symbol = definition = result</c>: a root defined as a plain id
    /// renders the symbol aliasing the definition (<c>F_Ed = F_Ed = 1640 [N]</c>) — the formula stays
    /// exactly three terms, no per-insight branch logic. The governing case is carried on
    /// <see cref="DesignInsight.GoverningLoadCaseId"/> for the click action and the details template's
    /// per-row chip, not in the text; no display-unit parameter (<c>Result</c> carries its own <c>[unit]</c>).</summary>
    public static string FormulaWithDefinition<T>(CalcValue<T> root)
        where T : IQuantity =>
        $"{root.Symbol} = {root.Symbolic} = {root.Result}";
}
