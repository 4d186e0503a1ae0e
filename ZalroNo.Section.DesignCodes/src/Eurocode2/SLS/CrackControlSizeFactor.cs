using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

// The EC2 depth curve `k`, and an annex override resolved to one at a dimension. An annex's
// `k` is one curve across depth, so both take the dimension it is evaluated at.
public static class CrackControlSizeFactor
{
	// Annexes whose `k` is not yet sourced: held on the EC2 general curve.
	private static readonly string[] UnsourcedKCurves =
	[
		"FI"
	];

	/// <summary>
	/// The annex's own k is returned unless its country code exactly matches an entry in
	/// UnsourcedKCurves. For those annexes, the EC2 general curve at the same depth is used
	/// instead.
	/// </summary>
	public static double Resolve(IEurocode2NationalAnnex nationalAnnex, double h_mm)
	{
		if (!IsHeldOnTheEnCurve(nationalAnnex)) {
			return nationalAnnex.GetKFactor(UnitsNet.Length.FromMillimeters(h_mm));
		}

		// The EC2 general curve, rather than an annex figure not yet sourced.
		return EC2CrackWidthCalculator.k_size(h_mm);
	}

	// Why the value is not the annex's, or `null` where it is.
	public static string? ResolutionNote(IEurocode2NationalAnnex nationalAnnex) =>
		!IsHeldOnTheEnCurve(nationalAnnex)
			? null
			: nationalAnnex.Name + " $k$ curve unverified; EC2 general curve used. This is less conservative than the recorded annex value.";

	public static Expr Expression(IEurocode2NationalAnnex nationalAnnex, double h_mm)
	{
		var resolved = Resolve(nationalAnnex, h_mm);

		// A held annex yields a bare value carrying the note, never the working of the annex
		// curve.
		if (ResolutionNote(nationalAnnex) is { } note) {
			return Expr.Var("k", resolved) with { Label = "size effect coefficient", Annotation = note };
		}

		var provision = AnnexProvision.For(nationalAnnex);

		// Without a cited provision and a data-driven profile, only the value is shown, because
		// there are no curve terms to expand.
		if (provision is null || nationalAnnex is not DataDrivenNationalAnnex { Profile: { } profile }) {
			return Expr.Var("k", resolved) with { Label = "size effect coefficient" };
		}

		var curve = profile.KFactor;
		var h = Expr.Var("h", h_mm, "mm") with { Label = "section depth" };

		// k is flat at Lo up to LoBreakMm, flat at Hi from HiBreakMm, and linear between. With Lo
		// 1.0 at 300 mm and Hi 0.65 at 800 mm, h = 550 mm gives 1.0 − 0.35·250/500 = 0.825.
		var piecewise = h_mm <= curve.LoBreakMm
			? new Const(curve.Lo)
			: h_mm >= curve.HiBreakMm
				? new Const(curve.Hi)
				: Interpolated(curve, h);

		return Expr.Step("k", piecewise, "Size factor", UnitConversion.Dimensionless) with { EurocodeRef = provision };
	}

	// `k` on the annex curve at a named dimension rather than the section depth. Held like
	// `Resolve` where the annex curve is unverified.
	public static Expr OnTheDimension(
		IEurocode2NationalAnnex nationalAnnex, SymbolDef symbol, SymbolDef dimension, double dimension_mm,
		string dimensionLabel
	)
	{
		var resolved = Resolve(nationalAnnex, dimension_mm);

		// The resolved value is used only on this path. The annotation is null when the fallback
		// comes from a non-data-driven annex rather than a held one.
		if (ResolutionNote(nationalAnnex) is { } || nationalAnnex is not DataDrivenNationalAnnex { Profile: { } profile }) {
			return Expr.Var(symbol, resolved) with { Label = "size factor", Annotation = ResolutionNote(nationalAnnex) };
		}

		// Unlike Expression, this always writes out the interpolation and clamps it, even outside
		// the break points. Hi is the lower bound and Lo the upper, which holds the ends only for
		// a curve that falls with depth.
		var curve = profile.KFactor;
		var h = Expr.Var(dimension, dimension_mm, "mm") with { Label = dimensionLabel };

		// Held at the curve's ends, as its main depth factor is.
		return Expr.Step(
				symbol,
				Expr.Clamp(Interpolated(curve, h), new Const(curve.Hi), new Const(curve.Lo)),
				"Size factor on the " + dimensionLabel, UnitConversion.Dimensionless
			)
		       with
		       { EurocodeRef = AnnexProvision.For(nationalAnnex) ?? "EC2 7.3.2(2)" };
	}

	/// <summary>
	/// This is a straight line from Lo at LoBreakMm to Hi at HiBreakMm.
	/// </summary>
	private static Expr Interpolated(KFactorCurve curve, Expr h) =>
		new Const(curve.Lo) - ((new Const(curve.Lo)) - new Const(curve.Hi)) * (h - new Const(curve.LoBreakMm))
		/ ((new Const(curve.HiBreakMm)) - new Const(curve.LoBreakMm));

	private static bool IsHeldOnTheEnCurve(IEurocode2NationalAnnex nationalAnnex) =>
		UnsourcedKCurves.Contains(nationalAnnex.CountryCode);

	// The annex provision cited for `k`, per edition; `null` where none is cited.
	private static readonly NationalAnnexEditionTable<string?> AnnexProvision =
		new()
		{
			General = null,
			Norwegian = null,
			Danish = null,
			Finnish = null,
			SwedishEks11 = "EKS 11 Avd. D kap. 2.1.1 Allmänt råd 4 a §",
			SwedishEks12 = "EKS 12 Avd. D kap. 2.1.1 Allmänt råd 4 a §",
			SwedishBfs2024_6 = "SS-EN 1992, gen. 1/NA:2025 NA.2.1.5"
		};
}
