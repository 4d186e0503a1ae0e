using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Charts;

/// <summary>
/// Data-transfer record that IChartViewModel produces and the rendering layer consumes.
/// Implements the Anticorruption Layer pattern: rendering code receives plain records
/// with no reference to SectionCalculations, SectionViewModel, or any engineering type.
///
/// <para>
/// <b>IChartViewModel → ChartSpec</b>: Each viewmodel action builds one of these specs,
/// encapsulating axes, visible series, and optional markers. A single instance can drive
/// multiple HistoryPlot renderers without those renderers knowing about the engineering math.
/// </para>
///
/// <para>
/// <b>ChartSpec → renderer</b>: Renderers iterate over Series, configure axes based on
/// XAxis/YAxis configuration (or derive automatically), and draw each CurveSeriesData as
/// a plotter series. No conditional logic on curve types is needed—CurveRole/CurveStyle
/// metadata carries all configuration.
/// </para>
/// </summary>
/// <param name="XAxis">Axis configuration for the horizontal axis. Use <see cref="AxisSpec.Default"/> for auto-ranging.</param>
/// <param name="YAxis">Axis configuration for the vertical axis. Use <see cref="AxisSpec.Default"/> for auto-ranging.</param>
/// <param name="Series">All curves shown in this display state, including primary and reference layers.</param>
public record ChartSpec(
    AxisSpec XAxis,
    AxisSpec YAxis,
    ImmutableArray<CurveSeriesData> Series)
{
    /// <summary>
    /// Optional x-coordinate of a marked point (e.g. the current location along a diagram).
    /// Renderers draw a dot at <c>(MarkedX, f(MarkedX))</c> along the most prominent
    /// primary curve when this value is present.
    /// </summary>
    public double? MarkedX { get; init; }

    /// <summary>An empty chart spec with auto-ranging axes and no series.</summary>
    public static ChartSpec Empty { get; } = new(
        new AxisSpec(string.Empty, string.Empty),
        new AxisSpec(string.Empty, string.Empty),
        ImmutableArray<CurveSeriesData>.Empty);
}
