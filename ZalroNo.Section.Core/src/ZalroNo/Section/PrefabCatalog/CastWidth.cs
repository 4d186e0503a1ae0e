/*
 * A cast width is either as drawn or a printed millimetre value.
 */
namespace ZalroNo.Section.PrefabCatalog;

public abstract record CastWidth
{
    /// <summary>
    /// Only the nested records can derive from this.
    /// </summary>
    private CastWidth() { }

    public sealed record AsDrawn : CastWidth;

    public sealed record PrintedBesideTheModule(double Width_mm) : CastWidth;
}
