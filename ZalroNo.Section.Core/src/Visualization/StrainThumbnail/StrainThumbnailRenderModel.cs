/*
 * Bundles the paths, circles and segments used to draw a section thumbnail, with zones,
 * reinforcement, neutral axis and optional strain overlays.
 */
namespace ZalroNo.Section.Core.Visualization.StrainThumbnail;


/// <summary>
/// The strain overlay members default to null when omitted.
/// </summary>
public sealed record StrainThumbnailRenderModel(IReadOnlyList<SectionFigure.Path> Silhouette, IReadOnlyList<SectionFigure.Path> CompressionZone, IReadOnlyList<SectionFigure.Path> TensionZone, IReadOnlyList<SectionFigure.Circle> Rebars, IReadOnlyList<SectionFigure.Circle> Strands, SectionFigure.Segment NeutralAxis, SectionFigure.Path? StrainProfile = null, SectionFigure.Path? StrainCompressionSide = null, SectionFigure.Path? StrainTensionSide = null, SectionFigure.Segment? StrainZeroLine = null, IReadOnlyList<SectionFigure.Segment>? BarStrainTicks = null)
{
    /// <summary>
    /// Empty sets NeutralAxis to null despite its non-nullable type, so readers must check it
    /// before use; BarStrainTicks is an empty list here, not null.
    /// </summary>
    public static StrainThumbnailRenderModel Empty { get; } =
        new([], [], [], [], [], null!, null, null, null, null, []);
}
