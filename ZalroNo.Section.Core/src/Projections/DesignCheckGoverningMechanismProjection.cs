/*
 * Turns a design check type and its result popup into one sentence naming what governs that check,
 * or null when there is nothing to name. Compute is the only public entry. It returns null for a
 * missing popup, then branches on the check type and pattern-matches the popup against the result
 * type that check produces. It passes that result's governing value to a private helper, which
 * maps it to a fixed sentence or builds one from a symbol carried on the result. No state is
 * shared between calls, and most check types map straight to null.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Names in one sentence the reason a design check governs.
/// </summary>
public static class DesignCheckGoverningMechanismProjection
{
	/// <summary>
	/// Returned for any TorsionDesignResult without reading its fields, so a torsion result always
	/// names strut crushing.
	/// </summary>
	private const string TorsionStrutCrushing = "Strut crushing ($T_{Rd,max}$) governs, so more reinforcement will not help.";

	/// <summary>
	/// Returned only when the chord result reports that its compression chord governs in tension.
	/// </summary>
	private const string ChordTensionMechanism = "The chord is in tension under this load case, which adds to its steel demand.";

	/// <summary>
	/// The single sentence for a check, or <c>null</c> where there is no governing mechanism to name.
	/// </summary>
	public static string? Compute(DesignCheckType checkType, IPopupDesignResult? popup)
	{
		// A missing popup ends the call before the check type is looked at, so every check type
		// yields null here.
		if (popup is null)
			return null;

		// Check types listed with null, and any value not listed (caught by the discard), have no
		// sentence. A popup of an unexpected type also gives null, except in the shear arm, which
		// casts instead of pattern-matching; there a popup of another type throws
		// InvalidCastException.
		return checkType switch
		{
			DesignCheckType.UlsShear => ShearMechanism(((ShearDesignResult)popup).Capacity.GoverningMechanism),
			DesignCheckType.UlsTorsion => popup is TorsionDesignResult ? TorsionStrutCrushing : null,
			DesignCheckType.UlsShearTorsionInteraction => popup is CombinedShearTorsionResult combined ? ShearTorsionMechanism(combined.GoverningMechanism) : null,
			DesignCheckType.UlsBending => popup is BendingDesignResult combinedBending && !combinedBending.CrackingProximityGoverns
				? BendingMechanism(combinedBending.FailureMode)
				: null,
			DesignCheckType.BendingWithAxialCompression => null,
			DesignCheckType.ShearAdequacyLongitudinal => null,
			DesignCheckType.ShearAdequacyLongitudinalReduced => null,
			DesignCheckType.UlsLongitudinalChordAdequacy => popup is LongitudinalChordAdequacyResult chord && chord.CompressionChordGovernsInTension
				? ChordTensionMechanism
				: null,
			DesignCheckType.ShearAdequacyTransverse => null,
			DesignCheckType.PunchingStrength => null,
			DesignCheckType.Yielding => null,
			DesignCheckType.Deflection => null,
			DesignCheckType.Cracking => null,
			DesignCheckType.ConcreteCover => null,
			DesignCheckType.DetailingReinforcement => popup is ReinforcementLimitsResult limits ? ReinforcementLimitMechanism(limits) : null,
			DesignCheckType.DetailingStirrups => popup switch
			{
				StirrupsProvidedResult { Directions: LinkDirections.ByDirection directional } provided =>
					"Under $" + directional.GoverningShearLatex + "$, " + Uncapitalised(StirrupDetailingMechanism(provided.GoverningLimit)),
				MinimumShearReinforcementResult minimum => StirrupDetailingMechanism(minimum.GoverningLimit),
				ColumnLinksResult column => ColumnLinkMechanism(column.GoverningLimit),
				_ => null,
			},
			DesignCheckType.LinkSpacing => null,
			DesignCheckType.SectionCheck => null,
			DesignCheckType.BeamPropertyConsistency => null,
			DesignCheckType.LinkProperties => null,
			DesignCheckType.BarsWithinLayers => null,
			DesignCheckType.BarsWithinProject => null,
			DesignCheckType.RebarCountOrder => null,
			DesignCheckType.BarConsistency => null,
			DesignCheckType.SpliceConsistency => null,
			DesignCheckType.LinkConsistency => null,
			DesignCheckType.BarGeometryConsistency => null,
			DesignCheckType.BarsWithinCover => null,
			DesignCheckType.SpliceGeometryConsistency => null,
			DesignCheckType.LinkBarsReachable => null,
			DesignCheckType.AntiSplitting => null,
			DesignCheckType.BurstingTieProvided => null,
			DesignCheckType.AntiSplittingSectionConsistency => null,
			DesignCheckType.AntiSplittingProperties => null,
			DesignCheckType.AntiSplittingSpacing => null,
			DesignCheckType.AntiSplittingStranding => null,
			DesignCheckType.AntiSplittingRepeatedLinks => null,
			DesignCheckType.AntiSplittingInsidePerimeter => null,
			DesignCheckType.AntiSplittingGeometryConsistency => null,
			DesignCheckType.BarShaping => null,
			DesignCheckType.ReinforcementCasingStranding => null,
			DesignCheckType.ReinforcementCasingInsidePerimeter => null,
			DesignCheckType.ReinforcementCasingAreaConsistency => null,
			DesignCheckType.ReinforcementCalculationMethodConsistency => null,
			DesignCheckType.EffectiveCrossSectionArbitrary => null,
			DesignCheckType.DeflectionServiceabilityLimit => null,
			DesignCheckType.EffectiveCrossSectionBox => null,
			DesignCheckType.EffectiveCrossSectionInitialConcreteArea => null,
			DesignCheckType.EffectiveCrossSectionCrackWidth => null,
			DesignCheckType.EffectiveCrossSectionStress => null,
			DesignCheckType.EffectiveCrossSectionPropertyConsistency => null,
			DesignCheckType.EffectiveCrossSectionDeflection => null,
			DesignCheckType.EffectiveStressSums => null,
			DesignCheckType.EffectiveMomentResultant => null,
			DesignCheckType.EffectiveConcreteStrainMeasure => null,
			DesignCheckType.SectionClassification => null,
			_ => null,
		};
	}

	/// <summary>
	/// A switch expression without a discard, so a limit value not listed here throws
	/// SwitchExpressionException. For the minimum area, Match takes one of two branches: with a
	/// computed area it builds the sentence from that area; otherwise it returns the Cause text of
	/// the other branch as the whole sentence.
	/// </summary>
	private static string ReinforcementLimitMechanism(ReinforcementLimitsResult limits)
		=> limits.GoverningLimit switch
		{
			LongitudinalReinforcementLimit.MinimumArea =>
				limits.MinArm.Minimum.Match(asMin => MinimumAreaMechanism(asMin, limits.MinArm.ReadsTotal),
					u => u.Cause),
			LongitudinalReinforcementLimit.MaximumArea => $"The maximum longitudinal reinforcement ($" + limits.As_max.Value.Symbol + "$) governs.",
			LongitudinalReinforcementLimit.MinimumBarDiameter => "The minimum longitudinal bar diameter ($\\phi_{min}$) governs.",
			LongitudinalReinforcementLimit.CornerBars => "The corner-bar rule of EC2 9.5.2(4) governs.",
			LongitudinalReinforcementLimit.CircularColumnBarCount => "The four-bar minimum of EC2 9.5.2(4) for an outline without corners governs.",
			LongitudinalReinforcementLimit.WallFaceArea => "Half the minimum at each face, EC2 9.6.2(2), governs.",
			LongitudinalReinforcementLimit.WallVerticalBarSpacing => "The vertical bar spacing of EC2 9.6.2(3) governs.",
		};

	/// <summary>
	/// When readsTotal is set, the symbol comes from the computed value. Otherwise the tension-only
	/// symbol $A_{s,min}$ is written as a fixed string.
	/// </summary>
	private static string MinimumAreaMechanism(CalcValue<Area> asMin, bool readsTotal)
		=> readsTotal
			? $"The minimum longitudinal reinforcement ($" + asMin.Symbol + "$) governs."
			: "The minimum tension reinforcement ($A_{s,min}$) governs.";

	/// <summary>
	/// Also used for stirrups checked by direction. There the sentence follows "Under $…$, " after
	/// Uncapitalised, so "The minimum stirrup ratio ($\rho_{w,min}$) governs." becomes "Under $…$,
	/// the minimum stirrup ratio ($\rho_{w,min}$) governs."
	/// </summary>
	private static string StirrupDetailingMechanism(StirrupDetailingLimit limit)
		=> limit switch
		{
			StirrupDetailingLimit.MinimumRatio => "The minimum stirrup ratio ($\\rho_{w,min}$) governs.",
			StirrupDetailingLimit.LongitudinalSpacing => "The maximum stirrup spacing along the member ($s_{l,max}$) governs.",
			StirrupDetailingLimit.TransverseLegSpacing => "The maximum leg spacing across the section ($s_{t,max}$) governs.",
			StirrupDetailingLimit.SlabDepth => "The minimum depth of a slab with shear reinforcement ($h_{min}$) governs.",
		};

	// Lowers only the first letter, so the sentence can follow a leading clause.
	private static string Uncapitalised(string sentence)
	{
		// ToLowerInvariant keeps the result the same under every culture. Indexing [0] needs a
		// non-empty sentence; here the only caller passes the non-empty constants from
		// StirrupDetailingMechanism.
		var first = char.ToLowerInvariant(sentence[0]);
		// The range [1..] keeps the rest of the sentence as it is, including the LaTeX symbol.
		return string.Concat(first, sentence[1..]);
	}

	/// <summary>
	/// Normal spacing and reduced spacing share one sentence, so the text does not show which of
	/// the two applied.
	/// </summary>
	private static string ColumnLinkMechanism(ColumnLinkLimit limit)
		=> limit switch
		{
			ColumnLinkLimit.Diameter => "The minimum link diameter ($\\phi_{link,min}$) governs.",
			ColumnLinkLimit.Spacing or ColumnLinkLimit.ReducedSpacing => "The maximum link spacing along the column ($s_{cl,tmax}$) governs.",
			ColumnLinkLimit.BarRestraint => "The distance from a compressed bar to a bar a link holds ($a_r$) governs.",
		};

	/// <summary>
	/// NoTensionChord maps to null, so a shear check can yield no sentence even with a shear result
	/// present. A value not listed throws SwitchExpressionException.
	/// </summary>
	private static string? ShearMechanism(ShearGoverningMechanism mechanism)
		=> mechanism switch
		{
			ShearGoverningMechanism.ConcreteOnly => "Concrete alone ($V_{Rd,c}$) governs.",
			ShearGoverningMechanism.UpperLimitWithoutShearReinforcement => "The upper limit for a member without shear reinforcement ($V_{Rd,max}$) governs.",
			ShearGoverningMechanism.StirrupYield => "Stirrup yield ($V_{Rd,s}$) governs.",
			ShearGoverningMechanism.StrutCrushing => "Strut crushing ($V_{Rd,max}$) governs, so more stirrups will not help.",
			ShearGoverningMechanism.NoTensionChord => null,
		};

	/// <summary>
	/// The wording for each failure mode is held in BendingMechanismCopy. Compute calls this only
	/// when cracking proximity does not govern.
	/// </summary>
	private static string BendingMechanism(BendingFailureMode mode)
		=> BendingMechanismCopy.Sentence(mode);

	/// <summary>
	/// As in the shear helper, NoTensionChord gives null. The two strut-crushing cases name
	/// different resistances: one names the shear limit alone, the other names both the shear and
	/// the torsion limits.
	/// </summary>
	private static string? ShearTorsionMechanism(ShearTorsionGoverningMechanism mechanism)
		=> mechanism switch
		{
			ShearTorsionGoverningMechanism.ShearAlone => "Shear strut crushing ($V_{Rd,max}$) governs, and torsion is neglected under EC2 6.3.2(5).",
			ShearTorsionGoverningMechanism.CombinedInteraction => "Strut crushing under combined shear and torsion ($V_{Rd,max}$ and $T_{Rd,max}$) governs, so more reinforcement will not help.",
			ShearTorsionGoverningMechanism.NoTensionChord => null,
		};
}
