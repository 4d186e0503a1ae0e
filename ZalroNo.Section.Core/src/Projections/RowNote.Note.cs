using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One producer-worded caveat line for a check table row's expansion: the
/// sentence, how serious it is, where it applies, and—when it has one—the
/// single control that fixes it; identical whatever surface renders it.
/// </summary>
/// <param name="Text">The caveat's own producer-worded text, verbatim.</param>
/// <param name="Severity">How serious the caveat is — what tints the line and
/// its icon.</param>
/// <param name="Action">The action the caveat offers now — usually none (the
/// value is the producer's own); see <see cref="RowNoteAction"/>.</param>
/// <param name="Placement">Where the producer showed it — a row caveat on a
/// failing check is also the verdict's own caveat; see
/// <see cref="RowNotePlacement"/>.</param>
public sealed record RowNote(
    string Text,
    RowNoteSeverity Severity,
    RowNoteAction Action,
    RowNotePlacement Placement)
{
    /// <summary>
    /// Whether this line stands inside the expanded row itself — every
    /// placement but <see cref="RowNotePlacement.PopupVerdictLine"/>.
    /// </summary>
    public bool OnRow => Placement switch
    {
        RowNotePlacement.Row => true,
        RowNotePlacement.RowAndPopupVerdictNote => true,
        RowNotePlacement.RowAndPopupVerdictLine => true,
        RowNotePlacement.PopupVerdictLine => false,
    };

    /// <summary>
    /// Whether this line is the verdict's own caveat line in the verdict
    /// popup — the row shows it too, as the caveat is what qualifies the
    /// verdict it states.
    /// </summary>
    public bool IsPopupVerdictNote => Placement switch
    {
        RowNotePlacement.RowAndPopupVerdictNote => true,
        RowNotePlacement.Row => false,
        RowNotePlacement.RowAndPopupVerdictLine => false,
        RowNotePlacement.PopupVerdictLine => false,
    };

    /// <summary>
    /// Whether this line is the verdict's own line in the verdict popup — the
    /// row shows it too, as its momentum or insolvency is the verdict the
    /// popup would otherwise leave unexplained.
    /// </summary>
    public bool IsPopupVerdictLine => Placement switch
    {
        RowNotePlacement.RowAndPopupVerdictLine => true,
        RowNotePlacement.PopupVerdictLine => true,
        RowNotePlacement.Row => false,
        RowNotePlacement.RowAndPopupVerdictNote => false,
    };

    /// <summary>
    /// The button label the action offers now, or <c>null</c> when the action
    /// is none or is a link — the two phrase themselves in
    /// <see cref="LinkPhrase"/>, inside the line.
    /// </summary>
    public string? ActionLabel => Action switch
    {
        RowNoteAction.None => null,
        RowNoteAction.OpenInputPage => null,
        RowNoteAction.OfferFallback offer =>
            EvaluatedCombinationProjection.FallbackActionLabel(offer.State),
        RowNoteAction.ChangeAssumed => null,
        RowNoteAction.DismissUnconservative => "Dismiss",
        RowNoteAction.DismissFallbackTransition => "Dismiss",
    };

    /// <summary>
    /// Whether the action dismisses — the button removes the caveat rather
    /// than applying it, and is knocked back (the "No" feedback) when the
    /// caveat would not go.
    /// </summary>
    public bool ActionDismisses => Action
        is RowNoteAction.DismissUnconservative
        or RowNoteAction.DismissFallbackTransition;

    /// <summary>
    /// Whether the action's phrase is the whole of the line itself — the
    /// producer's prose does not end, there is nothing on the floor's numbers
    /// to read, so the phrase must stand inside it rather than beside it.
    /// </summary>
    public bool ActionLinks => Action is RowNoteAction.OfferFallback;

    /// <summary>
    /// The line's link phrase, or <c>null</c> when the action is no link — the
    /// renderer makes the phrase a hyperlink whenever it is non-<c>null</c>.
    /// </summary>
    public string? LinkPhrase => Action switch
    {
        RowNoteAction.None => null,
        RowNoteAction.OpenInputPage page => page.Phrase,
        RowNoteAction.OfferFallback => null,
        RowNoteAction.ChangeAssumed change => change.Phrase,
        RowNoteAction.DismissUnconservative => null,
        RowNoteAction.DismissFallbackTransition => null,
    };

    /// <summary>
    /// The same line with its page link removed, or itself when it has none —
    /// the action on the statement sheet, which stands on its own without a
    /// page of the input sidebar to open.
    /// </summary>
    public RowNote WithoutPageLink() =>
        Action is RowNoteAction.OpenInputPage
            ? this with { Action = new RowNoteAction.None() }
            : this;
}
