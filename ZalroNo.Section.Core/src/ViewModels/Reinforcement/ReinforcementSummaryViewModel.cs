/*
 * Turns the reinforcement state and design-check results into four display properties: total bar
 * area, a weight figure, a reinforcement ratio text and the popup behind it. Each property is fed
 * by an Rx pipeline that the constructor builds once, and all of them are held in one
 * CompositeDisposable that Dispose tears down. The ratio text and the popup share one replayed
 * stream.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.UI.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

public partial class ReinforcementSummaryViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();

    [ObservableAsProperty] private string _totalAreaText = "";
    [ObservableAsProperty] private string _totalWeightText = "";
    [ObservableAsProperty] private string _reinforcementRatioText = "";
    [ObservableAsProperty] private PopupContent _reinforcementRatioPopupContent = PopupContent.Empty;

    public ReinforcementSummaryViewModel(StateStore stateStore, IDesignCheckRunProvider designCheckRunProvider)
    {
        // N0 rounds to a whole number using DisplayDecimals.TextNumberFormat, and
        // DistinctUntilChanged skips state pushes that leave the reinforcement record equal.
        _totalAreaTextHelper = stateStore.State
            .Select(s => s.Reinforcement)
            .DistinctUntilChanged()
            .Select(r => r.TotalBarArea_mm2.ToString("N0", DisplayDecimals.TextNumberFormat))
            .ToProperty(this, x => x.TotalAreaText)
            .DisposeWith(_subscriptions);

        // Area times 7850 over 1e6 to two decimals, e.g. 1000 mm² gives 7.85; this text uses the
        // current culture, not TextNumberFormat.
        _totalWeightTextHelper = stateStore.State
            .Select(s => s.Reinforcement)
            .DistinctUntilChanged()
            .Select(r => r.TotalBarArea_mm2)
            .Select(a => $"{a * 7850d / 1e6:F2}")
            .ToProperty(this, x => x.TotalWeightText)
            .DisposeWith(_subscriptions);

        // A run with no Ghost result yields null, which is passed on to the ratio builder; values
        // move to the main thread before combining.
        var minError = designCheckRunProvider.Results
            .Select(c => c.Ghost?.Rich.MinReinforcement)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler);

        // CombineLatest emits nothing until both state and check results have produced a value;
        // Replay(1).RefCount() lets both properties below share one subscription and the latest
        // envelope.
        var envelope = stateStore.State
            .Select(s => new { s.Geometry.Area_mm2, Total = TotalBarArea_mm2(s.Reinforcement) })
            .DistinctUntilChanged()
            .CombineLatest(minError, (r, m) => new { Envelope = ReinforcementPopupBuilder.Ratio(r.Total, r.Area_mm2, m), Input = m })
            .Replay(1).RefCount();

        _reinforcementRatioTextHelper = envelope
            .Select(r => ReinforcementPopupBuilder.RatioText(r.Envelope))
            .ToProperty(this, x => x.ReinforcementRatioText)
            .DisposeWith(_subscriptions);

        _reinforcementRatioPopupContentHelper = envelope
            .Select(r => ReinforcementPopupBuilder.BuildRatio(r.Envelope, r.Input ))
            .ToProperty(this, x => x.ReinforcementRatioPopupContent)
            .DisposeWith(_subscriptions);
    }

    public void Dispose() => _subscriptions.Dispose();
    internal static double TotalBarArea_mm2(ReinforcementState r) => r.TotalBarArea_mm2;
}
