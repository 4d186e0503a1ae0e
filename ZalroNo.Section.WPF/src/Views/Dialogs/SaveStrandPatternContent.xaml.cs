using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using ZalroNo.Section.Core.ViewModels.Strands;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// The save-strand-pattern dialog body — pattern name and note, the records line, and the
/// warning shown when saving drops the published claim. Behaviour lives on
/// <see cref="SaveStrandPatternViewModel"/>.
/// </summary>
public partial class SaveStrandPatternContent : ReactiveUserControl<SaveStrandPatternViewModel>
{
    public SaveStrandPatternContent(SaveStrandPatternViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();

        // Note length limit from the view model rather than a literal duplicated in the markup.
        PatternNoteBox.MaxLength = SaveStrandPatternViewModel.NoteLengthLimit;

        // These bindings exist only while the control is active and are disposed on deactivation.
        // The focus request below is queued again each time it activates.
        this.WhenActivated(d =>
        {
            // Two-way binding so the typed name/note reach the view model as the user types.
            this.Bind(ViewModel, vm => vm.Name, v => v.PatternNameBox.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Note, v => v.PatternNoteBox.Text).DisposeWith(d);

            // One-way: the records line and the claim warning come from the view model; the
            // View never writes them.
            this.OneWayBind(ViewModel, vm => vm.RecordsLine, v => v.RecordsLine.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.DropsThePublishedClaim, v => v.DropsThePublishedClaim.Text).DisposeWith(d);
            // A null or empty claim collapses the note, so it takes no space instead of showing a
            // blank line.
            this.OneWayBind(ViewModel, vm => vm.DropsThePublishedClaim, v => v.DropsThePublishedClaim.Visibility,
                claim => string.IsNullOrEmpty(claim) ? Visibility.Collapsed : Visibility.Visible).DisposeWith(d);

            // The name is the first thing to fill — focus it once the dialog has loaded.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Func<bool>(() => PatternNameBox.Focus()));
        });
    }
}
