using System.Reactive.Disposables;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>The steel rates a design profile saves — the CO₂ and cost sources, read back with
/// <see cref="SteelCo2RateViewModel.Source"/> / <see cref="SteelCostRateViewModel.Source"/>.</summary>
public sealed class SteelRatesViewModel : IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();

    public SteelRatesViewModel()
    {
        Co2 = new SteelCo2RateViewModel();
        Cost = new SteelCostRateViewModel();
        // Both children are owned here. Disposing this view model disposes them and ends their
        // rebuild pipelines.
        _subscriptions.Add(Co2);
        _subscriptions.Add(Cost);
    }

    public SteelCo2RateViewModel Co2 { get; }

    public SteelCostRateViewModel Cost { get; }

    public void Dispose() => _subscriptions.Dispose();
}
