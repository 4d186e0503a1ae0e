using System.Collections.Generic;

using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One control point's contribution to the chart's separate overlay layer: marker position,
/// authored label, and the typed rows that belong in that point's hover tooltip.
/// </summary>
public sealed record ControlPointMarker(
    EnvelopeControlPointKind Kind,
    double X,
    double Y,
    string Name,
    IReadOnlyList<EnvelopeHoverRow> Rows,
    string Explanation,
    EnvelopeReplayKey? Replay = null);
