using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// Explanations that state where the steel strain of the crack-width check is read.
/// AreReachedBy tells whether any step of an expression tree carries one of them.
public static class CrackWidthStrainLevelNotes {
	public const string CarriedOutToTheSurface =
		"Eq. 7.14 bounds the crack width at the concrete surface, so the steel strain is carried out to the tension face.";

	public const string CarriedInToTheSteel =
		"Eq. 7.14 bounds the crack width at the concrete surface, so the strain it allows there is carried in to the " +
		"steel, where $\\sigma_s$ is read.";

	public const string ReadAtTheReinforcement =
		"Read at the reinforcement, where EC2 Eq. 7.9 defines it: this project does not carry it out to the tension " +
		"surface where Eq. 7.14 sets the crack spacing.";

	public static bool AreReachedBy(Expr root) {
		// Reference equality counts a subtree shared by several parents only once, and a cycle in
		// the tree cannot recurse forever.
		HashSet<Expr> visited = new(ReferenceEqualityComparer.Instance);

		bool Reaches(Expr e) {
			// A node already seen returns false. Had it matched the first time, the search would
			// already have ended true.
			bool isNew = visited.Add(e);
			return isNew &&
				(e is StepExpr { Explanation:
					CarriedOutToTheSurface or CarriedInToTheSteel or ReadAtTheReinforcement } ||
					e.Children.Any(Reaches));
		}

		return Reaches(root);
	}
}

/// Crack width when no limit is imposed: the result is the crack-width value itself.
/// @param W_k the crack width
public sealed record CrackWidthWithoutLimitResult(CalcValue<Length> W_k) : IPopupDesignResult {
	/// <summary>
	/// The bound is positive infinity in millimetres, so no finite crack width reaches it.
	/// </summary>
	private static readonly Expr NoLimit =
		Expr.Named("w_k,max", new Const(double.PositiveInfinity), UnitConversion.Millimeters);

	/// <summary>
	/// Set once at construction. A `with` copy keeps this value even if W_k changes.
	/// </summary>
	public RatioCheck Utilization { get; } = RatioCheck.For(W_k.Expr, NoLimit);

	public Expr UtilizationExpr => Utilization.Eta;

	public double UtilizationRatio => Utilization.Ratio;
}
