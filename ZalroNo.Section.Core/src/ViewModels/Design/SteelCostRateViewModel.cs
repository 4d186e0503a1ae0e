using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Models.Design;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// Editable view for the design steel rate's cost source. Auto-generates reactive properties for
/// <see cref="Kind"/> and <see cref="CustomPerKg"/> and rebuilds the resolved
/// model source; <see cref="Load"/> gives a freshly opened profile its initial fields.
/// Set <see cref="Source"/> only from <see cref="Load"/>.
/// </summary>
public partial class SteelCostRateViewModel : ReactiveObject, IDisposable
{
    [Reactive]
    private CostSourceKind _kind;

    [Reactive]
    private double? _customPerKg;

    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>Rebuilds <see cref="Source"/> whenever either input changes — see <see cref="SteelCo2RateViewModel.SteelCo2RateViewModel"/>
    /// for why the initial emission is skipped and deduped instead of seeded.</summary>
    public SteelCostRateViewModel()
    {
        // As in the CO₂ rate, Source is assigned on the main thread.
        var uiScheduler = RxSchedulers.MainThreadScheduler;

        _ = this.WhenAnyValue(x => x.Kind, x => x.CustomPerKg, (_, _) => Build())
            .Skip(1)
            .DistinctUntilChanged()
            .ObserveOn(uiScheduler)
            .Subscribe(s => Source = s)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// This value holds until an input change or Load replaces it.
    /// </summary>
    [Reactive]
    private SteelCostSource _source = SteelCostSource.Default;

    /// <summary>Assigns a freshly opened profile's cost source to the editable fields without
    /// rebuilding it. A custom rate is carried back into its field.</summary>
    public void Load(SteelCostSource source)
    {
        Source = source;
        // Any other source leaves Kind and CustomPerKg unchanged.
        switch (source)
        {
            case SteelCostSource.Seeded:
                Kind = CostSourceKind.Seeded;
                break;
            case SteelCostSource.Custom c:
                Kind = CostSourceKind.Custom;
                // Both sides are per kg, so the figure is copied without conversion, unlike the
                // CO₂ rate.
                CustomPerKg = c.CostPerKg;
                break;
            case SteelCostSource.CustomNotEntered:
                Kind = CostSourceKind.Custom;
                CustomPerKg = null;
                break;
        }
    }

    /// <summary>
    /// There is no default arm, so a Kind other than these two throws SwitchExpressionException.
    /// </summary>
    private SteelCostSource Build() => Kind switch
    {
        CostSourceKind.Seeded => SteelCostSource.Default,
        CostSourceKind.Custom => SteelCostSource.Entered(CustomPerKg),
    };

    public void Dispose() => _subscriptions.Dispose();
}
