/*
 * Turns design-check results into detailing rows that each carry a name, a full clause reference,
 * detail segments and a verdict. Links chooses the row by status: NotCalculated becomes a "could
 * not be checked" row, Pass and Fail become prose built from the disclosure, and any other status
 * gives null. MinimumReinforcement builds a LaTeX ratio line and an A_s,min line. It attaches a
 * compression-member note only when the provided steel is not the total over all bars.
 */
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Insights;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

public static class DetailingCheckRowProjection
{
    private static readonly SymbolDef MinimumRatio = SymbolDef.Natural("ρ_min");

    /// <summary>
    /// The verdict is always Failing, so a check that was not computed never shows as passing.
    /// </summary>
    public static DetailingCheckDisplay CouldNotBeChecked(string name, string clause, DesignCheckResult row) =>
        new(
            name,
            clause,
            [CheckDetailSegment.Text(ResultText.CouldNotBeCheckedBecause(DesignCheckNarrativeProjection.EmptyStateMessage(row.Status, row.Disclosure)))],
            DetailingCheckVerdict.Failing);

    public static DetailingCheckDisplay? Links(DesignCheckResult row)
    {
        var name = row.DisplayName;
        var clause = DesignCheckClause.Full(row.Ec2Paragraph);
        // Any status other than NotCalculated, Pass or Fail returns null, so callers must handle a
        // missing row.
        return row.Status switch
        {
            DesignCheckStatus.NotCalculated => CouldNotBeChecked(name, clause, row),
            DesignCheckStatus.Pass or DesignCheckStatus.Fail => new(name, clause,
                [.. CheckDetailSegment.Prose(CaveatThenDetailNote(row.Disclosure))], DetailingCheckVerdicts.Of(row.Status == DesignCheckStatus.Pass)),
            _ => null,
        };
    }

    /// <summary>
    /// Null and empty parts are dropped, so a single space separates the parts only when both are
    /// present. For example, a null caveat with detail note "X" gives "X", and both missing gives
    /// "".
    /// </summary>
    private static string CaveatThenDetailNote(DesignCheckDisclosure? disclosure) =>
        string.Join(" ", new[] { disclosure?.Caveat, disclosure?.DetailNote }.Where(s => !string.IsNullOrEmpty(s)));

    public static DetailingCheckDisplay MinimumReinforcement(MinReinforcementCheckResult minReinf)
    {
        var symbol = minReinf.GoverningRatioBasis.Symbol;

        // The result is null when no ratio expression can be formed; the LaTeX segment below then
        // falls back to the bare symbol.
        var ratio = ComputeRatioExpr(symbol, minReinf.As_provided.Expr);
        var ρ = ratio?.ResultPlainText ?? "-";
        var cmp = minReinf.IsPassing ? "≥" : "<";

        // As_min holds one of two cases. A value gives the max(ρ·A_c; 0.0015·A_c) formula with its
        // symbolic result, and the other case shows its fragment as text. The cast gives both
        // branches the same list type.
        var detailSegments = minReinf.As_min.Match(
            v => [
                CheckDetailSegment.Latex($@"A_{{s,min,total}} = max({minReinf.GoverningRatioBasis.Title}·A_c;\, 0.0015·A_c) = {v.Symbolic}")],
            u => (IReadOnlyList<CheckDetailSegment>)[CheckDetailSegment.Latex($@"A_{{s,min}} = \text{{{u.Fragment}}}")]);

        var clause = DesignCheckClause.Full(minReinf.Clause);
        
        const string name = "Min. reinforcement";
        var segments = (IReadOnlyList<CheckDetailSegment>)
            [
                CheckDetailSegment.Text($"{minReinf.GoverningRatioBasis.Title} "),
                CheckDetailSegment.Latex((ratio is { } r)
                    ? $"{r.Symbol} = {r.Symbolic}"
                    : symbol.ToLaTeX())
            ];

        var display = new DetailingCheckDisplay(
            name,
            clause,
            [.. segments, .. detailSegments],
            DetailingCheckVerdicts.Of(minReinf.IsPassing));

        // The compression-member note needs both conditions and is given areas in mm² and both
        // pass flags. In every other case Note is set to an empty string.
        if (minReinf is not null &&
            minReinf.As_providedIsTotal is false &&
            minReinf.CompressionMemberMinimum is { } column)
        {
            display = display with
            {
                Note = DetailingCopy.CompressionMemberMinimumOverAllBars(
                    column.Clause, column.AsMinStep.EurocodeRef,
                    column.As_provided.Value.SquareMillimeters, column.Minimum.Value.Value.SquareMillimeters,
                    column.AsMinStep.Unit, column.IsPassing, minReinf.IsPassing),
            };
        }
        else
        {
            display = display with { Note = "" };
        }
        return display;

        // This closes over minReinf for the row ratio area and the basis title and reference, so
        // callers pass only the symbol and the steel expression.
        CalcValue<Ratio>? ComputeRatioExpr(SymbolDef symbol, Expr steel) =>
            ReinforcementRatioExpr.Rho(symbol, steel, minReinf.RowRatioArea, minReinf.GoverningRatioBasis.Title, minReinf.GoverningRatioBasis.Ec2Reference);

        string RatioText(SymbolDef symbol, Expr steel) =>
            ComputeRatioExpr(symbol, steel)?.ResultPlainText ?? "-";
    }
}
