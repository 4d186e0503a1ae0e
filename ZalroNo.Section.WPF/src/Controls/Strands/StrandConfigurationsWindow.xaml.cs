using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using ZalroNo.Desktop.Controls;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.WPF.Behaviors;

namespace ZalroNo.Section.WPF.Controls.Strands;

/// <summary>
/// The standalone window over the prestressing strand configurations. It closes on Esc
/// or when the model is no longer open.
/// </summary>
public partial class StrandConfigurationsWindow
{
    private readonly StrandConfigurationsViewModel _viewModel;
    private readonly SingleAssignmentDisposable _closeSubscription = new();

    /// <summary>
    /// Builds the window over its model.
    /// </summary>
    /// <param name="viewModel">The strand configurations model the window browses and may edit.</param>
    /// <exception cref="ArgumentNullException"><paramref name="viewModel"/> is null.</exception>
    public StrandConfigurationsWindow(StrandConfigurationsViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        _viewModel = viewModel;
        InitializeComponent();

        // Keep the window within the work area.
        Width = Math.Min(Width, SystemParameters.WorkArea.Width - 48);
        Height = Math.Min(Height, SystemParameters.WorkArea.Height - 48);

        ConfigurationsPresenter.Content = new StrandConfigurationsView(viewModel);

        // The window shows the model's dialog toasts.
        Toasts.Bind(viewModel.DialogToasts);

        InputBindings.Add(
            new KeyBinding(viewModel.CloseCommand, Key.Escape, ModifierKeys.None));

        // WhenAnyValue emits the current value first, so a model that is already not open closes
        // the window at once; OnClosed has then disposed the holder, which disposes the
        // subscription as it is assigned.
        _closeSubscription.Disposable = viewModel.WhenAnyValue(x => x.IsOpen)
            .Where(isOpen => !isOpen)
            .Subscribe(_ => Close());
    }

    /// <summary>
    /// Shows the window modally over its owner; should showing fail, the model's close
    /// command still runs before the error is rethrown.
    /// </summary>
    /// <param name="owner">The window the dialog sits over.</param>
    /// <param name="viewModel">The strand configurations model the window browses and may edit.</param>
    /// <exception cref="ArgumentNullException"><paramref name="viewModel"/> is null.</exception>
    public static void Show(Window owner, StrandConfigurationsViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        try
        {
            if (owner is not null)
            {
                OutsidePressClosesPopupBehavior.ADialogOpensOver(owner);
            }

            var window = new StrandConfigurationsWindow(viewModel) { Owner = owner };
            // A model that is not open has closed the window already, and a closed window cannot
            // be shown.
            if (viewModel.IsOpen) window.ShowDialog();
        }
        catch
        {
            // The model is closed even when the window never showed, and the bare throw keeps the
            // original stack trace.
            viewModel.CloseCommand.Execute().SubscribeResilient(_ => { });
            throw;
        }
    }

    /// <summary>
    /// Releases the window's subscriptions and content, then runs the model's close command.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected override void OnClosed(EventArgs e)
    {
        // Disposed before the close command below runs, so an IsOpen change it causes no longer
        // calls Close on this closed window.
        _closeSubscription.Dispose();
        Toasts.Unbind();
        ConfigurationsPresenter.Content = null;

        base.OnClosed(e);

        _viewModel.CloseCommand.Execute().SubscribeResilient(_ => { });
    }
}
