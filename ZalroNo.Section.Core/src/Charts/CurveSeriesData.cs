using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Charts;

/// <summary>
/// A single named curve returned by <see cref="ISectionCurveProvider.GetCurveData"/>.
/// Points are stored as raw <see langword="double"/> values (mm for geometry;
/// MPa for stress-strain) so the caller does not need to depend on AnalysisCalculations.
///
/// <para>
/// <b>CurveRole</b>: Identifies whether a curve is the focal display ( <see cref="CurveRole.Primary"/> )
/// or a contextual overlay (<see cref="CurveRole.Reference"/>). Renderers may draw Reference curves
/// with subdued appearance (e.g., light grey, thin line) to keep focus on Primary.
/// </para>
///
/// <para>
/// <b>Style & Fill</b>: Primary can be unfilled closed shapes (outline only) or filled regions.
/// Reference can be dashed envelopes, open lines, or translucent polygons. Fill=<c>true</c> is honored
/// only when Role=<see cref="CurveRole.Primary"/> and Style=<see cref="CurveStyle.Closed"/>.
/// </para>
/// </summary>
/// <param name="Label">Human-readable name shown in the UI (e.g. a basic-load-case name, "Gross area", "Concrete core", "Rebar").</param>
/// <param name="Points">Ordered sequence of points to plot.</param>
/// <param name="Role">Indicates whether this is the primary focus or a contextual reference layer.</param>
/// <param name="Style">Rendering style of the curve.</param>
/// <param name="Filled">When <c>true</c> and Style=Closed, fill the interior; otherwise render outline only.</param>
/// <param name="StrokeThickness">
/// Optional stroke width in render-space pixels. <c>null</c> means the renderer chooses
/// its own default—a thin line for contours, a thicker line for polygons.
/// </param>
public record CurveSeriesData(
    string Label,
    ImmutableArray<CurvePoint> Points,
    CurveRole Role = CurveRole.Primary,
    CurveStyle Style = CurveStyle.Solid,
    bool Filled = false,
    float? StrokeThickness = null);
