using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// One design-episode crack check (<see cref="CrackingExpressionBuilder"/>): the governing
/// episode's σ_ct,max walk, the episode cracking stress, the strength used as its denominator
/// (<c>f_ct,eff,SLS</c> per EN 1992-3 Eq.7.8, or <c>f_ct,r</c> per C766 Eq.3.12), and the
/// resistance verdict.
/// </summary>
/// <param name="SigmaCtMax">σ_ct,max at the episode age.</param>
/// <param name="EtaCrackExpr">The episode's cracking stress walk.</param>
/// <param name="FCtEffExpr"><c>f_ct,eff,SLS</c> (EN 1992-3) or <c>f_ct,r</c> (C766) walk.</param>
/// <param name="CrackingStress">The design cracking stress at this episode.</param>
/// <param name="CrackingStressFormulaLabel">The formula label of the cracking stress's walk.</param>
/// <param name="CrackingStressPlainLabel">The unformatted twin of the formula label.</param>
/// <param name="GoverningLoadCaseName">The load case behind σ_ct,max.</param>
/// <param name="Verdict">The resistance verdict.</param>
public sealed record CrackingCheckResult(
    CalcValue<Pressure> SigmaCtMax,
    Expr EtaCrackExpr,
    StepExpr FCtEffExpr,
    Pressure CrackingStress,
    string CrackingStressFormulaLabel,
    string CrackingStressPlainLabel,
    string GoverningLoadCaseName,
    CrackingVerdict Verdict);
