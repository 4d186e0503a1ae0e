using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Everything a <see cref="DesignCheckApplication"/> body uses to stand its own row down: the row's
/// check type and Designs-Table identity, the load cases governing it (all of them, or one limit
/// state's through <see cref="Cases"/> / <see cref="EvaluatedCases"/>), the page's <see cref="Basis"/>
/// for clause surfaces, and the factories that build each kind of <see cref="DesignCheckResult"/>
/// so an arm does not assemble its popup by hand.
/// </summary>
/// <remarks>
/// <para>
/// Not a base class: a compositional context an arm is constructed with.
/// It is <c>internal</c>, so an application reaches it only through an arm's constructor parameter;
/// the type never crosses the assembly boundary to a host.
/// </para>
/// <para>
/// The factories thread, beside the clause's own result, the <see cref="CheckIdentity"/> copy, the
/// evaluated and companion limit states, and — from the <see cref="EvaluatedCombinationSetting"/> the
/// arm passes when its evaluated combination is user-selectable — the code-prescribed limit state and
/// whether it carries combinations. An arm with no such combination passes none of the three.
/// </para>
/// </remarks>
/// <typeparam name="TInput">The design case the check evaluates.</typeparam>
/// <typeparam name="TCase">The page's load-case type.</typeparam>
internal sealed class CheckContext<TInput, TCase>
    where TInput : ICheckInput<TCase>
    where TCase : class, IDesignCase
{
    /// <summary>
    /// The limit state the evaluated-combination resolution ran with. Set when
    /// <see cref="EvaluatedCases"/> resolves; <c>null</c> until then and on an arm with no
    /// user-selectable evaluated combination.
    /// </summary>
    private LimitState? _evaluatedLimitState;

    /// <summary>
    /// The per-page <see cref="OverridableCheck">override boxes</see> <c>Basis</c> resolved for this
    /// context, or <c>null</c> where the check declares no override box. Read by
    /// <see cref="ResolveEvaluatedCombination"/>, <see cref="UnconservativeWarning"/> and
    /// <see cref="FallbackTransitionNoteFor"/>.
    /// </summary>
    private readonly CheckOverrides? _overrides;

    /// <summary>
    /// Whether the page's section has coupled bending axes, resolved once by the input. Read by the
    /// row factories that feed <see cref="ApproximationNoteProjection.For"/>, so a check whose fitted
    /// formula is bending-tuned says so only where that applies.
    /// </summary>
    private readonly bool _sectionHasCoupledBendingAxes;

    /// <summary>
    /// Stands a row down as <b>Information</b> when its clause has no limit state under the load it is
    /// being asked about — a fact, not a deficiency, so it passes and names no law beside its
    /// <paramref name="rowNote"/>.
    /// </summary>
    /// <param name="rowNote">The one plain sentence, beside the clause, in terms of the load the engineer named.</param>
    /// <param name="verdictNote">The verdict carried on the disclosure.</param>
    public DesignCheckResult InformationOutsideTheClauseScope(DesignCheckResult row, string rowNote, string verdictNote, InformationFigure figure)
    {
        // The Information standing always shows a sentence, so a null or empty note throws rather
        // than leaving the row blank. InformationWithoutALimit passes one caveat as both notes, so
        // an empty caveat fails here.
        ArgumentException.ThrowIfNullOrEmpty(rowNote);
        ArgumentException.ThrowIfNullOrEmpty(verdictNote);
        // Status stays Pass: the statuses have no not-assessed case, and the standing says the rest.
        return row with
        {
            Status = DesignCheckStatus.Pass,
            Standing = new RowStanding.Information(rowNote, figure),
            Disclosure = DesignCheckDisclosure.For(verdictNote, row.Disclosure?.DetailNote),
        };
    }

    /// <summary>
    /// The <see cref="InformationOutsideTheClauseScope"/> path in its common <em>no limit</em>
    /// form — the clause's limit state does not exist under the governing load, the utilisation is
    /// <c>0</c>, and the figure is <see cref="InformationFigure.Shown"/>.
    /// The relevant detail note is carried forward unchanged.
    /// </summary>
    /// <param name="noLimitCaveat">The Information rule's sentence, beside the clause.</param>
    public DesignCheckResult InformationWithoutALimit(
        string noLimitCaveat,
        string governingLoadCaseName,
        Guid governingLoadCaseId,
        IPopupDesignResult popup,
        string detailNote,
        EvaluatedCombinationSetting? evaluatedCombination,
        LimitState? codePrescribedLimitState,
        bool codePrescribedHasCombinations) => InformationOutsideTheClauseScope(
            Row(
                utilization: 0d,
                governingLoadCaseName,
                governingLoadCaseId,
                popup,
                detailNote,
                evaluatedCombination,
                codePrescribedLimitState,
                codePrescribedHasCombinations,
                null,
                null),
            noLimitCaveat,
            noLimitCaveat,
            new InformationFigure.Shown());

    /// <summary>The page's design case.</summary>
    public TInput Basis { get; }

    /// <summary>Pools typed sub-results into <see cref="DesignCheckResult.Rich"/>.</summary>
    public RichResultsBuilder Rich { get; }

    /// <summary>Every load case on the design case.</summary>
    public IReadOnlyList<TCase> AllCases { get; }

    /// <summary>The check this context evaluates.</summary>
    public DesignCheckType Type { get; }

    /// <summary>
    /// The check's Designs-Table identity (<see cref="CheckIdentity"/>) — read from
    /// <see cref="DesignCheckCatalog"/>, but an arm that reappraises its clause
    /// (<see cref="WithClause"/>, <see cref="WhereTheCompressionChordGoverns"/>) replaces it.
    /// </summary>
    public CheckIdentity Identity { get; private set; }

    /// <summary>
    /// The companion limit state the arm supplied to <see cref="AlsoEvaluating"/>, evaluated beside
    /// the code-prescribed one; <c>null</c> when the arm supplied none.
    /// </summary>
    public LimitState? CompanionLimitState { get; private set; }

    /// <summary>Whether the engineer has ticked this check to evaluate.</summary>
    public bool IsActivated { get; }

    /// <summary>
    /// Private, so a context is only built through For, ForGeometryRow or
    /// ForRestraintCrackWidthUnderCiriaC766. Identity and activation therefore always come from the
    /// catalog and the input's activation map.
    /// </summary>
    private CheckContext(TInput basis, RichResultsBuilder rich, IReadOnlyList<TCase> allCases, DesignCheckType type, CheckIdentity identity, bool isActivated, CheckOverrides? overrides, bool sectionHasCoupledBendingAxes)
    {
        Basis = basis;
        Rich = rich;
        AllCases = allCases;
        Type = type;
        Identity = identity;
        IsActivated = isActivated;
        _overrides = overrides;
        _sectionHasCoupledBendingAxes = sectionHasCoupledBendingAxes;
    }

    /// <summary>
    /// Builds the context for a row of <paramref name="type"/> over <paramref name="basis"/>,
    /// reading its identity from <see cref="DesignCheckCatalog"/> and its activation from the
    /// input's activation map.
    /// </summary>
    public static CheckContext<TInput, TCase> For(TInput basis, RichResultsBuilder rich, DesignCheckType type)
        => Build(basis, rich, basis.Cases, type);

    /// <summary>
    /// Like <see cref="For"/>, but no load cases govern the row: a geometry row or a row
    /// standing complete without them.
    /// </summary>
    public static CheckContext<TInput, TCase> ForGeometryRow(TInput basis, RichResultsBuilder rich, DesignCheckType type)
        => Build(basis, rich, Array.Empty<TCase>(), type);

    /// <summary>
    /// Builds the context for the restraint crack width check under the CIRIA C766 identity from
    /// <see cref="DesignCheckCatalog"/>.
    /// </summary>
    public static CheckContext<TInput, TCase> ForRestraintCrackWidthUnderCiriaC766(TInput basis, RichResultsBuilder rich)
        => Build(basis, rich, basis.Cases, DesignCheckType.SlsRestraintCrackWidth, DesignCheckCatalog.RestraintCrackWidthUnderCiriaC766);

    /// <summary>
    /// Every load-case-governed context takes the catalog identity for its type. Only the CIRIA
    /// C766 restraint row supplies its own identity.
    /// </summary>
    private static CheckContext<TInput, TCase> Build(TInput basis, RichResultsBuilder rich, IReadOnlyList<TCase> allCases, DesignCheckType type)
        => Build(basis, rich, allCases, type, DesignCheckCatalog.Identity(type));

    /// <summary>
    /// Override boxes are read only for types OverridableChecks.For lists. Any other type gets null
    /// overrides, and ResolveEvaluatedCombination throws for it.
    /// </summary>
    private static CheckContext<TInput, TCase> Build(TInput basis, RichResultsBuilder rich, IReadOnlyList<TCase> allCases, DesignCheckType type, CheckIdentity identity)
        => new(
            basis,
            rich,
            allCases,
            type,
            identity,
            basis.IsCheckActivated(type),
            overrides: OverridableChecks.For(type) is { } override_ ? basis.Overrides(override_) : null,
            basis.SectionHasCoupledBendingAxes);

    /// <summary>
    /// Re-names the clause: the Designs-Table <b>Check Clause</b> overrides the catalog's clause for
    /// one reappraised arm, so only the identity carries the move.
    /// </summary>
    public CheckContext<TInput, TCase> WithClause(string ec2Paragraph)
    {
        // Mutates this context and returns it for chaining. Rows built before the call keep the
        // old clause, because the identity's fields are read when each row is assembled.
        Identity = Identity with { Ec2Paragraph = ec2Paragraph };
        return this;
    }

    /// <summary>
    /// Replaces the identity with the catalog's compression-chord-governs identity for the arm that
    /// takes the zero-design-moment branch.
    /// </summary>
    public CheckContext<TInput, TCase> WhereTheCompressionChordGoverns()
    {
        // Replaces the whole identity, so a clause set earlier by WithClause is lost. Call
        // WithClause afterwards if both apply.
        Identity = DesignCheckCatalog.ChordWhereTheCompressionChordGoverns;
        return this;
    }

    /// <summary>
    /// The cases the arm's clause governs — those whose element limit state is
    /// <paramref name="evaluatedLimitState"/>. Records <paramref name="evaluatedLimitState"/> as the
    /// row's evaluated limit state, so the rows built afterwards carry the state this resolution
    /// actually ran with.
    /// </summary>
    public IReadOnlyList<TCase> EvaluatedCases(LimitState evaluatedLimitState)
    {
        // Set before the lookup and kept on the context, so rows built after this call carry the
        // state, while rows built before it carry null. A second call overwrites the first.
        _evaluatedLimitState = evaluatedLimitState;
        return Cases(evaluatedLimitState);
    }

    /// <summary>
    /// Resolves the check's user-selected evaluated combination against the limit state the clause
    /// prescribes and evaluates the resolved state's cases (<see cref="EvaluatedCases"/>'s
    /// bookkeeping). When the resolved state has no cases, the resolution also carries the closest
    /// limit state that does.
    /// </summary>
    /// <param name="codePrescribedState">The limit state the check's clause prescribes for its case group.</param>
    /// <returns>
    /// The resolution carrying the setting, the resolved state, its cases, whether the prescription
    /// has cases, and the closest available fallback (<c>null</c> when the resolved state has cases).
    /// </returns>
    public EvaluatedCombinationResolution<TCase> ResolveEvaluatedCombination(LimitState codePrescribedState)
    {
        // The override box carries the setting; an arm with no such box has nothing to resolve.
        var setting = _overrides?.EvaluatedCombination
            ?? throw new InvalidOperationException($"Check '{Type}' has no user-selectable evaluated combination to resolve. Add its " + $"arm to {nameof(OverridableChecks)}.{nameof(OverridableChecks.For)} (and a {nameof(OverridableCheck)} member with its settings field) before calling this.");

        // Checked over every case, not the ranked subset, so ranking never changes which state the
        // setting resolves to.
        var prescribedHasCases = AllCases.Any(lc => lc.LimitState == codePrescribedState);
        // The arm must pass this same flag as codePrescribedHasCombinations when it builds its
        // row. Otherwise UnconservativeWarning re-resolves to a different state than the one
        // evaluated here.
        var state = setting.Resolve(codePrescribedState, prescribedHasCases);

        // Goes through EvaluatedCases rather than Cases so the resolved state is recorded for the
        // rows that follow.
        var evaluated = EvaluatedCases(state);

        // A fallback is only looked for when the resolved state has no cases. Its candidates are
        // the distinct limit states actually present on the design case, each listed once however
        // many cases share it.
        LimitState? closestFallback = evaluated.Count != 0
            ? null
            : EvaluatedCombinationProjection.ClosestAvailableFallback(codePrescribedState, AllCases.Select(lc => lc.LimitState).Distinct().ToList());

        // The fallback is null whenever evaluated is non-empty, as the returns note states.
        return new EvaluatedCombinationResolution<TCase>(setting, state, evaluated, prescribedHasCases, closestFallback);
    }

    /// <summary>
    /// Registers <paramref name="companion"/> as a limit state the row evaluates beside the
    /// code-prescribed one, extending the arm's case group with the companion's cases.
    /// Call once, right after resolving the primary state.
    /// </summary>
    /// <returns>
    /// A resolution whose group is the union (the primary state's cases first, then the
    /// companion's); every other field is untouched.
    /// </returns>
    public EvaluatedCombinationResolution<TCase> AlsoEvaluating(
        EvaluatedCombinationResolution<TCase> resolution,
        LimitState companion)
    {
        // Recorded on the context before any row is built, so every later row carries the
        // companion and can report a governing state. A second call replaces the companion.
        CompanionLimitState = companion;
        // The primary state's cases come first, then the companion's, both drawn from all cases.
        // Ranking is applied afterwards through RankedAmong, not here. _evaluatedLimitState is
        // left as the primary state.
        return resolution with { EvaluatedCases = [.. resolution.EvaluatedCases, .. Cases(companion)] };
    }

    /// <summary>
    /// The limit state of the governing case when a companion is registered and that state is the
    /// evaluated or the companion limit state; <c>null</c> otherwise.
    /// </summary>
    private LimitState? GoverningLimitStateOf(Guid governingLoadCaseId)
    {
        // Without a companion there is only one state, and the row does not label which one
        // governed. Guid.Empty is the "-" governing case of geometry and could-not-evaluate
        // geometry rows.
        if (CompanionLimitState is not { } companion || governingLoadCaseId == Guid.Empty)
        {
            return null;
        }

        // Single throws unless exactly one case on AllCases carries this id. So a
        // companion-registered row must name a governing case from this design case. The
        // Guid.Empty guard above keeps geometry rows from reaching this lookup, since their
        // AllCases is empty.
        var governingState = AllCases.Single(lc => lc.Id == governingLoadCaseId).LimitState;

        // _evaluatedLimitState is still null when EvaluatedCases never ran, so then only the
        // companion state can match. A governing case from any third limit state reports no
        // governing state rather than a misleading one.
        return governingState == _evaluatedLimitState || governingState == companion
            ? governingState
            : null;
    }

    /// <summary>
    /// The limit state of the load case <paramref name="loadCaseId"/>, or <c>null</c> when there is
    /// no such case.
    /// </summary>
    private LimitState? LimitStateOfCase(Guid loadCaseId) => AllCases.FirstOrDefault(lc => lc.Id == loadCaseId)?.LimitState;

    /// <summary>
    /// Every load case on the design case whose element limit state is
    /// <paramref name="limitState"/>.
    /// </summary>
    public IReadOnlyList<TCase> Cases(LimitState limitState)
        => AllCases.Where(lc => lc.LimitState == limitState).ToList();

    /// <summary>
    /// The cases the sectional-resistance clauses range over. An input that caches them supplies its
    /// own <see cref="IResistanceCaseCache{TCase}.ResistanceCases"/>; every other caller gets the
    /// section's resistance cases of <see cref="AllCases"/>.
    /// </summary>
    public IReadOnlyList<TCase> ResistanceCases()
        => Basis is IResistanceCaseCache<TCase> rows
            ? rows.ResistanceCases()
            : SectionResistanceCases.Of(AllCases);

    /// <summary>
    /// Whether the engineer has ranked <paramref name="loadCase"/> for this row's check — the
    /// predicate <see cref="RankedAmong(IReadOnlyList{TCase})"/> filters by.
    /// </summary>
    public bool Ranks(TCase loadCase) => Basis.Ranked.Ranks(Type, loadCase.Id);

    /// <summary>
    /// Narrows a case group to the ranked cases. Empty when nothing is ranked.
    /// </summary>
    public IReadOnlyList<TCase> RankedAmong(IReadOnlyList<TCase> cases) => [.. cases.Where(Ranks)];

    /// <summary>
    /// Narrows a resolution's case group to its ranked cases. Only the cases change: everything else
    /// the resolution carries stays.
    /// </summary>
    public EvaluatedCombinationResolution<TCase> RankedAmong(EvaluatedCombinationResolution<TCase> resolution)
        => resolution with { EvaluatedCases = RankedAmong(resolution.EvaluatedCases) };

    /// <summary>
    /// The row an arm assembles from its case's own verdict: the status is
    /// <see cref="DesignCheckStatus.Fail"/> above 100 % and <see cref="DesignCheckStatus.Pass"/>
    /// at or below.
    /// </summary>
    public DesignCheckResult Row(double utilization, string governingLoadCaseName, Guid governingLoadCaseId, IPopupDesignResult popup = null, string? detailNote = null, EvaluatedCombinationSetting? evaluatedCombination = null, LimitState? codePrescribedLimitState = null, bool codePrescribedHasCombinations = false, string? caveat = null, PublishedResistanceComparison? publishedComparison = null)
        => Row(RowUtilization.Of(utilization, new UnboundedCause.InItsDeficitShape()), governingLoadCaseName, governingLoadCaseId, popup, detailNote, evaluatedCombination, codePrescribedLimitState, codePrescribedHasCombinations, caveat, publishedComparison);

    /// <summary>
    /// The row a check assembles from a <see cref="RowUtilization"/>. The raw <c>double</c> overload
    /// delegates to this with <see cref="UnboundedCause.InItsDeficitShape"/>.
    /// </summary>
    public DesignCheckResult Row(RowUtilization utilization, string governingLoadCaseName, Guid governingLoadCaseId, IPopupDesignResult popup = null, string? detailNote = null, EvaluatedCombinationSetting? evaluatedCombination = null, LimitState? codePrescribedLimitState = null, bool codePrescribedHasCombinations = false, string? caveat = null, PublishedResistanceComparison? publishedComparison = null)
    {
        // Only a Measured ratio at or below 1 passes; every other RowUtilization shape fails. For
        // example, 1.0 passes and 1.0001 fails. A NaN ratio compares false against 1 and so fails
        // too.
        var status = utilization is RowUtilization.Measured { Ratio: <= 1d } ? DesignCheckStatus.Pass : DesignCheckStatus.Fail;

        // A caveat is a note on a flagged condition and rides Fail or Warning — never Pass, where no
        // disclosure renders and the note would be swallowed.
        if (caveat is not null && utilization is RowUtilization.Measured { Ratio: <= 1d })
        {
            // The pattern above guarantees Measured here, so the cast cannot fail. A caveat beside
            // a ratio above 1, or beside a non-Measured utilisation, is allowed through.
            throw new InvalidOperationException(
                $"Check '{Type}' attached a caveat to a PASSING row (η = {((RowUtilization.Measured)utilization).Ratio}): " +
                $"'{caveat}'. A caveat renders nowhere on a Pass - move this to detailNote, which " +
                $"the popup shows at every status (docs/context/terms/checks.md 'Caveat' / 'Detail note').");
        }

        // The per-check approximation rides the popup and, folded into the detail note, the disclosure.
        var approximation = ApproximationNoteProjection.For(Type, _sectionHasCoupledBendingAxes);

        // The assembled row: identity and verdict from this context, evaluation
        // surface from the arm's clause.
        return new DesignCheckResult(
            Type,
            Identity.Category,
            Identity.DisplayName,
            Identity.Ec2Paragraph,
            status,
            utilization,
            governingLoadCaseName,
            governingLoadCaseId,
            IsActivated,
            popup,
            DesignCheckDisclosure.For(caveat, ApproximationNoteProjection.WithMechanism(detailNote, approximation)),
            evaluatedCombination,
            codePrescribedLimitState,
            UnconservativeWarning(evaluatedCombination, codePrescribedLimitState, codePrescribedHasCombinations),
            codePrescribedHasCombinations,
            null,
            // The fallback-transition clarification is not a caveat: it rides beside the other
            // code-choice notes.
            FallbackTransitionNoteFor(evaluatedCombination, codePrescribedLimitState, codePrescribedHasCombinations),
            _evaluatedLimitState,
            null,
            null,
            approximation,
            publishedComparison,
            null,
            false,
            CompanionLimitState,
            GoverningLimitStateOf(governingLoadCaseId),
            null,
            LimitStateOfCase(governingLoadCaseId));
    }

    /// <summary>
    /// The row for a geometry check: no governing load case and no combination caveat.
    /// </summary>
    public DesignCheckResult GeometryRow(double utilization, IPopupDesignResult popup, string? detailNote = null, string? caveat = null)
        => GeometryRow(RowUtilization.Of(utilization, new UnboundedCause.InItsDeficitShape()), popup, detailNote, caveat);

    /// <summary>
    /// The geometry row for a check that supplies its own <see cref="RowUtilization"/>.
    /// </summary>
    public DesignCheckResult GeometryRow(RowUtilization utilization, IPopupDesignResult popup, string? detailNote = null, string? caveat = null)
        => Row(utilization, governingLoadCaseName: "-", Guid.Empty, popup, detailNote: detailNote, caveat: caveat);

    /// <summary>
    /// A row whose governing cases were found but withheld: the <see cref="CouldNotEvaluate(string, Guid, string, bool, IPopupDesignResult?, string?, EvaluatedCombinationSetting?, LimitState?)"/>
    /// row with the withheld cases' caveat, stamped with <paramref name="withheld"/>.
    /// </summary>
    public DesignCheckResult CouldNotEvaluate(string governingLoadCaseName, Guid governingLoadCaseId, WithheldCases withheld, bool codePrescribedHasCombinations)
        => CouldNotEvaluate(governingLoadCaseName, governingLoadCaseId, withheld.Caveat, codePrescribedHasCombinations) with
        {
            Withheld = withheld,
        };

    /// <summary>
    /// The geometry counterpart of the withheld-cases <see cref="CouldNotEvaluate(string, Guid, WithheldCases, bool)"/>.
    /// </summary>
    public DesignCheckResult CouldNotEvaluateGeometryRow(WithheldCases withheld, bool codePrescribedHasCombinations)
        => CouldNotEvaluateGeometryRow(withheld.Caveat, codePrescribedHasCombinations) with
        {
            Withheld = withheld,
        };

    /// <summary>
    /// A row whose clause ran and did not reach an answer: a Warning with no utilisation, marked
    /// <see cref="Unanswered.AnalysisStopped"/>, its caveat naming why.
    /// </summary>
    public DesignCheckResult CouldNotEvaluate(
        string governingLoadCaseName,
        Guid governingLoadCaseId,
        string caveat,
        bool codePrescribedHasCombinations = false,
        IPopupDesignResult? popup = null,
        string? detailNote = null,
        EvaluatedCombinationSetting? evaluatedCombination = null,
        LimitState? codePrescribedLimitState = null)
    {
        // The approximation explains the calculation the check settled with, so
        // it rides only a read-out that produced one — a row with no popup carries none.
        var approximation = popup is not null
            ? ApproximationNoteProjection.For(Type, _sectionHasCoupledBendingAxes)
            : null;

        // A could-not-evaluate row is always a Warning with a Measured ratio of 0 and
        // FlaggedUtilization false. It never carries the unconservative warning or the
        // fallback-transition note, even when a combination setting is passed.
        return new DesignCheckResult(
            Type,
            Identity.Category,
            Identity.DisplayName,
            Identity.Ec2Paragraph,
            DesignCheckStatus.Warning,
            new RowUtilization.Measured(0d),
            governingLoadCaseName,
            governingLoadCaseId,
            IsActivated,
            popup,
            DesignCheckDisclosure.For(caveat, ApproximationNoteProjection.WithMechanism(detailNote, approximation)),
            evaluatedCombination,
            codePrescribedLimitState,
            null,
            codePrescribedHasCombinations,
            null,
            null,
            _evaluatedLimitState,
            null,
            null,
            approximation,
            null,
            null,
            false,
            CompanionLimitState,
            GoverningLimitStateOf(governingLoadCaseId),
            null,
            LimitStateOfCase(governingLoadCaseId))
        {
            // The clause ran and did not reach an answer.
            Unanswered = new Unanswered.AnalysisStopped(),
        };
    }

    /// <summary>
    /// The row a load case with no bending resistance mints: the could-not-evaluate row headlined
    /// <see cref="Unanswered.NoBendingResistance"/>, the <paramref name="caveat"/> riding the disclosure.
    /// </summary>
    public DesignCheckResult NoBendingResistance(string governingLoadCaseName, Guid governingLoadCaseId, string caveat)
        => CouldNotEvaluate(governingLoadCaseName, governingLoadCaseId, caveat, codePrescribedHasCombinations: true) with
        {
            Unanswered = new Unanswered.NoBendingResistance(),
        };

    /// <summary>
    /// A row the clause verdicted and flagged: a <see cref="DesignCheckStatus.Warning"/> with
    /// <see cref="DesignCheckResult.FlaggedUtilization"/> set, carrying its utilisation and caveat.
    /// </summary>
    public DesignCheckResult FlaggedVerdict(RowUtilization utilization, string governingLoadCaseName, Guid governingLoadCaseId, string caveat, IPopupDesignResult popup, string? detailNote = null)
    {
        // The popup is required here, so the approximation note always accompanies a flagged
        // verdict.
        var approximation = ApproximationNoteProjection.For(Type, _sectionHasCoupledBendingAxes);

        // A flagged verdict carries no evaluated combination, code-prescribed state or governing
        // limit state, even when a companion is registered. FlaggedUtilization is true, which is
        // what lets BesideCasesWithNoAnswer combine its caveat instead of replacing the row.
        return new DesignCheckResult(
            Type,
            Identity.Category,
            Identity.DisplayName,
            Identity.Ec2Paragraph,
            DesignCheckStatus.Warning,
            utilization,
            governingLoadCaseName,
            governingLoadCaseId,
            IsActivated,
            popup,
            DesignCheckDisclosure.For(caveat, ApproximationNoteProjection.WithMechanism(detailNote, approximation)),
            null,
            null,
            null,
            false,
            null,
            null,
            _evaluatedLimitState,
            null,
            null,
            approximation,
            null,
            null,
            true,
            CompanionLimitState,
            null,
            null,
            LimitStateOfCase(governingLoadCaseId));
    }

    /// <summary>
    /// Surfaces the cases the row's posture excluded beside a verdict, carrying them in
    /// <see cref="DesignCheckResult.Withheld"/> with their exclusion caveat.
    /// </summary>
    public DesignCheckResult BesideWithheld(DesignCheckResult resolved, WithheldCases withheld, Func<DesignCheckResult> nothingResolved)
        => BesideCasesWithNoAnswer(resolved, withheld.ExclusionCaveat, withheld, nothingResolved);

    /// <summary>
    /// The <see cref="BesideWithheld"/> form for an exclusion with no countable cases: the caller's
    /// <paramref name="caveat"/> is used as it stands and no withheld cases are recorded.
    /// </summary>
    public DesignCheckResult BesideCasesWithNoAnswer(DesignCheckResult resolved, string caveat, Func<DesignCheckResult> nothingResolved)
        => BesideCasesWithNoAnswer(resolved, caveat, withheld: null, nothingResolved);

    /// <summary>
    /// Pass needs a popup because it is turned into a flagged Warning that keeps its η, and a
    /// flagged η has to show where it came from. nothingResolved is only invoked on the last arm,
    /// so the fallback row is built only when the resolved row holds no verdict to stand beside. A
    /// status outside the listed values throws at runtime.
    /// </summary>
    private DesignCheckResult BesideCasesWithNoAnswer(DesignCheckResult resolved, string caveat, WithheldCases? withheld, Func<DesignCheckResult> nothingResolved) => resolved.Status switch
    {
        DesignCheckStatus.Fail => resolved with
        {
            Disclosure = DesignCheckDisclosure.For(SectionCheckEngine.CombineNotes(resolved.Disclosure?.Caveat, caveat), resolved.Disclosure?.DetailNote),
            Withheld = withheld,
            CaveatNamesUnansweredCases = true,
            ResolvedCaveat = resolved.Disclosure?.Caveat,
        },

        DesignCheckStatus.Pass when resolved.Popup is null => throw new InvalidOperationException(
            $"Check '{Type}' resolved a Pass with no derivation beside cases with no answer: a flagged η " +
            "carries the popup it came from (ADR-0111)."),

        DesignCheckStatus.Pass => resolved with
        {
            Status = DesignCheckStatus.Warning,
            FlaggedUtilization = true,
            Disclosure = DesignCheckDisclosure.For(caveat, resolved.Disclosure?.DetailNote),
            Withheld = withheld,
            CaveatNamesUnansweredCases = true,
        },

        // A flagged verdict already stands as a Warning for its own reason, so its caveat combines
        // with the exclusion caveat and its η stays.
        DesignCheckStatus.Warning when resolved.FlaggedUtilization => resolved with
        {
            Disclosure = DesignCheckDisclosure.For(SectionCheckEngine.CombineNotes(resolved.Disclosure?.Caveat, caveat), resolved.Disclosure?.DetailNote),
            Withheld = withheld,
            CaveatNamesUnansweredCases = true,
            ResolvedCaveat = resolved.Disclosure?.Caveat,
        },

        // A NotImplemented resolution is an answer: the exclusion caveat does not ride the row.
        DesignCheckStatus.NotImplemented => resolved,

        DesignCheckStatus.Warning or DesignCheckStatus.NotApplicable or DesignCheckStatus.NotCalculated or DesignCheckStatus.NotRequired => nothingResolved(),
    };

    /// <summary>
    /// The could-not-evaluate row for a geometry check: no governing load case.
    /// </summary>
    public DesignCheckResult CouldNotEvaluateGeometryRow(string caveat, bool codePrescribedHasCombinations = false, IPopupDesignResult? popup = null, string? detailNote = null, EvaluatedCombinationSetting? evaluatedCombination = null, LimitState? codePrescribedLimitState = null)
        => CouldNotEvaluate("-", Guid.Empty, caveat, codePrescribedHasCombinations, popup, detailNote, evaluatedCombination, codePrescribedLimitState);

    /// <summary>
    /// The warning that the evaluated combination differs from the code's prescription, unless the
    /// override box acknowledges that situation; <c>null</c> without a setting or prescription.
    /// </summary>
    private string? UnconservativeWarning(EvaluatedCombinationSetting? setting, LimitState? codePrescribed, bool codePrescribedHasCombinations)
    {
        // Arms with no user-selectable evaluated combination pass neither value, so their rows
        // never carry this warning.
        if (setting is null || codePrescribed is null)
        {
            return null;
        }

        // Re-resolved from the same inputs as the resolution, so the warning speaks of the state
        // the row was evaluated under.
        var evaluated = setting.Resolve(codePrescribed.Value, codePrescribedHasCombinations);

        // The acknowledgement silences only the exact evaluated and prescribed pair it matches.
        // Any other pair still warns.
        if (_overrides?.UnconservativeAck is { } acknowledged && acknowledged.Matches(evaluated, codePrescribed.Value))
        {
            return null;
        }

        return EvaluatedCombinationProjection.UnconservativeWarning(evaluated, codePrescribed.Value);
    }

    /// <summary>
    /// The fallback-transition clarification when a fallback setting overrides a prescription that
    /// has combinations, unless the override box acknowledges that situation.
    /// </summary>
    private string? FallbackTransitionNoteFor(EvaluatedCombinationSetting? setting, LimitState? codePrescribed, bool codePrescribedHasCombinations)
    {
        // Only a Fallback setting over a prescription that has combinations gets the note. A
        // Fallback applied where the prescription has none stays silent.
        if (setting is not EvaluatedCombinationSetting.Fallback fallback || codePrescribed is null || !codePrescribedHasCombinations)
        {
            return null;
        }

        // As with the unconservative warning, an acknowledgement suppresses only the pair it
        // matches.
        if (_overrides?.FallbackTransitionAck is { } acknowledged && acknowledged.Matches(fallback.LimitState, codePrescribed.Value))
        {
            return null;
        }

        return EvaluatedCombinationProjection.FallbackTransitionNote(fallback.LimitState, codePrescribed.Value);
    }

    /// <summary>
    /// Appends <paramref name="lappedShareCaveat"/> to the row's caveat; the row is returned unchanged
    /// when the caveat is empty.
    /// </summary>
    public DesignCheckResult WithLappedShareOverLayeredLimit(DesignCheckResult row, string lappedShareCaveat)
    {
        // A null or empty caveat leaves the row untouched, so callers may pass an empty string
        // when no lapped-share caveat applies.
        if (string.IsNullOrEmpty(lappedShareCaveat))
        {
            return row;
        }

        // The existing caveat may be null. The two sentences are joined with a single space, and
        // the detail note is carried over unchanged.
        var existingCaveat = row.Disclosure?.Caveat;
        return row with
        {
            Disclosure = DesignCheckDisclosure.For(
                string.IsNullOrEmpty(existingCaveat) ? lappedShareCaveat : existingCaveat + " " + lappedShareCaveat,
                row.Disclosure?.DetailNote),
        };
    }

    /// <summary>
    /// Stands a row down <b>Not Applicable</b>, waiting on page input, when a named input gap means
    /// the clause cannot run. The reason's caveat names the gap.
    /// </summary>
    /// <param name="reason">The caveat sentence and the gap's identity.</param>
    public DesignCheckResult MissingInput(MissingInputReason reason, EvaluatedCombinationSetting? evaluatedCombination = null, LimitState? codePrescribedLimitState = null, LimitState? suggestedFallback = null)
    {
        // Unlike NoVerdict, this does not stamp the evaluated or companion limit state onto the
        // row, so a missing-input row shows neither.
        return DesignCheckResult.NotApplicable(
            Type,
            Identity.Category,
            Identity.DisplayName,
            Identity.Ec2Paragraph,
            IsActivated,
            NotRunKind.WaitingOnPageInput,
            reason.Caveat,
            evaluatedCombination,
            codePrescribedLimitState,
            suggestedFallback,
            null,
            reason.Gap);
    }

    /// <summary>
    /// Stands a row down not yet answered, waiting on its own settings box
    /// (<see cref="NotRunKind.WaitingOnRowSetting"/>). The caveat names what to fill in.
    /// </summary>
    public DesignCheckResult WaitingOnRowSetting(string caveat)
        => NoVerdict(caveat, NotRunKind.WaitingOnRowSetting);

    /// <summary>
    /// Stands a row down (<see cref="NotRunKind.SwitchedOff"/>) because the switch
    /// <paramref name="switchedOffBy"/> is off; <paramref name="caveat"/> names why.
    /// </summary>
    public DesignCheckResult SwitchedOff(string caveat, CheckSwitch switchedOffBy)
        => NoVerdict(caveat, NotRunKind.SwitchedOff, switchedOffBy: switchedOffBy);

    /// <summary>
    /// Stands a row down when nothing reached the clause (<see cref="NotRunKind.NothingToCheck"/>).
    /// A governing case the clause did find carries its limit state on the result
    /// (<see cref="DesignCheckResult.GoverningLimitState"/>).
    /// </summary>
    public DesignCheckResult NothingToCheck(
        string caveat,
        EvaluatedCombinationSetting? evaluatedCombination = null,
        LimitState? codePrescribedLimitState = null,
        IPopupDesignResult? popup = null,
        Guid popupLoadCaseId = default) => NoVerdict(
        caveat,
        NotRunKind.NothingToCheck,
        evaluatedCombination,
        codePrescribedLimitState,
        popup) with { GoverningLimitState = GoverningLimitStateOf(popupLoadCaseId) };

    /// <summary>
    /// Every not-run row built here carries the evaluated and companion limit states recorded so
    /// far. The row states which limit state would have been evaluated even though nothing ran.
    /// </summary>
    private DesignCheckResult NoVerdict(string caveat, NotRunKind kind, EvaluatedCombinationSetting? evaluatedCombination = null, LimitState? codePrescribedLimitState = null, IPopupDesignResult? popup = null, CheckSwitch? switchedOffBy = null) =>
        DesignCheckResult.NotApplicable(Type, Identity.Category, Identity.DisplayName, Identity.Ec2Paragraph, IsActivated, kind, caveat, evaluatedCombination, codePrescribedLimitState, popup: popup, switchedOffBy: switchedOffBy) with
        {
            EvaluatedLimitState = _evaluatedLimitState,
            CompanionLimitState = CompanionLimitState,
        };

    /// <summary>
    /// Stands a row down Not Required when the rule for the arrangement says the
    /// clause need not be evaluated. The caller gives the citing sentence as
    /// <paramref name="caveat"/>; a null caveat leaves the disclosure empty.
    /// </summary>
    public DesignCheckResult NotRequired(string? caveat = null) =>
        DesignCheckResult.NotRequired(Type, Identity.Category, Identity.DisplayName, Identity.Ec2Paragraph, IsActivated, caveat);

    /// <summary>
    /// Stands a row down Not Implemented when the clause applies but no verification method
    /// for the arrangement exists; a null caveat leaves the disclosure empty.
    /// </summary>
    public DesignCheckResult NotImplemented(string? caveat, EvaluatedCombinationSetting? evaluatedCombination = null, LimitState? codePrescribedLimitState = null) =>
        DesignCheckResult.NotImplemented(Type, Identity.Category, Identity.DisplayName, Identity.Ec2Paragraph, IsActivated, caveat, evaluatedCombination, codePrescribedLimitState);

    /// <summary>
    /// Passes a row on its test evidence: the status becomes <see cref="DesignCheckStatus.Pass"/>, the
    /// standing <see cref="RowStanding.Judged"/> by <paramref name="basis"/>, and the disclosure
    /// composes the by-test caveat with the row's detail note.
    /// </summary>
    /// <param name="row">The assembled row.</param>
    /// <param name="caveat">The by-test caveat sentence.</param>
    /// <param name="detailNote">The popup detail note.</param>
    /// <param name="basis">The row's use of its test evidence.</param>
    public DesignCheckResult PassUnderTestEvidenceLatitude(DesignCheckResult row, string caveat, string detailNote, TestEvidenceBasis basis)
    {
        // All three are required because the by-test disclosure composes the caveat with the
        // evidence, and the detail note is the only explanation the popup shows.
        ArgumentException.ThrowIfNullOrEmpty(caveat);
        ArgumentException.ThrowIfNullOrEmpty(detailNote);
        ArgumentNullException.ThrowIfNull(basis);

        // The status becomes Pass whatever the row held before, including Fail. The row's earlier
        // caveat is replaced by the by-test caveat rather than combined with it.
        return row with
        {
            Status = DesignCheckStatus.Pass,
            Standing = new RowStanding.Judged { ByTest = basis },
            Disclosure = DesignCheckDisclosure.For(DetailingCopy.ByTest(caveat, basis.Evidence), detailNote),
        };
    }
}
