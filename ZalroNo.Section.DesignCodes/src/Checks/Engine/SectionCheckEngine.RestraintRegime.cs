/*
 * Supplies restraint-cracking helpers and a shear partition for the section check engine.
 * RestraintAgeState turns age-dependent concrete properties into autogenous strain and a CIRIA
 * end-restraint basis. Small holder classes collect long-term restraint inputs and pass them, with
 * an early-age outcome, to the crack-width calculators. ShearPartition holds the shear state for
 * one check and memoises its results in the dictionaries governingArms, evaluations and the two
 * concrete-only caches. It ranks ULS load cases by an uncracked utilisation ceiling to drop those
 * that cannot govern. Cases recorded in crackedOnY change later cracked/uncracked decisions, so
 * results can depend on call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial class RestraintAgeState
    {
        /// <summary>
        /// Evaluates the code version's autogenous shrinkage expression at the given age, reads the
        /// result as parts per thousand and returns it as a negative decimal fraction. For example,
        /// 0.1‰ becomes -0.0001. If the inputs fall outside the expression's domain, it throws
        /// ArgumentOutOfRangeException carrying the clause-referenced domain message.
        /// </summary>
        internal double AutogenousStrainAt(double age_days)
        {
            return -Ratio.FromPartsPerThousand(version
                .AutogenousShrinkageExpr(
                    new AutogenousShrinkageInputs(fck, fcm, cementClass, age_days, ExprNote.None))
                .Match(value => value.Value,
                    breach => throw new ArgumentOutOfRangeException(nameof(age_days),
                        age_days, CreepShrinkageDomainCopy.OutsideDomain(breach,
                            version.CreepPanelClauses.ShrinkageStrain))))
                .DecimalFractions;
        }

        /// <summary>
        /// Restrained strain is the early autogenous strain plus aggregate thermal expansion times
        /// T1. Early-age tensile strain capacity comes from the scaled early fctm and the
        /// stiffness-weighted early Ecm. rCrit is always set from that strain and capacity, but an
        /// onset is built only when the end restraint factor is known.
        /// </summary>
        internal EndRestraintBasis CiriaBasis(RestraintEndReading.CiriaEnd ciria, out double? rCrit)
        {
            AggregateSelection aggregate = ciria.Aggregate;
            double thermal = aggregate.ThermalExpansion_perDegC * restrained.T1_degC.Value;
            double epsCa = this.epsCa;
            double strain = epsCa + thermal;
            // Early tensile strength is the age-adjusted fctm multiplied by TableLoadLevel before
            // it enters the strain capacity.
            double fctEarly_MPa = TableLoadLevel * early.Fctm(fctm28_MPa).Value.Megapascals;
            double stiffness_MPa = aggregate.StiffnessCoefficient * early.Ecm(Ecm28_MPa).Value.Megapascals;
            double capacity = CiriaOnsetCriterion.TensileStrainCapacityEarlyAge(fctEarly_MPa, stiffness_MPa);
            rCrit = CiriaOnsetCriterion.CriticalRestraint(strain, capacity);
            EndRestraintBasis.Ciria basis = new()
            {
                EarlyAgeOnset = ciria.Restraint switch
                {
                    EndRestraintFactorReading.Known known => new CiriaEndOnset(
                        CiriaOnsetCriterion.RestrainedStrainEarlyAge(strain, known.R_end), capacity),
                    EndRestraintFactorReading.Unknown => null,
                },
            };

            return basis;
        }
    }

    /// <summary>
    /// Groups the two restraint temperatures, the final drying strain expression and the shared age
    /// state for the edge long-term builders.
    /// </summary>
    private sealed class RestraintTemperatures
    {
        public double t1_degC;

        public double t2_degC;

        public StepExpr epsCdInf;

        public RestraintAgeState ageState;
    }

    /// <summary>
    /// Holds the CIRIA edge layout and the 28-day autogenous strain. Build forwards these together
    /// with the age state's early strain, material values and the early-age outcome.
    /// </summary>
    private sealed class CiriaEdgeLongTerm
    {
        public SlsEdgeRestraintCrackWidthCalculator.CiriaEdgeRestraintLayout ciriaLayout;

        public double epsCa28;

        public RestraintTemperatures temperatures;

        public CiriaEdgeLongTerm()
        {
        }

        internal SlsRestraintCrackWidthEpisodeResult Build(EarlyAgeCrackingOutcome outcome)
        {
            return SlsEdgeRestraintCrackWidthCalculator.BuildCiriaEdgeLongTerm(this.ciriaLayout,
                this.temperatures.ageState.nationalAnnex, this.temperatures.t1_degC, this.temperatures.t2_degC,
                this.temperatures.ageState.epsCa, this.epsCa28,
                this.temperatures.epsCdInf,
                this.temperatures.ageState.fctm28_MPa, this.temperatures.ageState.Ecm28_MPa, outcome);
        }
    }

    /// <summary>
    /// Edge long-term input that uses a final autogenous strain expression in place of early and
    /// 28-day strains.
    /// </summary>
    private sealed class EdgeLongTerm
    {
        public SlsEdgeRestraintCrackWidthCalculator.EdgeRestraintLayout edgeLayout;

        public StepExpr epsCaInf;

        public RestraintTemperatures temperatures;

        public EdgeLongTerm()
        {
        }

        internal SlsRestraintCrackWidthEpisodeResult Build(EarlyAgeCrackingOutcome outcome)
        {
            return SlsEdgeRestraintCrackWidthCalculator.BuildEdgeLongTerm(this.edgeLayout,
                this.temperatures.ageState.nationalAnnex, this.temperatures.t1_degC, this.temperatures.t2_degC,
                this.epsCaInf, this.temperatures.epsCdInf,
                this.temperatures.ageState.fctm28_MPa, this.temperatures.ageState.Ecm28_MPa);
        }
    }

    /// <summary>
    /// End-restraint long-term input whose crack-spacing basis depends on the chosen restraint
    /// methodology.
    /// </summary>
    private sealed class EndLongTerm
    {
        public SlsRestraintCrackWidthCalculator.EndRestraintLayout endLayout;

        public RestraintMethodology endMethodology;

        public double alphaELong;

        public RestraintAgeState ageState;

        public EndLongTerm()
        {
        }

        /// <summary>
        /// EN 1992-3 uses the EN spacing basis; CIRIA C766 uses a basis that carries the early-age
        /// outcome.
        /// </summary>
        internal SlsRestraintCrackWidthEpisodeResult Build(EarlyAgeCrackingOutcome outcome) =>
            SlsRestraintCrackWidthCalculator.BuildEndRestraintLongTerm(this.endLayout, this.ageState.nationalAnnex,
                this.endMethodology switch
                {
                    RestraintMethodology.En1992_3 => new LongTermSpacingBasis.En(),
                    RestraintMethodology.CiriaC766 => new LongTermSpacingBasis.Ciria(outcome),
                }, this.alphaELong, this.ageState.fctm28_MPa);
    }

    private sealed partial class ShearPartition
    {
        public Loads.MemberType memberType;

        public SectionCheckInput.UlsActionCache ulsActions;

        /// <summary>
        /// Lazily created cache of the chosen governing arm per load case Id, filled only for
        /// actions that have alternates.
        /// </summary>
        public Dictionary<Guid, Loads.UlsDesignActions> governingArms;

        public Eurocode2DesignCode designCode;

        public PerMetreUnits units;

        public SectionCheckInput basis;

        public StagedShearByActions staged;

        public ShearGates gates;

        public ConcreteSection section;

        public ShearCalculationOptions baseShearOptsY;

        public ShearCalculationOptions baseShearOptsX;

        /// <summary>
        /// Actions recorded as cracked on the Vy axis. IsCrackedOn reads this set, so entries added
        /// by RecordCrackedOnY change later capacity lookups.
        /// </summary>
        public HashSet<Loads.UlsDesignActions> crackedOnY;

        public ProvidedShearReinforcement stirrupsY;

        public ProvidedShearReinforcement stirrupsX;

        /// <summary>
        /// Concrete-only capacities for cracked sections without Vy stirrups, keyed by geometry and
        /// then by the bit pattern of the axial force.
        /// </summary>
        public Dictionary<SectionShearGeometry, Dictionary<long, (Force, bool)>> concreteOnlyCrackedY;

        public Dictionary<SectionShearGeometry, Dictionary<long, (Force, bool)>> concreteOnlyCrackedX;

        /// <summary>
        /// Memoised Evaluate results per action set.
        /// </summary>
        public Dictionary<Loads.UlsDesignActions, (double utilization, (string clause, string stream)? unanchored)>
            evaluations;

        public CancellationToken ct;

        public SectionShearGeometry shearGeomY;

        public bool singleSpanPlank;

        public IReadOnlyList<IDesignCase> ulsLoadCases;

        public CheckContext<SectionCheckInput, IDesignCase> ctx;

        public LeverArmTally<SectionCheckInput, IDesignCase> levers;

        public SectionShearGeometry shearGeomX;

        public RichResultsBuilder rich;

        public ProjectFacts project;

        internal bool CaseCarriesShear(IDesignCase lc) =>
            Loads.DesignActions.For<Loads.IForceComponents>(lc.Forces, memberType).CarriesShear();

        internal Loads.UlsDesignActions ActionsOf(IDesignCase lc) => ulsActions.Of(lc);

        /// <summary>
        /// Actions without alternates are returned directly and not cached. Otherwise the arm is
        /// picked through ArmUtilization once per load case Id and reused on later calls.
        /// </summary>
        internal Loads.UlsDesignActions GoverningActionsOf(IDesignCase lc)
        {
            Loads.UlsDesignActions action = this.ActionsOf(lc);
            if (action.Alternates.IsEmpty) return action;
            this.governingArms ??= new Dictionary<Guid, Loads.UlsDesignActions>();
            if (this.governingArms.TryGetValue(lc.Id, out Loads.UlsDesignActions cached)) return cached;
            return this.governingArms[lc.Id] = action.GoverningArm(ArmUtilization);
        }

        internal ShearDemands DemandsOf(Loads.UlsDesignActions a) => this.designCode.ShearDemandsFor(a.Vy, a.Vx,
            this.units, basis.AxisLetters);

        /// <summary>
        /// Staged options take precedence. When staged is null, or returns null, the per-action
        /// options are used as they are.
        /// </summary>
        internal ShearCalculationOptions OptionsFor(ShearCalculationOptions options, Loads.UlsDesignActions a) =>
            staged?.On(Loads.ShearOptionsForActions.For(options, a), a)
            ?? Loads.ShearOptionsForActions.For(options, a);

        internal SectionShearGeometry GeometryFor(Loads.UlsDesignActions a, ShearAxis axis)
            => gates.ShearGeometry(axis, gates.ResistancePartition(a, axis));

        internal ShearCapacityResult CapacityOn(Loads.UlsDesignActions a, ShearAxis axis, ShearDemands demands) => designCode
            .CalculateShearCapacity(section, GeometryFor(a, axis),
                OptionsFor(axis == ShearAxis.Vy ? baseShearOptsY : baseShearOptsX, a),
                demands.For(axis));

        internal (ShearCapacityResult vy, ShearCapacityResult vx) CapacitiesOf(Loads.UlsDesignActions a,
            ShearDemands demands) => (CapacityOn(a, ShearAxis.Vy, demands), CapacityOn(a, ShearAxis.Vx, demands));

        internal bool IsCrackedOn(Loads.UlsDesignActions a, ShearAxis axis)
        {
            // A section counts as cracked when the axis's base options already force the cracked
            // regime. For Vy only, it also counts as cracked when the actions were recorded in
            // crackedOnY.
            return ((axis == ShearAxis.Vy ? baseShearOptsY : baseShearOptsX).EffectiveRegime is CrackedUncrackedRegime.Cracked || (axis == ShearAxis.Vy && crackedOnY.Contains(a)));
        }

        /// <summary>
        /// Returns the design capacity, a flag and whether stirrups carry it. With stirrups on the
        /// axis, the full capacity result is used, and the flag is raised only for a
        /// no-tension-chord result with no reported resistance. Without stirrups, the concrete-only
        /// capacity is recomputed when uncracked and cached when cracked.
        /// </summary>
        internal (Force Vd, bool Unit, bool HasStirrups) AxisCapacity(Loads.UlsDesignActions a, ShearAxis axis)
        {
            (Force Vd, bool Unit, bool HasStirrups) result;
            var axisStirrups = axis == ShearAxis.Vy ? stirrupsY : stirrupsX;
            if (axisStirrups is not null)
            {
                ShearCapacityResult outcome = CapacityOn(a, axis, DemandsOf(a));
                result = outcome switch
                {
                    ShearCapacityResult.ConcreteOnly c => (c.EffectiveCapacity, false, false),
                    ShearCapacityResult.Truss t => (t.EffectiveCapacity, false, true),
                    ShearCapacityResult.NoTensionChord n => (n.EffectiveCapacity, n.ReportedResistance is null,
                        n.HasProvidedStirrups),
                };
                return result;
            }

            SectionShearGeometry geom = GeometryFor(a, axis);
            if (!IsCrackedOn(a, axis))
            {
                (Force capacity, bool unit) = designCode.CalculateConcreteOnlyShearCapacityScalar(section, geom,
                    OptionsFor(axis == ShearAxis.Vy ? baseShearOptsY : baseShearOptsX, a));
                return (capacity, unit, false);
            }

            Dictionary<SectionShearGeometry, Dictionary<long, (Force, bool)>> store =
                axis == ShearAxis.Vy ? concreteOnlyCrackedY : concreteOnlyCrackedX;
            if (!store.TryGetValue(geom, out Dictionary<long, (Force, bool)> byAxial))
                store[geom] = byAxial = new Dictionary<long, (Force, bool)>();
            // The raw bits of N in newtons serve as the key, so only bit-identical forces share an
            // entry. For example, 0.0 and -0.0 get separate entries.
            long axialKey = BitConverter.DoubleToInt64Bits(a.N.Newtons);
            if (!byAxial.TryGetValue(axialKey, out (Force, bool) conc))
                byAxial[axialKey] = conc = designCode.CalculateConcreteOnlyShearCapacityScalar(section, geom,
                    OptionsFor(axis == ShearAxis.Vy ? baseShearOptsY : baseShearOptsX, a));
            return (conc.Item1, conc.Item2, false);
        }

        /// <summary>
        /// Capacity on an axis is probed only when that axis's demand is carried; otherwise the
        /// axis uses zero capacity. The result is the larger axis utilisation plus the
        /// uncarried-shear information, cached per action set.
        /// </summary>
        internal (double utilization, (string clause, string stream)? unanchored) Evaluate(Loads.UlsDesignActions a)
        {
            if (evaluations.TryGetValue(a, out (double utilization, (string clause, string stream)? unanchored) cached))
                return cached;
            (Force demY, Force demX) = designCode.ShearDemandValuesFor(a.Vy, a.Vx);
            (Force Vd, bool Unit, bool HasStirrups)? partY = ProbeCarries(ShearAxis.Vy, demY);
            (Force Vd, bool Unit, bool HasStirrups)? partX =
                ProbeCarries(ShearAxis.Vx, demX);
            double utY = ShearAxisUtilization(demY, partY?.Vd ?? Force.Zero);
            double utX = ShearAxisUtilization(demX, partX?.Vd ?? Force.Zero);
            // On a tie the Vy utilisation is taken.
            double ut = utY >= utX ? utY : utX;
            return evaluations[a] = (ut, UncarriedShear(partY, partX));

            (Force Vd, bool Unit, bool HasStirrups)? ProbeCarries(ShearAxis axis, Force demand) =>
                ShearDemands.Carries(demand) ? AxisCapacity(a, axis) : null;
        }

        internal double UtilizationOf(Loads.UlsDesignActions a) => Evaluate(a).utilization;

        internal MemberRows.LoadsNearASupport NearSupportLoads(IDesignCase loadCase) =>
            basis.MemberLoadsNearASupport?.Invoke(loadCase);

        /// <summary>
        /// Returns null when no near-support loads are supplied, the list is empty or Vy carries no
        /// shear. Otherwise the reduction is built from the Vy demand and the Vy capacity.
        /// </summary>
        internal EC2LoadsNearASupport.Reduction SupportReduction(IDesignCase loadCase, Loads.UlsDesignActions a)
        {
            MemberRows.LoadsNearASupport acquired = NearSupportLoads(loadCase);
            if (acquired is null || acquired.Loads.IsEmpty || !ShearDemands.Carries(a.Vy)) return null;
            ShearDemands demands = DemandsOf(a);
            return EC2LoadsNearASupport.Of(demands.For(ShearAxis.Vy),
                CapacityOn(a, ShearAxis.Vy, demands), acquired, this.units);
        }

        /// <summary>
        /// When a support reduction applies, its eta replaces the Vy utilisation. Vx is
        /// re-evaluated on its own, and the larger of the two is returned with the unanchored
        /// information from the unreduced evaluation.
        /// </summary>
        internal (double utilization, (string clause, string stream)? unanchored) EvaluateWithSupportLoads(IDesignCase loadCase,
            Loads.UlsDesignActions a)
        {
            (double utilization, (string clause, string stream)? unanchored) flat = Evaluate(a);
            EC2LoadsNearASupport.Reduction step = SupportReduction(loadCase, a);
            if (step is null) return flat;
            // Item2 is the Vx demand, matching the (demY, demX) order used in Evaluate.
            Force demanded = designCode.ShearDemandValuesFor(a.Vy, a.Vx).Item2;
            double utX = ShearDemands.Carries(demanded)
                ? ShearAxisUtilization(demanded, AxisCapacity(a, ShearAxis.Vx).Vd)
                : 0.0;
            return (Math.Max(step.Eta.Evaluate(), utX), flat.unanchored);
        }

        /// <summary>
        /// Score used to pick a governing arm. It is zero when the arm carries no shear and
        /// positive infinity when the lever arm did not converge.
        /// </summary>
        internal double ArmUtilization(Loads.UlsDesignActions arm)
        {
            if (!arm.CarriesShear()) return 0.0;
            if (gates.LeverArm(arm, ct) is ShearLeverArm.NotConverged) return double.PositiveInfinity;
            return UtilizationOf(arm);
        }

        /// <summary>
        /// A non-converged lever arm is always admitted. Without an earlier crack, a truss lever
        /// arm that is uncracked in bending on Vy is rejected. Otherwise admission depends on the
        /// Vy regime, which also records the actions in crackedOnY.
        /// </summary>
        internal bool AdmitsPropagation(IDesignCase loadCase)
        {
            Loads.UlsDesignActions governingArm = GoverningActionsOf(loadCase);
            if (!governingArm.CarriesShear()) return false;
            if (gates.LeverArm(governingArm, ct) is ShearLeverArm.NotConverged) return true;
            if (basis.EarlierCrack is not EarlierCrack.In
                && gates.LeverArm(governingArm, ct) is ShearLeverArm.Truss
                {
                    Vy: { UncrackedInBending: true }
                })
                return false;
            return RecordCrackedOnY(governingArm);
        }

        /// <summary>
        /// Adds to crackedOnY only when the design code reports the cracked regime for Vy. Later
        /// AxisCapacity and IsCrackedOn calls then treat these actions as cracked.
        /// </summary>
        internal bool RecordCrackedOnY(Loads.UlsDesignActions actions)
        {
            if (designCode.ShearRegimeOf(section, GeometryFor(actions, ShearAxis.Vy), OptionsFor(this.baseShearOptsY, actions))
                is not CrackedUncrackedRegime.Cracked) return false;
            crackedOnY.Add(actions);
            return true;
        }

        /// <summary>
        /// Returns 0 for a case that carries no shear. It returns null when the lever arm did not
        /// converge or shear is unanchored, so SelectCases does not use such a case to raise its
        /// bound.
        /// </summary>
        internal double? CeilingOf(IDesignCase loadCase)
        {
            Loads.UlsDesignActions actions = GoverningActionsOf(loadCase);
            if (!actions.CarriesShear()) return 0.0;
            if (gates.LeverArm(actions, ct) is ShearLeverArm.NotConverged) return null;
            (double utilization, (string clause, string stream)? unanchored) = EvaluateWithSupportLoads(loadCase, actions);
            return unanchored is not null ? null : utilization;
        }

        /// <summary>
        /// Ranks cases by uncracked ceiling, highest first, with ties kept in input order. It walks
        /// them until a ceiling falls below the best known utilisation and returns the survivors in
        /// their input order.
        /// </summary>
        internal IReadOnlyList<IDesignCase> SelectCases()
        {
            var uncracked = new ShearUtilizationCeiling(this.basis, this.gates, this.shearGeomY,
                stirrupsY);
            // The pooled proof is built only for single-span planks. Elsewhere it is a constant
            // false that is never consulted.
            Func<Loads.UlsDesignActions, bool> pooledUncracked = this.singleSpanPlank
                ? uncracked.UncrackedProof(this.ulsLoadCases.Select(ActionsOf))
                : static _ => false;
            (IDesignCase loadCase, int searchOrder, double ceiling)[] ranked =
                new (IDesignCase, int, double)[this.ulsLoadCases.Count];
            for (int i = 0; i < ranked.Length; i++)
            {
                IDesignCase loadCase = this.ulsLoadCases[i];
                ranked[i] = (loadCase, i, uncracked.Of(ActionsOf(loadCase)));
            }

            Array.Sort(ranked,
                (a, b) =>
                {
                    int byCeiling = b.ceiling.CompareTo(a.ceiling);
                    return byCeiling != 0 ? byCeiling : a.searchOrder.CompareTo(b.searchOrder);
                });

            var survivors = new List<(IDesignCase loadCase, int searchOrder)>();
            double? best = null;
            foreach ((IDesignCase loadCase, int searchOrder, double ceiling) in ranked)
            {
                ct.ThrowIfCancellationRequested();
                // The small relative tolerance stops the walk only on a clear drop. With best =
                // 0.80, a ceiling of 0.7999999995 scales to 0.8000000003 and is kept, while 0.79
                // ends the walk.
                if (best is double bound && ceiling * 1.000000001 < bound) break;
                // Because && binds tighter than ||, every case survives when the section is not a
                // single-span plank, and AdmitsPropagation, with its crackedOnY side effect, runs
                // only for planks.
                if (!this.singleSpanPlank || !pooledUncracked(ActionsOf(loadCase)) && AdmitsPropagation(loadCase))
                {
                    survivors.Add((loadCase, searchOrder));
                    // The bound rises only for cases the context ranks and whose ceiling is a
                    // finite number.
                    if (ctx.Ranks(loadCase)
                        && CeilingOf(loadCase) is double utilization
                        && (best is not double current || utilization > current))
                        best = utilization;
                }
            }

            return [.. survivors.OrderBy(c => c.searchOrder).Select(c => c.loadCase)];
        }
    }
}
