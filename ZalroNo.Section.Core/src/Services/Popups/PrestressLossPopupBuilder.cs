using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;
using System.Collections.Immutable;
using UnitsNet;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Walks the prestress loss report's own terms into <see cref="PopupContent"/> bodies, one per
/// pop-over.
/// </summary>
public static class PrestressLossPopupBuilder
{
	/// <summary>Builds the estimate's seven pop-over bodies.</summary>
	/// <param name="report">The computed loss report.</param>
	public static PrestressLossPopups Build(PrestressLossReport report)
	{
		// Every variant of the topping-shrinkage result must be handled here; an unlisted one
		// reaches the default and makes Build throw rather than show an empty pop-over.
		PopupContent toppingShrinkage;
		switch (report.ToppingShrinkage)
		{
			case ToppingShrinkageStress.Released released:
				toppingShrinkage = Walked(
					released.Stress.Expr, "Topping Shrinkage",
					@"\sigma_{\mathrm{p},\Delta\mathrm{cs}}", "EC2 §3.1.4, Annex B",
					"Change in the strand's stress as the topping shrinks more than the slab after " +
					"it is cast; positive adds tension. It rides the composite's SLS stresses and is " +
					"not part of Eq. 5.46 or the effective prestress."); break;
			// Nothing to walk: the body is the pop-over's empty state, not an error.
			case ToppingShrinkageStress.NoTopping:
			case ToppingShrinkageStress.NotComputable: toppingShrinkage = PopupContent.Empty; break;
			default: throw new System.Runtime.CompilerServices.SwitchExpressionException(report.ToppingShrinkage);
		}

		// The initial stress is imported by the report, so it gets a single leaf section; every
		// other term is composed and walked step by step.
		return new PrestressLossPopups(
			InitialStress: Leaf(report.InitialStress, "Initial Tendon Stress", @"\sigma_{\mathrm{p0}}", "EC2 §5.10.3"),
			ElasticShortening: Walked(report.ElasticShorteningLoss.Expr, "Elastic Shortening Loss", @"\Delta\sigma_{\mathrm{el}}", "EC2 §5.10.4"),
			SigmaPm0: Walked(report.SigmaPm0.Expr, "Stress After Transfer", @"\sigma_{\mathrm{pm0}}", "EC2 §5.10.3"),
			TimeDependent: Walked(
				report.TimeDependentLoss.Expr, "Time-Dependent Loss", @"\Delta\sigma_{\mathrm{p,c+s+r}}",
				"EC2 §5.10.6", "Combined creep, shrinkage and relaxation loss (Eq. 5.46)."),
			SigmaPmInfinity: Walked(report.SigmaPmInfinity.Expr, "Effective Prestress", @"\sigma_{\mathrm{pm},\infty}", "EC2 §5.10.6"),
			PercentLoss: Walked(report.PercentageLoss.Expr, "Total Loss", @"\frac{\Delta\sigma_{\mathrm{p}}}{\sigma_{\mathrm{p0}}}", "EC2 §5.10"),
			ToppingShrinkage: toppingShrinkage);
	}

	/// <summary>Details the derivation of a term the report composes; the first section is
	/// marked as such.</summary>
	private static PopupContent Walked(Expr root, string title, string symbol, string reference, string description = "")
	{
		var steps = PopupBuilder.DerivationSteps(root).ToImmutableArray();
		// Only the first step is flagged; an empty derivation leaves the array empty, so there is
		// no index to set.
		if (steps.Length > 0) steps = steps.SetItem(0, steps[0] with { IsFirstSection = true });
		return new PopupContent(title, symbol, reference, description, ImmutableArray<InputParameter>.Empty, steps);
	}

	/// <summary>A value the report imports rather than composes: one section whose annotation
	/// is the first provenance found among its inputs.</summary>
	private static PopupContent Leaf(CalcValue<Pressure> calc, string title, string symbol, string reference, string description = "")
	{
		var section = new CalculationStep("", calc.Expr.ToDerivation(), LeafProvenance(calc.Expr), true);
		return new PopupContent(title, symbol, reference, description, ImmutableArray<InputParameter>.Empty, [section]);
	}

	/// <summary>
	/// Returns null when no input carries a non-empty annotation; otherwise the first in the order
	/// the input steps are listed.
	/// </summary>
	private static string? LeafProvenance(Expr root)
		=> PopupBuilder.InputSteps(root)
			.Select(s => s.Annotation)
			.FirstOrDefault(a => !string.IsNullOrEmpty(a));
}
