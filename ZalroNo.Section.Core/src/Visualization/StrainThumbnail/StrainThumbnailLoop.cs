namespace ZalroNo.Section.Core.Visualization.StrainThumbnail;

/// <summary>One closed outline loop of traced points.</summary>
public sealed record StrainThumbnailLoop(IReadOnlyList<StrainThumbnailPoint> Points);
