namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One chart axis — a label and a display unit, never raw string concatenation; the display
/// layer composes the caption (<c>{Label} [{Unit}]</c>).
/// </summary>
/// <param name="Label">The semantic axis label (<c>My</c>, <c>Mz</c>, <c>Nx</c>, …).</param>
/// <param name="Unit">The display unit (<c>kNm</c>, <c>kN</c>, …).</param>
public sealed record EnvelopeChartAxis(string Label, string Unit);

/// <summary>The two axes of a chart.</summary>
public sealed record EnvelopeChartAxes(EnvelopeChartAxis X, EnvelopeChartAxis Y);
