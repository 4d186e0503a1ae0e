/*
 * Mirrors the beam model's spans and supports into UI-bound collections of per-item view models,
 * derives column-visibility flags, and exposes commands that add and remove spans and supports
 * through SpanService. Whenever ModelService emits a new BeamModel.Spans or Supports value, the
 * items are reloaded into a keyed cache, and a separate ID cache is diffed against them so that
 * only IDs that appeared or vanished create or dispose child view models. Each child watches its
 * own key in the item cache, so a replaced object reaches the existing child instead of rebuilding
 * it. BaselineEdge is kept in step with SpanService in both directions.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Analysis;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Model;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;

using DynamicData;
using DynamicData.Binding;

using FluentValidation;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Serilog;

using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;


using Splat;

using UnitsNet;



namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class SpansViewModel : ValidatableViewModelBase
{


    public SpanService SpanService { get; }
    public ModelService ModelService { get; }

    public SettingsService SettingsService { get; }

    public ReactiveCommand<Unit, Unit> AddSpanCommand { get; }
    public ReactiveCommand<Unit, Unit> AddMultipleSpansCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmAddMultipleSpansCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelAddMultipleSpansCommand { get; }
    public ReactiveCommand<Span, Unit> RemoveSpanCommand { get; }
    public ReactiveCommand<Support, Unit> RemoveSupportCommand { get; set; }

    private readonly ReadOnlyObservableCollection<SpanViewModel> _spanViewModels;
    public ReadOnlyObservableCollection<SpanViewModel> Spans => _spanViewModels;

    private readonly ReadOnlyObservableCollection<SupportViewModel> _supportViewModels;
    public ReadOnlyObservableCollection<SupportViewModel> SupportViewModels => _supportViewModels;

    [ObservableAsProperty] public bool HasAnySpringSupports { get; }

    [ObservableAsProperty] public bool HasAnySpans { get; }

    /// <summary>
    /// Holds TopFlat only until SpanService emits its own value; the subscription at the end of the
    /// constructor writes this field directly.
    /// </summary>
    private BeamEC2.Core.Domain.BaselineEdge _baselineEdge = BaselineEdge.TopFlat;
    /// <summary>
    /// Changes coming from SpanService write the field and raise the notification without passing
    /// through this setter, so an incoming value is not pushed back to SpanService and does not
    /// trigger another model refresh.
    /// </summary>
    public BeamEC2.Core.Domain.BaselineEdge BaselineEdge
    {
        get => _baselineEdge;
        set
        {
            this.RaiseAndSetIfChanged(ref _baselineEdge, value);
            SpanService.BaselineEdge = value;
            ModelService.RefreshModel(baselineEdge: value);
        }
    }

    [ObservableAsProperty] public bool HasVaryingHeights { get; }
    [ObservableAsProperty] public bool HasVaryingRigidities { get; }
    [ObservableAsProperty] public bool IsHeightColumnVisible { get; }
    [ObservableAsProperty] public bool IsRigidityColumnVisible { get; }
    [ObservableAsProperty] public bool HasRedistributedSupports { get; }
    [ObservableAsProperty] public bool IsMomentRedistributionColumnVisible { get; }

    [Reactive] public bool IsSpansAdvancedOptionsVisible { get; set; }
    [Reactive] public bool IsSupportsAdvancedOptionsVisible { get; set; }

    [Reactive] public Span? SelectedSpan { get; set; }

    [Reactive] public bool IsAddMultipleSpansPopupOpen { get; set; }
    private string _multipleSpansInput = string.Empty;

    /// <summary>
    /// Raising validation on every edit re-runs MultipleSpansValidator;
    /// ConfirmAddMultipleSpansCommand is created with the base class's isValid, so it tracks this
    /// input.
    /// </summary>
    public string MultipleSpansInput
    {
        get => _multipleSpansInput;
        set
        {
            this.RaiseAndSetIfChanged(ref _multipleSpansInput, value);
            RaiseValidation(nameof(MultipleSpansInput));
        }
    }


    /// <summary>
    /// A null service falls back to the Splat locator; the ! only silences the nullable warning and
    /// adds no check.
    /// </summary>
    public SpansViewModel(SpanService? spanService = null, ModelService? modelService = null, SettingsService? settingsService = null)
    : base(new MultipleSpansValidator(), nameof(Spans))
    {
        SpanService = spanService ?? Locator.Current.GetService<SpanService>()!;
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;

        // The item cache holds the current objects, and the ID cache holds only their keys; child
        // view models are built from the ID cache, so replacing an object under the same key does
        // not recreate its view model.
        var spans = new SourceCache<Span, Guid>(x => x.Id);
        var spanIds = new SourceCache<Guid, Guid>(x => x);

        ModelService.WhenAnyValue(x => x.BeamModel.Spans)
            .Do(newSpans =>
            {
                // Clear and re-add run inside one Edit, so they form a single change set, and
                // WatchValue for a key that is still present receives the new object.
                spans.Edit(innerList =>
                {
                    innerList.Clear();
                    innerList.AddOrUpdate(newSpans);
                });

                var newIds = newSpans.Select(s => s.Id).ToList();

                // This diff keeps existing children: for old IDs {A,B} and new IDs {B,C}, C is
                // added, A is removed, and B's view model stays and receives B's new object
                // through WatchValue.
                foreach (var newId in newIds.Where(x => !spanIds.Items.Contains(x)))
                {
                    spanIds.AddOrUpdate(newId);
                }

                foreach (var oldId in spanIds.Items.Where(x => !newIds.Contains(x)))
                {
                    spanIds.RemoveKey(oldId);
                }
            })
            .Subscribe(a => { }, ex => Log.Error(ex.Message));


        // Marshalling to the main thread keeps the bound collection on the UI thread; DisposeMany
        // disposes each child view model once its ID is removed.
        spanIds.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(spanId => new SpanViewModel(
                spans.WatchValue(spanId),   // watch mutable source
                SpanService, SettingsService, ModelService))
            .Bind(out _spanViewModels)
            .DisposeMany()
            .Subscribe(a => { }, ex => Log.Error(ex.Message));

        // Support binding
        var supports = new SourceCache<Support, Guid>(x => x.Id);
        var supportIds = new SourceCache<Guid, Guid>(x => x);

        ModelService.WhenAnyValue(x => x.BeamModel.Supports)
            .Do(newSupports =>
            {
                var newIds = newSupports.Select(s => s.Id).ToList();  // ← materialize once

                supports.Edit(innerList =>
                {
                    innerList.Clear();
                    innerList.AddOrUpdate(newSupports);
                });

                foreach (Guid newId in newIds.Where(newId => !supportIds.Items.Contains(newId)))
                {
                    supportIds.AddOrUpdate(newId);
                }

                // Same removal step as for spans: IDs missing from the new support list drop their
                // SupportViewModel.
                foreach (Guid oldId in supportIds.Items)
                {
                    if (!newIds.Contains(oldId))
                    {
                        supportIds.RemoveKey(oldId);
                    }
                }
            })
            .Subscribe(a => { }, ex => Log.Error(ex.Message));


        supportIds.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(supportId => new SupportViewModel(
                supports.WatchValue(supportId),  // ← live binding on source!
                SpanService, SettingsService))
            .Bind(out _supportViewModels)
            .DisposeMany()
            .Subscribe(a => { }, ex => Log.Error(ex.Message));

        // The new span takes the most common existing length. Reverse makes the latest spans
        // appear first, GroupBy keeps first-appearance order and OrderByDescending is stable, so
        // ties go to the most recent length: for 5000, 6000, 5000, 6000 both counts are 2 and 6000
        // wins. An empty beam uses 6000 mm, and any result is raised to at least 200 mm.
        AddSpanCommand = CreateObservableCommand(() =>
        {
            var spanLength = ModelService.BeamModel.Spans.Any() ?
                ModelService.BeamModel.Spans.Reverse().GroupBy(span => span.Length).OrderByDescending(gp => gp.Count()).First().Key :
                6000.Millimeters();

            SpanService.AddSpan(UnitMath.Max(200.Millimeters(), spanLength));
            // Relies on the new span being the last item in SpanService.Spans.
            SelectedSpan = SpanService.Spans.Last();
        }, nameof(AddSpanCommand));

        AddMultipleSpansCommand = CreateObservableCommand(() => IsAddMultipleSpansPopupOpen = true, nameof(AddMultipleSpansCommand));

        // If no part of the input parses to a usable length, nothing is added and the popup stays
        // open with its text intact.
        ConfirmAddMultipleSpansCommand = CreateObservableCommand(() =>
        {
            var lengths = ParseSpanLengths(MultipleSpansInput);

            if (lengths.Any())
            {
                SpanService.AddMultipleSpans(lengths);
                SelectedSpan = SpanService.Spans.LastOrDefault();
                IsAddMultipleSpansPopupOpen = false;
                MultipleSpansInput = string.Empty;
            }
        }, nameof(ConfirmAddMultipleSpansCommand), isValid);

        CancelAddMultipleSpansCommand = CreateObservableCommand(() =>
        {
            IsAddMultipleSpansPopupOpen = false;
            MultipleSpansInput = string.Empty;
        }, nameof(CancelAddMultipleSpansCommand));

        RemoveSpanCommand = this.CreateObservableCommand<Span>(RemoveSpan, nameof(RemoveSpanCommand));
        RemoveSupportCommand = this.CreateObservableCommand<Support>(RemoveSupport, nameof(RemoveSupportCommand));

        // With useScheduler false, these properties update synchronously on whichever thread the
        // model stream emits.
        ModelService.WhenAnyValue(x => x.BeamModel.Spans)
            .Select(s => s.Count > 0)
            .ToPropertyEx(this, x => x.HasAnySpans, useScheduler: false);

        ModelService.WhenAnyValue(x => x.BeamModel.Supports)
            .Select(sups => sups.Any(s => s.SupportType == SupportType.Spring))
            .ToPropertyEx(this, x => x.HasAnySpringSupports, useScheduler: false);

        var spanGeoProps = ModelService.WhenAnyValue(
                x => x.BeamModel.Spans)
            .Select(s => s.Any(span => span.HasVaryingHeights()))
            .ToPropertyEx(this, x => x.HasVaryingHeights, useScheduler: false);

        // A span counts as having varying rigidity when either end's connection ratio is below 1.
        var spanStiffProps = ModelService.WhenAnyValue(
                x => x.BeamModel.Spans)
            .Select(s => s.Any(span =>
                span.LeftEndConnectionRigidityRatio < 1d ||
                span.RightEndConnectionRigidityRatio < 1d))
            .ToPropertyEx(this, x => x.HasVaryingRigidities, useScheduler: false);

        // Any factor other than exactly 1 means that support has redistribution applied.
        var supportProps = ModelService.WhenAnyValue(
                x => x.BeamModel.Supports)
            .Select(sups => sups.Any(s => s.MomentRedistributionFactor != 1d))
            .ToPropertyEx(this, x => x.HasRedistributedSupports, useScheduler: false);


        // Span changes can alter whether a support may redistribute moment, so every current
        // support view model is refreshed on the UI thread.
        ModelService.WhenAnyValue(x => x.BeamModel.Spans)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                foreach (SupportViewModel svm in SupportViewModels)
                {
                    svm.RefreshCanRedistributeMoment();
                }
            }, ex => Log.Error(ex.Message));

        // Each column is visible either when the user opens the advanced options or when the data
        // already uses a non-default value, so a column that holds such values cannot be hidden.
        _ = this.WhenAnyValue(
            x => x.IsSupportsAdvancedOptionsVisible,
            x => x.HasRedistributedSupports,
            (adv, hasRedistributed) => adv || hasRedistributed)
            .ToPropertyEx(this, x => x.IsMomentRedistributionColumnVisible, useScheduler: false);

        _ = this.WhenAnyValue(
            x => x.IsSpansAdvancedOptionsVisible,
            x => x.HasVaryingHeights,
            (adv, hasVarying) => adv || hasVarying)
            .ToPropertyEx(this, x => x.IsHeightColumnVisible, useScheduler: false);

        _ = this.WhenAnyValue(
            x => x.IsSpansAdvancedOptionsVisible,
            x => x.HasVaryingRigidities,
            (adv, hasVarying) => adv || hasVarying)
            .ToPropertyEx(this, x => x.IsRigidityColumnVisible, useScheduler: false);

        // Writes the field and raises the change notification directly instead of using the
        // property setter.
        SpanService.WhenAnyValue(x => x.BaselineEdge)
            .Do(edge =>  _baselineEdge = edge)
            .Do(_ => this.RaisePropertyChanged(nameof(BaselineEdge)))
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
    }

    /// <summary>
    /// Splits on commas, semicolons and spaces and parses with the invariant culture, so '.' is the
    /// only decimal mark. NumberStyles.Float accepts exponents. Entries that fail to parse or are
    /// below 100 mm are dropped silently: "6000, 4500;abc 50 7.5e3" yields 6000, 4500 and 7500 mm.
    /// </summary>
    private IEnumerable<Length> ParseSpanLengths(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return Array.Empty<Length>();
        }

        string[] parts = input.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var validLengths = new List<Length>();

        foreach (string part in parts)
        {
            if (double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double mm) && mm >= 100)
            {
                validLengths.Add(Length.FromMillimeters(mm));
            }
        }

        return validLengths;
    }




    /// <summary>
    /// Only asks SpanService to remove the span; the Spans collection changes when the model stream
    /// emits the new list.
    /// </summary>
    private void RemoveSpan(Span span)
    {
        SpanService.RemoveSpan(span);
    }

    /// <summary>
    /// As with spans, the SupportViewModels collection updates from the model's Supports stream
    /// rather than here.
    /// </summary>
    private void RemoveSupport(Support support)
    {
        SpanService.RemoveSupport(support);
    }
}
