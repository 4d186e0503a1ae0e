using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;

using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// ComboBox-flavoured binding for ViewModel-provided enumerations.
/// </summary>
/// <remarks>
/// <para>
/// Sibling of <see cref="SegmentedChoiceBinding"/> — same shape, but the
/// View is an <see cref="ComboBox"/> instead of a
/// <see cref="ZalroNo.UI.Controls.SegmentedRadioGroup"/>. Kept as a
/// separate helper rather than overloaded on the View type so each
/// binding's intent stays explicit; the logic is short enough that the
/// small duplication is more readable than a generic
/// dispatch.
/// </para>
/// </remarks>
internal static class ComboBoxChoiceBinding
{
    /// <summary>
    /// Binds <paramref name="combo"/> to the choice list produced by
    /// <paramref name="options"/>. The list is recomputed every time the View's
    /// <c>DataContext</c> or any property <paramref name="options"/> observes
    /// changes.
    /// </summary>
    /// <typeparam name="TViewModel">The DataContext type.</typeparam>
    /// <typeparam name="TOption">The ViewModel choice-option type.</typeparam>
    /// <typeparam name="TValue">The bound value type.</typeparam>
    /// <param name="combo">The View control to bind.</param>
    /// <param name="options">Selector for the reactive choice stream.</param>
    /// <param name="valueOf">Extracts the bound value from one choice option.</param>
    /// <param name="command">Selector for the ViewModel command invoked on confirmed picks.</param>
    public static void BindOptions<TViewModel, TOption, TValue>(
        ComboBox combo,
        Func<TViewModel, IObservable<ImmutableArray<TOption>>> options,
        Func<TOption, TValue> valueOf,
        Func<TViewModel, ICommand> command)
        where TViewModel : class
        where TOption : class, IChoiceOption
    {
        // Set while SetSelected writes SelectedValue, so the SelectionChanged that write raises is
        // not taken as a user pick and fed back to the command.
        var updating = false;
        var choices = ImmutableArray<TOption>.Empty;

        void SetSelected()
        {
            updating = true;
            try
            {
                // If no option is selected, the combo is cleared to show nothing.
                var selected = choices.FirstOrDefault(choice => choice.IsSelected);

                combo.SelectedValue = selected is null
                    ? null
                    : valueOf(selected);
            }
            finally
            {
                updating = false;
            }
        }

        combo.WhenAnyValue(view => view.DataContext)
            .Select(value =>
            {
                // A DataContext of another type, or null, clears the choices. Switch drops the
                // previous view model's stream, so a stale list cannot overwrite the current one.
                if (value is not TViewModel viewModel)
                    return Observable.Return(ImmutableArray<TOption>.Empty);

                return options(viewModel);
            })
            .Switch()
            .Subscribe(next =>
            {
                // A default ImmutableArray throws when enumerated, so it is treated as empty.
                choices = next.IsDefault ? ImmutableArray<TOption>.Empty : next;

                SetSelected();
            });

        combo.SelectionChanged += (_, _) =>
        {
            // A cleared selection, whether null or of another type, never reaches the command.
            if (updating || combo.SelectedValue is not TValue value)
                return;

            if (combo.DataContext is TViewModel viewModel)
            {
                var option = choices.FirstOrDefault(choice => EqualityComparer<TValue>.Default.Equals(valueOf(choice), value));

                // Re-picking the option that is already selected does not run the command.
                if (option is { IsSelected: false } &&
                    command(viewModel) is { } selectCommand &&
                    selectCommand.CanExecute(option))
                    selectCommand.Execute(option);
            }

            // Always resyncs, so a pick the command refuses or cannot execute reverts to the
            // ViewModel's selection.
            SetSelected();
        };
    }
}
