/*
 * Supplies two helpers for a section stage step: one answers point stress queries on a composite
 * section from a stored chain state, and the other builds the section check inputs for a stage.
 * MemberCompositeStress reads concrete increments and tendon or rebar stresses, either as at the
 * start of the stage or as current, depending on a flag fixed at construction. StageCheck runs the
 * injected SLS stress delegate over the SLS design cases and copies its template with the results.
 * It also lazily attaches bond-bound and characteristic-prestress variants, each built by calling
 * Input again with a longer path string. FlangeStations holds a concurrent cache keyed by stage
 * age and station.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Member;
using Length = UnitsNet.Length;
using Pressure = UnitsNet.Pressure;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// Every query reads from the shared ChainState, choosing its at-start arrays when _start is
    /// set and its current arrays otherwise.
    /// </summary>
    private sealed class MemberCompositeStress : IDifferentialShrinkageStress
    {
        private readonly ChainState _chain;
        private readonly ImmutableArray<double> _tendonLevels_m;
        private readonly ImmutableArray<RebarLayer> _slabBars;
        private readonly ImmutableArray<RebarLayer> _mesh;
        private readonly double _slabTop_m;
        private readonly bool _start;
        private readonly ImmutableArray<ConcreteStressIncrement> _increments;

        public MemberCompositeStress(ChainState chain, int stage,
            ImmutableArray<double> tendonLevels_m,
            ImmutableArray<RebarLayer> slabBars, ImmutableArray<RebarLayer> mesh,
            double slabTop_m, bool start)
        {
            _chain = chain; _tendonLevels_m = tendonLevels_m; _slabBars = slabBars; _mesh = mesh;
            _slabTop_m = slabTop_m; _start = start;
            // At start, only increments applied in an earlier stage, or of Sudden kind, are kept;
            // for stage 3, a gradual increment applied in stage 3 is dropped, while a sudden one
            // is kept. Otherwise every increment in the chain is used.
            _increments = _start ? chain.Increments.Where(increment => increment.AppliedInStage < stage || increment.Kind is IncrementKind.Sudden).ToArray().ToImmutableArray() : chain.Increments;
        }

        /// <summary>
        /// Sums each kept increment's field at the point's height in metres, so the slab stress is
        /// the superposition of all increments.
        /// </summary>
        public CalcValue<Pressure> SlabConcreteAt(Point location) => Carried(_increments.Sum(increment => increment.Field.StressAt_MPa(location.Y.Meters)), "σ_c,slab");

        /// <summary>
        /// Same superposition over LaterStressAt_MPa, with a first argument of 0 for every
        /// increment.
        /// </summary>
        public CalcValue<Pressure> ToppingConcreteAt(Point location) =>
            Carried(_increments.Sum(increment => increment.Field.LaterStressAt_MPa(0, location.Y.Meters)), "σ_c,top");

        public CalcValue<Pressure> SteelAt(Point location, IMaterial steel)
        {
            // Strand is matched first, whatever its height; other steel at or below the slab top
            // reads slab bars, and steel above it reads the mesh.
            switch (steel)
            {
                case SteelStrand:
                    ImmutableArray<TendonLayerState> tendons = _start ? _chain.TendonsAtStart : _chain.Tendons;
                    // The index found in _tendonLevels_m is used directly into the tendon states,
                    // so both arrays must list layers in the same order. The stored stress is
                    // returned as is, not wrapped by Carried.
                    return tendons[Closest(_tendonLevels_m, location.Y.Meters)].Stress;
                case var _ when location.Y.Meters <= _slabTop_m:
                    ImmutableArray<double> rebar = _start ? _chain.RebarAtStart_MPa : _chain.RebarStresses_MPa;
                    // Same rule: the rebar stress array must follow the order of _slabBars.
                    return Carried(rebar[Closest(_slabBars.Select(bar => bar.Y_m), location.Y.Meters)], "σ_s,slab");
                default:
                    ImmutableArray<ImmutableArray<double>> later = _start ? _chain.LaterRebarAtStart_MPa : _chain.LaterRebarStresses_MPa;
                    // Only the first entry of the later-rebar arrays is read for the mesh.
                    ImmutableArray<double> meshAtAge = later[0];
                    return Carried(meshAtAge[Closest(_mesh.Select(bar => bar.Y_m), location.Y.Meters)], "σ_s,top");
            }
        }

        /// <summary>
        /// Returns the index of the level nearest y_m; on a tie, MinBy keeps the first. Levels
        /// 0.05, 0.20 and 0.35 with y 0.22 give index 1. An empty sequence makes MinBy throw.
        /// </summary>
        private static int Closest(IEnumerable<double> levels, double y_m) =>
            levels.Select((level, index) => (level, index)).MinBy(pair => Math.Abs(pair.level - y_m)).index;

        /// <summary>
        /// Wraps a plain MPa number as a named constant step with a fixed note, converted as
        /// megapascals, so it shows in the calculation trail.
        /// </summary>
        private static CalcValue<Pressure> Carried(double stress_MPa, [NaturalNotation] string symbol) => Expr.Step(SymbolDef.Natural(symbol), new Const(stress_MPa),
                "Topping creep and shrinkage are carried by the member stage state.", UnitConversion.Megapascals).AsCalcValue<Pressure>();
    }

    /// <summary>
    /// Holds everything fixed for one stage and turns a section and a basis kind into a full
    /// SectionCheckInput.
    /// </summary>
    private sealed class StageCheck
    {
        private readonly SectionCheckInput _template;
        private readonly ImmutableArray<StrandLayer> _layers;
        private readonly PrestressedSection _stageSection;
        private readonly BondReading _reading;
        private readonly ImmutableArray<MemberDesignCase> _cases;
        private readonly double _l_x;
        private readonly EarlierCrack _earlier;
        private readonly TransferLoadingBasis _transferLoading;
        private readonly SectionTopping.Cast? _topping;
        private readonly StageConcrete? _toppingProperties;
        private readonly IDifferentialShrinkageStress _carriedStress;
        private readonly IDifferentialShrinkageStress _stressForLimits;
        private readonly BendingSense? _carriedCrack;
        private readonly IReducedTendonArea _reducedTendonArea;
        /// <summary>
        /// Receives a path string, the section and the SLS cases; the path tells the variants
        /// apart, such as "", "l", "u", "s", "i" or "ls".
        /// </summary>
        private readonly Func<string, PrestressedSection, ImmutableArray<SlsStressCase>, SlsStressResults> _stresses;
        private readonly CancellationToken _ct;
        public StageCheck(SectionCheckInput template, ImmutableArray<StrandLayer> layers, PrestressedSection stageSection,
            BondReading reading, ImmutableArray<MemberDesignCase> cases, double l_x,
            EarlierCrack earlier, TransferLoadingBasis transferLoading,
            SectionTopping.Cast? topping, StageConcrete? toppingProperties,
            IDifferentialShrinkageStress carriedStress, IDifferentialShrinkageStress stressForLimits,
            BendingSense? carriedCrack, IReducedTendonArea reducedTendonArea,
            Func<string, PrestressedSection, ImmutableArray<SlsStressCase>, SlsStressResults> stresses, CancellationToken ct)
        {
            _template = template; _layers = layers; _stageSection = stageSection; _reading = reading;
            _cases = cases; _l_x = l_x; _earlier = earlier; _transferLoading = transferLoading;
            _topping = topping; _toppingProperties = toppingProperties; _carriedStress = carriedStress;
            _stressForLimits = stressForLimits; _carriedCrack = carriedCrack; _reducedTendonArea = reducedTendonArea;
            _stresses = stresses; _ct = ct;
        }

        /// <summary>
        /// The public entry starts the path empty; the variants extend it through the private
        /// overload.
        /// </summary>
        public SectionCheckInput Input(PrestressedSection section, SectionCheckInput.BasisKind kind) =>
            Input(section, kind, "");

        private SectionCheckInput Input(PrestressedSection section, SectionCheckInput.BasisKind kind, string path)
        {
            // Checked on every call, including those made later inside the lazy bound and
            // characteristic readings.
            _ct.ThrowIfCancellationRequested();
            // Only SLS cases reach the stress delegate; their actions come from the case forces
            // and the project's member type.
            SlsStressResults stress = _stresses(path, section, _cases
                .Where(candidate => candidate.LimitState.IsSls())
                .Select(c => new SlsStressCase(c.Id, c.LimitState, DesignActions.For(c.Forces, _template.Project.MemberType)))
                .ToArray().ToImmutableArray());
            return _template with
            {
                Section = _layers.IsEmpty ? new ConcreteSection(section.CompoundGeometry) : section,
                Stress = stress.Evaluated,
                CaseOutcomes = stress.Outcomes,
                LoadCases = _cases,
                Prestress = _layers.IsEmpty ? null : _template.Prestress with
                {
                    StrandLayers = _layers,
                    FinalSection = section,
                    TransferSection = _stageSection,
                    Bond = _reading.Bond,
                    Anchorage = _reading.Anchorage,
                    ResolvedTransferLoading = _transferLoading,
                    Topping = _topping,
                    ReducedTendonArea = _reducedTendonArea
                },
                Kind = kind,
                BondReadings = new Lazy<BondBounds>(() => kind is SectionCheckInput.BasisKind.Run && _reading.Bond is SectionBond.Within bond
                    ? new BondBounds(bond, Input(bond.Lower.FinalSection, new SectionCheckInput.BasisKind.Bound(), path + "l"),
                        Input(bond.Upper.FinalSection, new SectionCheckInput.BasisKind.Bound(), path + "u"))
                    : null),
                CharacteristicReadings = new Lazy<CharacteristicBounds>(() => _layers.IsEmpty || kind is SectionCheckInput.BasisKind.Characteristic
                    ? null : Characteristic(section, path)),
                Project = _template.Project with
                {
                    DistanceFromMemberEnd = Length.FromMeters(_l_x),
                    Topping = _topping is { } topping ? new ShearTopping.OnAHollowCoreUnit(topping.Thickness) : null
                },
                LoadingSplits = new Lazy<ImmutableDictionary<Guid, LoadingConditionSplit>>(() => _topping is null
                    ? ImmutableDictionary<Guid, LoadingConditionSplit>.Empty
                    : _cases.ToImmutableDictionary(c => c.Id, c => c.LoadingSplit)),
                CarriedCompositeStress = _carriedStress,
                CarriedToppingStrength = _toppingProperties?.Strength.Expr,
                CarriedCompositeStressForLimits = _stressForLimits,
                CarriedCompositeCrack = _topping is null ? null : _carriedCrack,
                EarlierCrack = _earlier
            };
        }

        /// <summary>
        /// Evaluates the national annex's upper and lower ratios and builds one input per ratio on
        /// a section whose prestress is scaled by that ratio. Path "s" is used for the upper ratio
        /// and "i" for the lower.
        /// </summary>
        private CharacteristicBounds Characteristic(PrestressedSection section, string path)
        {
            IEurocode2NationalAnnex annex = _template.DesignCode.NationalAnnex;
            MeanPrestressForce forceAtCheck = new(_template.PrestressInstant, section.PrestressForce.Kilonewtons);
            double upperRatio = CharacteristicPrestress.RSup(annex, false).Evaluate();
            double lowerRatio = CharacteristicPrestress.RInf(annex, false).Evaluate();
            return new CharacteristicBounds(
                upperRatio, CharacteristicPrestress.Upper(annex, false, forceAtCheck),
                Input(section.WithPrestressTimes(upperRatio), new SectionCheckInput.BasisKind.Characteristic(new CharacteristicPrestressReading(upperRatio, false, forceAtCheck.Instant)), path + "s"),
                lowerRatio, CharacteristicPrestress.Lower(annex, false, forceAtCheck),
                Input(section.WithPrestressTimes(lowerRatio), new SectionCheckInput.BasisKind.Characteristic(new CharacteristicPrestressReading(lowerRatio, true, forceAtCheck.Instant)), path + "i"));
        }
    }

    internal abstract partial record StationForces
    {
    }

    /// <summary>
    /// A thread-safe cache of flange stations keyed by stage age and station; Lazy values defer
    /// building a station until it is read.
    /// </summary>
    internal sealed class FlangeStations
    {
        internal ConcurrentDictionary<(Stage Age, double Station), Lazy<FlangeStation>> Stations { get; } = new();

        /// <summary>
        /// Keeps the keys in the order they are enqueued.
        /// </summary>
        internal ConcurrentQueue<(Stage Age, double Station)> ByAge { get; } = new();
    }

    /// <summary>
    /// One flange outstand force at a junction, with a flag marking the left side.
    /// </summary>
    internal readonly record struct Outstand(FlangeJunction Junction, bool Left, FlangeOutstandForce Force);
}
