/*
 * Drives the hover card of an interaction chart from mouse movement. Each move reads the current
 * view model and snapshots the selected plane's series, envelope curve, axes and settled run into
 * a ChartState. It asks ChartHover.At what lies under the cursor and routes the reading to one
 * Show method, which fills the card title, row card, note and thumbnail slot. The hovered load
 * case is drawn in the plane's sixth series, and _hoveredPoint and _ringedServiceCase track what
 * that series holds so repeated moves over one point skip redrawing. Working states are solved on
 * the thread pool, cached per profile set, and drawn on the dispatcher only while the cursor still
 * rests on the same case.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop.Markup;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.Charts;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Serilog;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Hover reading on an interaction chart: the load case, control point, annotation, envelope
/// point or service load case under the cursor is described in a card, with the note below it
/// and a strain thumbnail where one applies.
/// </summary>
internal sealed class InteractionChartHover
{
    private readonly CartesianChart _chart;
    private readonly ChartHoverCard _card;
    private readonly TextBlock _note;
    private readonly EnvelopePointCard _envelopeCard;
    private readonly Func<AnalysisChartsViewModel?> _viewModel;
    private readonly Func<SingleChartType> _plane;
    private readonly HoverCardPresenter _presenter;
    /// <summary>
    /// The load case currently placed in the hovered series, or null when that series is empty. It
    /// is compared with each incoming point to skip a redraw, and with a finished solve's case to
    /// decide whether its late result is drawn.
    /// </summary>
    private LoadCasePoint? _hoveredPoint;
    /// <summary>
    /// The service point whose ring is drawn. It is reset whenever a different load case is hovered
    /// or the load-case layer is cleared, so the next service hover draws its ring again.
    /// </summary>
    private SlsContextPoint? _ringedServiceCase;
    /// <summary>
    /// Profile set of the last load-case hover, checked together with _hoveredPoint before a
    /// finished solve redraws the card.
    /// </summary>
    private EnvelopeStrainProfileReader? _hoveredProfiles;
    /// <summary>
    /// Last cursor position the card was placed at, reused when the card's size changes.
    /// </summary>
    private Point _pointer;
    /// <summary>
    /// Everything a reading needs for the selected plane, taken once per move so every arm of
    /// Describe sees the same series, curve, axes and run.
    /// </summary>
    internal sealed record ChartState(
        ObservableCollection<ISeries> Series,
        EnvelopeStrainProfileReader? Profiles,
        IReadOnlyList<EnvelopeCurvePoint> Curve,
        EnvelopeChartAxes Axes,
        DesignCheckRun? Run);
    // Disposed together with the hover's subscriptions.
    private readonly StrainThumbnailFetcher _thumbnails = new((IScheduler?)null);
    /// <summary>
    /// Service cards keyed weakly by outcome: a card lives only as long as its outcome, and a new
    /// run's outcomes get new cards.
    /// </summary>
    private readonly ConditionalWeakTable<SlsCaseOutcome, LoadCaseHoverCard> _serviceCards = new();
    // Design cards per profile set and load case, each solved once.
    private readonly ConditionalWeakTable<EnvelopeStrainProfileReader, Dictionary<LoadCasePoint, Task<LoadCaseHoverCard>>>
        _designCards = new();
    // Solves the working state of a load case against a section.
    internal Func<LoadCasePoint, ConcreteSection, LoadCaseHoverCard> SolveDesignAction { private get; set; }
        = (lc, section) => LoadCaseHoverCardProjection.ForDesignAction(
            lc.Name, UnitsNet.Force.FromKilonewtons(lc.N_kN), UnitsNet.Torque.FromKilonewtonMeters(lc.Mx_kNm),
            UnitsNet.Torque.FromKilonewtonMeters(lc.My_kNm), section, CancellationToken.None);

    /// <summary>
    /// The thumbnail fetcher, the presenter and every subscription are added to d, so disposing d
    /// ends the hover as a whole.
    /// </summary>
    public InteractionChartHover(
        CartesianChart chart,
        ChartHoverCard card,
        TextBlock note,
        EnvelopePointCard envelopeCard,
        Action<StrainThumbnailSlot> showThumbnail,
        Func<AnalysisChartsViewModel?> viewModel,
        Func<SingleChartType> plane,
        CompositeDisposable d)
    {
        _chart = chart;
        _card = card;
        _note = note;
        _envelopeCard = envelopeCard;
        _viewModel = viewModel;
        _plane = plane;

        d.Add(_thumbnails);
        // ObserveOn makes showThumbnail run on the main thread scheduler, whatever thread the
        // fetcher emits on.
        _thumbnails.Thumbnail.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(showThumbnail).DisposeWith(d);
        // The presenter calls this back when it hides the card; the markers are cleared only if a
        // view model is present.
        _presenter = new HoverCardPresenter(card, () =>
        {
            if (Series() is { } series) ClearHover(series);
            // The card is gone, so no thumbnail is asked for any more.
            _thumbnails.Request(null, null, null);
            // Releases the area the card claimed from the chart labels.
            ChartLabelDeclutter.KeepClearOf(_chart, Rect.Empty);
        }).DisposeWith(d);

        chart.Events().MouseMove.Subscribe(e => Move(e.GetPosition(chart))).DisposeWith(d);
        // Leaving the chart calls HideNow, unlike an empty reading, which goes through
        // RequestHide.
        chart.Events().MouseLeave.Subscribe(_ => _presenter.HideNow()).DisposeWith(d);
        // A resized card, as when its rows or note change, is placed again at the last pointer
        // position.
        card.Events().SizeChanged.Subscribe(_ => Place(_pointer)).DisposeWith(d);
    }

    private void Move(Point position)
    {
        // Without a view model the move is ignored and the card stays as it is.
        if (_viewModel() is not { } vm) return;
        var chart = StateOf(vm);

        Describe(
            ChartHover.At(_chart, position, chart.Series, vm.MxMyN3DChart.CapacityPointExplanation ?? InlineMathProse.Empty, FloorOf(vm, _plane()), chart.Curve, _ringedServiceCase),
            chart,
            position);
    }

    /// <summary>What a reading at <paramref name="position"/> describes in the current view model.</summary>
    internal void Describe(ChartHover hover, Point position)
    {
        if (_viewModel() is { } vm) Describe(hover, StateOf(vm), position);
    }

    /// <summary>
    /// The plane is read once, so series, curve and axes all come from the same plane.
    /// </summary>
    internal ChartState StateOf(AnalysisChartsViewModel vm)
    {
        var plane = _plane();
        return new ChartState(SeriesOf(vm, plane), vm.EnvelopeHover.Profiles, CurveOf(vm, plane), AxesOf(plane), vm.SettledRun);
    }

    /// <summary>
    /// Exactly one arm runs per reading. Load-case and service arms replace the hovered marker
    /// themselves. Control-point and explanation arms clear both marker layers. The envelope arm
    /// clears only the load-case layer. A reading naming nothing asks the presenter to hide.
    /// </summary>
    internal void Describe(ChartHover hover, ChartState chart, Point position) => hover.Match(
            lc =>
            {
                ShowLoadCase(chart.Series, lc.Point, chart.Profiles);
                Show(position);
            },
            marker =>
            {
                ClearHover(chart.Series);
                ShowControlPoint(chart.Profiles, marker.Marker);
                Show(position);
            },
            explanation =>
            {
                ClearHover(chart.Series);
                ShowExplanation(explanation.Heading, explanation.Explanation);
                Show(position);
            },
            envelope =>
            {
                // Only the load-case marker goes here; Indicate then marks the hit point among the
                // envelope indicators.
                ClearLoadCaseHover(chart.Series);
                EnvelopeHoverSeries.Indicate(chart.Series, envelope.Hit.Point);
                ShowEnvelopePoint(chart.Profiles, envelope.Hit.Point, chart.Curve, chart.Axes);
                Show(position);
            },
            serviceCase =>
            {
                ShowServiceLoadCase(chart.Series, chart.Run, serviceCase.Point);
                Show(position);
            },
            _ => _presenter.RequestHide());

    /// <summary>
    /// The position is stored first, so a later size change places the card where it was last
    /// shown.
    /// </summary>
    private void Show(Point position)
    {
        _pointer = position;
        _presenter.ShowAt(_card.Transform, _chart, position);
        // Keeps the chart labels clear of the card's bounds.
        KeepLabelsClearOfCard();
    }

    private void ShowLoadCase(ObservableCollection<ISeries> series, LoadCasePoint lc, EnvelopeStrainProfileReader? profiles)
    {
        // Series contents and the ring state change only for a new point, so moving within one
        // marker redraws nothing.
        if (_hoveredPoint != lc)
        {
            UpdateHoveredSeries(series, lc);
            _hoveredPoint = lc;
            _ringedServiceCase = null;
        }
        EnvelopeHoverSeries.ClearIndicators(series);

        _card.Title = lc.Name;
        _hoveredProfiles = profiles;
        var design = profiles is not null ? DesignCard(profiles, lc) : null;
        // A cached solve that finished successfully is drawn at once, with the load rows above the
        // working-state rows.
        if (design is { IsCompletedSuccessfully: true })
        {
            ShowWorkingState(design.Result, LoadRows(lc));
            return;
        }

        // Otherwise only the force and utilisation rows show; a solve still running redraws the
        // card through DesignCard's continuation when it ends.
        _note.Visibility = Visibility.Collapsed;
        _envelopeCard.Show(LoadRows(lc));
        _envelopeCard.Visibility = Visibility.Visible;
        // While the solve for this load case is in flight, the thumbnail slot is held for it.
        if (design is { IsCompleted: false })
        {
            _thumbnails.Reserve();
        }
        else
        {
            // With no profile set, or a solve that did not finish successfully, no thumbnail is
            // asked for.
            _thumbnails.Request(null, null, null);
        }
    }

    /// <summary>
    /// The load case's working state, computed once off the main thread. Keyed by the
    /// profile set and the load case.
    /// </summary>
    internal Task<LoadCaseHoverCard> DesignCard(EnvelopeStrainProfileReader profiles, LoadCasePoint lc)
    {
        // One dictionary per profile set; the table holds the set weakly, so its cached cards go
        // once the set is no longer referenced.
        var cards = _designCards.GetOrCreateValue(profiles);
        // A cached task is returned even while still running, so hovering the same case again
        // starts no second solve.
        if (cards.TryGetValue(lc, out var card)) return card;
        // The section is read once, before the solve starts.
        var section = profiles.Section;
        // The continuation, run on TaskScheduler.Default, queues the redraw on the card's
        // dispatcher; Unwrap flattens the task of that dispatcher operation into the card task
        // itself.
        card = Task.Run(() => SolveOrWithhold(lc, section))
            .ContinueWith(task => _card.Dispatcher.InvokeAsync(() =>
            {
                // Drawn only if the cursor still rests on this load case of this profile set.
                if (_hoveredPoint == lc && _hoveredProfiles == profiles)
                {
                    try { ShowWorkingState(task.Result, LoadRows(lc)); }
                    // A faulting redraw is logged; the card is still returned.
                    catch (Exception ex) { Log.Error(ex, "Redrawing the working state for load case {Case} faulted", lc.Name); }
                }
                // SolveOrWithhold turns a faulting SolveDesignAction into a Withheld card, so this
                // result is a card even when the solve threw.
                return task.Result;
            }).Task, TaskScheduler.Default)
            .Unwrap();
        // Stored before the solve ends, so a second lookup during the solve finds it.
        cards[lc] = card;
        return card;
    }

    private LoadCaseHoverCard SolveOrWithhold(LoadCasePoint lc, ConcreteSection section)
    {
        try { return SolveDesignAction(lc, section); }
        catch (Exception ex)
        {
            Log.Error(ex, "Working-state solve for load case {Case} faulted", lc.Name);
            // The withheld card carries the case name and the sentence shown in the note.
            return new LoadCaseHoverCard.Withheld(lc.Name, "The working state at this load could not be computed.");
        }
    }

    private void ShowControlPoint(EnvelopeStrainProfileReader? profiles, ControlPointMarker marker)
    {
        _card.Title = marker.Name;
        _envelopeCard.Show(marker.Rows);
        InlineMath.SetText(_note, marker.Explanation);
        // An empty explanation collapses the note, leaving only the marker's rows.
        _note.Visibility = marker.Explanation.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        _envelopeCard.Visibility = Visibility.Visible;
        _thumbnails.Request(profiles, marker.Replay, null);
    }

    private void ShowExplanation(string heading, InlineMathProse explanation)
    {
        _card.Title = heading;
        InlineMath.SetText(_note, explanation.Value);
        _note.Visibility = Visibility.Visible;
        _envelopeCard.Visibility = Visibility.Collapsed;
        _thumbnails.Request(null, null, null);
    }

    private void ShowEnvelopePoint(EnvelopeStrainProfileReader? profiles, EnvelopeCurvePoint point, IReadOnlyList<EnvelopeCurvePoint> curve, EnvelopeChartAxes axes)
    {
        var hover = EnvelopeHoverCardProjection.For(point, axes);
        _card.Title = hover.Heading;
        _envelopeCard.Show(hover.Rows);
        _note.Visibility = Visibility.Collapsed;
        _envelopeCard.Visibility = Visibility.Visible;
        // The thumbnail is requested by the point's replay key, along with the profile set and the
        // plane's whole curve.
        _thumbnails.Request(profiles, point.State.ReplayKey, curve);
    }

    private void ShowServiceLoadCase(ObservableCollection<ISeries> series, DesignCheckRun? run, SlsContextPoint point)
    {
        // The ring is drawn again only for a service point other than the one already ringed.
        if (_ringedServiceCase != point) Ring(series, point);
        EnvelopeHoverSeries.ClearIndicators(series);
        var axes = AxisLabels.Interaction_Axes;
        var card = ServiceCard(run, point, axes);
        // With no outcome for the case in the run, only the point's forces show, and the thumbnail
        // slot is held through Reserve, as for a solve in flight.
        if (card is null)
        {
            _card.Title = LoadCaseHoverCardProjection.Title(point.Name, point.LimitState);
            _envelopeCard.Show(LoadCaseHoverCardProjection.ForceRows(point.N_kN, point.Mx_kNm, point.My_kNm, axes));
            _envelopeCard.Visibility = Visibility.Visible;
            _note.Visibility = Visibility.Collapsed;
            _thumbnails.Reserve();
        }
        else
        {
            _card.Title = card.Title;
            ShowWorkingState(card, []);
        }
    }

    /// <summary>
    /// Match needs a value from each arm, so both return true; a void expression body discards it.
    /// </summary>
    private void ShowWorkingState(LoadCaseHoverCard card, IReadOnlyList<EnvelopeHoverRow> lead) => card.Match(
        drawn =>
        {
            // Lead rows, the load case's forces and utilisation, come before the solved rows;
            // service cases pass none.
            _envelopeCard.Show(drawn.Badge, [.. lead, .. drawn.Rows]);
            _envelopeCard.Visibility = Visibility.Visible;
            InlineMath.SetText(_note, drawn.Note ?? "");
            _note.Visibility = drawn.Note is null ? Visibility.Collapsed : Visibility.Visible;
            _thumbnails.Request(drawn.Thumbnail);
            return true;
        },
        withheld =>
        {
            InlineMath.SetText(_note, withheld.Sentence);
            _envelopeCard.Show(lead);
            // With no lead rows, as for a service case, the row card collapses and the sentence
            // stands alone in the note.
            _envelopeCard.Visibility = lead.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            _note.Visibility = Visibility.Visible;
            _thumbnails.Request(null, null, null);
            return true;
        });

    /// <summary>
    /// The working-state card of the load case a hovered service point traces,
    /// built once per outcome of the run.
    /// </summary>
    private LoadCaseHoverCard? ServiceCard(DesignCheckRun? run, SlsContextPoint point, InteractionChartAxes axes)
    {
        // The run's own outcome for the case, with its load case and section.
        if (run?.Inputs is not { Section: { } section } inputs
            || !inputs.CaseOutcomes.TryGetValue(point.Id, out var outcome)
            || inputs.LoadCases.FirstOrDefault(lc => lc.Id == point.Id) is not { } loadCase)
        {
            // Null when there is no run or section, no outcome for the point's id, or no load case
            // with that id.
            return null;
        }

        return _serviceCards.GetValue(outcome, _ =>
            LoadCaseHoverCardProjection.For(loadCase, inputs.State.MemberType, section, outcome, axes));
    }

    /// <summary>Draws the ring on the case shown in the card and on nothing else.</summary>
    private void Ring(ObservableCollection<ISeries> series,
                      SlsContextPoint point)
    {
        // The service point becomes a LoadCasePoint so it can sit in the same hovered series as
        // ordinary load cases.
        var lc = new LoadCasePoint(point.Name, point.X, point.Y, point.N_kN, point.Mx_kNm, point.My_kNm, null);
        var values = HoveredValues(series);
        values.Clear();
        values.Add(lc);
        ((ScatterSeries<LoadCasePoint>)series[5]).Fill = null;
        // Recording the ring as the hovered point lets ClearLoadCaseHover remove it, and makes
        // ShowLoadCase see a different point and redraw with a fill.
        _hoveredPoint = lc;
        _ringedServiceCase = point;
    }

    /// <summary>Nothing is named any more: no point, no envelope indicator, no service ring.</summary>
    private void ClearHover(ObservableCollection<ISeries> series)
    {
        EnvelopeHoverSeries.ClearIndicators(series);
        ClearLoadCaseHover(series);
    }

    /// <summary>
    /// Clears the load-case layer alone, leaving the envelope indicators as they are.
    /// </summary>
    private void ClearLoadCaseHover(ObservableCollection<ISeries> series)
    {
        // Nothing to clear when no point is hovered, so repeated clears leave the series alone.
        if (_hoveredPoint == null) return;
        HoveredValues(series).Clear();
        _hoveredPoint = null;
        _ringedServiceCase = null;
    }

    /// <summary>
    /// The marker fill follows the utilisation band: the settings' warning and failure thresholds
    /// map lc.UtilizationPercent to a colour.
    /// </summary>
    private static void UpdateHoveredSeries(ObservableCollection<ISeries> series, LoadCasePoint lc)
    {
        var values = HoveredValues(series);
        values.Clear();
        values.Add(lc);

        var settings = App.Services.GetRequiredService<IChart3DSettingsService>();
        var fill = MarkerStatus.FillFor(lc.UtilizationPercent, settings.WarningThreshold, settings.FailureThreshold);
        ((ScatterSeries<LoadCasePoint>)series[5]).Fill = new SolidColorPaint(fill);
    }

    /// <summary>
    /// The sixth series of each plane is the hovered-point layer; its values are cast to an
    /// observable collection so they can be replaced in place.
    /// </summary>
    private static ObservableCollection<LoadCasePoint> HoveredValues(ObservableCollection<ISeries> series) =>
        (ObservableCollection<LoadCasePoint>)((ScatterSeries<LoadCasePoint>)series[5]).Values!;

    /// <summary>
    /// Utilisation is stored as a percentage and divided by 100 for the row, so 85 becomes 0.85.
    /// The band is chosen from the percentage against the warning and failure thresholds.
    /// </summary>
    private static IReadOnlyList<EnvelopeHoverRow> LoadRows(LoadCasePoint lc)
    {
        var settings = App.Services.GetRequiredService<IChart3DSettingsService>();
        var forces = LoadCaseHoverCardProjection.ForceRows(lc.N_kN, lc.Mx_kNm, lc.My_kNm, AxisLabels.Interaction_Axes);
        return
        [
            .. forces,
            LoadCaseHoverCardProjection.UtilisationRow(
                lc.UtilizationPercent / 100.0,
                MarkerStatus.BandFor(lc.UtilizationPercent, settings.WarningThreshold, settings.FailureThreshold)),
        ];
    }

    /// <summary>
    /// Placement goes straight through HoverCardPlacement with the stored pointer, so a size change
    /// keeps the card's position rule.
    /// </summary>
    private void Place(Point position)
    {
        _pointer = position;
        HoverCardPlacement.Place(_card.Transform, _card, _chart, position);
        // Once shown, the labels keep clear of the card at its new place.
        if (_presenter.IsShown) KeepLabelsClearOfCard();
    }

    private void KeepLabelsClearOfCard() =>
        // A card that has not been measured yet claims nothing.
        ChartLabelDeclutter.KeepClearOf(_chart,
            _card.ActualWidth > 0 && _card.ActualHeight > 0
                ? new Rect(_card.Transform.X, _card.Transform.Y, _card.ActualWidth, _card.ActualHeight)
                : Rect.Empty);

    /// <summary>
    /// Series of the selected plane, or null without a view model; the presenter's hide callback
    /// uses it.
    /// </summary>
    private ObservableCollection<ISeries>? Series()
    {
        if (_viewModel() is not { } vm) return null;
        return SeriesOf(vm, _plane());
    }

    /// <summary>
    /// Each plane selects its own series, envelope curve, axis labels and floor explanation; each
    /// of these switches covers the same three planes.
    /// </summary>
    private static ObservableCollection<ISeries> SeriesOf(AnalysisChartsViewModel vm, SingleChartType plane) => plane switch
    {
        SingleChartType.MxN => vm.MxNSeries,
        SingleChartType.MyN => vm.MyNSeries,
        SingleChartType.MxMy => vm.MxMySeries,
    };

    private static IReadOnlyList<EnvelopeCurvePoint> CurveOf(AnalysisChartsViewModel vm, SingleChartType plane) => plane switch
    {
        SingleChartType.MxN => vm.EnvelopeHover.MxN,
        SingleChartType.MyN => vm.EnvelopeHover.MyN,
        SingleChartType.MxMy => vm.EnvelopeHover.MxMy,
    };

    private static EnvelopeChartAxes AxesOf(SingleChartType plane) => plane switch
    {
        SingleChartType.MxN => AxisLabels.MhN_Axes,
        SingleChartType.MyN => AxisLabels.MvN_Axes,
        SingleChartType.MxMy => AxisLabels.MhMv_Axes,
    };

    /// <summary>
    /// The MxMy plane has no floor explanation, so ChartHover.At gets null for it.
    /// </summary>
    private static string? FloorOf(AnalysisChartsViewModel vm, SingleChartType plane) => plane switch
    {
        SingleChartType.MxN => vm.CaseContext.MxN.FloorExplanation,
        SingleChartType.MyN => vm.CaseContext.MyN.FloorExplanation,
        SingleChartType.MxMy => null,
    };
}
