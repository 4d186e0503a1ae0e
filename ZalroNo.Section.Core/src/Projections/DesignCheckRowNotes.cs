using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One check's expansion, as a whole: the stated margin line, the row
/// caveats, and the grader's remedy. <see cref="Of"/> is the single place
/// the grader's answer becomes recovery affordances, and
/// <see cref="CaveatSeverity"/> the single place a producer caveat's state
/// becomes the severity its caveat line is filed under.
/// </summary>
public static class DesignCheckRowNotes
{
    /// <summary>
    /// The expansion's caveat lines, in reading order — the stated margin
    /// line, the remedy line, then the assumption and approximation notes —
    /// each exactly once, each a grader row note where the projection has one.
    /// </summary>
    /// <param name="caveatStatedByCard"><c>true</c> when the verdict cell's
    /// card states the caveat itself — the caveat stands at the card's reading
    /// edge, and the expansion does not repeat it (repetition is clutter);
    /// the expansion states the caveat only where it qualifies a figure the
    /// card does not — a row the card withholds by design has no figure —
    /// or stands in for the verdict itself.</param>
    public static IReadOnlyList<RowNote> Of(DesignCheckResult result, bool caveatStatedByCard)
    {
        // Up to seven lines can be added, so the capacity is only a starting size.
        var notes = new List<RowNote>(4);
        var statedCaveat = StatedCaveat(result, caveatStatedByCard);
        if (statedCaveat is not null) notes.Add(statedCaveat);

        // The producer's stated reason for an unbounded utilization, said
        // once, unless the disclosed caveat already carries the sentence.
        if (result.Utilization is RowUtilization.Unbounded { Cause: UnboundedCause.Stated stated } &&
            result.Disclosure?.Caveat?.Contains(stated.Sentence, global::System.StringComparison.Ordinal) != true)
        {
            // The producer's own words, verbatim.
            RowNoteAction action = stated.Remedy is not null &&
                FixPage.For(result.CheckType) is FixPage.On page
                    ? new RowNoteAction.OpenInputPage(page.Page, stated.Remedy)
                    : new RowNoteAction.None();
            // A stated unbounded reason always files as Fails. It offers a page link only when the
            // producer gave a remedy and the check type has a fix page; otherwise it has no
            // action.
            notes.Add(new RowNote(
                stated.Sentence, RowNoteSeverity.Fails, action, new RowNotePlacement.Row()));
        }
        // Only this line offers a Dismiss button; the approximation note below has no action.
        if (result.UnconservativeWarning is { } warning)
            notes.Add(new RowNote(warning, RowNoteSeverity.Warning, new RowNoteAction.DismissUnconservative(), new RowNotePlacement.Row()));
        if (result.ApproximationNote is { } approximation)
            notes.Add(new RowNote(approximation, RowNoteSeverity.Warning, new RowNoteAction.None(), new RowNotePlacement.Row()));

        // Method D's own standing — the producer's evidence that the tendons
        // are reliable, filed against the check's verdict rather than beside
        // the bar, where a reader read it as failure.
        var meetsBrittleFailureByMethodB = MeetsBrittleFailureByMethodB(result);

        // The assumption, where a producer assumed one — the producer's own
        // wording and the link where the remedy is one, filed against a
        // caveat like any other producer note; for a lumped source, worded
        // as arithmetic rather than as a shortcut.
        if (AssumptionNote(result) is { } note)
        {
            // The remedy is appended after a full stop, so "Assumed X" with link "Change X" reads
            // "Assumed X. Change X". The same link becomes the ChangeAssumed phrase, so the
            // hyperlink always sits inside the line's own text.
            var linkedNote = result.AssumptionLink is { } link
                ? $"{note}. {link}"
                : note;
            RowNoteAction assumptionAction = result.AssumptionLink is { } remedy
                ? new RowNoteAction.ChangeAssumed(remedy)
                : new RowNoteAction.None();

            // Under an Information standing the assumption is also the popup's verdict line;
            // otherwise it stays on the row only.
            notes.Add(new RowNote(
                linkedNote,
                RowNoteSeverity.Info,
                assumptionAction,
                result.Standing is RowStanding.Information
                    ? new RowNotePlacement.RowAndPopupVerdictLine()
                    : new RowNotePlacement.Row()));
        }

        // The verdict's own findable explanation — what the standing does not
        // already show in the row's second line, which Method D's momentum
        // case does.
        if (meetsBrittleFailureByMethodB)
            notes.Add(new RowNote(
                "Method D is the producer's evidence of the tendons' reliability.",
                RowNoteSeverity.Info,
                new RowNoteAction.None(),
                new RowNotePlacement.PopupVerdictLine()));

        // The chain's producer-worded transition reference, the way the
        // assumption names the next adequate method — offered only for
        // dismissal.
        if (result.FallbackTransitionNote is { } transition)
            notes.Add(new RowNote(
                transition,
                RowNoteSeverity.Info,
                new RowNoteAction.DismissFallbackTransition(),
                new RowNotePlacement.Row()));

        // The final order is: stated caveat, unbounded reason, unconservative warning,
        // approximation, assumption, the Method D popup line, then the transition. Each line is
        // added at most once.
        return notes;
    }

    /// <summary>
    /// The severity the producer's caveat line is filed under.
    /// </summary>
    public static RowNoteSeverity CaveatSeverity(DesignCheckResult result) =>
        // Resting on another's assumption is conditional exactly where input
        // still declines the option — the same gate Pass uses for its lead —
        // so the caveat's severity can no longer repaint a capacity verdict
        // the next producer handed upward instead of computing.
        CaveatSeverity(result, namesUnansweredCases: result.CaveatNamesUnansweredCases);

    /// <summary>
    /// Order matters: a check that could not be run is Fails before any warning condition is looked
    /// at, so it is never softened to Warning or Info.
    /// </summary>
    private static RowNoteSeverity CaveatSeverity(DesignCheckResult result, bool namesUnansweredCases) =>
        // Where the check could not even be run — the sections refused, or
        // the materials an allowable stress read can never exist — the
        // caveat states why, and the row reports it as a failing check
        // rather than as a caveat a passing verdict filed.
        DesignRunVerificationProjection.CouldNotBeChecked(result)
            ? RowNoteSeverity.Fails
        // A Pass resting on cases the run never produced — or on another
        // check's assumed capacity — is conditional on evidence not yet in
        // the room, so its caveat speaks the warning register.
        : namesUnansweredCases ||
          result.Status is DesignCheckStatus.Unconservative or DesignCheckStatus.Incomplete ||
          PassQualifiedByItsCaveat(result)
              ? RowNoteSeverity.Warning
              : RowNoteSeverity.Info;

    /// <summary>
    /// Whether the expanded row shows the producer's caveat as an
    /// untruncated sentence in place of the reason its bar line carries
    /// cell-wide (<see cref="DesignCheckNarrativeProjection.ShowsReasonInPlaceOfBar"/>):
    /// the same sentence must not stand everywhere the row trusts it. Where
    /// the row has a disclosed caveat or an assumption note, those survive
    /// as their own row notes, so this is <c>false</c> there.
    /// </summary>
    public static bool ShowsStatusInPlaceOfReason(DesignCheckResult result) =>
        // The bar line carries the entry face's reason only; a producer
        // declaration makes the bar speak the declared status instead, and
        // re-opening this caveat and suppressing its row note would offer the
        // decline nowhere — the row note survives.
        DesignCheckNarrativeProjection.ShowsReasonInPlaceOfBar(
            result.Status, result.FlaggedUtilization, result.Standing) &&
        result.Disclosure?.Caveat is null &&
        AssumptionNote(result) is null;

    private static RowNote? StatedCaveat(DesignCheckResult result, bool caveatStatedByCard)
    {
        // The page's one caveat disclosure selector — the caveat the
        // producer wrote to qualify the figure.
        bool qualifying = PassQualifiedByItsCaveat(result);
        // A Pass judged by test gets its caveat line even when the row would not otherwise stand
        // in for a verdict.
        bool passesByTest = PassesByTest(result);

        // The verdict's own caveat is rendered once, inside the expansion,
        // as a note belonging to this verdict: it qualifies exactly
        // the label beside it. Where the card already states it, the
        // expansion carries the resolved caveat instead; a qualifying or
        // tested Pass always carries the disclosed one here. A qualifying
        // Pass's caveat line is also its popup verdict note.
        if (!qualifying && !passesByTest && !StandsInForAVerdict(result)) return null;
        // The resolved caveat replaces the disclosed one only when the card already states the
        // caveat and the row is neither a qualifying nor a tested Pass. Those two Passes always
        // carry the disclosed caveat here, whatever the card shows.
        bool carriedHere = caveatStatedByCard && !qualifying && !passesByTest;
        var caveat = carriedHere ? result.ResolvedCaveat : result.Disclosure?.Caveat;
        // A null or empty caveat adds no line, even when the row stands in for a verdict.
        if (caveat is not { Length: > 0 }) return null;
        // A suggested fallback turns the whole line into the link, with its label taken from the
        // fallback state.
        RowNoteAction action = result.SuggestedFallback is { } state
            ? new RowNoteAction.OfferFallback(state) : new RowNoteAction.None();
        // A line carried in the card's place never counts unanswered cases towards its severity,
        // so that alone cannot lift it to Warning. Unconservative, Incomplete or a qualifying Pass
        // still can.
        var severity = CaveatSeverity(
            result, result.CaveatNamesUnansweredCases && !carriedHere);

        // A row that failed is not qualified by an unverified lead the
        // caveat names: the band shows such a caveat without it, with the
        // cases' absence named only on a row that otherwise earned its
        // verdict.
        var label = severity == RowNoteSeverity.Fails
            ? ResultText.WithoutUnverifiedLead(caveat)
            : caveat;
        // Only a qualifying Pass makes its caveat double as the popup verdict note.
        return new RowNote(
            label,
            severity,
            action,
            qualifying
                ? new RowNotePlacement.RowAndPopupVerdictNote()
                : new RowNotePlacement.Row());
    }

    // The cells whose label still stands for a verdict while they carry no
    // figure — an absent utilization is the cell's reason, and the caveat
    // stating it is that verdict's note.
    private static bool StandsInForAVerdict(DesignCheckResult result) =>
        result.FlaggedUtilization ||
        result.Status == DesignCheckStatus.NotCalculated ||
        DesignCheckNarrativeProjection.ShowsReasonInPlaceOfBar(result.Status);

    /// <summary>
    /// True only for this check type and only when its standing withholds the figure. That line
    /// then goes to the popup alone, never to the row.
    /// </summary>
    private static bool MeetsBrittleFailureByMethodB(DesignCheckResult result) =>
        result is not null &&
        result.CheckType == DesignCheckType.PrestressBrittleFailure &&
        result.Standing is not null &&
        result.Standing.WithholdsFigure;

    // A Pass judged by test: the expansion speaks for that verdict exactly
    // as it speaks for a qualified Pass.
    private static bool PassesByTest(DesignCheckResult result) =>
        result is not null &&
        result.Status == DesignCheckStatus.Pass &&
        result.Standing is RowStanding.Judged { ByTest: not null };

    // A check passing only under its producer's caveat — its own words, the
    // band's stated condition: the standing names another capacity
    // the producer assumed real, and the verdict no longer stands on the
    // check's own margin.
    private static bool PassQualifiedByItsCaveat(DesignCheckResult result) =>
        result is not null &&
        result.Status == DesignCheckStatus.Pass &&
        result.CheckType == DesignCheckType.HCapacityAccepted;

    // The producer's own assumption note: the information standing's row
    // note, or the result's declared assumption note for a judged verdict.
    private static string? AssumptionNote(DesignCheckResult result) =>
        result.Standing switch
        {
            RowStanding.Information information => information.RowNote,
            // A Judged verdict keeps the producer's declaration note, the
            // way a clean Pass does: the declaration stands on any
            // verdict.
            RowStanding.Judged => result.AssumptionNote,
            _ => null,
        };
}
