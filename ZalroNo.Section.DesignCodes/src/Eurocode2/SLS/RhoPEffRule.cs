using System;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// How 7.3.4(3) Eq.(7.10)'s provided-ratio is inserted: the code's own reading, or a revision's floor.
/// The provider's justification names the variant, so a revision's spacing report is never contrasted
/// against the code rule.
/// </summary>
public sealed class RhoPEffRule {
    /// <summary>
    /// Only AsComputed and Floored can exist, so reference equality identifies the variant.
    /// </summary>
    private readonly Func<Expr, string, string, StepExpr> _step;
    private RhoPEffRule(Func<Expr, string, string, StepExpr> step) => _step = step;
    /// <summary>
    /// AsComputed ignores whyFloored. Floored turns a ratio of 0.006 into 0.01.
    /// </summary>
    internal StepExpr Step(Expr ratio, string eurocodeRef, string whyFloored) => _step(ratio, eurocodeRef, whyFloored);

    /// <summary><c>ρp,eff = A_s/Aₚ,eff</c> — the code's own reading, no floor.</summary>
    public static readonly RhoPEffRule AsComputed = new((ratio, eurocodeRef, _) =>
        CrackSpacingExprs.RhoPEffStep(ratio, eurocodeRef));

    /// <summary>The agreed revision's <c>ρp,eff = max(A_s/Aₚ,eff, 0.01)</c>.</summary>
    public static readonly RhoPEffRule Floored = new((ratio, eurocodeRef, whyFloored) =>
        CrackSpacingExprs.FlooredRhoPEffStep(ratio, eurocodeRef, whyFloored));
}
