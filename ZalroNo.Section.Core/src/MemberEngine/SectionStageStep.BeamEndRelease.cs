#region ========================================================================== USING ==========================================================================

using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.Member;
using Splat;
using UnitsNet;

#endregion ========================================================================== USING ==========================================================================

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// Composes the section-check inputs for the staging steps.
/// </summary>
internal sealed partial class SectionStageStep :
	ZalroNo.Section.Member.ISectionStep<SectionStageState>
{
	#region ========================================================================== private_records ==========================================================================

	/// <summary>The bonded-stage composition the member-section row set reads.</summary>
	private sealed partial record BondedSection;

	/// <summary>
	/// A load the bonded section check reads.
	/// </summary>
	/// <param name="Load">The load the check reads.</param>
	/// <param name="Centre_m">Its centre along the member.</param>
	/// <param name="WithheldBecause">Why this load is withheld from the check; <see cref="string.Empty"/> when it is read.</param>
	private sealed record MarkedLoad(
		MemberLoad.Point Load,
		double Centre_m,
		string WithheldBecause);

	/// <summary>
	/// The per-step section-check feed the bonded-stage steps read.
	/// </summary>
	/// <param name="Section">The composed section.</param>
	/// <param name="Tendons">The section's tendon layers.</param>
	/// <param name="StressPerLevel">The per-level stress the stage states carry, empty when no stage has been read yet.</param>
	/// <param name="SustainedName">The sustained-action name the bonded stage reads, empty when no bonded stage has been read yet.</param>
	/// <param name="Sustained">The code's sustained-action set for the section being checked, empty when no bonded stage has been read yet.</param>
	/// <param name="StatedUnder">Which sustained service moment the bonded stage reads the effective prestress under.</param>
	/// <param name="Earlier">The earliest cracking the stage states already hold, none when no stage has been read yet.</param>
	private sealed record CheckedSection(
		Section.Analysis.PrestressedSection Section,
		ImmutableArray<TendonLayerState> Tendons,
		ImmutableDictionary<Guid, Pressure> StressPerLevel,
		string SustainedName,
		DesignActions Sustained,
		PrestressStatedUnder StatedUnder,
		EarlierCrack Earlier);

	#endregion ========================================================================== private_records ==========================================================================

	#region ========================================================================== private_methods ==========================================================================

	/// <summary>
	/// One cut's read of the beam-end checks under a given release and link set.
	/// </summary>
	/// <param name="LeftSpalling">The member's left spalling check.</param>
	/// <param name="RightSpalling">The member's right spalling check.</param>
	/// <param name="LeftBursting">The member's left bursting check.</param>
	/// <param name="RightBursting">The member's right bursting check.</param>
	internal sealed partial record BeamEndReleaseRead(
		DesignCheckResult LeftSpalling,
		DesignCheckResult RightSpalling,
		DesignCheckResult LeftBursting,
		DesignCheckResult RightBursting)
	{
		/// <summary>
		/// Whether both spalling rows pass.
		/// </summary>
		public bool SpallingPasses =>
			Passes(LeftSpalling) && Passes(RightSpalling);

		/// <summary>
		/// Whether every spalling row passes outright or its horizontal-to-member vertical-tie groups pass.
		/// </summary>
		public bool VerticalSpallingPasses =>
			VerticalPasses(LeftSpalling) && VerticalPasses(RightSpalling);

		/// <summary>
		/// Whether every spalling row passes outright or its longitudinal-tie groups pass.
		/// </summary>
		public bool LongitudinalSpallingPasses =>
			LongitudinalPasses(LeftSpalling) && LongitudinalPasses(RightSpalling);

		/// <summary>
		/// Whether both bursting rows pass.
		/// </summary>
		public bool BurstingPasses =>
			Passes(LeftBursting) && Passes(RightBursting);

		/// <summary>
		/// The larger of the two spalling rows' centroid limits, zero where neither row splits states by tie kind.
		/// </summary>
		public double MaxSpallingCentroidLimit_mm =>
			Math.Max(CentroidLimit(LeftSpalling), CentroidLimit(RightSpalling));

		/// <summary>
		/// The larger of the two bursting rows' prism lengths.
		/// </summary>
		public double MaxBurstingPrism_mm =>
			Math.Max(BurstingPrism(LeftBursting), BurstingPrism(RightBursting));

		/// <summary>
		/// Whether a row's Status passes: Ok, or Unverified.
		/// </summary>
		/// <param name="row">The row to read.</param>
		/// <returns>True when the row passes.</returns>
		private static bool Passes(DesignCheckResult row) =>
			row.Status is DesignCheckStatus.Pass or DesignCheckStatus.Unverified;

		/// <summary>
		/// Whether a row passes outright or its horizontal-to-member vertical groups pass.
		/// </summary>
		/// <param name="row">The row to read.</param>
		/// <returns>True when the row passes or its vertical groups pass.</returns>
		private static bool VerticalPasses(DesignCheckResult row) =>
			Passes(row) || (row.Popup is BeamSpallingResult.Ties ties && ties.Vertical.IsPassing);

		/// <summary>
		/// Whether a row passes outright or its longitudinal groups pass.
		/// </summary>
		/// <param name="row">The row to read.</param>
		/// <returns>True when the row passes or its longitudinal groups pass.</returns>
		private static bool LongitudinalPasses(DesignCheckResult row) =>
			Passes(row) || (row.Popup is BeamSpallingResult.Ties ties && ties.Longitudinal.IsPassing);

		/// <summary>
		/// A row's bucket-length centroid limit; zero where the row owns a different bucket.
		/// </summary>
		/// <param name="row">The row to read.</param>
		/// <returns>The limit, in millimetres.</returns>
		private static double CentroidLimit(DesignCheckResult row) =>
			row.Popup is not BeamSpallingResult.Ties ties
				? 0d
				: ties.CentroidLimit.Evaluate();

		/// <summary>
		/// A row's bursting prism: the ties' prism length, or the widest prism length of a groups row's ties, zero where the row owns no bursting ties.
		/// </summary>
		/// <param name="row">The row to read.</param>
		/// <returns>The prism length, in millimetres.</returns>
		private static double BurstingPrism(DesignCheckResult row) =>
			row.Popup switch
			{
				BeamBurstingResult.Ties ties => ties.PrismLength.Evaluate(),
				BeamBurstingGroupsResult groups => groups.Groups
					.Select(group => group.Result)
					.OfType<BeamBurstingResult.Ties>()
					.Select(ties => ties.PrismLength.Evaluate())
					.DefaultIfEmpty(0d)
					.Max(),
				_ => 0d
			};
	}

	/// <summary>
	/// Reads the beam-end checks from the section variants at both member ends
	/// under a chosen link set.
	/// </summary>
	internal sealed class BeamEndReleaseOracle
	{
		/// <summary>The section stage step that owns the layout.</summary>
		private readonly SectionStageStep _step;

		/// <summary>The section variant at the member's left end.</summary>
		private readonly CutVariant _left;

		/// <summary>The section variant at the member's right end.</summary>
		private readonly CutVariant _right;

		/// <summary>
		/// Builds an oracle over the step's section variants at both member ends.
		/// </summary>
		/// <param name="step">The section stage step that owns the layout.</param>
		internal BeamEndReleaseOracle(SectionStageStep step)
		{
			// The step is kept for the life of the oracle. Both end variants come from it.
			_step = step;
			// The left end is the cut at zero along the member.
			_left = step.VariantAt(0d);
			// The right end is the cut at the member's full length. Both variants are taken once,
			// when the oracle is built, and every later read reuses them.
			_right = step.VariantAt(step._length_m);
		}

		/// <summary>
		/// Reads the beam-end checks under the cut's release on the built member.
		/// </summary>
		/// <returns>The four reads.</returns>
		public BeamEndReleaseRead Evaluate() =>
			EvaluateWith(_left.Member.Links);

		/// <summary>
		/// Whether both ends' splitting reinforcement passes under the cut's release.
		/// </summary>
		/// <returns>True when both ends' splitting checks are Ok or Unverified.</returns>
		public bool SplittingPasses()
		{
			// A fresh builder for each call, shared by both ends' splitting checks.
			RichResultsBuilder builder = RichResultsBuilder.ForMemberChecks();
			// Splitting reads only the section and its template at each end, so no link set is
			// involved.
			DesignCheckResult left = BeamSplitting.AtEnd(
				_left.Section, _left.Template, builder);
			DesignCheckResult right = BeamSplitting.AtEnd(
				_right.Section, _right.Template, builder);
			// The `is ... or ...` pattern binds tighter than `&&`, so this reads as both ends
			// being Ok or Unverified. An Unverified row counts as a pass here, as it does in the
			// read's own pass rule.
			return left.Status is DesignCheckStatus.Pass or DesignCheckStatus.Unverified &&
				   right.Status is DesignCheckStatus.Pass or DesignCheckStatus.Unverified;
		}

		/// <summary>
		/// Whether every link row the check engine reads at the start of the given
		/// link zone passes under the cut's release.
		/// </summary>
		/// <param name="zone">The link zone to read.</param>
		/// <returns>True when every link row is Ok or Unverified.</returns>
		public bool StirrupDetailingPasses(LinkZone zone)
		{
			// A fresh builder for each call, as in the other reads.
			RichResultsBuilder builder = RichResultsBuilder.ForMemberChecks();
			// A zoned set holding only this zone, so the template at its start reads the given
			// zone's links and no others.
			MemberLinks.Zoned links = new([zone]);
			// Only the left variant's template is read, at the zone's start. An empty row sequence
			// makes All return true, so a zone with no link rows passes.
			return SectionCheckEngine.LinksRowsOf(
					_left.TemplateFor(links, zone.From_m), builder)
				.All(row =>
					row.Status is DesignCheckStatus.Pass
						or DesignCheckStatus.Unverified);
		}

		/// <summary>
		/// Reads the beam-end spalling and bursting checks under the cut's release and
		/// a candidate link set.
		/// </summary>
		/// <param name="links">The member links to read.</param>
		/// <returns>The four reads.</returns>
		public BeamEndReleaseRead EvaluateWith(MemberLinks links)
		{
			// One builder for this call, shared by all four spalling and bursting checks. A new
			// one is made on every call.
			RichResultsBuilder builder = RichResultsBuilder.ForMemberChecks();
			// `with` builds a new member carrying the candidate links and leaves the variant's
			// member as it was. That lets one oracle be asked about many candidate link sets in
			// turn.
			MemberDefinition leftMember = _left.Member with { Links = links };
			// The right end gets the same candidate links as the left, so both ends are checked
			// under one link set.
			MemberDefinition rightMember = _right.Member with { Links = links };
			// The template lookup is built from the same candidate links as the member, so the
			// placed links and the templates they are read against always agree. The left flag
			// picks which member end the links are placed from.
			ImmutableArray<PlacedLink> leftLinks = BeamEndLinks.FromEnd(
				leftMember, x_m => _left.TemplateFor(links, x_m),
				left: true);
			// The right end places its links from the other end of the same candidate set, with
			// left false.
			ImmutableArray<PlacedLink> rightLinks = BeamEndLinks.FromEnd(
				rightMember, x_m => _right.TemplateFor(links, x_m),
				left: false);
			(DesignCheckResult LeftSpalling, int LeftStirrups) leftSpalling =
				BeamSpalling.AtEnd(_left.Section, _left.Template, builder,
					_left.Template, leftLinks, _left.Member.FirstLink_mm);
			(DesignCheckResult RightSpalling, int RightStirrups) rightSpalling =
				BeamSpalling.AtEnd(_right.Section, _right.Template, builder,
					_right.Template, rightLinks, _right.Member.FirstLink_mm);
			// Bursting takes the stirrup count from the same end's spalling read, so spalling must
			// run first and each end's count must stay with its own end.
			DesignCheckResult leftBursting =
				BeamBursting.AtEnd(_left.Section, _left.Template, builder,
					_left.Template, leftLinks, leftSpalling.LeftStirrups,
					tensileLimit:
						_left.ReleaseDesignTensileStrength);
			// As on the left, the right end's stirrup count comes from its own spalling read,
			// never the left one.
			DesignCheckResult rightBursting =
				BeamBursting.AtEnd(_right.Section, _right.Template, builder,
					_right.Template, rightLinks, rightSpalling.RightStirrups,
					tensileLimit:
						_right.ReleaseDesignTensileStrength);
			// The arguments follow the read's parameter order: left spalling, right spalling, left
			// bursting, right bursting.
			return new BeamEndReleaseRead(
				leftSpalling.LeftSpalling, rightSpalling.RightSpalling,
				leftBursting, rightBursting);
		}
	}

	#endregion ========================================================================== private_methods ==========================================================================
}
