using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.Member;
using ZalroNo.Section.Member.Statics;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
	internal abstract partial record StationForces
	{
		/// <summary>
		/// The private constructor limits StationForces to the three nested cases.
		/// </summary>
		private StationForces()
		{
		}

		/// <summary>
		/// The normal forces on each flange outstand.
		/// </summary>
		public sealed record Found(IReadOnlyList<Outstand> Outstands) : StationForces;

		/// <summary>The applied moment is unreacted by the section's couple of forces.</summary>
		public sealed record NoEquilibrium : StationForces;

		/// <summary>The working-state solution did not converge.</summary>
		public sealed record Unresolved : StationForces;
	}


	/// <summary>
	/// <see cref="StationForces"/> caches keyed by (moment, resisting section).
	/// </summary>
	internal sealed class FlangeStation(PrestressedSection fullyBonded, SectionBond bond, StrandAnchorage anchorage, bool freeEnd)
	{
		/// <summary>
		/// Under contention GetOrAdd may build more than one Lazy, but only the stored one's Value
		/// is read, so Solve runs once per key. Moments key by exact double equality.
		/// </summary>
		readonly ConcurrentDictionary<(double Moment, ConcreteSection Resisting), Lazy<StationForces>> _forces = new();

		public bool HasShorterTransmission => !freeEnd && bond is SectionBond.Within;

		public StationForces ForcesAt(double moment_kNm, ParabolicRectangularProfile parabola, IReadOnlyList<FlangeJunction> junctions, bool shorterTransmission, CancellationToken ct)
		{
			PrestressedSection filling = bond is SectionBond.Within within ? (shorterTransmission ? within.Lower : within.Upper).FinalSection : fullyBonded;
			Torque couple = Torque.FromKilonewtonMeters(moment_kNm);
			// The capped anchorage's section is used only at full transmission, and only when the
			// peak uncracked stress from the pure moment exceeds the filling section's
			// characteristic tensile strength.
			PrestressedSection resisting = (!shorterTransmission && anchorage is StrandAnchorage.Capped capped && filling.PeakUncrackedConcreteStress(Force.Zero, couple, Torque.Zero, 1.0) > filling.ConcreteCharacteristicTensileStrength) ? capped.Section : filling;

			// The strand situation decides which section resists the moment at this flange's station: the fully-bonded one, the bond's lower or
			// upper stage, or the capped anchorage's section once the uncracked section would exceed its tensile strength.
			// Cached per (moment, section); the engine runs the flanges on parallel tasks.
			var key = (moment_kNm, (ConcreteSection)resisting);
			Lazy<StationForces> lazy = _forces.GetOrAdd(key, _ =>
				new Lazy<StationForces>(() => Solve(resisting, moment_kNm, parabola, junctions, ct)));
			try
			{
				return lazy.Value;
			}
			catch
			{
				// A failed or cancelled solve is not kept, so a later call solves again.
				_forces.TryRemove(KeyValuePair.Create(key, lazy));
				throw;
			}
		}

		StationForces Solve(ConcreteSection resisting, double moment_kNm, ParabolicRectangularProfile parabola, IReadOnlyList<FlangeJunction> junctions, CancellationToken ct)
		{
			Torque bending = Torque.FromKilonewtonMeters(moment_kNm);

			// An unloaded free end needs no working-state solution; its outstands carry no force.
			bool freeEndUnloaded = freeEnd && moment_kNm == 0;
			WorkingStateOutcome? outcome = freeEndUnloaded ? null : resisting.SolveWorkingState(Force.Zero, bending, Torque.Zero, parabola, ct);

			switch (outcome)
			{
				// Tested before the catch-all below, because a NoEquilibrium outcome is also not
				// Converged.
				case WorkingStateOutcome.NoEquilibrium:
					return new StationForces.NoEquilibrium();
				// A null outcome from the free-end shortcut also matches `not Converged`, so the
				// guard keeps that case from being reported as unresolved.
				case not WorkingStateOutcome.Converged when !freeEndUnloaded:
					return new StationForces.Unresolved();
			}

			// The free-end shortcut leaves no state, and the outstands then get zero forces.
			WorkingState? state = (outcome as WorkingStateOutcome.Converged)?.State;

			var found = new List<Outstand>();
			foreach (var junction in junctions)
			{
				// `WebLeftFace + WebWidth` is the web's right face, where the right outstand starts.
				Length webRightFace = junction.WebLeftFace + junction.WebWidth;
				// Zero-width outstands are skipped, so a junction adds zero, one or two entries.
				// No junctions gives an empty Found.
				if (junction.LeftOutstand > Length.Zero)
				{
					// The left outstand ends at the web's left face. For example, a face at 200 mm
					// with a 300 mm outstand integrates from -100 mm to 200 mm.
					Integrate(junction, true, junction.WebLeftFace - junction.LeftOutstand, junction.WebLeftFace);
				}

				if (junction.RightOutstand > Length.Zero)
				{
					Integrate(junction, false, webRightFace, webRightFace + junction.RightOutstand);
				}
			}

			return new StationForces.Found(found);

			void Integrate(FlangeJunction junction, bool left, Length minX, Length maxX)
			{
				(Force axial, Force bending) = state is null
					? (Force.Zero, Force.Zero)
					: resisting.WorkingNormalForcesIn(state, parabola, minX, maxX, junction.BandBottom, junction.BandTop);
				found.Add(new Outstand(junction, left, new FlangeOutstandForce(axial, bending)));
			}
		}

	}
}
