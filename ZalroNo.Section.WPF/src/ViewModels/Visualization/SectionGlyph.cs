namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>The point markers the section preview draws, each measured for its halo when the view is fitted.</summary>
public enum SectionGlyph
{
    Origin,
    Centroid,
    ElasticCentroid,
}
