using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The size range a design run is asked to explore, one resolved bound per dimension.
/// </summary>
/// <remarks>
/// A dimension drawn as given has no bound here.
/// </remarks>
public sealed record SearchedSizeRange
{
    /// <summary>
    /// The resolved size bounds of a run, or <c>null</c> when neither axis is a search:
    /// every dimension was drawn as given, so there is nothing being searched.
    /// </summary>
    public static SearchedSizeRange? From(DesignRestrictions restrictions)
    {
        // A fixed axis maps to null, so a non-null value always means that axis is searched.
        GeometryAxisRestriction.Searched? repeater = restrictions.SectionWidth.Match<GeometryAxisRestriction.Searched?>(
            fixedAxis: () => null,
            searched: s => s);
        GeometryAxisRestriction.Searched? height = restrictions.SectionHeight.Match<GeometryAxisRestriction.Searched?>(
            fixedAxis: () => null,
            searched: s => s);

        // A range is built when at least one axis is searched. Either Width or Height may still be
        // null, so readers must check each.
        return (repeater, height) is ( not null, not null ) or ( null, not null ) or ( not null, null )
            ? new SearchedSizeRange { Width = repeater, Height = height }
            : null;
    }

    /// The breadth and the height axes' resolved bounds.
    public required GeometryAxisRestriction.Searched? Width { get; init; }
    public required GeometryAxisRestriction.Searched? Height { get; init; }
}
