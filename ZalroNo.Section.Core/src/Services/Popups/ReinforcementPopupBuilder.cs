using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Insights;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using ZalroNo.UI.Models;
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// The longitudinal reinforcement ratio and its pop-over detail, cited against the
/// governing minimum-reinforcement clause.
/// </summary>
internal static class ReinforcementPopupBuilder
{
	/// <summary>The indicator line's value: the longitudinal ratio.</summary>
	public static CalcValue<Ratio>? Ratio(
		double totalBarArea_mm2,
		double Ac_mm2,
		MinReinforcementCheckResult? minReinf)
	{
		return ReinforcementRatioExpr.Rho(
			ReinforcementRatioExpr.AllBars,
			Expr.Var("A_s,tot", totalBarArea_mm2, "mm^2") with { Label = "total reinforcement area" },
			EC2InsightGenerator.GrossConcreteArea(Ac_mm2, PerMetreUnits.Total),
			description: "Longitudinal reinforcement ratio",
			eurocodeRef: Clause(minReinf) is { } clause ? DesignCheckClause.Full(clause) : null!);
    }

    /// <summary>The slab's longitudinal ratio over a one-metre strip.</summary>
    public static CalcValue<Ratio>? SlabRatio(
		double totalAreaPerMetre_mm2,
		double h_mm)
	{
		// A one-metre strip's gross area is 1000 mm times the depth: h = 200 mm gives 200 000 mm²
		// per metre, matching the per-metre bar area.
		return ReinforcementRatioExpr.Rho(
			ReinforcementRatioExpr.AllBars,
            Expr.Var("A_s,tot", totalAreaPerMetre_mm2, "mm²/m") with { Label = "total reinforcement area" },
            EC2InsightGenerator.GrossConcreteArea(1000 * h_mm, PerMetreUnits.PerMetre),
			description: "Longitudinal reinforcement ratio", eurocodeRef: null);
	}

	/// <summary>The ratio as indicator-line text, or empty when there is none.</summary>
	public static string RatioText(CalcValue<Ratio>? rho)
		=> rho is { } r ? $"{r.Value.PartsPerThousand:F2}" : "";

	/// <summary>Detail from the arithmetic itself: the ratio over the bars'
	/// area, with a compression member's minimum appended when there is one.</summary>
	public static PopupContent BuildRatio(
		CalcValue<Ratio>? rho,
		MinReinforcementCheckResult? minReinf)
	{
		// No ratio yields the empty pop-over, not an error.
		if (rho is not { } ratio) return PopupContent.Empty;

		// A compression member's minimum rides as extra sections on the same composition.
		var composition = PopupBuilder.BuildContent(
			root: ratio.Expr,
			title: "Reinforcement Ratio",
			symbol: ratio.Symbol,
			reference: Clause(minReinf) is { } clause ? DesignCheckClause.Full(clause) : "",
			description: "Reinforcement Ratio");

		// Only a compression member's minimum adds sections; without one the composition is
		// returned as built.
		var condensed = minReinf?.CompressionMemberMinimum ?? null;
		return condensed is null
			? composition
			: composition with
			{
				Steps = [.. composition.Steps, .. PopupBuilder.DerivationSteps(condensed.AsMinStep)],
			};
	}

	/// <summary>
	/// A compression member's minimum clause takes precedence over the governing ratio basis; with
	/// no check result there is no clause and none is cited.
	/// </summary>
	private static string? Clause(MinReinforcementCheckResult? minReinf)
		=> minReinf?.CompressionMemberMinimum is { } condensed
			? condensed.Clause
			: minReinf?.GoverningRatioBasis.Clause;
}
