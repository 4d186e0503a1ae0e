using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using ZalroNo.Section.Cad;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member;
using Serilog;

namespace ZalroNo.Section.Core.MemberEngine
{
    /// <summary>
    /// Advances one section through one serviceability stage. Each strand level is developed in proportion to its bonded
    /// length against its transfer length; where a level is not yet fully developed, a fully bonded state is solved beside
    /// the carried one. Relaxation up to release runs to the transfer age.
    /// </summary>
    internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
    {
        /// <summary>
        /// Advances the cut's one stage, with the design checks. The curvature carries through every stage regardless.
        /// </summary>
        public StepResult<SectionStageState> Step(SectionInput<SectionStageState> input, CancellationToken cancellation)
            => Faulting(input, () => Solve(input, isChecked: true, cancellation));

        /// <summary>Advances the cut's stage without running the design checks.</summary>
        public StepResult<SectionStageState> StepUnchecked(SectionInput<SectionStageState> input, CancellationToken cancellation)
            => Faulting(input, () => Solve(input, isChecked: false, cancellation));

        /// <summary>Runs a stage solve, turning any fault other than a cancellation into a failed step.</summary>
        private static StepResult<SectionStageState> Faulting(SectionInput<SectionStageState> input, Func<StepResult<SectionStageState>> solve)
        {
            try
            {
                return solve();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller sees it, rather than it being turned into
                // a failed step.
                throw;
            }
            catch (CheckFaultedException fault)
            {
                // A fault with no check type has no display name. It is logged as "unnamed" and
                // given the unnamed-check message.
                string? check = fault.Check is { } type ? DesignCheckCatalog.Identity(type).DisplayName : null;
                Log.ForContext<SectionStageStep>().Error(fault.InnerException, "The {Check} check at x = {X_m} m stopped on an error in {Stage}",
                    check ?? "unnamed", input.X_m, Stages.Name(input.Stage));
                return new StepResult<SectionStageState>.Failed(new SolveFailure.Fault(check is null
                    ? MemberCopy.UnnamedCheckFaulted(input.X_m, Stages.Name(input.Stage))
                    : MemberCopy.CheckFaulted(check, input.X_m, Stages.Name(input.Stage))));
            }
            catch (Exception exception)
            {
                // Any other fault becomes a failed step, logged with the cut's position and stage.
                Log.ForContext<SectionStageStep>().Error(exception, "The section at x = {X_m} m did not solve in {Stage}", input.X_m, Stages.Name(input.Stage));
                return new StepResult<SectionStageState>.Failed(new SolveFailure.Fault(MemberCopy.SectionSolveFaulted(input.X_m, Stages.Name(input.Stage))));
            }
        }

        /// <summary>The cuts' curvature across the member's stages.</summary>
        private StepResult<SectionStageState> Solve(SectionInput<SectionStageState> input, bool isChecked, CancellationToken ct)
        {
            // The carried and fully bonded chains each continue from their own earlier state. At
            // transfer, neither has one.
            var (carryAt, carryTo) = input.Inherited switch
            {
                InheritedState<SectionStageState>.NoneAtTransfer => ((InheritedStageState)new InheritedStageState.NoneAtTransfer(), (InheritedStageState)new InheritedStageState.NoneAtTransfer()),
                InheritedState<SectionStageState>.From from => (new InheritedStageState.From(from.State.Carried), new InheritedStageState.From(from.State.FullyBonded)),
                var x => throw new System.Runtime.CompilerServices.SwitchExpressionException(x)
            };
            int ordinal = Stages.ChainOrdinal(input.Stage);
            var rule = input.Ageing.EpsCs_permille.Increment;
            var variant = VariantAt(input.X_m);
            // Clamped to zero for a cut outside the member. For a 12 m member, x = 3 gives 3 m and
            // x = 10 gives 2 m.
            double distanceToNearestEnd = Math.Max(0.0, Math.Min(input.X_m, _length_m - input.X_m));
            var bondedLength = BondedLengthsAt(variant, input.X_m);

            // Each level's share of its prestress: its bonded length against its transfer length, capped at full development.
            var share = bondedLength.Select((length_m, i) => Math.Min(1d, length_m / variant.LevelLpt1_m[i])).ToImmutableArray();
            // True when every level is fully developed, and also when there are no levels. Then
            // the second solve is skipped.
            bool wholly = share.All(s => s >= 1d);
            var carriedChain = ChainStep(variant, bondedLength, share);
            // The hook is optional and runs before either state is solved.
            BeforeStageSolve.Value?.Invoke(input.X_m, input.Stage);

            // The carried state, with each level developed to its share; where any level is short of full development, the
            // fully bonded state is solved beside it.
            var carriedStep = SharedChain(carriedChain, Tensioned(variant, share), input, ordinal, carryAt, rule, false);
            // A carried failure returns at once, and the fully bonded state is not attempted.
            if (carriedStep is not StageStepResult.Solved solved)
            {
                return Failed(input, carriedStep);
            }
            var carried = solved.State;

            StageState fullyBonded;
            if (!wholly)
            {
                // One share of 1 per level, so full development keeps the same number of levels as
                // the carried shares.
                var wholeYield = ImmutableArray.CreateRange(share.Select(_ => 1d));
                // The bonded lengths stay as they are, but every level is treated as fully
                // developed. This chain carries on from its own inherited state, carryTo.
                var bondedStep = SharedChain(ChainStep(variant, bondedLength, wholeYield), Tensioned(variant, wholeYield), input, ordinal, carryTo, rule, true);
                if (bondedStep is not StageStepResult.Solved bonded)
                {
                    return Failed(input, bondedStep);
                }
                fullyBonded = bonded.State;
            }
            else
            {
                // With every level developed, both states are the same object.
                fullyBonded = carried;
            }

            // The concrete and topping properties differ per stage. Topping is null where no
            // topping is present in that stage.
            var concrete = _concreteIn[input.Stage];
            var topping = _toppingIn[input.Stage];
            // An unchecked step returns empty check results and empty checked stresses.
            var (results, checkedStresses) = isChecked
                ? Checks(input, variant, ordinal, distanceToNearestEnd, bondedLength, carried, fullyBonded, ct)
                : (ImmutableArray<DesignCheckResult>.Empty, ImmutableArray<CheckedStressState>.Empty);

            // The composite frame applies only when a topping is present in this stage.
            var state = new SectionStageState(carried, fullyBonded, topping is null ? variant.Frame : variant.CompositeFrame)
            {
                CheckedStresses = checkedStresses,
                Sustained_kNm = input.Sustained.Total_kNm,
                BondShares = share,
                SteppedIn = input.Stage,
                CrackOpenedInTransport = input.Inherited is InheritedState<SectionStageState>.From f && (f.State?.CrackOpenedInTransport ?? false),
            };
            // The reported deformation always comes from the carried state, never from the fully
            // bonded one.
            var deformation = carried.Reported.Deformation;

            // Surpluses are found on the carried chain and state. A topping cast in this stage
            // adds its own later-concrete entry.
            var surpluses = input.Surpluses.Select(surplus => carriedChain.Surplus(carried, new SurplusInput(surplus.Combination, concrete.Modulus, concrete.TensileStrength, surplus.M_kNm,
                topping is null ? [] : [new LaterConcreteSurplus(topping.Modulus, topping.TensileStrength)]))).ToImmutableArray();
            return new StepResult<SectionStageState>.Solved(state, deformation, results, surpluses);
        }

        /// <summary>
        /// The inherited state with a branch's cracks taken over; a crack that opens on a section that was uncracked marks
        /// the transport crack.
        /// </summary>
        public SectionStageState WithCrackOf(SectionStageState inherited, SectionStageState branch)
            => inherited with
            {
                Carried = inherited.Carried.WithCrackOf(branch.Carried),
                FullyBonded = inherited.FullyBonded.WithCrackOf(branch.FullyBonded),
                CrackOpenedInTransport = inherited.CrackOpenedInTransport || inherited.Carried.Crack is CrackState.Uncracked && branch.Carried.Crack is CrackState.Cracked,
            };

        /// <summary>
        /// The stage each chain ordinal's crack set belongs to — taken from the inherited state, or at transfer read from
        /// the stage chain.
        /// </summary>
        private static Func<int, Stage> CrackSetIn(SectionInput<SectionStageState> input) => input.Inherited switch
        {
            InheritedState<SectionStageState>.From from => from.State.CrackSetIn,
            InheritedState<SectionStageState>.NoneAtTransfer => @set => Stages.StageAtOrdinal(@set, input.Stage),
            var other => throw new System.Runtime.CompilerServices.SwitchExpressionException(other),
        };

        private static StepResult<SectionStageState> Failed(SectionInput<SectionStageState> input, StageStepResult result)
        {
            // Only a failed result may be passed here. A solved one throws.
            string reason = result switch { StageStepResult.Failed f => f.Reason, StageStepResult.Solved => throw new InvalidOperationException("A solved stage step is not a failure."), var other => throw new System.Runtime.CompilerServices.SwitchExpressionException(other) };
            return new StepResult<SectionStageState>.Failed(new SolveFailure.NoEquilibrium(MemberCopy.SectionFailed(input.X_m, Stages.Name(input.Stage), reason)));
        }

        /// <summary>
        /// The section's stage step with every level retensioned to its share: relaxed to release, less its share of the
        /// heat curing loss, which a fully developed level also carries on.
        /// </summary>
        private AemmStageStep ChainStep(CutVariant variant, ImmutableArray<double> bondedLength_m, ImmutableArray<double> shares)
            => variant.Prototype.Retensioned(Tensioned(variant, shares)
                .Select((tensioned_MPa, i) => Tendon(_grade, variant.LevelY_m[i], variant.LevelArea_m2[i],
                    AtRelease_MPa(tensioned_MPa) - shares[i] * (_heatCuringLoss?.Evaluate() ?? 0d),
                    bondedLength_m[i], shares[i] == 1d ? _heatCuringLoss : null))
                .ToImmutableArray());

        /// <summary>Each level's initial stress scaled by its share.</summary>
        private static ImmutableArray<double> Tensioned(CutVariant variant, ImmutableArray<double> shares)
            => variant.LevelIds.Select((_, i) => shares[i] * variant.LevelInitialStress_MPa[i]).ToImmutableArray();

        /// <summary>
        /// Relaxation runs from tensioning to release. The transfer age is given in days and passed
        /// in hours, so 3 days becomes 72 h.
        /// </summary>
        private double AtRelease_MPa(double tensioned_MPa)
            => AtRelease_MPa(_grade, _relaxationClass, _transferAge_days, tensioned_MPa);

        /// <summary>The tensioned stress less its relaxation up to the transfer age.</summary>
        private static double AtRelease_MPa(PrestressingSteelGrade grade, RelaxationClass relaxationClass, double transferAge_days, double tensioned_MPa)
            => tensioned_MPa - EC2RelaxationCalculator.At(new RelaxationInitialStress.AtTensioning(UnitsNet.Pressure.FromMegapascals(tensioned_MPa)),
                grade, relaxationClass, transferAge_days * 24d).Value.Megapascals;

        /// <summary>The heat curing loss for a stated temperature rise; none where no rise is stated.</summary>
        private static StepExpr? HeatCuringLoss(HeatCuring heatCuring, PrestressingSteelGrade grade) => heatCuring switch
        {
            HeatCuring.NotStated => null,
            HeatCuring.Rise rise => EC2HeatCuringLoss.Of(grade.Ep_GPa * 1000d, rise.Kelvin),
            var other => throw new System.Runtime.CompilerServices.SwitchExpressionException(other),
        };

        /// <summary>The stations at the strand layers' anchorage lengths from the member's ends, inward, and from the ends of each partial cut block, outward.</summary>
        public ImmutableArray<double> AnchorageStations(Func<double, SectionResult<SectionStageState>> uncheckedAt, System.Threading.CancellationToken cancellation)
        {
            // The developed design stress depends only on the grade, so it is computed once for
            // every origin.
            var sigma_pd = EC2StrandAnchorage.DevelopedStress(EC2PrestressingSteel.DesignLaw(_grade));

            // The origins an anchorage runs from: every slab layer at both member ends, and the layers a partial block cuts at
            // both of that block's ends, each where the layer holds a strand of the section there.
            var layers = _slab.Layers.SelectMany(layer => new[] { (layer, x_m: 0d, side: 1) })
                .Concat(_slab.Layers.SelectMany(layer => new[] { (layer, x_m: _length_m, side: -1) }))
                .Concat(_plan.Partial.SelectMany(block => _slab.Layers
                    .Where(layer => layer.TendonIds.Any(id => block.Cuts(_slab.AcrossOf(id), _plan.StrandFootprint_m)))
                    .SelectMany(layer => new[] { (layer, x_m: block.FromX_m, side: -1), (layer, x_m: block.ToX_m, side: 1) })))
                .Where(origin => origin.layer.TendonIds.Any(VariantAt(origin.x_m).LevelIds.Contains));

            // Origins are solved in parallel, so uncheckedAt must bear concurrent calls. AsOrdered
            // keeps the stations in origin order. OfType drops origins whose first composite stage
            // did not solve, so the result can be shorter than the list of origins.
            return layers.AsParallel().AsOrdered().WithCancellation(cancellation)
                .Select(origin => origin.x_m + origin.side * MembersAnchorageLength_m(origin.layer, origin.x_m, uncheckedAt(origin.x_m), sigma_pd)).OfType<double>().ToArray().ToImmutableArray();
        }

        /// <summary>
        /// A layer's anchorage length in metres at x, from the least fully bonded stress of its strands in the first
        /// composite service stage; none where that stage did not solve.
        /// </summary>
        internal double? MembersAnchorageLength_m(StrandLayer layer, double x_m, SectionResult<SectionStageState> section, CalcValue<UnitsNet.Pressure> sigma_pd)
        {
            // Anchorage needs the first composite service stage. Where that stage failed, this
            // origin gives no length.
            if (section.Stages[Stage.FinalShort] is not StageOutcome<SectionStageState>.Solved firstService) return null;

            // The section at x; each strand's stress is its level's fully bonded, uncracked stress.
            var variant = VariantAt(x_m);
            // The stresses are taken from the fully bonded, uncracked state, so partial
            // development and cracking do not reduce them.
            var tendons = firstService.State.FullyBonded.Uncracked.Tendons;
            // Tendon ids that are not levels of this cut's variant are skipped. The least stress
            // among the layer's strands governs the whole layer.
            var force_kN = layer.TendonIds.Where(variant.LevelIds.Contains)
                .Select(id => tendons[variant.LevelIds.IndexOf(id)].Stress).MinBy(stress => stress.Value);
            var length = EC2StrandAnchorage.AnchorageLength(layer.TransmissionLengths.Upper, layer.NominalDiameter, force_kN, layer.BondStrength, sigma_pd, null);
            // The anchorage length evaluates in millimetres and is returned in metres, so 650 mm
            // becomes 0.65.
            return length.Evaluate() / 1000d;
        }

        /// <summary>The cuts the member's blocks take from the slab section, with each run's area and centroid offset.</summary>
        private static SectionCuts.Taken CutsOf(CutPlan plan, MemberDefinition member, ImmutableDictionary<CutCovering, CutVariant> variants, CutVariant slab)
        {
            var strandFootprintLength = plan.StrandFootprint_m;

            // What each block takes off the slab section: nothing where the block runs the member's whole length, otherwise
            // the slab layers holding a strand the block cuts.
            var blocks = member.Blocks.Select(block => new CutBlockFacts(
                block.RunsTheLengthOf(member.Length_m) ? [] : slab.Layers.Where(layer => layer.TendonIds.Any(id => block.Cuts(slab.AcrossOf(id), strandFootprintLength))).Select(LengthsOf).ToImmutableArray()
            )).ToArray();

            // Each run along the span with its section's area and its centroid's offset from the slab's.
            var runs = CutBlocks.Runs(member.Length_m, member.Blocks).Select(run => new CutRunWeight(run.From_m, run.To_m, variants[run.Covering].Area_m2,
                variants[run.Covering].CentroidAcross_m - slab.CentroidAcross_m)).ToArray();
            return new(plan.SlabCentre_m, blocks.ToImmutableArray(), runs.ToImmutableArray());
        }
    }
}
