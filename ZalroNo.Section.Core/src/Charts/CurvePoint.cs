using UnitsNet;

namespace ZalroNo.Section.Core.Charts;

/// <summary>
/// A single 2-D point on a <see cref="CurveSeriesData"/> curve.
/// X and Y values are stored as raw doubles in the units specified by the owning
/// <see cref="CurveSeriesData"/>; the rendering layer must interpret them accordingly.
/// </summary>
/// <param name="X">Horizontal coordinate (mm, MPa, or another unit — see <see cref="CurveSeriesData"/>).</param>
/// <param name="Y">Vertical coordinate (mm, MPa, or another unit — see <see cref="CurveSeriesData"/>).</param>
public readonly record struct CurvePoint(double X, double Y);
