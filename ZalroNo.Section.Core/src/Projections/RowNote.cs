/*
 * Two closed sets of record cases: one for the action a row note offers, one for where the note is
 * shown.
 */
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

public abstract record RowNoteAction
{
    /// <summary>
    /// The private constructor lets only the nested sealed records derive, so these six cases are
    /// the whole set.
    /// </summary>
    private RowNoteAction()
    {
    }

    public sealed record None : RowNoteAction;

    public sealed record OfferFallback(LimitState State) : RowNoteAction;

    public sealed record DismissUnconservative : RowNoteAction;

    public sealed record DismissFallbackTransition : RowNoteAction;

    public sealed record OpenInputPage(Services.Navigation.RailPage Page, string Phrase)
        : RowNoteAction;

    public sealed record ChangeAssumed(string Phrase) : RowNoteAction;
}

public abstract record RowNotePlacement
{
    /// <summary>
    /// Private for the same reason, which fixes placements at these four.
    /// </summary>
    private RowNotePlacement()
    {
    }

    public sealed record Row : RowNotePlacement;

    public sealed record RowAndPopupVerdictNote : RowNotePlacement;

    public sealed record RowAndPopupVerdictLine : RowNotePlacement;

    public sealed record PopupVerdictLine : RowNotePlacement;
}
