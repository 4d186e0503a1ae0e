using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// The minimum cover a bar owes the concrete.
/// </summary>
public abstract record CoverMinimum
{
    /// <summary>
    /// The private constructor leaves Owed and UnderTheLink as the only kinds, so Match's switch
    /// covers every case. For example, a 25 mm link cover plus an 8 mm link gives 33 mm. Deeper(30,
    /// link) picks the link, but Deeper(33, link) keeps Owed because the link must be strictly
    /// larger.
    /// </summary>
    private CoverMinimum()
    {
    }

    /// <summary>The minimum cover, in millimetres.</summary>
    public abstract double Mm { get; }

    /// <summary>
    /// Whether a drawn cover falls short of this minimum.
    /// </summary>
    public bool IsShortAt(double provided_mm) => CoverAdequacyCalculator.Judge(provided_mm, Mm) is CoverVerdict.Inadequate;

    /// <summary>
    /// Calls the function that matches this minimum's kind.
    /// </summary>
    public T Match<T>(Func<Owed, T> owed, Func<UnderTheLink, T> underTheLink) => this switch
    {
        Owed o => owed(o),
        UnderTheLink u => underTheLink(u),
    };

    /// <summary>A plain minimum cover.</summary>
    public sealed record Owed(double Cover_mm) : CoverMinimum
    {
        /// <inheritdoc/>
        public override double Mm => Cover_mm;
    }

    /// <summary>
    /// The minimum under a link: <c>LinkNominalCover_mm + LinkDiameter_mm</c>.
    /// </summary>
    public sealed record UnderTheLink(double LinkNominalCover_mm, double LinkDiameter_mm) : CoverMinimum
    {
        /// <inheritdoc/>
        public override double Mm => LinkNominalCover_mm + LinkDiameter_mm;
    }

    /// <summary>
    /// The stronger of an owed minimum and the minimum under a link: the link's when
    /// <paramref name="link"/> is given and strictly beats <paramref name="own_mm"/>,
    /// the owed one otherwise.
    /// </summary>
    public static CoverMinimum Deeper(double own_mm, UnderTheLink? link) =>
        link is not null && link.Mm > own_mm ? link : new Owed(own_mm);
}
