using System.Reactive.Disposables;

using ZalroNo.Section.WPF.ViewModels;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// The trial-ended gate's body — the trial-ended text and the license request panel, which
/// is handed this control's view model.
/// </summary>
public partial class TrialEndedDialogContent
{
    public TrialEndedDialogContent()
    {
        InitializeComponent();

        TrialEndedText.Text =
            "The trial on this computer has ended. Projects still open and export; a license is needed to edit.";

        // The panel follows every later ViewModel assignment while this control is active, and a
        // null ViewModel is passed through as null.
        this.WhenActivated(disposables => this
            .WhenAnyValue(x => x.ViewModel)
            .BindTo(this, v => v.RequestPanel.ViewModel)
            .DisposeWith(disposables));
    }
}
