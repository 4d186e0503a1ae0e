namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The closed set of fallbacks a search can offer when it draws a blank.
///
/// <see cref="Match{TResult}"/> names every case; the private constructor keeps the set closed.
/// </summary>
public abstract record RescuedDesign
{
    /// <summary>
    /// Private so that only the nested cases, which can reach it, derive from this record. Match
    /// takes one callback per case, so adding a case means adding a parameter, and every caller
    /// must then say what it does with the new fallback.
    /// </summary>
    private RescuedDesign()
    {
    }

    /// <summary>The searched dimension reached its ceiling; the section comes back at that edge,
    /// rebuilt and judged again.</summary>
    public sealed record TheClosest : RescuedDesign
    {
        /// <summary>No state: one occurrence is everything the value could mean.</summary>
        public static readonly TheClosest Instance = new();

        /// <inheritdoc/>
        public override TResult Match<TResult>( Func<TResult> closest, Func<TResult> heaviestLayout ) => closest();
    }

    /// <summary>The section comes back with the heaviest layout it can carry, rebuilt and judged again.</summary>
    public sealed record TheHeaviestLayout : RescuedDesign
    {
        /// <summary>No state: one occurrence is everything the value could mean.</summary>
        public static readonly TheHeaviestLayout Instance = new();

        /// <inheritdoc/>
        public override TResult Match<TResult>( Func<TResult> closest, Func<TResult> heaviestLayout ) => heaviestLayout();
    }

    /// <summary>Names both shapes: <see cref="TheClosest"/> and <see cref="TheHeaviestLayout"/>.</summary>
    public abstract TResult Match<TResult>( Func<TResult> closest, Func<TResult> heaviestLayout );
}
