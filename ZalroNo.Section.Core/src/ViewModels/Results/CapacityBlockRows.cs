/*
 * Builds the ordered capacity rows for a design report from one CapacityReport. The rows are
 * bending about the horizontal and then the vertical display axis, the compression and tension
 * tips, shear, torsion cracking and torsion crushing. For checks once whether the design axial
 * force lies outside either axial resistance. It hands that reason to the bending, shear and
 * torsion helpers, which show it only when their own result is absent. Each helper turns a
 * nullable result or a report variant into a Reported, NotEvaluated or NotImplemented row tagged
 * with an EN 1992-1-1 clause.
 */
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The ultimate-limit-state capacity rows a design report prints.
/// </summary>
internal static class CapacityBlockRows
{
	/// <summary>
	/// LaTeX symbols printed beside reported values; the bending symbols come from AxisLatex
	/// instead, because they depend on the coordinate convention.
	/// </summary>
	private const string VRdSymbol = @"V_{\mathrm{Rd}}";
	private const string TRdcSymbol = @"T_{\mathrm{Rd,c}}";
	private const string TRdmaxSymbol = @"T_{\mathrm{Rd,max}}";
	private const string NRdSymbol = @"N_{\mathrm{Rd}}";
	
	/// <summary>
	/// Shared by both bending rows and both axial rows; the axial rows are named after
	/// interaction-envelope control points too.
	/// </summary>
	private const string BendingClause = "6.1";
	
	private const string BendingFromEnvelope = "Moment resistance was calculated numerically: it is the moment carried at the strain state the interaction envelope solves for.";

	private const string TorsionCrackingName = "Torsion Cracking";

	private const string TorsionCrushingName = "Torsion Crushing";

	/// <summary>
	/// The pure-bending row name along one display axis.
	/// </summary>
	private static string BendingName(DisplayAxis axis)
		=> ControlPointCopy.Name(EnvelopeControlPointKind.PureBending) + ", " + axis.Letter + "-axis";

	/// <summary>
	/// The design axial force the capacity figures are evaluated at, as stated under the table.
	/// </summary>
	public static string StatedForce(CapacityReport report)
		=> "Figures at N = " + DisplayFormat.AsDesignValue(report.AxialForce.Kilonewtons) + " kN";

	/// <summary>The capacity rows for a member under <paramref name="convention"/>'s monikers.</summary>
	public static IEnumerable<CapacityBlockRowViewModel> For(
		CapacityReport report, CoordinateConvention convention)
	{
		var axes = DisplayAxes.For(convention);
		// A lifted comparison against a missing Compression or Tension projection is false, so a
		// missing side never makes the force count as beyond resistance. When the force is within
		// resistance, the reason is empty.
		string notEvaluatedReason = BeyondAxialResistance(report) ? @"$N$ beyond $N_{\mathrm{Rd}}$" : "";

		// Only the horizontal bending row carries the published-moment comparison; the vertical
		// row passes null. Each row's assumption states that the moment about the other axis is
		// zero.
		yield return Bending(BendingName(axes.Horizontal), AxisLatex.HorizontalMRd(convention),
			report.Mx_Rd, OtherMomentZero(axes.Vertical), report.PublishedMoment,
			report.MxVerification, notEvaluatedReason);

		yield return Bending(BendingName(axes.Vertical), AxisLatex.VerticalMRd(convention),
			report.My_Rd, OtherMomentZero(axes.Horizontal), published: null,
			report.MyVerification, notEvaluatedReason);

		// The axial rows ignore the beyond-resistance reason, and a missing projection yields a
		// not-evaluated row with an empty reason.
		yield return Axial(EnvelopeControlPointKind.CompressionTip, report.Compression);
		yield return Axial(EnvelopeControlPointKind.TensionTip, report.Tension);

		// The order of these yields fixes the order of the rows in the printed table.
		yield return Shear(report.Shear, notEvaluatedReason);
		yield return TorsionCracking(report.Torsion, notEvaluatedReason);
		yield return TorsionCrushing(report.Torsion, notEvaluatedReason);
	}

	/// <summary>
	/// Whether the design axial force lies beyond the member's compression or tension
	/// resistance.
	/// </summary>
	private static bool BeyondAxialResistance(CapacityReport report)
		=> report.AxialForce < report.Compression?.N_Rd.Value
			|| report.AxialForce > report.Tension?.N_Rd.Value;

	/// <summary>
	/// A null resistance gives a not-evaluated row with the caller's reason. Otherwise the value is
	/// reported with the envelope note, the optional published comparison and the optional popup
	/// verification.
	/// </summary>
	private static ResistanceRowViewModel Bending(
		string name, string symbol, CalcValue<Torque>? m_Rd, string assumption,
		PublishedResistanceComparison? published, PopupVerification? verification,
		string notEvaluatedReason)
		=> m_Rd is not { } value
			? ResistanceRowViewModel.NotEvaluated(name, BendingClause, notEvaluatedReason)
			: ResistanceRowViewModel.Reported(
				name, BendingClause, value, assumption, symbol, BendingFromEnvelope,
				published, verification);

	/// <summary>
	/// Doubled braces in the interpolated string emit literal braces, so a subscript of y yields
	/// "$M_{y}$ = 0".
	/// </summary>
	private static string OtherMomentZero(DisplayAxis axis)
		=> $"$M_{{{axis.Subscript}}}$ = 0";

	private static ResistanceRowViewModel Axial(
		EnvelopeControlPointKind kind, PureAxialCapacityProjection? axial)
	{
		// When the projection carries a numerical-capacity reason, it is appended to the detail
		// note after a single space.
		string name = ControlPointCopy.Name(kind);
		return axial is not null
			? ResistanceRowViewModel.Reported(
				name, BendingClause, axial.N_Rd,
				symbol: NRdSymbol,
				assumption: axial.NumericalCapacityReason is { } reason
					? axial.DetailNote + " " + reason
					: axial.DetailNote)
			: ResistanceRowViewModel.NotEvaluated(name, BendingClause, "");
	}

	private static ResistanceRowViewModel Shear(ShearCapacityResult? shear, string notEvaluatedReason)
	{
		if (shear is null)
			return ResistanceRowViewModel.NotEvaluated("Shear", ShearClause(null), notEvaluatedReason);

		// The clause is resolved before the no-tension-chord test, so even that not-evaluated row
		// cites the governing branch's clause.
		string clause = ShearClause(shear.GoverningMechanism);

		// A no-tension-chord result without a reported resistance shows its own reason instead of
		// the axial-force reason.
		if (shear is ShearCapacityResult.NoTensionChord vAt
			&& vAt.ReportedResistance is not { } shearResistance)
			return ResistanceRowViewModel.NotEvaluated("Shear", clause, vAt.Reason);

		return ResistanceRowViewModel.Reported(
			"Shear", clause, shear.ReportedResistance.Value,
			// The compression-strut angle only exists for a truss governance.
			shear is ShearCapacityResult.Truss ? StrutAngle(shear.CotTheta) : "",
			symbol: VRdSymbol);
	}

	/// <summary>
	/// The cot θ the capacity figures were read at, with the clause that capped it,
	/// if any.
	/// </summary>
	private static string StrutAngle(Expr cotTheta)
	{
		// Both branches print the same evaluated cot θ. When a clause capped it, that clause is
		// added in parentheses.
		string? cap = StrutAngleCap.ClauseThatCapped(cotTheta);
		return cap is null
			? $@"$\cot\theta$ = {DisplayFormat.AsCoefficient(cotTheta.Evaluate())}"
			: $@"$\cot\theta$ = {DisplayFormat.AsCoefficient(cotTheta.Evaluate())} ({cap})";
	}

	/// <summary>
	/// Only the Figures variant reports a value. The other variants give a not-implemented row or a
	/// not-evaluated row, and the axial-stress case uses its own σcp reason rather than the shared
	/// one. The cracking row carries no assumption text.
	/// </summary>
	private static ResistanceRowViewModel TorsionCracking(
		TorsionCapacityReport torsion, string notEvaluatedReason)
		=> torsion switch
		{
			TorsionCapacityReport.Figures{ Result: var figures } => ResistanceRowViewModel.Reported(
				TorsionCrackingName, torsion.Clauses!.CrackingRow, figures.T_Rdc,
				assumption: "", symbol: TRdcSymbol),

			TorsionCapacityReport.NotImplemented => ResistanceRowViewModel.NotImplemented(
				TorsionCrackingName, torsion.Clauses.CrackingRow),

			TorsionCapacityReport.NotEvaluated => ResistanceRowViewModel.NotEvaluated(
				TorsionCrackingName, torsion.Clauses.CrackingRow, notEvaluatedReason),

			TorsionCapacityReport.AxialStressNotBelowFcd => ResistanceRowViewModel.NotEvaluated(
				TorsionCrackingName, torsion.Clauses.CrackingRow,
				@"$\sigma_{cp}$ not below $f_{cd}$"),
		};

	/// <summary>
	/// Mirrors the cracking row but reports T_Rd,max with the clause's crushing row. Its assumption
	/// is the strut angle taken from the torsion figures' own cot θ.
	/// </summary>
	private static ResistanceRowViewModel TorsionCrushing(
		TorsionCapacityReport torsion, string notEvaluatedReason)
		=> torsion switch
		{
			TorsionCapacityReport.Figures{ Result: var figures } => ResistanceRowViewModel.Reported(
				TorsionCrushingName, torsion.Clauses!.CrushingRow, figures.T_Rdmax,
				assumption: StrutAngle(figures.CotTheta), symbol: TRdmaxSymbol),

			TorsionCapacityReport.NotImplemented => ResistanceRowViewModel.NotImplemented(
				TorsionCrushingName, torsion.Clauses.CrushingRow),

			TorsionCapacityReport.NotEvaluated => ResistanceRowViewModel.NotEvaluated(
				TorsionCrushingName, torsion.Clauses.CrushingRow, notEvaluatedReason),

			TorsionCapacityReport.AxialStressNotBelowFcd => ResistanceRowViewModel.NotEvaluated(
				TorsionCrushingName, torsion.Clauses.CrushingRow,
				@"$\sigma_{cp}$ not below $f_{cd}$"),
		};

	/// <summary>
	/// The EN 1992-1-1 clause of the governing shear branch: 6.2.2 for members without
	/// shear reinforcement, 6.2.3 for the reinforced governances, and the 6.2 heading
	/// when no shear was evaluated.
	/// </summary>
	private static string ShearClause(ShearGoverningMechanism? mechanism)
		=> mechanism switch
		{
			ShearGoverningMechanism.ConcreteOnly => "6.2.2",
			ShearGoverningMechanism.UpperLimitWithoutShearReinforcement => "6.2.2",
			ShearGoverningMechanism.NoTensionChord => "6.2.2",
			ShearGoverningMechanism.StirrupYield => "6.2.3",
			ShearGoverningMechanism.StrutCrushing => "6.2.3",
			null => "6.2",
		};
}
