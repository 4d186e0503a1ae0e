using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.WPF.Views.Dialogs;

namespace ZalroNo.Section.WPF.Controls.Strands;

/// <summary>
/// The strands dialog's body: the configuration table with its steps for choosing,
/// importing, reading a drawing, exporting, placing, renaming and saving.
/// </summary>
public partial class StrandConfigurationsView
{
    private readonly StrandConfigurationsViewModel _viewModel;

    /// <summary>
    /// Builds the view over its model and lays the save step out.
    /// </summary>
    /// <param name="viewModel">The strands dialog's model.</param>
    /// <exception cref="ArgumentNullException"><paramref name="viewModel"/> is null.</exception>
    public StrandConfigurationsView(StrandConfigurationsViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        _viewModel = viewModel;
        // The data context is set before InitializeComponent so the markup's bindings resolve
        // against the model from the first pass.
        DataContext = viewModel;

        InitializeComponent();

        // The save step hosts the pattern-save content, sized by its container.
        SaveStep.Content = new SaveStrandPatternContent(viewModel.SavePattern) { Width = double.NaN };

        // Paste gestures route here. Paste is disabled while the model is saving, and marking the
        // event handled stops it bubbling on to outer paste handlers.
        CommandBindings.Add(new CommandBinding(
            ApplicationCommands.Paste,
            (_, e) =>
            {
                PasteFromTheClipboard(viewModel);
                e.Handled = true;
            },
            (_, e) => e.CanExecute = !viewModel.IsSaving));

        // Focus the rename box and select its text whenever it becomes visible.
        RenameBox.IsVisibleChanged += (_, _) =>
        {
            if (!RenameBox.IsVisible)
            {
                return;
            }

            // Deferred to input priority because the box may not yet accept focus inside the
            // visibility change itself.
            Dispatcher.BeginInvoke(
                () =>
                {
                    RenameBox.Focus();
                    RenameBox.SelectAll();
                },
                System.Windows.Threading.DispatcherPriority.Input);
        };
    }

    /// <summary>
    /// Runs the model's paste command with the clipboard's text.
    /// </summary>
    /// <param name="viewModel">The strands dialog's model.</param>
    /// <exception cref="ArgumentNullException"><paramref name="viewModel"/> is null.</exception>
    public static void PasteFromTheClipboard(StrandConfigurationsViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        // ReactiveUI's Execute does nothing until subscribed, so this subscription is what
        // actually runs the paste.
        viewModel.PasteCommand.Execute(ClipboardText()).SubscribeResilient(_ => { });
    }

    private void PasteRows(object sender, RoutedEventArgs e) => PasteFromTheClipboard(_viewModel);

    /// <summary>
    /// The clipboard's text, or null when it holds none or cannot be read because
    /// another process keeps it locked.
    /// </summary>
    private static string? ClipboardText()
    {
        try
        {
            return Clipboard.ContainsText() ? Clipboard.GetText() : null;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            return null;
        }
    }
}
