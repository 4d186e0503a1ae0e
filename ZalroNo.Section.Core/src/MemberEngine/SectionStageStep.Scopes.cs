/*
 * Small helper scopes nested in the stage step each hold captured values in public fields, so
 * their methods can serve as LINQ selectors, predicates or lazy factories. None has a constructor,
 * so callers must set every field a method reads before calling it. Between them they produce
 * ledge reactions for one side, peak stage stresses and crack notes, horizontal shifts of section
 * and display points, flange shear panels between this station and neighbouring panel ends,
 * section variants at debonding faces with the concrete for each stage, topping load runs, and
 * tendon groups sharing a debond length.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NetTopologySuite.Geometries;
using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    private sealed partial class LedgeReactionScope
    {
        /// <summary>
        /// Takes the left or right line load from each stored reaction and keeps only positive
        /// loads, keyed by the reaction's first item. It returns at most one LedgeReaction, and
        /// none when the setback is null or no load is positive; a missing span stays null rather
        /// than becoming zero.
        /// </summary>
        internal IEnumerable<LedgeReaction> ReactionsOn(LedgeSide side, double projection_mm, Expr setback, double? span_m)
        {
            var reaction_kNPerM = reactions
                .Select(reaction => (reaction.Item1, side == LedgeSide.Left ? reaction.Item2.Left_kNPerM : reaction.Item2.Right_kNPerM))
                .Where(reaction => reaction.Item2 > 0d)
                .ToImmutableDictionary(reaction => reaction.Item1, reaction => reaction.Item2);
            return (setback is null || reaction_kNPerM.IsEmpty)
                ? []
                : [new LedgeReaction(side, Length.FromMillimeters(projection_mm), setback, reaction_kNPerM, span_m is { } span ? Length.FromMeters(span) : null)];
        }
    }

    /// <summary>
    /// k is the stage index that IsKeptAfterSudden and CrackNote compare against increment and
    /// crack stages.
    /// </summary>
    private sealed class StageStressScope
    {
        public int k;
        public IEnumerable<ConcreteStressIncrement> afterSudden;
        public ImmutableArray<ConcreteStressIncrement> increments;
        public StageState carried;
        public Stage stage;
        public SectionInput<SectionStageState> input;
        public CutVariant variant;

        /// <summary>
        /// Increments from any other stage always pass; an increment applied in stage k passes only
        /// when it is sudden.
        /// </summary>
        internal bool IsKeptAfterSudden(ConcreteStressIncrement increment)
            => increment.AppliedInStage != k || increment.Kind is IncrementKind.Sudden;

        /// <summary>
        /// Takes the larger signed total, not the larger magnitude. If afterSudden sums to 4.0 MPa
        /// and increments to 3.5 MPa, the result is 4.0.
        /// </summary>
        internal double PeakStress(Func<ConcreteStressIncrement, double> stressOf)
            => Math.Max(afterSudden.Sum(stressOf), increments.Sum(stressOf));

        /// <summary>
        /// The first arm matches a crack on the requested face set in this stage and the second a
        /// crack on that face set earlier. A crack on the other face falls through to the uncracked
        /// text, just as Uncracked does.
        /// </summary>
        internal string CrackNote(bool topFace) => carried.Crack switch
        {
            CrackState.Cracked crack when (crack.Face is CrackedFace.Top) == topFace && crack.SetInStage == k
                => MemberRowsCopy.CrackedHere(FaceName(crack.Face), stage.Name()),
            CrackState.Cracked crack when (crack.Face is CrackedFace.Top) == topFace
                => MemberRowsCopy.CrackCarried(FaceName(crack.Face), CrackSetIn(input)(crack.SetInStage).Name()),
            CrackState.Cracked or CrackState.Uncracked
                => "Uncracked: the tensile stress stays below $f_{ct,\\mathrm{eff}}$.",
        };

        internal double TopStress(ConcreteStressIncrement increment) => increment.Field.StressAt_MPa(variant.Prototype.Top_m);

        internal double BottomStress(ConcreteStressIncrement increment) => increment.Field.StressAt_MPa(variant.Prototype.Bottom_m);

        /// <summary>
        /// Reads the later-stage stress at the top of the composite frame, not at the prototype's
        /// top as TopStress does.
        /// </summary>
        internal double CompositeTopStress(ConcreteStressIncrement increment) => increment.Field.LaterStressAt_MPa(0, variant.CompositeFrame.Top_m);
    }

    private sealed class PointShift
    {
        public double shift_m;

        /// <summary>
        /// Only X moves, by shift_m; Y and every other point value are copied through unchanged.
        /// </summary>
        internal ImmutableArray<SectionPoint> ShiftedVertices(LinearRing ring) => Vertices(ring).Select(Shifted).ToImmutableArray();

        internal SectionPoint Shifted(SectionPoint point) => point with { X_m = point.X_m + shift_m };
    }

    private sealed class DisplayShift
    {
        public double shift_mm;

        /// <summary>
        /// The Guid in the fourth position is dropped, and only the first coordinate is shifted, in
        /// millimetres.
        /// </summary>
        internal StrandDisplayData StrandAt((double, double, double, Guid) placement) => new StrandDisplayData(placement.Item1 + shift_mm, placement.Item2, placement.Item3);

        internal BarDisplayData ShiftedBar(BarDisplayData bar) => bar with { X = bar.X + shift_mm };
    }

    private sealed class FlangeScope
    {
        public PrestressedSection section;
        public SectionPrestress prestress;
        public SectionStageStep owner;
        public double here_m;
        public SectionInput<SectionStageState> input;
        public Lazy<FlangeStation> here;
        public CancellationToken ct;
        public ParabolicRectangularProfile parabola;
        public IReadOnlyList<FlangeJunction> junctions;

        /// <summary>
        /// The key argument is ignored, so this fits as a GetOrAdd factory keyed by stage and
        /// position.
        /// </summary>
        internal Lazy<FlangeStation> LazyHere((Stage, double) _) => new Lazy<FlangeStation>(BuildHere);

        /// <summary>
        /// With no prestress, the fully bonded reading supplies both bond and anchorage.
        /// </summary>
        internal FlangeStation BuildHere() => new FlangeStation(section, prestress?.Bond ?? BondReading.FullyBonded.Bond, prestress?.Anchorage ?? BondReading.FullyBonded.Anchorage, owner.IsFreeEnd(here_m));

        /// <summary>
        /// Builds one set of panels per panel end, from the outstand forces at this station and at
        /// the other end. Any unresolved or beyond-resistance reading returns at once and discards
        /// panels already gathered.
        /// </summary>
        internal FlangePanelsReading PanelsFor(IDesignCase loadCase)
        {
            var force = input.Actions[((MemberDesignCase)loadCase).CaseIndex];
            // A moment that ForceRegime.Bends rejects is treated as zero.
            var moment = ForceRegime.Bends(force.Forces.M_kNm) ? force.Forces.M_kNm : 0d;
            var hereStation = here.Value;
            if (hereStation is null)
                return new FlangePanelsReading.Unresolved();

            var panels = new List<FlangeShearPanel>();
            foreach (var (other_m, otherMoment, isPauseRegion, otherIsFreeEnd) in force.FlangePanelEnds(input.NeighbouringSections.Item1, input.NeighbouringSections.Item2))
            {
                // In a pause region the moment at this end is taken as zero, and the panel is
                // flagged as reaching zero at an axis, as it is when the other end is free.
                var hereMoment = isPauseRegion ? 0d : moment;
                var zeroAtAnAxis = isPauseRegion || otherIsFreeEnd;
                // Only the two neighbouring sections go through the owner's shared station cache.
                // The positions must match exactly as doubles, and the Lazy ensures each stage and
                // position builds its station once.
                var station = other_m == input.NeighbouringSections.Item1 || other_m == input.NeighbouringSections.Item2
                    ? owner._flangeStations.Stations.GetOrAdd((input.Stage, other_m), _ => new Lazy<FlangeStation>(() => owner.FlangeStationAt(input.UncheckedAt, input.Stage, other_m, ct)))
                    : owner.PanelEndStation(input, other_m, ct);
                var otherStation = station.Value;
                if (otherStation is null)
                    return new FlangePanelsReading.Unresolved();

                // A null result means the panels were added, so the loop continues to the next
                // end.
                var result = ReadPanels(hereMoment, otherStation, other_m, otherMoment, zeroAtAnAxis, false);
                if (result is not null)
                    return result;

                // When either station has a shorter transmission length, a second pass adds panels
                // for that case. One end can therefore contribute two sets of panels.
                if (hereStation.HasShorterTransmission || otherStation.HasShorterTransmission)
                {
                    result = ReadPanels(hereMoment, otherStation, other_m, otherMoment, zeroAtAnAxis, true);
                    if (result is not null)
                        return result;
                }
            }

            return new FlangePanelsReading.Panels(panels);

            FlangePanelsReading? ReadPanels(
                double hereMoment, FlangeStation other, double other_m, double otherMoment,
                bool zeroAtAnAxis, bool shorterTransmission)
            {
                var hereForces = hereStation.ForcesAt(hereMoment, parabola, junctions, shorterTransmission, ct);
                var otherForces = other.ForcesAt(otherMoment, parabola, junctions, shorterTransmission, ct);
                // If either station's forces are not Found, the result is BeyondBendingResistance
                // when either side reports NoEquilibrium, and Unresolved otherwise.
                if (hereForces is not StationForces.Found { Outstands: var hereOutstands } || otherForces is not StationForces.Found { Outstands: var otherOutstands })
                {
                    if (hereForces is not StationForces.NoEquilibrium && otherForces is not StationForces.NoEquilibrium)
                        return new FlangePanelsReading.Unresolved();

                    return new FlangePanelsReading.BeyondBendingResistance();
                }

                // The first force passed is always the one at the left end. With here at 2.0 m and
                // the other end at 3.5 m, left is 2.0, right is 3.5, and here's force comes first.
                var runsRightward = here_m < other_m;
                var left = Length.FromMeters(Math.Min(here_m, other_m));
                var right = Length.FromMeters(Math.Max(here_m, other_m));
                // The end with the larger absolute moment decides the flange side, with zero or
                // positive meaning top. A tie is decided by the other end's moment.
                var flangeIsAtTop = Math.Abs(hereMoment) > Math.Abs(otherMoment)
                    ? hereMoment >= 0d
                    : otherMoment >= 0d;
                // Outstands are paired by index, so both stations must list the same junctions in
                // the same order. A shorter list at the other end would throw.
                for (var idx = 0; idx < hereOutstands.Count; idx++)
                {
                    var hereOutstand = hereOutstands[idx];
                    var otherOutstand = otherOutstands[idx];
                    var junction = hereOutstand.Junction;
                    // A panel counts as pushed only on the junction's own flange side and when
                    // both end forces are negative.
                    var pushed = junction.FlangeIsAtTop == flangeIsAtTop && hereOutstand.Force.Total < Force.Zero && otherOutstand.Force.Total < Force.Zero;
                    panels.Add(new FlangeShearPanel(junction, hereOutstand.Left, left, right, runsRightward ? hereOutstand.Force : otherOutstand.Force, runsRightward ? otherOutstand.Force : hereOutstand.Force, pushed, shorterTransmission, zeroAtAnAxis));
                }

                return null;
            }
        }
    }

    private sealed class VariantScope
    {
        public CutPlan plan;
        public MemberDefinition member;
        public TransferBasis transferBasis;
        public double s;
        public PrestressingSteelGrade grade;
        public StrandDetailing strandDetailing;
        public CancellationToken ct;
        public ApplicationState state;
        public double ecm_MPa;
        public SectionBuildInputs slabInputs;

        /// <summary>
        /// The last argument is null, so each covering's variant is built with no base variant.
        /// </summary>
        internal CutVariant BuildVariant(KeyValuePair<CutCovering, CutSection> pair) => CutVariant.Build(plan, pair.Value, member, transferBasis, s, grade, strandDetailing, ct, null);

        internal bool HasDebonding(KeyValuePair<CutCovering, CutVariant> pair) => pair.Value.LevelIds.Any(IsDebonded);

        internal bool IsDebonded(Guid id) => plan.DebondingOf(id).HasDebonding;

        internal ImmutableArray<DebondingBoundary> BoundariesOf(KeyValuePair<CutCovering, CutVariant> pair) => Boundaries(pair.Value);

        /// <summary>
        /// Each distinct debonded pattern in the layer yields one entry, paired with the layer's
        /// lengths.
        /// </summary>
        internal IEnumerable<(StrandLayerLengths, DebondedLengths)> DebondedLengthsOf(StrandLayer layer) => layer.TendonIds.Select(plan.DebondingOf).Distinct().Where(ends => ends.HasDebonding).Select(ends => (LengthsOf(layer), ends));

        internal StageConcrete ConcreteAt(Stage stage) => StageConcrete.At(state.Concrete.Grade, ecm_MPa, s, transferBasis, member.StageChain[stage].StartAge_days);

        /// <summary>
        /// Topping concrete exists only once it acts with the slab, from final short on, and only
        /// for a cast topping. Its age counts from its casting at the start of erection. Otherwise
        /// this returns null.
        /// </summary>
        internal StageConcrete ToppingAt(Stage stage) => stage >= Stage.FinalShort && member.Topping is MemberTopping.Cast cast ? StageConcrete.ForTopping(cast.Concrete, slabInputs.DesignCode.CreateDesignCode().Version, s, member.StageChain[stage].StartAge_days - member.StageChain[Stage.Erection].StartAge_days) : null;

        internal double StartAge(Stage stage) => member.StageChain[stage].StartAge_days;

        /// <summary>
        /// Face positions are each strand's left debond length and the member length minus its
        /// right debond length, plus both ends, deduplicated and sorted. A 10 m member with one
        /// strand debonded 1.5 m and 2 m gives faces 0, 1.5, 8 and 10. Each face carries the
        /// variant bonded at the face and the variant at the midpoint up to the next face, such as
        /// 0.75 m for the first; the last face reuses its own.
        /// </summary>
        internal ImmutableArray<DebondingBoundary> Boundaries(CutVariant full)
        {
            var ends = full.LevelIds.Select(plan.DebondingOf).ToArray();
            var faces_m = ends.SelectMany(end => new[] { end.Left_m, member.Length_m - end.Right_m }).Append(0d).Append(member.Length_m).Distinct().Order().ToArray();
            var built = new List<CutVariant> { full };
            // ToArray forces every variant to be built before the array is wrapped without a copy.
            return ImmutableCollectionsMarshal.AsImmutableArray(faces_m.Select((x_m, i) => new DebondingBoundary(x_m, CoveredFace(x_m), i + 1 == faces_m.Length ? CoveredFace(x_m) : CoveredFace((x_m + faces_m[i + 1]) / 2d))).ToArray());

            CutVariant CoveredFace(double x_m)
            {
                // Kept ids keep full's order, because SequenceEqual is order-sensitive and reuse
                // of a variant in built depends on that.
                var kept = full.LevelIds.Where((_, i) => ends[i].IsBondedAt(x_m, member.Length_m)).ToArray();
                var existing = built.FirstOrDefault(variant => variant.LevelIds.SequenceEqual(kept));
                if (existing != null)
                    return existing;

                var section = full.Section.KeepingStrands(strand => kept.Contains(strand.Id));
                // New variants are built with full as their base and memoised in built, so
                // positions with the same bonded strands share one object.
                var variant = CutVariant.Build(plan, section, member, transferBasis, s, grade, strandDetailing, ct, full);
                built.Add(variant);
                return variant;
            }
        }
    }

    private sealed class ToppingScope
    {
        public ImmutableDictionary<CutCovering, CutVariant> variants;
        public CutPlan plan;

        internal ToppingLoadRun ToppingRun(CutRun run)
        {
            var variant = variants[run.Covering];
            var boxes = variant.Section.Body.Outlines.Select(outline => outline.Polygon.EnvelopeInternal).ToArray();
            // The value is 1000 times the width-weighted mean of the outline box centres. Two 0.5
            // m boxes centred at 0.25 and 0.75 with a total width of 1.0 m give 500.
            var joint_m = 1000d * boxes.Sum(box => box.Width * (box.MinX + box.MaxX) / 2d) / variant.Width_m;
            // The offset passed is relative to the variant's centroid.
            return new ToppingLoadRun(run.From_m, run.To_m, variant.Width_m, plan.AcrossOf(variant.Section, joint_m) - variant.CentroidAcross_m);
        }
    }

    private sealed partial class DebondGroupScope
    {
        public SectionStageStep owner;
        public CancellationToken cancellation;
        public Func<double, SectionResult<SectionStageState>> uncheckedAt;
        public CalcValue<Pressure> sigma_pd;

        /// <summary>
        /// Tendons are grouped by left debond length. Four tendons at 0, 0, 1.2 and 1.2 m give two
        /// groups of two.
        /// </summary>
        internal IEnumerable<(StrandLayer, double, int)> LeftGroups(StrandLayer layer) => layer.TendonIds.GroupBy(LeftDebond).Select(group => (layer, group.Key, group.Count()));

        internal double LeftDebond(Guid id) => owner._plan.DebondingOf(id).Left_m;

        internal IEnumerable<(StrandLayer, double, int)> RightGroups(StrandLayer layer) => layer.TendonIds.GroupBy(RightDebond).Select(group => (layer, group.Key, group.Count()));

        internal double RightDebond(Guid id) => owner._plan.DebondingOf(id).Right_m;

        /// <summary>
        /// Collects the groups over each layer of the owner's slab through a helper scope that
        /// holds this scope and the block.
        /// </summary>
        internal IEnumerable<(StrandLayer, double, int)> BlockGroups(CutBlock block) => owner._slab.Layers.SelectMany(new BlockLayerGroups { owner = this, block = block }.GroupsOf);
    }
}
