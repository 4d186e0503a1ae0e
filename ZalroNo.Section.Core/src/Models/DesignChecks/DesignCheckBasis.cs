using System.Collections.Immutable;
using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using static ZalroNo.Section.DesignCodes.Checks.Engine.StageContext;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
///     The project's load cases priced at the basis the designer chose, read at its one axis convention, against its
///     run's state.
/// </summary>
public sealed record DesignCheckBasis : ICheckInput<LoadCombinationState>
{
    /// <summary>
    ///     Which reading a basis is: the run's own, one of its bond bounds, or one characteristic prestress reading.
    /// </summary>
    internal abstract record BasisKind
    {
        /// <summary>
        /// The private constructor closes the hierarchy, so Run, Bound and Characteristic are the
        /// only kinds and the constructor's switch covers every one.
        /// </summary>
        private BasisKind()
        {
        }

        /// <summary>The run's own basis.</summary>
        internal sealed record Run : BasisKind;

        /// <summary>A basis taken at one of the run's bond bounds.</summary>
        internal sealed record Bound : BasisKind;

        /// <summary>A basis taken at one characteristic prestress reading.</summary>
        internal sealed record Characteristic(CharacteristicPrestressReading Reading) : BasisKind;
    }

    /// <summary>
    ///     Built once per run and carried into each of its bound bases — the engine's project facts, computed on demand.
    /// </summary>
    private readonly Lazy<ProjectFacts> _facts;
    /// <summary>
    /// Only a run basis builds a bond pair. Bound and characteristic bases hold NoBond, so deriving
    /// bases stops after two levels.
    /// </summary>
    private readonly Lazy<BondBases?> _bond;
    /// <summary>
    /// Run and bound bases build characteristic pairs, and characteristic bases hold
    /// NoCharacteristicPrestress, so a characteristic reading never derives further readings.
    /// </summary>
    private readonly Lazy<CharacteristicPrestressBases?> _characteristicPrestress;
    /// <summary>
    /// Per instance, because Reaching tells which basis built an input by comparing this value by
    /// reference.
    /// </summary>
    private readonly Lazy<SectionCheckInput> _engine;
    private readonly Lazy<Persistent> _finalStage;
    private readonly BasisKind kind;

    /// <summary>The cases this reading ranks down to.</summary>
    private readonly RankedCases ranked;

    /// <summary>The run's geometry, raw materials, design choices and results, reduced to what reading the project needs.</summary>
    private readonly DesignCheckSnapshot snapshot;

    /// <summary>The design code this basis's state names, built off it once — its National Annex over its version.</summary>
    private readonly Eurocode2DesignCode designCode;

    /// <summary>
    ///     The per-job envelope summaries the project's load combinations resolved against — the table's continuous load
    ///     at each LC's <see cref="LoadCombinationState.RelevantEnvelopeId" /> the relaxation's I⁰ rides one long-term
    ///     combination's continuous-load share of (EN 1991-1-1 §6.4.3.2, the quasi-permanent combination).
    /// </summary>
    private readonly ImmutableList<EnvelopeCombinationRow> envelopes;

    /// <summary>The project's load cases, each with its combination id and results.</summary>
    private readonly ImmutableList<LoadCombinationState> loadCases;

    /// <summary>
    ///     The member's concrete grade — the age-28 secant modulus the long term is worked at (EN 1992-2 §5.8.7.3(2)'s
    ///     0,45·<i>f</i><sub>cm</sub> rail).
    /// </summary>
    private readonly ConcreteGrade concreteGrade;

    /// <summary>The y-z axes' reference letters the shear strength is read at.</summary>
    private readonly SectionAxisLetters axisLetters;

    /// <summary>
    /// These shared instances yield null, so every bound or characteristic basis can hold them
    /// without allocating a Lazy that would only ever return null.
    /// </summary>
    private static readonly Lazy<BondBases?> NoBond = new((BondBases?)null);
    private static readonly Lazy<CharacteristicPrestressBases?> NoCharacteristicPrestress = new((CharacteristicPrestressBases?)null);

    /// <summary>
    /// The facts are passed in rather than rebuilt, so bases derived at a bound share one Lazy and
    /// the engine's project facts are worked out once for the run's tree.
    /// </summary>
    private DesignCheckBasis(DesignCheckSnapshot snapshot, Eurocode2DesignCode designCode,
        ImmutableList<EnvelopeCombinationRow> envelopes, ImmutableList<LoadCombinationState> loadCases,
        ConcreteGrade concreteGrade, SectionAxisLetters axisLetters,
        BasisKind kind, RankedCases ranked, Lazy<ProjectFacts> facts)
    {
        this.snapshot = snapshot;
        this.designCode = designCode;
        this.envelopes = envelopes;
        this.loadCases = loadCases;
        this.concreteGrade = concreteGrade;
        this.axisLetters = axisLetters;
        this.kind = kind;
        this.ranked = ranked;
        _facts = facts;

        // The lambda captures this basis, so each basis's Engine is its own object; Reaching
        // relies on that identity.
        _engine = new Lazy<SectionCheckInput>(() => EngineInputs.For(this, _facts.Value));
        _finalStage = new Lazy<Persistent>(() => EngineInputs.FinalStage(State));

        (_bond, _characteristicPrestress) = kind switch
        {
            BasisKind.Run => (new Lazy<BondBases?>(() => BondBases.For(this)),
                new Lazy<CharacteristicPrestressBases?>(() => CharacteristicPrestressBases.For(this))),
            BasisKind.Bound => (NoBond, new Lazy<CharacteristicPrestressBases?>(() => CharacteristicPrestressBases.For(this))),
            BasisKind.Characteristic => (NoBond, NoCharacteristicPrestress)
        };
    }

    /// <summary>
    /// Used where only the check settings change. It keeps the carried basis's kind, ranking and
    /// cases, and it holds the carried basis's own bond and characteristic Lazy instances, so the
    /// carried basis and this one build those pairs at most once between them.
    /// </summary>
    private DesignCheckBasis(DesignCheckBasis carried, DesignCheckSnapshot snapshot)
    {
        this.snapshot = snapshot;
        designCode = carried.DesignCode;
        envelopes = carried.Envelopes;
        loadCases = carried.LoadCases;
        concreteGrade = carried.ConcreteGrade;
        axisLetters = carried.AxisLetters;
        kind = carried.Kind;
        ranked = carried.Ranked;
        _bond = carried._bond;
        _characteristicPrestress = carried._characteristicPrestress;
        // The facts are rebuilt from the new snapshot's state, because the state is what changed.
        _facts = FactsOf(snapshot, DesignCode);

        // Engine and final stage are rebuilt, not carried, so that this basis's Engine is its own
        // object and reads its own state.
        _engine = new Lazy<SectionCheckInput>(() => EngineInputs.For(this, _facts.Value));
        _finalStage = new Lazy<Persistent>(() => EngineInputs.FinalStage(State));
    }

    private static Lazy<ProjectFacts> FactsOf(DesignCheckSnapshot snapshot, Eurocode2DesignCode designCode) =>
        new(() => EngineInputs.Facts(snapshot.State, designCode.NationalAnnex, snapshot.StrandDetailing));

    /// <summary>The engine's global bases — the basis the tree's <see cref="SectionCheckInput">inputs</see> reduce from.</summary>
    internal SectionCheckInput Engine => _engine.Value;

    /// <summary>The final stage's constant prestress forces — the basis the tree's every final-stage arm reads from.</summary>
    internal Persistent FinalStage => _finalStage.Value;

    /// <summary>
    ///     The basis this one's <paramref name="input" /> is read at — this one or one of its bounds.
    /// </summary>
    /// <exception cref="UnreachableException"> When <paramref name="input"/> is neither this basis's nor one its bounds built.</exception>
    internal DesignCheckBasis ReadingAt(ICheckInput input) =>
        Reaching(input) ?? throw new UnreachableException(
            "A bond reading is read at an input this basis or one of its bounds built.");

    /// <summary>The basis <paramref name="input" /> was built from, in this basis's tree; <see langword="null" /> when it reaches none.</summary>
    private DesignCheckBasis? Reaching(ICheckInput input) =>
        _engine.IsValueCreated && ReferenceEquals(_engine.Value, input)
            ? this
            : (_bond.IsValueCreated ? _bond.Value : null)?.Lower.Reaching(input)
              ?? (_bond.IsValueCreated ? _bond.Value : null)?.Upper.Reaching(input)
              ?? (_characteristicPrestress.IsValueCreated ? _characteristicPrestress.Value : null)?.AtUpper.Reaching(input)
              ?? (_characteristicPrestress.IsValueCreated ? _characteristicPrestress.Value : null)?.AtLower.Reaching(input);

    /// <summary>Which reading this basis is — the run's own, a bond bound's or a characteristic prestress reading's.</summary>
    internal BasisKind Kind =>
        kind;

    /// <summary>The cases this reading ranks down to — every one, or this run's to one.</summary>
    public RankedCases Ranked =>
        ranked;

    /// <summary>
    ///     The characteristic prestress basis pair — or <see langword="null" /> on a characteristic reading's own basis.
    /// </summary>
    public CharacteristicPrestressBases? CharacteristicPrestress =>
        _characteristicPrestress.Value;

    /// <summary>The bond-condition pair — or <see langword="null" /> on a bound's or a characteristic reading's own basis.</summary>
    public BondBases? Bond =>
        _bond.Value;

    /// <summary>
    ///     The stress the ULS verifications read: the upper bond bound's when this basis has <see cref="Bond">bond bounds</see>,
    ///     otherwise <see cref="Stress" />.
    /// </summary>
    public ImmutableDictionary<Guid, StressAnalysisResult> UlsStress =>
        Bond?.Upper.Stress ?? Stress;

    /// <summary>
    ///     The geometry the ULS verifications read, paired to <see cref="UlsStress" />: the upper bond bound's section when
    ///     this basis has <see cref="Bond">bond bounds</see>, otherwise <see cref="Section" />.
    /// </summary>
    public ConcreteSection? UlsBondedSection =>
        Bond?.Upper.Section ?? Section;

    /// <summary>
    /// The bound's basis is built at the given final section, and it shares this basis's facts and
    /// ranking.
    /// </summary>
    internal DesignCheckBasis AtBound(PrestressedSection finalSection) =>
        At(finalSection, new BasisKind.Bound());

    internal DesignCheckBasis AtCharacteristic(PrestressedSection finalSection, CharacteristicPrestressReading reading) =>
        At(finalSection, new BasisKind.Characteristic(reading));

    /// <summary>
    /// The result keeps the state, code, cases and facts, and swaps only the section, stress, SLS
    /// outcomes and the prestress's final section. The shared facts read only the state, the
    /// National Annex and the strand detailing, so they still hold.
    /// </summary>
    private DesignCheckBasis At(PrestressedSection finalSection, BasisKind kind)
    {
        // The stress is recalculated for every load case against the new section, because every
        // case's stress depends on the section.
        var carriedStress = SlsStressCalculator.Calculate(finalSection,
            [.. LoadCases.Select(lc => SlsStressCase.For(lc, State.MemberType))]);
        // SetItems overwrites by case id, so a case withheld in this reading stays withheld in the
        // derived one, whatever the recalculation gave it. Example: if this reading withheld case
        // A, A stays Withheld in the bound even when it was evaluated there.
        var sls = new SlsStressResults(carriedStress.Outcomes.SetItems(CaseOutcomes.Where(kv => kv.Value is SlsCaseOutcome.Withheld)));

        // Stress takes only the evaluated results, and the outcome map keeps the withheld cases
        // too.
        return new DesignCheckBasis(Snapshot with
            {
                Section = finalSection, Stress = sls.Evaluated, SlsOutcomes = sls.Outcomes,
                Prestress = Prestress with { FinalSection = finalSection }
            }, DesignCode,
            Envelopes, LoadCases, ConcreteGrade, AxisLetters, kind, Ranked, _facts);
    }

    /// <summary>The run's state, reduced — see <see cref="DesignCheckSnapshot">this type's</see> remarks.</summary>
    public DesignCheckSnapshot Snapshot =>
        snapshot;

    /// <summary>The design code this basis's state names, built off it once — its National Annex over its version.</summary>
    public Eurocode2DesignCode DesignCode =>
        designCode;

    /// <summary>
    ///     The per-job envelope summaries the project's load combinations resolved against — the table's continuous load
    ///     at each LC's <see cref="LoadCombinationState.RelevantEnvelopeId" /> the relaxation's I⁰ rides one long-term
    ///     combination's continuous-load share of (EN 1991-1-1 §6.4.3.2, the quasi-permanent combination).
    /// </summary>
    public ImmutableList<EnvelopeCombinationRow> Envelopes =>
        envelopes;

    /// <summary>The project's load cases, each with its combination id and results.</summary>
    public ImmutableList<LoadCombinationState> LoadCases =>
        loadCases;

    /// <summary>
    ///     The member's concrete grade — the age-28 secant modulus the long term is worked at (EN 1992-2 §5.8.7.3(2)'s
    ///     0,45·<i>f</i><sub>cm</sub> rail).
    /// </summary>
    public ConcreteGrade ConcreteGrade =>
        concreteGrade;

    /// <summary>The material's age-28 secant modulus.</summary>
    public Pressure Ecm =>
        DesignCode.Version.SecantModulus(ConcreteGrade).Value;

    /// <summary>The y-z axes' reference letters the shear strength is read at — the layout's, and the share's audit's.</summary>
    public SectionAxisLetters AxisLetters =>
        axisLetters;
    /// <summary>The run's geometry, raw materials, design choices and results, reduced — see <see cref="DesignCheckSnapshot">this type's</see> remarks.</summary>
    public ApplicationState State =>
        Snapshot.State;
    /// <summary>The project's load cases in order, each with its combination id and results — the reading <see cref="LoadCases" /> carries too.</summary>
    IReadOnlyList<LoadCombinationState> ICheckInput<LoadCombinationState>.Cases =>
        LoadCases;
    /// <summary>
    /// A reading with no built section reports uncoupled axes rather than failing.
    /// </summary>
    bool ICheckInput<LoadCombinationState>.SectionHasCoupledBendingAxes =>
        Section?.HasCoupledBendingAxes == true;
    /// <summary>Whether a check type is admitted to the run's seed — this reading's <see cref="State" />' deactivations, the same seam the panel reads.</summary>
    bool ICheckInput<LoadCombinationState>.IsCheckActivated(DesignCheckType type) =>
        State.DesignCheckSettings.IsCheckActivated(type);
    /// <summary>The check's overrides — this reading's <see cref="State" />' design check settings.</summary>
    CheckOverrides ICheckInput<LoadCombinationState>.Overrides(OverridableCheck check) =>
        State.DesignCheckSettings.Overrides(check);
    /// <summary>
    ///     The verifications' section — the one the engine's verifications read, or <c>null</c> when none was built.
    /// </summary>
    public ConcreteSection? Section =>
        Snapshot.Section;

    /// <summary>
    ///     Why this reading has no <see cref="Section" /> — an unresolved catalog reference or the time-dependent loss's
    ///     refusal, or <see langword="null" /> when a section built.
    /// </summary>
    public MissingInputReason? SectionRefusal =>
        Section is not null
            ? null
            : UnresolvedCatalogReference.Refusal(State.Geometry, State.Prestressing)
              ?? PrestressConcreteAgeing.TimeDependentLossRefusal(SectionBuildInputs.From(State));

    /// <summary>
    ///     The 3D interaction surface sampled from the <see cref="Section" />, for the ULS 3D demand-point renderer.
    /// </summary>
    public Interaction3DSurface? Surface =>
        Snapshot.Surface;

    /// <summary>
    ///     The stress the verifications read, one per load case.
    /// </summary>
    public ImmutableDictionary<Guid, StressAnalysisResult> Stress =>
        Snapshot.Stress;
    /// <summary>The member's prestress artifacts.</summary>
    public PrestressArtifacts Prestress =>
        Snapshot.Prestress;
    /// <summary>
    ///     This reading's own per-case SLS outcomes.
    /// </summary>
    public ImmutableDictionary<Guid, SlsCaseOutcome> CaseOutcomes =>
        Snapshot.CaseOutcomes;

    /// <summary>Derives a basis from the run's <paramref name="snapshot"/> — the run's envelopes, load combinations and decided values, at <paramref name="axisLetters"/> for both directions.</summary>
    public static DesignCheckBasis From(DesignCheckSnapshot snapshot, SectionAxisLetters axisLetters)
    {
        // The envelopes are read once and used both as this basis's table and to resolve the load
        // combinations, so the two always agree.
        var envelopes = snapshot.State.GetGeneratedEnvelopes();
        var designCode = snapshot.State.DesignCode.CreateDesignCode();

        // A basis built here is always a run basis that ranks every case. Bound, characteristic
        // and one-case bases come only from the methods below.
        return new DesignCheckBasis(snapshot, designCode, envelopes,
            snapshot.State.LoadCombinations.GetAllLoadCombinationsWithResults(snapshot.State.BasicLoads, envelopes),
            snapshot.State.Concrete.Grade, axisLetters, new BasisKind.Run(), new RankedCases.Every(), FactsOf(snapshot, designCode));
    }

    /// <summary>This basis at the given check activations — the designer has agreed to those chunks, so this reading stops asking for them.</summary>
    /// <param name="deactivatedChecks">The chunks to deactivate — see <see cref="DesignCheckSettings.DeactivatedChecks" />.</param>
    public DesignCheckBasis
        WithActivation(ImmutableSortedSet<DesignCheckType> deactivatedChecks) =>
        new(this, Snapshot with
        {
            State = State with { DesignCheckSettings = State.DesignCheckSettings with { DeactivatedChecks = deactivatedChecks } }
        });

    /// <summary>
    ///     This reading rebuilt without restraint, ranked down to one opened load combination of one check — what the
    ///     <i>Show</i> and the <i>Trace</i> render.
    /// </summary>
    /// <param name="check">The check the selected result belongs to — whose projection its <i>Ranked</i> ranks by.</param>
    /// <param name="loadCaseId">The load combination the selected result opens the calculation report at.</param>
    internal DesignCheckBasis OpeningOneCase(DesignCheckType check, Guid loadCaseId)
    {
        // Restraint is set to none only in the opened basis's settings, and the basis it is opened
        // from keeps its own.
        var unrestricted = Snapshot with
        {
            State = State with { DesignCheckSettings = State.DesignCheckSettings with { Restraint = new RestraintCondition.None() } }
        };

        // Single throws when loadCaseId matches no load case or more than one. Because this goes
        // through the full constructor, a run kind rebuilds its bond and characteristic pairs at
        // the unrestrained state instead of sharing this basis's pairs. The kind is carried, so a
        // case opened from a bound basis has no bond pair.
        return new DesignCheckBasis(unrestricted, DesignCode, Envelopes, LoadCases, ConcreteGrade, AxisLetters,
            Kind, new RankedCases.OneCaseOfOneCheck(check, LoadCases.Single(lc => lc.Id == loadCaseId).Id),
            FactsOf(unrestricted, DesignCode));
    }

    /// <summary>This basis with the declared cot θ replaced — the verifications read the strength at that cot θ.</summary>
    /// <param name="cotTheta">The cot θ to read the strength with — see <see cref="DesignCheckSettings.CotTheta" />.</param>
    internal DesignCheckBasis WithCotTheta(double cotTheta) =>
        new(this, Snapshot with
        {
            State = State with { DesignCheckSettings = State.DesignCheckSettings with { CotTheta = cotTheta } }
        });
}
