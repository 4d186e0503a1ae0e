using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// A region extracted from a drawing: its outline and holes in millimetres, with the outline
/// area and the net area.
/// </summary>
public sealed record CadExtractedRegion
{
    public required ImmutableArray<double> Outline_mm { get; init; }

    public required ImmutableArray<ImmutableArray<double>> Holes_mm { get; init; }

    public required double OutlineArea_mm2 { get; init; }

    public required double NetArea_mm2 { get; init; }

    /// <summary>
    /// The closures recorded while extracting this region. Empty unless set.
    /// </summary>
    public ImmutableArray<CadRecordedClosure> RecordedClosures { get; init; } = ImmutableArray<CadRecordedClosure>.Empty;
}
