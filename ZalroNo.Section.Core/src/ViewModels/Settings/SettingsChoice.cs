/*
 * A setting chosen from a fixed option list, whose selection mirrors the value pushed by inForce
 * rather than the user's clicks. SelectCommand and the SelectedKey setter both send a chosen value
 * to apply. The shown marks change only when inForce next emits, which then re-marks every option
 * and refreshes the derived selection properties. Dispose ends the inForce subscription.
 */
using System.Collections;
using System.Reactive;
using System.Windows.Input;

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Settings;

/// <summary>
/// A setting picked from a fixed list of options. The option in force is
/// followed from <c>inForce</c>; picking an available, unselected option
/// hands its value to <c>apply</c>.
/// </summary>
public sealed class SettingsChoice<T> : ReactiveObject, ISettingsChoice, IDisposable
{
    private readonly IDisposable _sync;
    private readonly IEqualityComparer<T> _comparer;

    public SettingsChoice(string title, string description, IReadOnlyList<SettingsChoiceOption<T>> options,
        IObservable<T> inForce, Action<T> apply, IEqualityComparer<T>? comparer = null)
    {
        Title = title;
        Description = description;
        Options = options;
        // With no comparer passed, the type's default equality is used.
        _comparer = comparer ?? EqualityComparer<T>.Default;

        SelectCommand = ReactiveCommand.Create<SettingsChoiceOption>(option =>
        {
            // Options of another type, unavailable options and the current selection are ignored,
            // so apply is not called again for a value already in force.
            if (option is SettingsChoiceOption<T> typed && option.IsAvailable && !option.IsSelected)
            {
                apply(typed.Value);
            }
        });

        // If the emitted value matches no option, none is selected and SelectedOption becomes
        // null. If several match, SelectedOption returns the first.
        _sync = inForce.Subscribe(value =>
        {
            foreach (SettingsChoiceOption<T> option in Options)
            {
                option.IsSelected = _comparer.Equals(option.Value, value);
            }

            // These properties are computed from IsSelected, so they must be raised by hand after
            // each sync.
            this.RaisePropertyChanged(nameof(SelectedOption));
            this.RaisePropertyChanged(nameof(SelectedKey));
            this.RaisePropertyChanged(nameof(SelectedDescription));
        });
    }

    public string Title { get; }

    public string Description { get; }

    public IReadOnlyList<SettingsChoiceOption<T>> Options { get; }

    public ReactiveCommand<SettingsChoiceOption, Unit> SelectCommand { get; }

    public SettingsChoiceOption<T>? SelectedOption => Options.FirstOrDefault(o => o.IsSelected);

    public string? SelectedKey
    {
        get => SelectedOption?.Key;
        set
        {
            // An unknown key is ignored. A null value matches the first option whose Key is null.
            SettingsChoiceOption<T>? option = Options.FirstOrDefault(o => o.Key == value);
            if (option is not null)
            {
                // A ReactiveCommand's Execute runs only when subscribed to, so the subscription is
                // what triggers apply.
                SelectCommand.Execute(option).Subscribe();
            }
        }
    }

    public string? SelectedDescription => SelectedOption?.Description;

    IEnumerable ISettingsChoice.Options => Options;

    ICommand ISettingsChoice.SelectCommand => SelectCommand;

    public void Dispose() => _sync.Dispose();
}
