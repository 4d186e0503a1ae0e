using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.DesignCodes.Sustainability;
using ZalroNo.Section.Core.Models.Design;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>Editable view for the design steel rate's CO₂ source. Which source the user chooses
/// (<see cref="SteelCo2SourceKind"/>) and a custom figure are plain reactive fields; the model's <see cref="SteelCo2Source"/> is
/// rebuilt from them, and <see cref="Load"/> gives a freshly opened profile its initial fields.
/// Set <see cref="Source"/> only from <see cref="Load"/>.</summary>
public partial class SteelCo2RateViewModel : ReactiveObject, IDisposable
{
    [Reactive]
    private SteelCo2SourceKind _sourceKind;

    [Reactive]
    private BoverketSteelQuality _quality = BoverketSteelQuality.Typical;

    [Reactive]
    private double? _customPerTon;

    private readonly CompositeDisposable _subscriptions = new();

    public SteelCo2RateViewModel()
    {
        // Source is assigned on the main thread, so bindings to it update there even when an input
        // changes elsewhere.
        var uiScheduler = RxSchedulers.MainThreadScheduler;

        // Rebuild the source whenever an input changes. Skip the initial emission so a profile's
        // Source is not overwritten by the default before Load assigns it. DistinctUntilChanged
        // dedupes.
        _ = this.WhenAnyValue(x => x.SourceKind, x => x.Quality, x => x.CustomPerTon, (_, _, _) => Build())
            .Skip(1)
            .DistinctUntilChanged()
            .ObserveOn(uiScheduler)
            .Subscribe(s => Source = s)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// This value holds until the first input change or Load replaces it.
    /// </summary>
    [Reactive]
    private SteelCo2Source _source = SteelCo2Source.SwedishDefault;

    /// <summary>Assigns a freshly opened profile's source to the editable fields without
    /// rebuilding it.</summary>
    public void Load(SteelCo2Source source)
    {
        Source = source;
        // Any other source leaves the fields as they were.
        switch (source)
        {
            case SteelCo2Source.Boverket sd:
                SourceKind = SteelCo2SourceKind.Boverket;
                Quality = sd.Quality;
                break;
            // The customer's own factor is carried back into the field. CustomPerTon is tonnes;
            // the store's is kg.
            case SteelCo2Source.Custom c:
                SourceKind = SteelCo2SourceKind.Custom;
                // A stored 0.45 per kg shows in the field as 450 per tonne.
                CustomPerTon = c.Co2PerKg * 1000;
                break;
            case SteelCo2Source.CustomNotEntered:
                SourceKind = SteelCo2SourceKind.Custom;
                CustomPerTon = null;
                break;
        }
    }

    /// <summary>
    /// There is no default arm, so a SourceKind outside these two throws SwitchExpressionException.
    /// </summary>
    private SteelCo2Source Build() => SourceKind switch
    {
        SteelCo2SourceKind.Boverket => new SteelCo2Source.Boverket(Quality),
        SteelCo2SourceKind.Custom => SteelCo2Source.Entered(CustomPerTon / 1000),
    };

    public void Dispose() => _subscriptions.Dispose();
}
