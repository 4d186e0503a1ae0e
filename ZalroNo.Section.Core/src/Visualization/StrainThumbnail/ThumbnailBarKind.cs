namespace ZalroNo.Section.Core.Visualization.StrainThumbnail;

/// <summary>What a thumbnail dot stands for.</summary>
public enum ThumbnailBarKind
{
    Rebar,
    Strand,
}
