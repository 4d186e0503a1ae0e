using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Cad;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The traced profile boundary for one drawing, in mm, read from its embedded CAD extraction
/// on a bottom-left origin.
/// </summary>
public sealed record TracedProfileBoundary
{
    /// <summary>
    /// The concrete outline as flat x, y pairs in mm.
    /// </summary>
    public required ImmutableArray<double> Outline_mm { get; init; }

    /// <summary>The core (void) outlines, shifted in X by <see cref="CoreCentringShift_mm"/>.</summary>
    public required ImmutableArray<ImmutableArray<double>> Cores_mm { get; init; }

    /// <summary>The overall width: the outline's bounding box width.</summary>
    public required double OverallWidth_mm { get; init; }

    /// <summary>The overall depth: the outline's bounding box height.</summary>
    public required double OverallDepth_mm { get; init; }

    /// <summary>The net concrete area: the outline area minus the core areas.</summary>
    public required double NetArea_mm2 { get; init; }

    /// <summary>
    /// The X coordinate of the net concrete centroid before the cores are shifted.
    /// </summary>
    public required double RawConcreteCentroidX_mm { get; init; }

    /// <summary>
    /// The shift added to every core X coordinate so that the net concrete centroid lands on
    /// the centre of the bounding box. Zero when the profile has no cores.
    /// </summary>
    public required double CoreCentringShift_mm { get; init; }

    /// <summary>
    /// The closures the extraction recorded while rebuilding this profile.
    /// </summary>
    public required ImmutableArray<CadRecordedClosure> Closures { get; init; }
}
