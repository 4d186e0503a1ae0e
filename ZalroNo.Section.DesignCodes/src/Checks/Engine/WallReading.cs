using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>Effective wall thickness and its faces, from the shell gridding.</summary>
public sealed record WallReading(double Thickness_mm, ImmutableArray<WallFace> Faces);

/// <summary>One face of a wall: its own area, and the widest gap across it — the span fire
/// insulation must bridge (null when not measured).</summary>
public sealed record WallFace(double Area_mm2, double? WidestGap_mm);
