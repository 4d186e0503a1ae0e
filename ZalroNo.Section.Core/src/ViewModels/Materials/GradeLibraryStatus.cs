using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using ZalroNo.Desktop.Notifications;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// Keeps the one truthful notice about the saved grade library on screen, and performs
/// the recovery the user chooses from it.
/// </summary>
/// <remarks>
/// The notice is read again whenever the grade catalogue changes. The recovery the banner
/// offers is performed through <see cref="IGradeLibraryRecovery"/>, and its outcome is
/// reported through the toast service when one is present.
/// </remarks>
public sealed partial class GradeLibraryStatus : ReactiveObject, IDisposable
{
    private readonly IGradeCatalog _catalog;
    private readonly IGradeLibraryRecovery _library;
    private readonly Func<GradeLibraryBanner> _readBanner;
    private readonly IToastService? _toasts;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly BehaviorSubject<Unit> _provenanceStale = new(Unit.Default);

    /// <param name="catalog">The live grade catalogue, whose changes drive the notice.</param>
    /// <param name="library">The recovery the banner's actions are performed through.</param>
    /// <param name="toasts">The toast service confirming or reporting recovery, when one is present.</param>
    /// <param name="readBanner">Reads the current notice from the catalogue.</param>
    public GradeLibraryStatus(
        IGradeCatalog catalog,
        IGradeLibraryRecovery library,
        IToastService? toasts,
        Func<GradeLibraryBanner> readBanner)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(readBanner);

        _catalog = catalog;
        _library = library;
        _readBanner = readBanner;
        _toasts = toasts;
        Banner = readBanner();

        _catalog.GradesChanged += OnGradesChanged;
        _subscriptions.Add(Disposable.Create(() => _catalog.GradesChanged -= OnGradesChanged));
    }

    /// <summary>Current notice about the saved grade library, or <see langword="null"/> when nothing needs saying.</summary>
    [Reactive]
    private GradeLibraryBanner? _banner;

    /// <summary>
    /// Fires whenever the catalogue's grades change, and once to each new subscriber.
    /// </summary>
    public IObservable<Unit> ProvenanceStale => _provenanceStale;

    /// <summary>Carries out the recovery the banner currently offers.</summary>
    [ReactiveCommand]
    private void RunBannerAction()
    {
        if (GradeLibraryBannerActions.Run(Banner?.Action, _library) is { } outcome)
            _toasts?.Show(outcome.Message, outcome.Kind);

        Banner = _readBanner();
    }

    private void OnGradesChanged()
    {
        Banner = _readBanner();
        _provenanceStale.OnNext(Unit.Default);
    }

    public void Dispose() => _subscriptions.Dispose();
}
