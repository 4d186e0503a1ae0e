using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
///     One live design check's outcome for the verification results grid.
/// </summary>
/// <remarks>
///     <para>
///         <b><see cref="CodePrescribedLimitState" /> disagrees with what the check evaluated
///         - that is by design, not a defect.</b> The row's prescribed limit
///         state, by the combination mode in force, <em>is</em> its label: in Code
///         Prescribed mode the check evaluates exactly what its code prescribes and says
///         nothing about it - a missing label would hide which standard governed the
///         verdict. But a check whose converter reads a <em>fixed</em> limit state
///         evaluates that one regardless of the mode.
///         So a row can evaluate SLS while its label reads <c>ULS, ACC</c>. Check
///         authors: never re-derive the evaluated limit state from the label - the label
///         is the prescribed-by-code answer, not the evaluation.
///     </para>
/// </remarks>
public sealed record DesignCheckResult : IGoverningCandidate
{
    #region Fields

    /// <summary>
    /// These explicit fields back the properties so that an init accessor can validate its value,
    /// as NoCrackWidthLimit does. Fields with no constructor parameter keep their default until an
    /// initializer sets them.
    /// </summary>
    private readonly DesignCheckType _checkType;
    private readonly DesignCheckCategory _category;
    private readonly string _displayName;
    private readonly string _ec2Paragraph;
    private readonly DesignCheckStatus _status;
    private readonly RowUtilization _utilization;
    private readonly string _governingLoadCaseName;
    private readonly Guid _governingLoadCaseId;
    private readonly bool _isActivated;
    private readonly IPopupDesignResult? _popup;
    private readonly DesignCheckDisclosure? _disclosure;
    private readonly LimitState? _codePrescribedLimitState;
    private readonly string? _unconservativeWarning;
    private readonly bool _codePrescribedHasCombinations;
    // Same menu, two jobs, each written by its own converter and read by no
    // column - `EvaluatedLimitState` presents what ran, `SuggestedFallback` carries a
    // correction out of a run that already happened (the SLS reinforcement rows' in-grid
    // re-run). One field for both would make the assembler's bridge depend on
    // which rows happened to opt in; two fields keep it keyed to rows that ran.
    private readonly LimitState? _suggestedFallback;
    private readonly string? _fallbackTransitionNote;
    private readonly LimitState? _evaluatedLimitState;
    private readonly MissingInputGap? _missingInput;
    private readonly string? _approximationNote;
    private readonly PublishedResistanceComparison? _publishedComparison;
    private readonly LimitState? _companionLimitState;
    private readonly LimitState? _governingLimitState;
    private readonly string? _assumptionNote;
    private readonly LimitState? _governingCaseLimitState;
    private readonly string? _assumptionLink;
    private readonly WithheldCases _withheld;
    private readonly Unanswered _unanswered;
    private readonly bool _caveatNamesUnansweredCases;
    private readonly string _resolvedCaveat;
    private readonly NotRunKind? _notRun;
    private readonly CheckSwitch? _switchedOffBy;
    private readonly bool _flaggedUtilization;
    private readonly EvaluatedCombinationSetting? _evaluatedCombination;
    private readonly PrestressBondReading? _bond;
    private readonly ImmutableArray<CarriedValue> _carried;
    private readonly StepExpr? _memberAppliedTorque;
    private readonly StepExpr? _memberCombinationMoment;
    private readonly StepExpr? _shearTakenAt;
    private readonly StepExpr? _nonLinearCreepFactor;
    private readonly StressReading.Walked? _sectionAtLoading;
    private readonly string? _breakdownNote;
    private readonly NoCrackWidthLimit _noCrackWidthLimit;
    private readonly RowStanding _standing;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Everything after Popup is optional. The rules run in this order: NotRun, then SwitchedOffBy,
    /// then FlaggedUtilization, then EvaluatedCombination. The first one broken throws
    /// InvalidOperationException naming the check type, and no row is produced.
    /// </summary>
    public DesignCheckResult(
        DesignCheckType CheckType,
        DesignCheckCategory Category,
        string DisplayName,
        string Ec2Paragraph,
        DesignCheckStatus Status,
        RowUtilization Utilization,
        string GoverningLoadCaseName,
        Guid GoverningLoadCaseId,
        bool IsActivated,
        IPopupDesignResult? Popup,
        DesignCheckDisclosure? Disclosure = null,
        EvaluatedCombinationSetting? EvaluatedCombination = null,
        LimitState? CodePrescribedLimitState = null,
        string? UnconservativeWarning = null,
        bool CodePrescribedHasCombinations = false,
        LimitState? SuggestedFallback = null,
        string? FallbackTransitionNote = null,
        LimitState? EvaluatedLimitState = null,
        MissingInputGap? MissingInput = null,
        NotRunKind? NotRun = null,
        string? ApproximationNote = null,
        PublishedResistanceComparison? PublishedComparison = null,
        CheckSwitch? SwitchedOffBy = null,
        bool FlaggedUtilization = false,
        LimitState? CompanionLimitState = null,
        LimitState? GoverningLimitState = null,
        string? AssumptionNote = null,
        LimitState? GoverningCaseLimitState = null)
    {
        _checkType = CheckType;
        _category = Category;
        _displayName = DisplayName;
        _ec2Paragraph = Ec2Paragraph;
        _status = Status;
        _utilization = Utilization;
        _governingLoadCaseName = GoverningLoadCaseName;
        _governingLoadCaseId = GoverningLoadCaseId;
        _isActivated = IsActivated;
        _popup = Popup;
        _disclosure = Disclosure;
        _codePrescribedLimitState = CodePrescribedLimitState;
        _companionLimitState = CompanionLimitState;
        _governingLimitState = GoverningLimitState;
        _assumptionNote = AssumptionNote;
        _governingCaseLimitState = GoverningCaseLimitState;
        _unconservativeWarning = UnconservativeWarning;
        _codePrescribedHasCombinations = CodePrescribedHasCombinations;
        _suggestedFallback = SuggestedFallback;
        _fallbackTransitionNote = FallbackTransitionNote;
        _evaluatedLimitState = EvaluatedLimitState;
        _missingInput = MissingInput;
        // A Not applicable row must name its NotRunKind. Any other status may carry one or leave
        // it null. The test reads the parameters, not the fields, so its place among the
        // assignments does not matter.
        _notRun = NotRun is not null || Status is not DesignCheckStatus.NotApplicable
            ? NotRun
            : throw new InvalidOperationException(
                $"Check '{CheckType}' built a Not applicable row that declares no gap kind. Every " +
                $"row without a verdict says whose gap it is (ADR-0107) - go through the " +
                $"CheckContext door for the kind this gate reports, or pass a {nameof(NotRunKind)} " +
                $"to {nameof(DesignCheckResult)}.{nameof(NotApplicable)}.");
        // SwitchedOffBy is present exactly when the kind is SwitchedOff. A null kind compares
        // unequal to SwitchedOff, so a row with no gap kind must pass no switch either.
        _switchedOffBy = SwitchedOffBy.HasValue == (NotRun == NotRunKind.SwitchedOff)
            ? SwitchedOffBy
            : throw new InvalidOperationException(
                $"Check '{CheckType}' built a row whose gap kind and switch disagree (kind: " +
                $"{NotRun?.ToString() ?? "none"}, switch: {SwitchedOffBy?.ToString() ?? "none"}). A " +
                $"{nameof(NotRunKind.SwitchedOff)} row names the switch that turns it back on and " +
                $"every other kind names none (ADR-0107).");
        _approximationNote = ApproximationNote;
        _publishedComparison = PublishedComparison;
        // An unflagged row always passes this test. A flag is accepted only on a Warning that has
        // a popup. Every other status rejects it, and so does a Warning with a null popup.
        _flaggedUtilization = FlaggedUtilization is false || (Status is DesignCheckStatus.Warning && Popup is not null)
            ? FlaggedUtilization
            : throw new InvalidOperationException(
                $"Check '{CheckType}' flagged the utilization of a {Status} row" +
                $"{(Popup is null ? " with no popup" : "")}: only a Warning carries a measured ratio " +
                $"whose verdict a flag withholds, and it carries the derivation it came from (ADR-0111).");
        // A verdict that names a combination honesty has no reading for is the defect
        // this setting exists to make impossible: the popup's assumptions
        // rail would show no segment selected while the verdict is decided - so a
        // row that keeps it opts out with `OverridableChecks.For(...) == null`, and
        // a verdict no combination decided (the check could not run) carries no
        // claim to join.
        _evaluatedCombination = EvaluatedCombination is not null
            || !OverridableChecks.For(CheckType).HasValue
            || Status is not (DesignCheckStatus.Pass or DesignCheckStatus.Fail)
            ? EvaluatedCombination
            : throw new InvalidOperationException(
                $"Check '{CheckType}' built a {Status} verdict with no evaluated-combination setting, so " +
                $"its popup's assumptions rail would show no segment selected. Go through " +
                $"CheckContext.Row with the resolved setting, or pass EvaluatedCombination (ADR-0069).");
        // Starts as an empty array rather than default(ImmutableArray), so readers can enumerate
        // it or read Length without first testing IsDefault.
        _carried = [];
        // Every row built through this constructor starts Judged. Only code in this assembly can
        // give it another standing, through the internal init.
        _standing = new RowStanding.Judged();
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// The agreement rules run only in the constructor and in the NoCrackWidthLimit accessor. A
    /// with expression copies the fields and runs just the init accessors it names. So changing
    /// Status, NotRun, SwitchedOffBy, FlaggedUtilization or EvaluatedCombination through one does
    /// not re-test how they fit together.
    /// </summary>
    public DesignCheckType CheckType { get => _checkType; init => _checkType = value; }

    public DesignCheckCategory Category { get => _category; init => _category = value; }

    public string DisplayName { get => _displayName; init => _displayName = value; }

    public string Ec2Paragraph { get => _ec2Paragraph; init => _ec2Paragraph = value; }

    public DesignCheckStatus Status { get => _status; init => _status = value; }

    public RowUtilization Utilization { get => _utilization; init => _utilization = value; }

    public string GoverningLoadCaseName { get => _governingLoadCaseName; init => _governingLoadCaseName = value; }

    public Guid GoverningLoadCaseId { get => _governingLoadCaseId; init => _governingLoadCaseId = value; }

    public bool IsActivated { get => _isActivated; init => _isActivated = value; }

    public IPopupDesignResult? Popup { get => _popup; init => _popup = value; }

    public DesignCheckDisclosure? Disclosure { get => _disclosure; init => _disclosure = value; }

    public LimitState? CodePrescribedLimitState { get => _codePrescribedLimitState; init => _codePrescribedLimitState = value; }

    public string? UnconservativeWarning { get => _unconservativeWarning; init => _unconservativeWarning = value; }

    public bool CodePrescribedHasCombinations { get => _codePrescribedHasCombinations; init => _codePrescribedHasCombinations = value; }

    public LimitState? SuggestedFallback { get => _suggestedFallback; init => _suggestedFallback = value; }

    public string? FallbackTransitionNote { get => _fallbackTransitionNote; init => _fallbackTransitionNote = value; }

    public LimitState? EvaluatedLimitState { get => _evaluatedLimitState; init => _evaluatedLimitState = value; }

    public MissingInputGap? MissingInput { get => _missingInput; init => _missingInput = value; }

    public string? ApproximationNote { get => _approximationNote; init => _approximationNote = value; }

    public PublishedResistanceComparison? PublishedComparison { get => _publishedComparison; init => _publishedComparison = value; }

    public LimitState? CompanionLimitState { get => _companionLimitState; init => _companionLimitState = value; }

    public LimitState? GoverningLimitState { get => _governingLimitState; init => _governingLimitState = value; }

    public string? AssumptionNote { get => _assumptionNote; init => _assumptionNote = value; }

    public LimitState? GoverningCaseLimitState { get => _governingCaseLimitState; init => _governingCaseLimitState = value; }

    public string? AssumptionLink { get => _assumptionLink; init => _assumptionLink = value; }

    public WithheldCases Withheld { get => _withheld; init => _withheld = value; }

    public Unanswered Unanswered { get => _unanswered; init => _unanswered = value; }

    public bool CaveatNamesUnansweredCases { get => _caveatNamesUnansweredCases; init => _caveatNamesUnansweredCases = value; }

    public string ResolvedCaveat { get => _resolvedCaveat; init => _resolvedCaveat = value; }

    public NotRunKind? NotRun { get => _notRun; init => _notRun = value; }

    public CheckSwitch? SwitchedOffBy { get => _switchedOffBy; init => _switchedOffBy = value; }

    public bool FlaggedUtilization { get => _flaggedUtilization; init => _flaggedUtilization = value; }

    public EvaluatedCombinationSetting? EvaluatedCombination { get => _evaluatedCombination; init => _evaluatedCombination = value; }

    public PrestressBondReading? Bond { get => _bond; init => _bond = value; }

    public ImmutableArray<CarriedValue> Carried { get => _carried; init => _carried = value; }

    public StepExpr? MemberAppliedTorque { get => _memberAppliedTorque; init => _memberAppliedTorque = value; }

    public StepExpr? MemberCombinationMoment { get => _memberCombinationMoment; init => _memberCombinationMoment = value; }

    public StepExpr? ShearTakenAt { get => _shearTakenAt; init => _shearTakenAt = value; }

    public StepExpr? NonLinearCreepFactor { get => _nonLinearCreepFactor; init => _nonLinearCreepFactor = value; }

    public StressReading.Walked? SectionAtLoading { get => _sectionAtLoading; init => _sectionAtLoading = value; }

    public string? BreakdownNote { get => _breakdownNote; init => _breakdownNote = value; }

    public NoCrackWidthLimit NoCrackWidthLimit
    {
        get => _noCrackWidthLimit;
        // Null is always accepted here. A value is accepted only while NotRun already reads
        // WaitingOnPageInput. Object and with initializers assign in the order written, so NotRun
        // must come before NoCrackWidthLimit in the same initializer, or this test sees the kind
        // the row had before.
        init => _noCrackWidthLimit = value is null || NotRun == NotRunKind.WaitingOnPageInput
            ? value
            : throw new InvalidOperationException(
                $"Check '{CheckType}' carried a missing crack-width limit on a row that waits on no " +
                $"input (kind: {NotRun?.ToString() ?? "none"}). Only a {nameof(NotRunKind.WaitingOnPageInput)} " +
                $"row names it, for the Not checked panel; a row that ran says it in its own note (ADR-0107).");
    }
    public RowStanding Standing { get => _standing; internal init => _standing = value; }
    #endregion Properties

    #region Methods

    /// <summary>
    /// A row that declines because it could not form a verdict - welds not
    /// assessed, a service combination absent, a compression-bar detail it cannot
    /// see. Its caller supplies the letter a verdict would have read:
    /// <paramref name="evaluatedCombination" /> when the combinations were in fact
    /// screened before the decline.
    /// </summary>
    public static DesignCheckResult NotApplicable(
        DesignCheckType checkType,
        DesignCheckCategory category,
        string displayName,
        string ec2Paragraph,
        bool isActivated,
        NotRunKind notRunKind,
        string? caveat = null,
        EvaluatedCombinationSetting? evaluatedCombination = null,
        LimitState? codePrescribedLimitState = null,
        LimitState? suggestedFallback = null,
        IPopupDesignResult? popup = null,
        MissingInputGap? missingInput = null,
        CheckSwitch? switchedOffBy = null)
    {
        // The missing input and the gap kind must agree: WaitingOnPageInput needs one and every
        // other kind needs none. The switch must likewise match SwitchedOff, which the constructor
        // then enforces. With no governing case, the row reads a measured 0.0, the name "-" and
        // Guid.Empty.
        return missingInput is not null == NamesTheInputItWaitsOn(notRunKind)
            ? new DesignCheckResult(
                checkType,
                category,
                displayName,
                ec2Paragraph,
                DesignCheckStatus.NotApplicable,
                new RowUtilization.Measured(0.0),
                "-",
                Guid.Empty,
                isActivated,
                popup,
                DesignCheckDisclosure.For(caveat, null), // no envelope read on this row
                evaluatedCombination,
                codePrescribedLimitState,
                SuggestedFallback: suggestedFallback,
                MissingInput: missingInput,
                NotRun: notRunKind,
                SwitchedOffBy: switchedOffBy)
            : throw new InvalidOperationException(
                $"Check '{checkType}' built a Not applicable row whose gap kind and missing input " +
                $"disagree (kind: {notRunKind}, input: {missingInput?.ToString() ?? "none"}). A " +
                $"{nameof(NotRunKind.WaitingOnPageInput)} row names the input it waits on and " +
                $"every other kind names none - go through the CheckContext door for the kind " +
                $"this gate actually reports (ADR-0107).");
    }



    /// <summary>
    /// A row that declines because part of its code is not built yet - its designation
    /// is live, but a real case lands on an input or a situation the ported part does
    /// not cover. The row carries the code's own limit state even though it evaluates
    /// nothing: the mode's prescribed designation is a fact the row always holds.
    /// </summary>
    public static DesignCheckResult NotImplemented(
        DesignCheckType checkType,
        DesignCheckCategory category,
        string displayName,
        string ec2Paragraph,
        bool isActivated,
        string caveat,
        EvaluatedCombinationSetting? evaluatedCombination = null,
        LimitState? codePrescribedLimitState = null)
    {
        // Passes no popup and no NotRun. Status NotImplemented is neither Not applicable nor Pass
        // or Fail, so none of the constructor's gates demand anything. With no popup,
        // FlaggedUtilization stays false.
        return new DesignCheckResult(
            checkType,
            category,
            displayName,
            ec2Paragraph,
            DesignCheckStatus.NotImplemented,
            new RowUtilization.Measured(0.0),
            "-",
            Guid.Empty,
            isActivated,
            null,
            DesignCheckDisclosure.For(caveat, null),
            evaluatedCombination,
            codePrescribedLimitState);
    }

    /// <summary>
    /// There is no discard arm, so a NotRunKind value outside these four throws
    /// SwitchExpressionException here. A new kind needs its own arm before NotApplicable can be
    /// built with it.
    /// </summary>
    private static bool NamesTheInputItWaitsOn(NotRunKind kind) => kind switch
    {
        NotRunKind.WaitingOnPageInput => true,
        NotRunKind.WaitingOnRowSetting => false,
        NotRunKind.SwitchedOff => false,
        NotRunKind.NothingToCheck => false
    };

    /// <summary>
    /// A row the load combinations rule exempt - the code itself admits its
    /// case without calculation, so the designer's disclosure of what it
    /// assumed of the rest is the whole of it. Distinct from every kind of
    /// not-calculated: a passed row nobody ran is the asymmetry the
    /// status vocabulary exists to prevent.
    /// </summary>
    public static DesignCheckResult NotRequired(
        DesignCheckType checkType,
        DesignCheckCategory category,
        string displayName,
        string ec2Paragraph,
        bool isActivated,
        string? caveat = null)
    {
        // Passes no evaluated combination, prescribed limit state or popup. As with
        // NotImplemented, the constructor's gates hold without them because the status is
        // NotRequired.
        return new DesignCheckResult(
            checkType,
            category,
            displayName,
            ec2Paragraph,
            DesignCheckStatus.NotRequired,
            new RowUtilization.Measured(0.0),
            "-",
            Guid.Empty,
            isActivated,
            null,
            DesignCheckDisclosure.For(caveat, null)); // no envelope read on this row
    }

    /// <summary>
    /// Positional deconstruction returns exactly the constructor's parameters, in the same order.
    /// Values reachable only through init are not returned, such as AssumptionLink, Withheld,
    /// Carried, Bond, NoCrackWidthLimit and Standing. A new constructor parameter has to be added
    /// here too, in the same position.
    /// </summary>
    public void Deconstruct(
        out DesignCheckType CheckType,
        out DesignCheckCategory Category,
        out string DisplayName,
        out string Ec2Paragraph,
        out DesignCheckStatus Status,
        out RowUtilization Utilization,
        out string GoverningLoadCaseName,
        out Guid GoverningLoadCaseId,
        out bool IsActivated,
        out IPopupDesignResult? Popup,
        out DesignCheckDisclosure? Disclosure,
        out EvaluatedCombinationSetting? EvaluatedCombination,
        out LimitState? CodePrescribedLimitState,
        out string? UnconservativeWarning,
        out bool CodePrescribedHasCombinations,
        out LimitState? SuggestedFallback,
        out string? FallbackTransitionNote,
        out LimitState? EvaluatedLimitState,
        out MissingInputGap? MissingInput,
        out NotRunKind? NotRun,
        out string? ApproximationNote,
        out PublishedResistanceComparison? PublishedComparison,
        out CheckSwitch? SwitchedOffBy,
        out bool FlaggedUtilization,
        out LimitState? CompanionLimitState,
        out LimitState? GoverningLimitState,
        out string? AssumptionNote,
        out LimitState? GoverningCaseLimitState)
    {
        CheckType = this.CheckType;
        Category = this.Category;
        DisplayName = this.DisplayName;
        Ec2Paragraph = this.Ec2Paragraph;
        Status = this.Status;
        Utilization = this.Utilization;
        GoverningLoadCaseName = this.GoverningLoadCaseName;
        GoverningLoadCaseId = this.GoverningLoadCaseId;
        IsActivated = this.IsActivated;
        Popup = this.Popup;
        Disclosure = this.Disclosure;
        EvaluatedCombination = this.EvaluatedCombination;
        CodePrescribedLimitState = this.CodePrescribedLimitState;
        UnconservativeWarning = this.UnconservativeWarning;
        CodePrescribedHasCombinations = this.CodePrescribedHasCombinations;
        SuggestedFallback = this.SuggestedFallback;
        FallbackTransitionNote = this.FallbackTransitionNote;
        EvaluatedLimitState = this.EvaluatedLimitState;
        MissingInput = this.MissingInput;
        NotRun = this.NotRun;
        ApproximationNote = this.ApproximationNote;
        PublishedComparison = this.PublishedComparison;
        SwitchedOffBy = this.SwitchedOffBy;
        FlaggedUtilization = this.FlaggedUtilization;
        CompanionLimitState = this.CompanionLimitState;
        GoverningLimitState = this.GoverningLimitState;
        AssumptionNote = this.AssumptionNote;
        GoverningCaseLimitState = this.GoverningCaseLimitState;
    }

    #endregion Methods
}
