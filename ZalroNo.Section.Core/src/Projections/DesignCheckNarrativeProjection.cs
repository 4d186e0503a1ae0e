using System.Linq;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The sentences a design check reads as: its narrative, the state its row stands in,
/// whether its utilization bar reads. One pairing of status, utilization and standing
/// yields one sentence, one bar, one set of row options in every consumer. Pure: the same
/// values yield the same sentence in the results table, the governing header, and
/// the handoff brief.
/// </summary>
public static class DesignCheckNarrativeProjection {

    public const string FigureDoesNotApply = "";

    /// <summary>
    /// The state's word for a reinforcement-information row: it states what was measured
    /// and carries no utilization.
    /// </summary>
    public const string InformationWord = "INFORMATION";

    /// <summary>
    /// The badge's words while a reinforcement-information row stands: not a pass, not a
    /// test.
    /// </summary>
    public const string InformationBadge = "Info";

    /// <summary>
    /// One row to its words. <paramref name="popup"/> is the already-loaded design result;
    /// every doorway — governing headers, hints, tooltips — asks here rather than
    /// assembling its own sentence.
    /// </summary>
    public static string Compute(DesignCheckStatus status, RowUtilization utilization,
        DesignCheckType checkType, string displayName, IPopupDesignResult popup, DesignCheckDisclosure disclosure) => status switch {
            DesignCheckStatus.NotCalculated => "This check has not been calculated.",
            DesignCheckStatus.NotApplicable => disclosure?.Caveat ?? "This check is not applicable for the current configuration.",
            DesignCheckStatus.NotRequired => disclosure?.Caveat ?? "This check is not required for the current configuration.",
            DesignCheckStatus.NotImplemented => disclosure?.Caveat ?? "This check is not implemented.",
            DesignCheckStatus.Pass when popup is SlsMinReinforcementCrackControlResult { CreditsBondedTendons: true, UtilizationRatio: var tendonRatio } bonded && double.IsFinite(tendonRatio)
                // A bonded application states its own ratio in the failing check's words.
                => DesignCheckNarrativeCopy.Margin(Shape(checkType, popup), tendonRatio) ?? string.Empty,
            DesignCheckStatus.Pass when checkType is DesignCheckType.PrestressDecompression or DesignCheckType.SlsPermanentCompression or DesignCheckType.ReinforcementInformation
                => disclosure?.Caveat ?? string.Empty,
            DesignCheckStatus.Pass => string.Empty,
            DesignCheckStatus.Warning => disclosure?.Caveat ?? string.Empty,
            DesignCheckStatus.Fail => FailLine(disclosure?.Caveat, utilization, checkType, displayName, popup),
        };

    /// <summary>
    /// A failing row's words: its caveat, its deficit, and its governing mechanism each
    /// speak once.
    /// </summary>
    private static string FailLine(string caveat, RowUtilization utilization,
        DesignCheckType checkType, string displayName, IPopupDesignResult popup) {
        // Computed before the utilization branch so the governing mechanism joins every failing
        // line, whatever the utilization. It always comes last in the joined sentence.
        var derivation = DesignCheckGoverningMechanismProjection.Compute(checkType, popup);
        // There is no discard arm. A RowUtilization subtype not listed here throws
        // SwitchExpressionException instead of yielding a sentence. The containment test below is
        // ordinal and so case-sensitive. A null caveat makes it false, so the stated sentence is
        // then included.
        var text = utilization switch {
            RowUtilization.Measured measured => Deficit(measured.Ratio, checkType, popup),
            RowUtilization.Unbounded unbounded when unbounded.Cause is UnboundedCause.Stated stated =>
                // A caveat that already carries the stated sentence is not repeated.
                caveat?.Contains(stated.Sentence, System.StringComparison.Ordinal) == true
                    ? null
                    : UnboundedReason(unbounded.Cause, checkType, displayName, popup),
            RowUtilization.Unbounded unbounded =>
                UnboundedReason(unbounded.Cause, checkType, displayName, popup),
        };
        // Null and empty parts are dropped before joining, so a missing caveat or a suppressed
        // stated sentence leaves no doubled or leading space. For example, a null caveat, text "X"
        // and an empty derivation give "X". If all three are empty, the result is an empty string.
        return string.Join(" ", new[] { caveat, text, derivation }.Where(c => !string.IsNullOrEmpty(c)));
    }

    /// <summary>
    /// The margin a bounded row came up short by. The sentence takes its shape from the
    /// result's own flags rather than from its type alone.
    /// </summary>
    private static string Deficit(double utilizationRatio, DesignCheckType checkType, IPopupDesignResult popup) =>
        DesignCheckNarrativeCopy.Deficit(Shape(checkType, popup), utilizationRatio);

    /// <summary>
    /// The cause a governing selection names on its own lines when its winner has no figure.
    /// One derivation: the row's words and the header's fallback resolve here, so they can
    /// only agree.
    /// </summary>
    public static string UnboundedReason(RowUtilization.Unbounded unbounded, IGoverningCandidate check) =>
        UnboundedReason(unbounded.Cause, check.CheckType, check.DisplayName, check.Popup);

    /// <summary>
    /// A stated cause is returned verbatim. Only the deficit-shape cause checks the no-moment
    /// condition, and that wording wins over the shape's own sentence. An UnboundedCause subtype
    /// not listed here throws SwitchExpressionException.
    /// </summary>
    private static string UnboundedReason(UnboundedCause cause, DesignCheckType checkType, string displayName, IPopupDesignResult popup) => cause switch {
        UnboundedCause.Stated stated => stated.Sentence,
        UnboundedCause.InItsDeficitShape =>
            HasNoMomentResistanceAlongTheLoadAtTheHeldAxial(popup)
                ? $"At the applied axial force, the section has no bending capacity in the direction of the applied moment."
                : DesignCheckNarrativeCopy.UnboundedDeficit(Shape(checkType, popup), displayName),
    };

    /// <summary>
    /// Whether the result that judged this application found no moment resistance in the
    /// load's sense at the held axial force.
    /// </summary>
    private static bool HasNoMomentResistanceAlongTheLoadAtTheHeldAxial(IPopupDesignResult popup) =>
        popup is BendingDesignResult { FailureState: { HasNoMomentResistanceInTheLoadsSense: true } }
        || popup is BendingScanReading { Basis: UlsUtilizationBasis.ScanLimitReached };

    /// <summary>
    /// The first match wins, so the order of these tests decides the wording. The result's flags
    /// are consulted before the check type, and the check type's shape applies only when no flag
    /// below matches. Compute's bonded pass branch goes through here too, so a pass and a failure
    /// of the same result share one shape.
    /// </summary>
    private static DeficitShape Shape(DesignCheckType checkType, IPopupDesignResult popup) {
        // Bonded-tendon crack results take one of the two tendon shapes regardless of the check
        // type they are reported under.
        if (popup is SlsMinReinforcementCrackControlResult tendonCrack && tendonCrack.CreditsBondedTendons)
            // A cracking clause credited with bonded tendons states its force over the
            // provision it counts.
            return tendonCrack.CountsBarsBesideTheTendons
                ? DeficitShape.CrackingForceOverBarsAndTendons
                : DeficitShape.CrackingForceOverTendons;
        // A stabilized bending regime takes the axial wording before its failure basis is looked
        // at.
        if (popup is BendingDesignResult { Regime: BendingRegime.Stabilized })
            // A stabilizing section has no section-force moment to speak of.
            return DeficitShape.AxialResistanceShortfall;
        // The extended property pattern does not match when FailureState is null, so a bending
        // result without a failure state falls through to the next test.
        if (popup is BendingScanReading { Basis: UlsUtilizationBasis.StabilizedAxialResistance } || popup is BendingDesignResult { FailureState.Basis: UlsUtilizationBasis.StabilizedAxialResistance })
            // The line speaks of the axial resistance the stabilized regime lacks.
            return DeficitShape.AxialResistanceShortfall;
        // Only a governing compression chord changes the wording. Otherwise a chord adequacy
        // result takes its check type's shape.
        if (popup is LongitudinalChordAdequacyResult { CompressionChordGoverns: true })
            // When the compression chord governs, the shortfall speaks of the chord's steel
            // rather than of the bending demand.
            return DeficitShape.CompressionChordSteelShortfall;
        // Reached only when none of the flags above applies.
        return Shape(checkType);
    }

    /// <summary>
    /// Every DesignCheckType needs an arm here. There is no fallback shape, and an unlisted value
    /// throws SwitchExpressionException at runtime. Availability is listed separately but takes the
    /// same shape as the two checks above it.
    /// </summary>
    private static DeficitShape Shape(DesignCheckType checkType) => checkType switch {
        DesignCheckType.UlsBending or DesignCheckType.UlsAxial or DesignCheckType.UlsShear or DesignCheckType.UlsTorsion
            or DesignCheckType.DurabilityExposure
            or DesignCheckType.RcTensionReinforcement or DesignCheckType.RcMultispan or DesignCheckType.RcExteriorSupport or DesignCheckType.RcSlabStrains
            or DesignCheckType.SlsBondedExtremeFiberMeasure or DesignCheckType.SlsServiceStress
            or DesignCheckType.SlsCurvatureSlope or DesignCheckType.SlsAirspaceImpact
            or DesignCheckType.SlsExtendedSpanning or DesignCheckType.SlsTargetReliabilityCompression
            or DesignCheckType.SlsSteelModel1ShortTerm or DesignCheckType.SlsSteelModel1LongTerm
            or DesignCheckType.SlsSteelModel2LongTerm or DesignCheckType.SlsSteelModel3LongTerm or DesignCheckType.SlsSteelModel3IntermediateTerm
            or DesignCheckType.SlsDeflection
                => DeficitShape.ResistanceShortfall,
        DesignCheckType.UlsTendonDecompressionLimit => DeficitShape.ChordResistanceShortfall,
        DesignCheckType.SlsCrackControl => DeficitShape.CrackWidthExceeded,
        DesignCheckType.SlsDecompression or DesignCheckType.SlsConcreteCompression or DesignCheckType.SlsSteelTension
            or DesignCheckType.DurabilityConstruction
            or DesignCheckType.RcTendonProfileAdequacy or DesignCheckType.RcTendonTrimming
            or DesignCheckType.RcCoverEndAnchorageLock or DesignCheckType.RcAnchorageZonePartialPrestress
            or DesignCheckType.SlsRelativeFiberMeasure or DesignCheckType.SlsPermanentCompression
            or DesignCheckType.SlsSteelModel2ShortTerm
            or DesignCheckType.RcYieldLimit
            or DesignCheckType.LongitudinalSplitting or DesignCheckType.LongitudinalSplittingBracket
                => DeficitShape.LimitExceeded,
        DesignCheckType.SlsDeformationCompatibility
            => DeficitShape.DecompressionLost,
        DesignCheckType.SlsMandrelRequirement => DeficitShape.MandrelBelowMinimum,
        DesignCheckType.RcCover or DesignCheckType.RcCoverStirrup or DesignCheckType.RcSpacing
        or DesignCheckType.RcTendonSpacing or DesignCheckType.RcClearSpacing
        or DesignCheckType.DurabilityDemandedCover
        or DesignCheckType.RcMinimumSteel or DesignCheckType.RcMinimumSteelTorsion or DesignCheckType.RcDuctility
        or DesignCheckType.ReinforcementInformation
        or DesignCheckType.ReinforcementPrecastQualification or DesignCheckType.RcTendonPrestrainqualification
        or DesignCheckType.RcMemberProportions or DesignCheckType.RcClosedSectionMinimumWall
                => DeficitShape.BelowRequiredMinimum,
        DesignCheckType.SlsCompressionShortTerm => DeficitShape.AbovePermittedMaximum,
        DesignCheckType.RcWebReinforcement or DesignCheckType.RcCoverInResistanceZone
                => DeficitShape.BoundMissed,
        DesignCheckType.Availability => DeficitShape.BoundMissed,
        // The engine's own check types (ZalroNo.Section.DesignCodes).
        DesignCheckType.UlsShearTorsionInteraction or DesignCheckType.UlsTorsionLinks or DesignCheckType.UlsWebFlangeShear or DesignCheckType.UlsInterfaceShear or DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension or DesignCheckType.FireShearAtSupport or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks or DesignCheckType.LedgeSlabBearing or DesignCheckType.BeamSplittingAtRelease or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease or DesignCheckType.BeamLateralStability or DesignCheckType.LinksNearASupport or DesignCheckType.GroutedJointShearCapacity or DesignCheckType.SlabVEdPunchingShear or DesignCheckType.SlabPunchingShearSet or DesignCheckType.MemberEndAnchorage or DesignCheckType.UltimateBondStress or DesignCheckType.MaximumLongitudinalF or DesignCheckType.PrestressBrittleFailure or DesignCheckType.SlabReinforcementDesign or DesignCheckType.FireColumn or DesignCheckType.FireWall
            => DeficitShape.ResistanceShortfall,
        DesignCheckType.UlsLongitudinalChordAdequacy
            => DeficitShape.ChordResistanceShortfall,
        DesignCheckType.SlsCrackWidth or DesignCheckType.SlsRestraintCrackWidth
            => DeficitShape.CrackWidthExceeded,
        DesignCheckType.SlsConcreteStress or DesignCheckType.SlsConcreteStressQuasiPermanent or DesignCheckType.SlsSteelStress or DesignCheckType.SlsPrestressTendonStress or DesignCheckType.PrestressJacking or DesignCheckType.PrestressInitialForce or DesignCheckType.PrestressTransferConcrete or DesignCheckType.MemberTopFibreTension or DesignCheckType.MemberSag or DesignCheckType.MemberMovementAfterFinishes or DesignCheckType.MemberCrackedState or DesignCheckType.DetailingSlabMaxSpacing
            => DeficitShape.LimitExceeded,
        DesignCheckType.PrestressDecompression
            => DeficitShape.DecompressionLost,
        DesignCheckType.DetailingLinkMandrel
            => DeficitShape.MandrelBelowMinimum,
        DesignCheckType.DetailingReinforcement or DesignCheckType.DetailingBarSpacing or DesignCheckType.DetailingCover or DesignCheckType.DetailingStirrups or DesignCheckType.DetailingTendonSpacing or DesignCheckType.SlsMinReinforcementCrackControl or DesignCheckType.SlsSkinReinforcement or DesignCheckType.FireSlabThickness or DesignCheckType.FireStrandAxisDistance or DesignCheckType.FireSolidSlabThickness or DesignCheckType.FireAxisDistance or DesignCheckType.FireBeamAxisDistance or DesignCheckType.MemberBearingLength or DesignCheckType.LapLength or DesignCheckType.HollowCoreFilledCores
            => DeficitShape.BelowRequiredMinimum,
        DesignCheckType.ProductStandardNotIdentified or DesignCheckType.HollowCoreSpallingAtRelease
            => DeficitShape.BoundMissed,
    };

    /// <summary>
    /// Whether the popup frames itself as a calculation at all: only when some step carries
    /// a formula does the calculations heading show.
    /// </summary>
    public static bool ShowsCalculationsHeading(PopupContent content) {
        // A missing popup content reads as no heading rather than throwing.
        if (content is null) return false;

        // One step with a non-empty formula is enough. Content with no steps gives false.
        return content.Steps.Any(step => !string.IsNullOrEmpty(step.LaTeX));
    }

    /// <summary>
    /// Whether the verdict block names the case its figure is of: only a row whose figure is
    /// withheld leaves its case's name out.
    /// </summary>
    public static bool NamesTheLoadCaseInTheVerdict(RowStanding standing) => !standing.WithholdsFigure;

    /// <summary>
    /// Whether an unbounded row states a cause of its own.
    /// </summary>
    public static bool StatesItsCause(RowUtilization utilization) =>
        utilization is RowUtilization.Unbounded { Cause: UnboundedCause.Stated };

    /// <summary>
    /// A result's own note yields to a calculation step worded from the same evidence: once
    /// a shown step carries that note's sentence verbatim, repeating it beside the step is
    /// redundancy rather than disclosure. A note that adds to the steps passes unchanged.
    /// </summary>
    public static string PopupNote(string detailNote, PopupContent content) =>
        detailNote is not null && content is not null && content.Steps.Any(step => step.Description == detailNote)
            ? null
            : detailNote;

    /// <summary>
    /// Whether the popup shows its empty state: it has no calculation steps and its status
    /// shows no derivation.
    /// </summary>
    public static bool ShowEmptyState(DesignCheckStatus status, bool hasCalculationSteps) =>
        !hasCalculationSteps && !ShowsDerivation(status);

    /// <summary>
    /// Whether a status carries a verdict. <see cref="DesignCheckStatus.NotCalculated"/>
    /// has run no evaluation; not applicable, not required and not implemented are decisions
    /// rather than verdicts.
    /// </summary>
    public static bool HasVerdict(DesignCheckStatus status) => status switch {
        DesignCheckStatus.NotCalculated => false,
        DesignCheckStatus.Pass or DesignCheckStatus.Fail or DesignCheckStatus.Warning => true,
        DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRequired or DesignCheckStatus.NotImplemented => false,
    };

    /// <summary>
    /// Whether the check has any arithmetic to show: a pass and a failure both do, every
    /// other status does not.
    /// </summary>
    public static bool ShowsDerivation(DesignCheckStatus status) => status switch {
        DesignCheckStatus.NotCalculated => false,
        DesignCheckStatus.Pass or DesignCheckStatus.Fail => true,
        DesignCheckStatus.Warning => false,
        DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRequired or DesignCheckStatus.NotImplemented => false,
    };

    /// <summary>
    /// Whether a status carries a computed utilization: only a pass or a failure does.
    /// </summary>
    public static bool HasComputedUtilization(DesignCheckStatus status) => status switch {
        DesignCheckStatus.NotCalculated => false,
        DesignCheckStatus.Pass or DesignCheckStatus.Fail => true,
        DesignCheckStatus.Warning => false,
        DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRequired or DesignCheckStatus.NotImplemented => false,
    };

    /// <summary>
    /// Whether a member row is set by its utilization: active, judged, and of a status that
    /// carries a computed utilization.
    /// </summary>
    public static bool IsJudgedOnItsUtilization(IGoverningCandidate row) =>
        row.IsActivated && row.Standing switch {
            RowStanding.Judged => HasComputedUtilization(row.Status),
            RowStanding.Information => false,
        };

    /// <summary>
    /// The ratio's display without its verdict sentence: the percentage, or the
    /// infinity sign an uncomputed mechanism carries.
    /// </summary>
    public static string PercentText(RowUtilization utilization) => utilization switch {
        RowUtilization.Measured measured => Expr.FormatPercentText(measured.Ratio),
        RowUtilization.Unbounded => Expr.FormatPercentText(double.PositiveInfinity),
    };

    /// <summary>
    /// The same figure in its exact form.
    /// </summary>
    public static string ExactPercentText(RowUtilization utilization) => utilization switch {
        RowUtilization.Measured measured => Expr.FormatPercentTextExact(measured.Ratio),
        RowUtilization.Unbounded => Expr.FormatPercentTextExact(double.PositiveInfinity),
    };

    /// <summary>How a utilization cell reads: the figure shown, and the exact value only where the shown text rounds.</summary>
    public sealed record PercentCell(string Shown, string ToolTip) {
        /// <summary>The exact figure where one differs from the shown text, the shown text otherwise.</summary>
        public string Exact => ToolTip ?? Shown;
    }

    /// <summary>
    /// A table cell's utilization: what a check passing on test evidence reads as (<c>by
    /// test</c>); blank where the figure is withheld or the row states its cause; a
    /// placeholder where the status shows no utilization; the percentage otherwise. Kept
    /// beside <see cref="ShowsUtilization"/> so the two stay one agreement.
    /// </summary>
    public static PercentCell RowPercentCell(DesignCheckStatus status, RowUtilization utilization, bool flaggedUtilization, RowStanding standing)
    {
        // Test evidence is tested before the withheld-figure rule. A test-evidence pass therefore
        // reads "by test" even when its standing withholds the figure, and never falls to blank,
        // "-" or "n/a".
        if (PassesOnTestEvidenceAlone(status, standing))
        {
            // Only evidence over the clause figure has text to put in the tooltip. A pass without
            // a figure gets a null tooltip, so Exact falls back to "by test".
            var evidence = standing is RowStanding.Judged
            {
                // The trailing comma is part of the property pattern. Only the evidence text is
                // extracted, and the percentage comes from the row's own utilization.
                ByTest: TestEvidenceBasis.OverTheClauseFigure { Evidence: var evidenceText },
            }
                ? ResultText.PassesOnTestEvidence(PercentText(utilization), evidenceText)
                : null;
            // The shown text is fixed, so every test-evidence pass sorts and reads alike in the
            // column.
            return new PercentCell("by test", evidence);
        }

        // This runs before the status placeholder, so a withheld figure or a stated cause never
        // shows "-" or "n/a".
        if (standing.WithholdsFigure || StatesItsCause(utilization))
            // Empty rather than null, so the column still sorts its cells as text.
            return new PercentCell(string.Empty, null);

        // A flagged utilization shows its figure even for a status that computes none. Otherwise
        // NotSet reads "-" and every other status without a utilization reads "n/a".
        if (!ShowsUtilization(status, flaggedUtilization, standing))
            return new PercentCell(status == DesignCheckStatus.NotCalculated ? "-" : "n/a", null);

        // An unbounded utilization formats positive infinity here rather than a ratio.
        var shown = PercentText(utilization);
        // Formatted separately so the tooltip can carry the figure the shown text rounds.
        var exact = ExactPercentText(utilization);
        // The tooltip is null when both forms match, and Exact then returns the shown text. It is
        // set only when rounding changed the shown figure.
        return new PercentCell(shown, shown == exact ? null : exact);
    }

    /// <summary>
    /// Whether a passing row stands on its own test evidence.
    /// </summary>
    public static bool PassesOnTestEvidenceAlone(DesignCheckStatus status, RowStanding standing) =>
        status is DesignCheckStatus.Pass
            && standing is RowStanding.Judged { ByTest: TestEvidenceBasis.OverTheClauseFigure or TestEvidenceBasis.WithoutAFigure };

    /// <summary>
    /// Whether the row withholds its figure: a standing whose figure is withheld, or a row
    /// passing on test evidence alone.
    /// </summary>
    public static bool WithholdsFigureOnItsRow(IGoverningCandidate row) =>
        row.Standing.WithholdsFigure || PassesOnTestEvidenceAlone(row.Status, row.Standing);

    /// <summary>
    /// Whether a row speaks its utilization at all: a standing whose figure is withheld
    /// shows none; otherwise a flagged utilization or a status that computes one shows it.
    /// </summary>
    public static bool ShowsUtilization(DesignCheckStatus status, bool flaggedUtilization, RowStanding standing) =>
        !standing.WithholdsFigure && (flaggedUtilization || HasComputedUtilization(status));

    /// <summary>
    /// Whether a row draws the utilization bar: only a judged standing that shows its
    /// utilization carries one.
    /// </summary>
    public static bool ShowsUtilizationBar(DesignCheckStatus status, bool flaggedUtilization, RowStanding standing) =>
        standing is RowStanding.Judged && ShowsUtilization(status, flaggedUtilization, standing);

    /// <summary>
    /// The result card's header text: the percentage, or a dash where the percentage does
    /// not apply, or nothing where the figure is withheld.
    /// </summary>
    public static string UtilizationPercentage(DesignCheckResult result) =>
        ShowsUtilization(result.Status, result.FlaggedUtilization, result.Standing)
            ? PercentText(result.Utilization)
            : result.Standing.WithholdsFigure ? string.Empty : "-";

    /// <summary>
    /// Whether the checking state's reason takes a utilization bar's place on a row's
    /// top line.
    /// </summary>
    public static bool ShowsReasonInPlaceOfBar(DesignCheckStatus status) => status switch {
        DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRequired
            or DesignCheckStatus.NotImplemented or DesignCheckStatus.Warning => true,
        DesignCheckStatus.Pass or DesignCheckStatus.Fail or DesignCheckStatus.NotCalculated => false,
    };

    /// <summary>
    /// Whether a row's reason renders on the line the figure would otherwise hold: a
    /// withheld figure always does, otherwise an unflagged row whose status gives a reason.
    /// </summary>
    public static bool ShowsReasonInPlaceOfBar(DesignCheckStatus status, bool flaggedUtilization, RowStanding standing) =>
        standing.WithholdsFigure || !flaggedUtilization && ShowsReasonInPlaceOfBar(status);

    /// <summary>
    /// Whether the verdict block renders at all: the status carries a verdict and the
    /// popup is not in its empty state.
    /// </summary>
    public static bool ShowVerdictBlock(DesignCheckStatus status, bool hasCalculationSteps) =>
        HasVerdict(status) && !ShowEmptyState(status, hasCalculationSteps);

    /// <summary>
    /// The popup's verdict word for a status; an availability check reads as having no
    /// product standard whatever its status.
    /// </summary>
    public static string VerdictWord(DesignCheckStatus status, DesignCheckType checkType) =>
        checkType == DesignCheckType.ProductStandardNotIdentified ? "NO PRODUCT STANDARD" : status switch {
            DesignCheckStatus.Pass => "PASS",
            DesignCheckStatus.Fail => "FAIL",
            DesignCheckStatus.Warning => "WARN",
            DesignCheckStatus.NotApplicable => "N/A",
            DesignCheckStatus.NotRequired => "N/A",
            DesignCheckStatus.NotImplemented => "NOT IMPLEMENTED",
            DesignCheckStatus.NotCalculated => "NOT CALCULATED",
        };

    /// <summary>
    /// The empty-state title of the pair, or "" for a verdict; an availability check has
    /// its own title.
    /// </summary>
    public static string EmptyStateTitle(DesignCheckStatus status, DesignCheckType checkType) =>
        checkType == DesignCheckType.ProductStandardNotIdentified ? "No product standard identified" : EmptyStateTitle(status);

    /// <summary>
    /// The empty-state title of the pair, or "" for a verdict.
    /// </summary>
    public static string EmptyStateTitle(DesignCheckStatus status) => status switch {
        DesignCheckStatus.NotApplicable => "Not applicable",
        DesignCheckStatus.NotRequired => "Not required",
        DesignCheckStatus.NotImplemented => "Not implemented",
        DesignCheckStatus.NotCalculated => "Not calculated",
        DesignCheckStatus.Warning => "Not evaluated",
        DesignCheckStatus.Pass or DesignCheckStatus.Fail => string.Empty,
    };

    /// <summary>
    /// The empty-state sentence, and "" for a verdict.
    /// </summary>
    public static string EmptyStateMessage(DesignCheckStatus status, DesignCheckDisclosure disclosure) => status switch {
        DesignCheckStatus.NotApplicable => disclosure?.Caveat ?? "This check does not apply to the current section and loads.",
        DesignCheckStatus.NotRequired => disclosure?.Caveat ?? "This check is not required for the current section.",
        DesignCheckStatus.NotImplemented => disclosure?.Caveat ?? "This check is not implemented.",
        DesignCheckStatus.NotCalculated => "This check has not been calculated.",
        DesignCheckStatus.Warning => disclosure?.Caveat ?? "This check could not be completed for the current section and loads.",
        DesignCheckStatus.Pass or DesignCheckStatus.Fail => string.Empty,
    };
}
