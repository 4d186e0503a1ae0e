using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Models.Section;

/// <summary>
/// One change of a section's overall size in a round, named "Width × depth" before and after.
///
/// A round whose search left the size unchanged is not resized at all: <see cref="Between"/>
/// answers none.
/// </summary>
public sealed record SectionResize
{
    /// <summary>
    /// Private so that instances come only from Between, which never builds one whose From equals
    /// To.
    /// </summary>
    private SectionResize( string from, string to )
    {
        From = from;
        To = to;
    }

    /// <summary>The size before the round.</summary>
    public string From { get; }

    /// <summary>The size after the round.</summary>
    public string To { get; }

    /// <summary>The change between the two geometries, or <see langword="null"/> when both have the same
    /// size.</summary>
    public static SectionResize? Between( GeometryState before, GeometryState after )
    {
        var from = SizeOf( before );
        var to = SizeOf( after );

        // Compares the formatted text, not the raw dimensions. Any two geometries that format
        // alike count as unchanged and give null.
        return from == to ? null : new SectionResize( from, to );
    }

    /// <summary>One geometry's overall envelope, named "Width × depth".</summary>
    public static string SizeOf( GeometryState geometry ) =>
        DisplayFormat.AsWholeDimension( geometry.OverallWidth ) + " × " +
        DisplayFormat.AsWholeDimension( geometry.OverallHeight );
}
