/*
 * Shows a consent dialog whose header and detail texts are copied once from the viewmodel's string
 * properties, so later viewmodel changes do not reach the view.
 */
using ZalroNo.Section.Core.ViewModels;
using ReactiveUI;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Dialogs;

public partial class CoverFixConsentDialog : ReactiveUserControl<CoverFixConsentDialogViewModel>
{
    public CoverFixConsentDialog(CoverFixConsentDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();

        // The named text elements exist only after InitializeComponent, so these assignments must
        // follow it.
        HeaderTitle.Text = viewModel.Title;
        HeaderSubtitle.Text = viewModel.Subtitle;
        AffectedLabel.Text = viewModel.AffectedLabel;
        AffectedCountText.Text = viewModel.AffectedCount;
        MaxShiftText.Text = viewModel.MaxShift;
        NewRequiredCoverText.Text = viewModel.NewRequiredCover;
        ReasonText.Text = viewModel.Reason;
    }
}
