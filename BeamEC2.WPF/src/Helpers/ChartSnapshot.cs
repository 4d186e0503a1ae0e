/*
 * Bundles the series, axes and visual elements taken from several series snapshots into one
 * object, and disposes the paints they use when the snapshot is disposed. The constructor gathers
 * the stroke and fill of each series, the label and zero paints of every axis, and the paints of
 * oval geometry and label visuals. Dispose then releases each gathered paint that implements
 * IDisposable.
 */
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SkiaSharp;

namespace BeamEC2.WPF.Helpers;

public sealed class ChartSnapshot : IDisposable {
  public ChartSnapshot(IReadOnlyList<SeriesSnapshot> series, Axis[] xAxes, Axis[] yAxes) {
    Series = series.Select(x => x.Series).ToList();
    XAxes = xAxes;
    YAxes = yAxes;

    VisualElements = series.SelectMany(x => x.VisualElements).ToList();

    var ownedPaints = new List<Paint>();

    ownedPaints.AddRange(series.SelectMany(x => new Paint[] {
      x.Series.Stroke!, x.Series.Fill!
    }));

    ownedPaints.AddRange(xAxes.Concat(yAxes).SelectMany(axis => new Paint[] {
      axis.LabelsPaint!, axis.ZeroPaint!
    }));

    // Elements of any other type contribute no paints, so their paints are not released by
    // Dispose.
    ownedPaints.AddRange(series.SelectMany(x => x.VisualElements).SelectMany(element => element switch {
      GeometryVisual<OvalGeometry> geometryVisual => new Paint[] {
        geometryVisual.Fill!, geometryVisual.Stroke!
      },
      LabelVisual labelVisual => new Paint[] {
        labelVisual.Paint!
      },
      _ => []
    }));

    _ownedPaints = ownedPaints;
  }

  public IEnumerable<ISeries> Series { get; }
  public Axis[] XAxes { get; }
  public Axis[] YAxes { get; }
  public IEnumerable<ChartElement> VisualElements { get; }

  private readonly List<Paint> _ownedPaints;

  public void Dispose() {
    // A missing paint enters the list as null despite the null-forgiving operators; the as-cast
    // with ?. skips it, and also skips paints that are not disposable.
    foreach (Paint paint in _ownedPaints) {
      (paint as IDisposable)?.Dispose();
    }
  }
}
