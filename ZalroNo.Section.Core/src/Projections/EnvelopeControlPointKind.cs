namespace ZalroNo.Section.Core.Projections;

/// <summary>The named control points of the capacity envelope.</summary>
public enum EnvelopeControlPointKind {
    /// <summary>
    /// TendonDecompression and TruncationExtreme add to the four usual interaction-envelope points.
    /// </summary>
    CompressionTip,
    Balanced,
    PureBending,
    TensionTip,
    TendonDecompression,
    TruncationExtreme,
}
