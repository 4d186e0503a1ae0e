using System.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using Fire = ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// EC2's by-case torsion for one section. The decomposition and the 6.3.1(3) neglect prerequisite
    /// are the same for every case the report holds, and so are the capacities themselves: these
    /// depend on the section, the materials and the options, not on the demands, so each is worked
    /// once, lazily.
    /// </summary>
    private sealed partial class ShearTorsionGates
    {
        /// <summary>
        /// A case gates what it carries: a case without torque has no gate, a pure torque gates against
        /// the torsion-only cap, and a torque with shear gates each shear axis the case carries.
        /// </summary>
        private IReadOnlyList<Eq631Gate> GatesOf(UlsDesignActions actions)
        {
            if (!actions.CarriesTorsion())
                return Array.Empty<Eq631Gate>();

            // Where the neglect is not stated, no case gates, so no case can neglect torsion.
            if (NeglectGate is TorsionNeglectGateApplicability.NotStated)
                return Array.Empty<Eq631Gate>();

            // Where the axial stress reaches fcd no decomposition exists, and no case on that
            // section gates this basis.
            if (TorsionOutcome(actions) is TorsionCapacityOutcome.AxialStressNotBelowFcd)
                return Array.Empty<Eq631Gate>();

            // The sign of the torque is dropped because the gate compares magnitudes: -30 kNm
            // gates as 30 kNm.
            var torque = Torque.FromKilonewtonMeters(Math.Abs(actions.T.KilonewtonMeters));

            var vyCarried = actions.CarriesShear(ShearAxis.Vy);
            var vxCarried = actions.CarriesShear(ShearAxis.Vx);

            // A pure-torque case gates itself with no shear to interact (EC2 6.29), against the
            // torsion-only cap; with no regime or no cap it does not gate.
            if (!vyCarried && !vxCarried)
            {
                var regime = UnshearedRegime(actions);
                // The property pattern binds the cap only when GateTRdc returns one. A null cap
                // means no gate.
                if (regime is null || GateTRdc(actions, regime) is not { } cap)
                    return Array.Empty<Eq631Gate>();

                return [Gate(torque, cap, shear: null, regime)];
            }

            // No converged lever arm, no shear interaction to gate.
            if (LeverArm(actions) is ShearLeverArm.NotConverged)
                return Array.Empty<Eq631Gate>();

            var demands = Demands(actions);

            // A carried axis whose AxisGate yields null is dropped, so the list can hold one gate,
            // two, or none at all.
            return new Eq631Gate?[]
                {
                    vyCarried ? AxisGate(actions, demands.For(ShearAxis.Vy), torque, GateShearCaps(actions, ShearAxis.Vy)) : null,
                    vxCarried ? AxisGate(actions, demands.For(ShearAxis.Vx), torque, GateShearCaps(actions, ShearAxis.Vx)) : null,
                }
                .OfType<Eq631Gate>()
                .ToList();
        }

        /// <summary>
        /// The regime a pure-torque gate reads: the cracked regime where the section is cracked,
        /// otherwise the Vy shear capacities' regime where the lever arm converged, else none.
        /// </summary>
        private CrackedUncrackedRegime? UnshearedRegime(UlsDesignActions actions)
            => Regime is CrackedUncrackedRegime.Cracked
                ? Regime
                : LeverArm(actions) is not ShearLeverArm.NotConverged
                    ? ShearCaps(actions, ShearAxis.Vy).Item2.ForTheEq631Gate()
                    : null;

        /// <summary>
        /// A case neglects torsion only where it has gates and every one of them neglects.
        /// </summary>
        public bool NeglectsTorsion(UlsDesignActions actions)
        {
            var gates = CaseGates(actions);

            // The count test matters because All is true on an empty list. A case with no gates
            // (no torque, neglect not stated, or no decomposition) never neglects torsion.
            return gates is { Count: > 0 } && gates.All(Neglects);
        }

        /// <summary>
        /// A gate neglects torsion where the neglect is offered and its ratio does not exceed 1.
        /// </summary>
        public bool Neglects(Eq631Gate gate) =>
            NeglectGate is TorsionNeglectGateApplicability.Offered && gate.Ratio <= 1;

        /// <summary>
        /// This throws where no decomposition exists. Callers must test TorsionGeometry before
        /// reading torsion capacities.
        /// </summary>
        private SectionTorsionGeometry RequireTorsionGeometry() =>
            TorsionGeometry ?? throw new InvalidOperationException(
                "No EC2 6.3.1(3) decomposition; gate on TorsionGeometry before reading torsion capacities.");
    }

    /// <summary>
    /// A strip's steel by level: its bars and tendons, their notation and the prestressing steel.
    /// </summary>
    private sealed record SlabStripFireSteel(
        List<FireSteelLevel> Bars,
        List<FireSteelLevel> Tendons,
        FireSteelNotation BarNotation,
        FireSteelNotation TendonNotation,
        Fire.FireSteel? Prestressing);

    /// <summary>
    /// An SLS cracking reading: the effective tensile strength, its basis, the governing case, the
    /// verdict and the cases withheld.
    /// </summary>
    private sealed record SlsCrackingReading(
        EC2CrackingStressCalculator.EffectiveTensileStrength FCtEff,
        CrackingStressBasis Basis,
        string GoverningCase,
        CrackingVerdict Verdict,
        List<(IDesignCase Case, SlsCaseOutcome.Withheld Withheld)> Withheld);

    /// <summary>
    /// The loading stress and the section it was read over.
    /// </summary>
    private sealed record LoadingStress(Expr Stress, StressReading.Walked Section);

    /// <summary>
    /// One shear reading's actions put on a staged condition's options, where the section is staged
    /// (<see cref="SectionCheckEngine.StagingOf"/>); otherwise the options as they stand.
    /// </summary>
    private sealed class StagedShearByActions
    {
        private readonly CompositeShearSection _composite;

        /// <summary>Keyed by reference: each case's actions and their arms map to that case's split.</summary>
        private readonly Dictionary<UlsDesignActions, LoadingConditionSplit.Stated> _splits =
            new(ReferenceEqualityComparer.Instance);

        private StagedShearByActions(CompositeShearSection composite)
        {
            _composite = composite;
        }

        /// <summary>The composite shear section and the stated splits by reference; null where the
        /// section is not staged.</summary>
        public static StagedShearByActions? Of(
            SectionCheckInput basis,
            ConcreteSection unit,
            IReadOnlyList<IDesignCase> cases,
            Func<IDesignCase, UlsDesignActions> actionsOf)
        {
            // An unstaged section gets no engine at all. The caller then uses its shear options as
            // they stand.
            if (StagingOf(basis, cases) is not SectionStaging.Composite staging)
                return null;

            var engine = new StagedShearByActions(
                CompositeShearSection.Of(staging.Topped.Composite, unit));

            foreach (var item in cases)
            {
                var split = staging.Splits.ByCase[item.Id];
                var actions = actionsOf(item);

                // The splits are keyed by reference, so only these exact action instances find a
                // split. An equal but distinct instance gets its options back unchanged.
                engine._splits[actions] = split;

                // Each arm maps to its case's split too, so a reading taken on an arm gets the
                // same staging as the whole case.
                foreach (var arm in actions.Arms)
                    engine._splits[arm] = split;
            }

            return engine;
        }

        /// <summary>
        /// Only the Vy axis is staged. The slab-alone Vy takes the sign of the case's Vy: 40 kN
        /// with Vy = -120 kN gives -40 kN. A case with zero Vy stages zero slab-alone shear.
        /// </summary>
        public ShearCalculationOptions On(ShearCalculationOptions options, UlsDesignActions actions) =>
            options.ShearAxis == ShearAxis.Vy && _splits.TryGetValue(actions, out var split)
                ? options with
                {
                    Staged = new StagedShear(
                        _composite,
                        split.SlabAlone.Vy * Math.Sign(actions.Vy.Newtons),
                        split.SlabAlone.Mx)
                }
                : options;
    }

    /// <summary>
    /// A staged verdict: its result and an optional detail note.
    /// </summary>
    private sealed partial record StagedVerdict(IPopupDesignResult Result, string? DetailNote = null);
}
