using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
	private sealed partial record ExactScan : IBendingScan
	{
		/// <summary>
		/// Ranks the actions by their axial utilisation |N_Ed| / |N_Rd| when the axial force
		/// is not negligible and the pure-axial resistance resolves. Actions with neither a
		/// relevant axial force nor a relevant moment rank zero on the proportional scale;
		/// anything else is unresolvable here.
		/// </summary>
		private (double, UlsUtilizationBasis) RankedAsSectionsSurfaceRanksItValue(UlsDesignActions unresolved)
		{
			double axial = unresolved.N.Kilonewtons;
			if (Math.Abs(axial) >= MomentNudge
				&& UlsFailureStateResolver.ResolvePureAxialResistance(Section, axial, Ct)
					is PureAxialResolution.Resolved { Resistance: { } resistance })
			{
				double capacity = resistance.ReportedResistance.Kilonewtons;
				// A zero capacity would make the ratio infinite, so it falls through to the moment
				// test.
				if (Math.Abs(capacity) > MomentNudge)
					return (Math.Abs(axial) / Math.Abs(capacity), UlsUtilizationBasis.AxialForce);
			}

			// Resultant of the two moments, e.g. Mx = 3 and My = 4 kNm give 5 kNm.
			double moment = Math.Sqrt(
				unresolved.Mx.KilonewtonMeters * unresolved.Mx.KilonewtonMeters
				+ unresolved.My.KilonewtonMeters * unresolved.My.KilonewtonMeters);
			// Written as negated less-than so that a NaN axial force or moment also counts as
			// unresolvable. This is reached when the axial force is relevant but gave no usable
			// ratio, or when the resultant moment is relevant.
			if (!(Math.Abs(axial) < MomentNudge) || !(moment < MomentNudge))
				return (BendingScanReading.Unresolvable.UtilizationRatio, BendingScanReading.Unresolvable.Basis);

			return (0d, UlsUtilizationBasis.ProportionalScale);
		}
	}

	/// <summary>One fire check row and whether it is backed by a table.</summary>
	private sealed record FireRow(string Name, bool HasTable);

	/// <summary>
	/// The outline of a column in a fire check: a rectangle (width × height) or a circle
	/// (width = height = diameter).
	/// </summary>
	private sealed record ColumnFireOutline(double Width, double Height, bool IsCircle)
	{
		public static ColumnFireOutline Rectangle(double width, double height)
			=> new(width, height, false);

		public static ColumnFireOutline Circle(double diameter)
			=> new(diameter, diameter, true);

		/// <summary>The smallest dimension of the outline.</summary>
		public double B => Math.Min(Width, Height);

		/// <summary>The gross concrete area.</summary>
		public double A_c => IsCircle ? Math.PI * Width * Width / 4d : Width * Height;

		public double Depth(bool aboutY) => aboutY ? Width : Height;

		/// <summary>The distance from a point inside the outline to its nearest face.</summary>
		public double NearestFace(double x, double y)
		{
			// The circle is centred at (Width/2, Width/2). Points outside give a negative
			// distance. For example, with D = 400 the point (200, 50) lies 50 from the face.
			if (IsCircle)
				return Width / 2d - Math.Sqrt(Math.Pow(x - Width / 2d, 2d) + Math.Pow(y - Width / 2d, 2d));
			// Coordinates are measured from the corner at (0, 0).
			return Math.Min(Math.Min(x, Width - x), Math.Min(y, Height - y));
		}

		/// <summary>The least radius of gyration for the given smallest dimension.</summary>
		public StepExpr I(Expr b)
			=> Expr.Step(
				"i",
				IsCircle ? b / new Const(4d, null) : b / Expr.Sqrt(new Const(12d, null)),
				"Least radius of gyration",
				UnitConversion.Millimeters,
				1,
				null);
	}

	/// <summary>The section data a column fire check works with.</summary>
	private sealed record ColumnFireSection(
		ColumnFireOutline Outline,
		Expr B,
		Expr A_c,
		Expr A_s,
		Expr F_cd,
		Expr F_yd,
		StepExpr Lambda_fi,
		List<FireSteelLevel> Bars,
		FireSteelNotation BarNotation);

	private abstract partial record ColumnFireRead
	{
		/// <summary>A resolved axis-distance reading with the bars' own axis distance, if known.</summary>
		public sealed partial record Read(FireAxisDistanceResult Result, double? BarAxisDistance_mm) : ColumnFireRead;
	}
}
