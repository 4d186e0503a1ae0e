/*
 * Pairs the section's shear gates with torsion. It builds torsion options from the project and the
 * wrapped shear gates' regime, derives torsion geometry and torque distribution lazily, and
 * forwards shear queries unchanged to the wrapped ShearGates. Torsion capacity outcomes are
 * memoized per axial force, applied shear and regime, and per-case Eq. 6.31 gates are memoized per
 * actions object. Each axis gate pairs its shear term with a T_Rdc read in the same regime as that
 * axis's shear cap.
 */
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Analysis;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using System.Collections.Concurrent;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial class ShearTorsionGates
    {
        private readonly ShearGates _shear;
        private readonly ConcreteSection _section;
        private readonly Eurocode2DesignCode _designCode;
        private readonly Lazy<SectionTorsionGeometry> _torsionGeom;
        private readonly Lazy<TorqueDistribution> _torqueDistribution;
        private readonly TorsionNeglectGate _neglectGate;
        /// <summary>
        /// Keyed by the exact axial force, the exact applied shear (which may be null) and the
        /// regime. The Lazy wrapper means that when concurrent GetOrAdd calls race, only the stored
        /// entry's capacity calculation is run.
        /// </summary>
        private readonly ConcurrentDictionary<(ExactValue, ExactValue?, CrackedUncrackedRegime), Lazy<TorsionCapacityOutcome>> _torsionOutcomes = new();
        /// <summary>
        /// Keyed by the identity of the actions object, so equal-valued but distinct actions are
        /// computed separately. An entry lasts only while its actions object is alive.
        /// </summary>
        private readonly ConditionalWeakTable<UlsDesignActions, IReadOnlyList<Eq631Gate>> _caseGates = new();

        /// <summary>
        /// Builds the shear gates from the same input, so both share one section and one design
        /// code.
        /// </summary>
        public ShearTorsionGates(SectionCheckInput basis) : this(basis, ShearGatesFor(basis)) { }

        private ShearTorsionGates(SectionCheckInput basis, ShearGates shear)
        {
            // Assigned first because Regime, ShearOptionsY and therefore TorsionOptions below all
            // read through _shear.
            _shear = shear;
            var project = basis.Project;
            _section = shear.Section;
            _designCode = shear.DesignCode;
            // A non-null override takes precedence over the gate carried by the design code
            // version.
            _neglectGate = TorsionNeglectGateOverride.Value ?? _designCode.Version.TorsionNeglectGate;
            // The grade strength is held in MPa and wrapped as a UnitsNet pressure for the torsion
            // options.
            var fck = UnitsNet.Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);
            var theta = project.CotTheta;
            // The transfer position follows the Y-axis shear options, not the X-axis ones.
            TorsionOptions = new TorsionCalculationOptions(fck, Regime, theta)
            {
                WallSteel = project.WallSteel,
                LinkDuctility = project.LinkDuctility,
                TransferPosition = ShearOptionsY.TransferPosition,
            };
            // Deferred so that geometry extraction runs only when torsion is first used; a project
            // without a link cage passes a null outline.
            _torsionGeom = new Lazy<SectionTorsionGeometry>(() =>
                _designCode.ExtractTorsionGeometry(_section, LinkCoverOf(project), project.LinkCage.Value?.Outline));
            // Built from the torsion geometry, so forcing the distribution also forces the
            // geometry.
            _torqueDistribution = new Lazy<TorqueDistribution>(() =>
                TorsionLinkCage.DistributionFor(project.LinkCage.Value, RequireTorsionGeometry()));
        }

        public CrackedUncrackedRegime Regime => _shear.Regime;
        public ShearCalculationOptions ShearOptionsY => _shear.ShearOptionsY;
        public ShearCalculationOptions ShearOptionsX => _shear.ShearOptionsX;
        public TorsionCalculationOptions TorsionOptions { get; }
        public SectionTorsionGeometry TorsionGeometry => _torsionGeom.Value;

        /// <summary>
        /// A tensile partition override on the options selects the partition-specific shear
        /// geometry; otherwise the axis default is used. Both the shear and torsion options are
        /// specialised to the actions before the check runs.
        /// </summary>
        public CombinedShearTorsionOutcome CombinedShearTorsion(
            CalcValue<UnitsNet.Force> V_Ed, UnitsNet.Torque T_Ed,
            ShearCalculationOptions shearOptions, UlsDesignActions actions)
            => _designCode.CheckCombinedShearTorsionOutcome(
                _section,
                shearOptions.TensilePartitionOverride is { } tensilePartition
                    ? ShearGeometry(shearOptions.ShearAxis, tensilePartition) : ShearGeometry(shearOptions.ShearAxis),
                V_Ed, T_Ed,
                ShearOptionsForActions.For(shearOptions, actions),
                ShearOptionsForActions.For(TorsionOptions, actions),
                RequireTorsionGeometry(), _torqueDistribution.Value, _neglectGate);

        public TorsionLinksOutcome TorsionLinks(
            UlsDesignActions actions, ClosedLink link, IReadOnlyList<TorsionLinksShearDemand> shear)
            => _designCode.CheckTorsionLinksOutcome(
                _section, actions.T, ShearOptionsForActions.For(TorsionOptions, actions),
                RequireTorsionGeometry(), _torqueDistribution.Value, link, shear);

        public ShearCapacityResult TrussShear(TorsionLinksShearDemand shear)
            => _designCode.CalculateTrussShearCapacity(_section, shear.Geometry, shear.Options, shear.Legs);

        public SectionShearGeometry ShearGeometry(ShearAxis axis) => _shear.ShearGeometry(axis);
        public SectionShearGeometry ShearGeometry(ShearAxis axis, ShearTensilePartition partition) => _shear.ShearGeometry(axis, partition);
        public ShearCalculationOptions ShearOptions(ShearAxis axis) => _shear.ShearOptions(axis);
        public ShearDemands Demands(UlsDesignActions actions) => _shear.Demands(actions);
        public ShearLeverArm LeverArm(UlsDesignActions actions, CancellationToken ct = default) => _shear.LeverArm(actions, ct);
        public ShearTensilePartition ResistancePartition(UlsDesignActions actions, ShearAxis axis) => _shear.ResistancePartition(actions, axis);
        public ShearTensilePartition ChordPartition(UlsDesignActions actions, ShearAxis axis) => _shear.ChordPartition(actions, axis);
        public ChordPeak MemberPeak(UlsDesignActions actions, CancellationToken ct) => _shear.MemberPeak(actions, ct);
        public string ChordFlag(UlsDesignActions actions) => _shear.ChordFlag(actions);
        public string ChordFlagWhereRead(UlsDesignActions actions, ShearTensilePartition partition, IPopupDesignResult result)
            => _shear.ChordFlagWhereRead(actions, partition, result);
        /// <summary>
        /// Applicability depends only on how many sub-sections the torsion geometry has.
        /// </summary>
        public TorsionNeglectGateApplicability NeglectGate => _neglectGate.For(RequireTorsionGeometry().SubSections.Length);
        public (CalcValue<UnitsNet.Force>? Cap, CrackedUncrackedRegime Regime) ShearCaps(UlsDesignActions actions, ShearAxis axis)
            => _shear.ShearCaps(actions, axis);

        /// <summary>The shear caps read into the Eq. 6.31 gate: a cracked read is kept as it is, an uncracked one is
        /// read again in the regime the gate takes.</summary>
        public (CalcValue<UnitsNet.Force>? Cap, CrackedUncrackedRegime Regime) GateShearCaps(UlsDesignActions actions, ShearAxis axis)
        {
            // A cracked read is returned as is; an uncracked read is discarded and the caps are
            // read again with the regime that ForTheEq631Gate gives.
            var capped = ShearCaps(actions, axis);
            return capped.Regime.IsCracked ? capped : _shear.ShearCaps(actions, axis, capped.Regime.ForTheEq631Gate());
        }

        public TorsionCapacityOutcome TorsionOutcome(UlsDesignActions actions) => TorsionOutcome(actions, Regime);
        private TorsionCapacityOutcome TorsionOutcome(UlsDesignActions actions, CrackedUncrackedRegime regime)
        {
            // The with-expression replaces the regime, so the same actions can produce separate
            // cached outcomes, one per regime.
            var options = ShearOptionsForActions.For(TorsionOptions, actions) with { Regime = regime };
            // Only N and the applied shear enter the key besides the regime, so different actions
            // that agree on both in one regime reuse one outcome.
            return _torsionOutcomes.GetOrAdd((ExactValue.Of(actions.N), ExactValue.Of(options.AppliedShearForce), regime),
                _ => new Lazy<TorsionCapacityOutcome>(() => _designCode.CalculateTorsionCapacityOutcome(
                    _section,
                    RequireTorsionGeometry(),
                    _torqueDistribution.Value,
                    options))).Value;
        }

        // Eq. 6.31 reads T_Rdc as the value of record, taken in whichever regime the gated shear's own was.
        private CalcValue<UnitsNet.Torque>? GateTRdc(UlsDesignActions actions, CrackedUncrackedRegime regime)
            => TorsionOutcome(actions, regime) is TorsionCapacityOutcome.Stated s ? s.Capacity.T_Rdc : null;

        /// <summary>
        /// Returns null when the axis carries no shear demand or when the torsion outcome states no
        /// T_Rdc; T_Rdc is taken in the shear read's own regime. With no shear cap, the ratio is
        /// positive infinity and no shear term is kept. Otherwise, the ratio comes from GateRatio
        /// over T_Ed, T_Rdc and the shear term.
        /// </summary>
        public Eq631Gate? AxisGate(UlsDesignActions actions, CalcValue<UnitsNet.Force> V_axis, UnitsNet.Torque T_Ed,
            (CalcValue<UnitsNet.Force>? Cap, CrackedUncrackedRegime Regime) shear)
            => ShearDemands.Carries((UnitsNet.Force)V_axis) && GateTRdc(actions, shear.Regime) is { } T_Rdc
                ? shear.Cap is { } cap
                    ? Gate(T_Ed, T_Rdc, new Eq631ShearTerm(V_axis, cap), shear.Regime)
                    : new Eq631Gate(double.PositiveInfinity, T_Ed, T_Rdc, null, shear.Regime)
                : null;
        /// <summary>
        /// Stores the regime with the gate, so the shear term and the T_Rdc denominator are
        /// reported in the regime they were both read in.
        /// </summary>
        private static Eq631Gate Gate(UnitsNet.Torque T_Ed, CalcValue<UnitsNet.Torque> T_Rdc, Eq631ShearTerm shear, CrackedUncrackedRegime regime)
            => new(ShearTorsionNeglectGateResult.GateRatio(T_Ed, T_Rdc, shear), T_Ed, T_Rdc, shear, regime);
        /// <summary>
        /// Only one list is kept per actions instance, and later calls with that instance reuse it
        /// rather than rebuilding the gates.
        /// </summary>
        public IReadOnlyList<Eq631Gate> CaseGates(UlsDesignActions actions) => _caseGates.GetValue(actions, GatesOf);
    }

    private readonly partial record struct ActionValues;

    /// <summary>
    /// Eq. 6.31's gate for one case's shear-and-torsion check, with its `T_Rdc` denominator taken in the same regime
    /// as its shear term.
    /// </summary>
    private readonly record struct Eq631Gate(double Ratio, UnitsNet.Torque T_Ed, CalcValue<UnitsNet.Torque> T_Rdc, Eq631ShearTerm? Shear, CrackedUncrackedRegime Regime);
}
