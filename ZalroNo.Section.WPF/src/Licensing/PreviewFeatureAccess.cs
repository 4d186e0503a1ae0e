using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Licensing.Features;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>The preview features the vendor has opened to this user.</summary>
/// <param name="PrecastElement">Whether the Precast Element editor is open.</param>
public sealed record PreviewFeatures(bool PrecastElement)
{
    /// <summary>The granted feature name that opens the Precast Element editor.</summary>
    public const string PrecastElementFeature = "PrecastElement";

    /// <summary>Nothing granted.</summary>
    public static PreviewFeatures None { get; } = new(false);

    /// <summary>The previews a granted set opens; null (never heard) opens none.</summary>
    public static PreviewFeatures From(IReadOnlySet<string>? granted) =>
        new(granted?.Contains(PrecastElementFeature) == true);
}

/// <summary>
/// Which preview features this launch may show: what the vendor last granted, read from the cache
/// at once and asked again at launch.
/// </summary>
public sealed class PreviewFeatureAccess
{
    private readonly GrantedFeatures _granted;
    private readonly BehaviorSubject<PreviewFeatures> _current;

    private PreviewFeatureAccess(GrantedFeatures granted)
    {
        _granted = granted;
        _current = new BehaviorSubject<PreviewFeatures>(PreviewFeatures.From(granted.Cached));
    }

    /// <summary>Access decided by the vendor's feature grants.</summary>
    public static PreviewFeatureAccess AskingTheVendor(GrantedFeatures granted) => new(granted);

    /// <summary>The previews open now.</summary>
    public PreviewFeatures Current => _current.Value;

    /// <summary>The current previews first, then each change.</summary>
    public IObservable<PreviewFeatures> Granted => _current.DistinctUntilChanged();

    /// <summary>Asks the vendor once; an unreachable vendor leaves the cached answer in force.</summary>
    public async Task AskAtLaunchAsync(CancellationToken cancellationToken)
    {
        var granted = await _granted.RefreshAsync(cancellationToken).ConfigureAwait(false);
        _current.OnNext(PreviewFeatures.From(granted));
    }
}
