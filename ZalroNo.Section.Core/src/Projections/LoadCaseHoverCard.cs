using ZalroNo.Section.Core.Visualization.StrainThumbnail;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Row-hover card projection — the drawn card (badge + all-section chips + σ/ε thumbnail)
/// once the governing winner's rebuilt envelope is settled, or the withheld panel carrying a
/// fixed reason sentence on any non-drawn path.
/// </summary>
public abstract record LoadCaseHoverCard
{
    /// <summary>
    /// The private constructor limits subtypes to Drawn and Withheld, so Match covers every card.
    /// </summary>
    private LoadCaseHoverCard()
    {
    }

    public abstract string Title { get; init; }

    public abstract T Match<T>(Func<Drawn, T> drawn, Func<Withheld, T> withheld);

    public sealed record Drawn(
        string Title,
        string Badge,
        IReadOnlyList<EnvelopeHoverRow> Rows,
        DeferredStrainThumbnail Thumbnail,
        string? Note = null) : LoadCaseHoverCard
    {
        /// <summary>
        /// This explicit override binds the positional Title parameter to the abstract property.
        /// </summary>
        public override string Title { get; init; } = Title;

        public override T Match<T>(Func<Drawn, T> drawn, Func<Withheld, T> withheld) => drawn(this);
    }

    public sealed record Withheld(string Title, string Sentence) : LoadCaseHoverCard
    {
        public override string Title { get; init; } = Title;

        public override T Match<T>(Func<Drawn, T> drawn, Func<Withheld, T> withheld) => withheld(this);
    }
}
