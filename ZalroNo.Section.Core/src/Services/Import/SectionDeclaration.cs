using System;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>
/// What kind of cross-section the designer declares - the trigger that decides
/// which product-standard checks apply.
/// </summary>
public abstract record SectionDeclaration
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so the two delegates of Match
    /// cover every kind there can be.
    /// </summary>
    private SectionDeclaration()
    {
    }

    /// <summary>
    /// The single fold site - a new kind forces every host to decide instead of
    /// silently lying.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<CustomOutline, TResult> customOutline,
        Func<HollowCoreSlab, TResult> hollowCoreSlab);

    /// <summary>
    /// Going through Match means a new kind adds a Match parameter, and this call then fails to
    /// compile until it names that kind.
    /// </summary>
    public string DisplayName => Match(
        customOutline: _ => "Custom outline",
        hollowCoreSlab: _ => "Hollow core slab (EN 1168)");

    public string Consequence => Match(
        customOutline: _ => "No product-standard checks.",
        hollowCoreSlab: _ => "Adds the EN 1168 slab checks; the unbuilt ones are " +
                             "named as not implemented.");

    public sealed record CustomOutline : SectionDeclaration
    {
        public override TResult Match<TResult>(
            Func<CustomOutline, TResult> customOutline,
            Func<HollowCoreSlab, TResult> hollowCoreSlab) => customOutline(this);
    }

    public sealed record HollowCoreSlab : SectionDeclaration
    {
        public override TResult Match<TResult>(
            Func<CustomOutline, TResult> customOutline,
            Func<HollowCoreSlab, TResult> hollowCoreSlab) => hollowCoreSlab(this);
    }
}
