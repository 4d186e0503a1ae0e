using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ZalroNo.Section.WPF.Behaviors;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Views.Geometry;
using ReactiveUI;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.Core.Extensions;

namespace ZalroNo.Section.WPF.Windows;

/// <summary>
/// The <see cref="SectionImportViewModel"/>'s host window: shows a
/// <see cref="SectionImportView"/> and closes itself once the view model is no longer open.
/// </summary>
public partial class SectionImportWindow : ShellWindow
{
    private readonly SectionImportViewModel _viewModel;
    private readonly IDisposable _closeSubscription;

    public SectionImportWindow(SectionImportViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        _viewModel = viewModel;

        InitializeComponent();

        // Bounded to the primary screen's work area rather than overflowing it.
        Width = Math.Min(Width, SystemParameters.WorkArea.Width - 48);
        // With a 1040-pixel work area and a designed height of 1200, the result is 992. A designed
        // size that already fits is kept.
        Height = Math.Min(Height, SystemParameters.WorkArea.Height - 48);

        ImportContentPresenter.Content = new SectionImportView { ViewModel = viewModel };

        // Esc routes through the view model's own Cancel command.
        InputBindings.Add(new KeyBinding(viewModel.CancelCommand, Key.Escape, ModifierKeys.None));

        _closeSubscription = viewModel
            .WhenAnyValue(x => x.IsOpen)
            .Where(isOpen => !isOpen)
            .Subscribe(_ => Close());
    }

    /// <summary>
    /// Tells <paramref name="owner"/>'s outside-press behavior that a dialog opens over it, then
    /// shows the window modally; on an unexpected throw the import is cancelled before the
    /// exception is rethrown.
    /// </summary>
    public static void Show(Window owner, SectionImportViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        try
        {
            // A null owner skips the notification, and the dialog opens without an owner.
            if (owner is not null)
            {
                OutsidePressClosesPopupBehavior.ADialogOpensOver(owner);
            }

            // ShowDialog blocks until the window closes; OnClosed cancels the import on every
            // close.
            new SectionImportWindow(viewModel) { Owner = owner }.ShowDialog();
        }
        catch
        {
            // The cancel's outcome is ignored; throw; rethrows the original exception with its
            // stack.
            viewModel.CancelCommand.Execute().SubscribeResilient(_ => { });
            throw;
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Disposed first, so an IsOpen change caused by the cancel below no longer calls Close on
        // this closed window.
        _closeSubscription.Dispose();
        base.OnClosed(e);

        // Any close path - including Alt+F4 or the chrome button - cancels the import.
        _viewModel.CancelCommand.Execute().SubscribeResilient(_ => { });
    }
}
