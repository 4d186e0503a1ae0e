/*
 * Base class for window view models that persist an always-on-top flag under a preference key
 * supplied by the caller. The constructor loads the stored value, defaulting to false, into
 * IsAlwaysOnTop and writes each later change back to storage. ToggleAlwaysOnTopCommand flips the
 * flag.
 */
using BeamEC2.WPF.Services;

namespace BeamEC2.WPF.ViewModels;

public abstract class WindowViewModelBase : ViewModelBase
{
    private readonly IPreferencesService _preferencesService;
    private readonly string _preferenceKey;

    protected WindowViewModelBase(
        IPreferencesService preferencesService,
        string preferenceKey,
        string title = ""
        ) : base(title)
    {
        _preferencesService = preferencesService ?? throw new ArgumentNullException(nameof(preferencesService));
        _preferenceKey = preferenceKey ?? throw new ArgumentNullException(nameof(preferenceKey));

        ToggleAlwaysOnTopCommand = ReactiveCommand.Create(() => { IsAlwaysOnTop = !IsAlwaysOnTop; });

        // Initialize AlwaysOnTop preference
        Observable.FromAsync(async () => await _preferencesService.GetPreference(_preferenceKey, false))
            .Do(value => IsAlwaysOnTop = value)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe();

        // Save AlwaysOnTop preference
        this.WhenAnyValue(x => x.IsAlwaysOnTop)
            .Skip(1)
            .SelectMany(async value =>
            {
                // Skip(1) drops the value that WhenAnyValue emits on subscription, so the initial
                // false is not saved. The loaded value, assigned in Do, counts as a later change
                // and is written back to the same key.
                await _preferencesService.SetPreference(_preferenceKey, value);
                return value;
            })
            .Subscribe();
    }

    [Reactive] public bool IsAlwaysOnTop { get; set; }

    public ReactiveCommand<Unit, Unit> ToggleAlwaysOnTopCommand { get; }
}
