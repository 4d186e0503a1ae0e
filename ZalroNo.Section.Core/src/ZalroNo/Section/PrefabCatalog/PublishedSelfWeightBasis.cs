namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// How a section's printed unit self-weight is to be read.
/// </summary>
/// <remarks>
/// A closed choice rather than a free-text basis, so that every producer
/// handles each stated basis explicitly through <see cref="Match{TResult}"/>.
/// </remarks>
public abstract record PublishedSelfWeightBasis
{
    /// <summary>
    /// The constructor is private, so only the three nested records can derive from this type.
    /// Match's three arms therefore cover every basis, and adding a basis means adding an arm that
    /// every caller must then supply.
    /// </summary>
    private PublishedSelfWeightBasis() { }

    /// <summary>
    /// The figure is the handbook's printed weight.
    /// </summary>
    public static PublishedSelfWeightBasis ObtainedByWeighing { get; } = new Weighed();

    /// <summary>
    /// The handbook prints no weight; the figure is not the handbook's.
    /// </summary>
    public static PublishedSelfWeightBasis NotStated { get; } = new BasisNotStated();

    /// <summary>
    /// Stated as a worst case the handbook does not separately print.
    /// </summary>
    public static PublishedSelfWeightBasis StatedAsAWorstCase { get; } = new WorstCase();

    /// <summary>
    /// Selects the result for whichever basis this is.
    /// </summary>
    /// <remarks>
    /// <b>Every caller handles all three arms.</b>
    /// </remarks>
    public abstract TResult Match<TResult>(
        Func<TResult> obtainedByWeighing,
        Func<TResult> notStated,
        Func<TResult> statedAsAWorstCase);

    /// <summary>
    /// Each nested record answers Match with its own arm only and carries no data, so two instances
    /// of the same basis compare equal as records.
    /// </summary>
    private sealed record Weighed : PublishedSelfWeightBasis
    {
        public override TResult Match<TResult>(
            Func<TResult> obtainedByWeighing,
            Func<TResult> notStated,
            Func<TResult> statedAsAWorstCase) => obtainedByWeighing();
    }

    private sealed record BasisNotStated : PublishedSelfWeightBasis
    {
        public override TResult Match<TResult>(
            Func<TResult> obtainedByWeighing,
            Func<TResult> notStated,
            Func<TResult> statedAsAWorstCase) => notStated();
    }

    private sealed record WorstCase : PublishedSelfWeightBasis
    {
        public override TResult Match<TResult>(
            Func<TResult> obtainedByWeighing,
            Func<TResult> notStated,
            Func<TResult> statedAsAWorstCase) => statedAsAWorstCase();
    }
}
