/*
 * Exposes a chart's series and its two axis sets, plus a live, combined list of visual elements.
 * Each series view model supplies an observable of its elements, and CombineLatest merges the
 * latest lists into VisualElements. TakeSnapshot builds new axes from the stored axis inputs
 * rather than reusing XAxes and YAxes.
 */
using System.Reactive;
using System.Reactive.Linq;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.Helpers;

public class ChartViewModel : ReactiveObject {

  private readonly AxisInput _xAxisInput;
  private readonly AxisInput _yAxisInput;

  public IEnumerable<ISeries> Series { get; }
  public IEnumerable<SeriesViewModel> SerieViewModels { get; }
  public Axis[] XAxes { get; }
  public Axis[] YAxes { get; }

  public ChartSnapshot TakeSnapshot()
    => new(SerieViewModels.Select(x => x.TakeSnapshot()).ToList(), ChartHelpers.GetAxis(_xAxisInput), ChartHelpers.GetAxis(_yAxisInput));

  public ChartViewModel(AxisInput xAxis, AxisInput yAxis, params SeriesViewModel[] series) {
    _xAxisInput = xAxis;
    _yAxisInput = yAxis;
    Series = series.Select(x => x.Series);
    SerieViewModels = series;
    XAxes = ChartHelpers.GetAxis(xAxis);
    YAxes = ChartHelpers.GetAxis(yAxis);

    // CombineLatest emits only after every series has emitted at least once, so VisualElements
    // stays null until then.
    series.Select(x => x.VisualElements)
      .CombineLatest(sources => sources.SelectMany(x => x))
      .ToPropertyEx(this, x => x.VisualElements);
  }

  [ObservableAsProperty]
  public IEnumerable<ChartElement>? VisualElements { get; }
}
