using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The source of an absent crack width limit.
/// </summary>
public abstract record NoCrackWidthLimit
{
    /// <summary>
    /// The private constructor leaves the two nested records as the only subtypes, so a switch can
    /// cover both.
    /// </summary>
    private NoCrackWidthLimit()
    {
    }

    /// <summary>The annex decides for the given exposure class.</summary>
    /// <param name="ExposureClass">The exposure class the annex was read for.</param>
    public sealed record SetByTheAnnex(ExposureClass ExposureClass) : NoCrackWidthLimit;

    public sealed record LeftEmpty : NoCrackWidthLimit;
}
