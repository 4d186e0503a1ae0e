/*
 * Wires a strut-angle editor to its view model while the control is active. The CotTheta box takes
 * its maximum one-way and its value two-way, a proposal row shows only when proposal text exists,
 * and an adopt button shows only when AdoptableCotTheta has a value and runs Adopt.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

using ZalroNo.Desktop.Markup;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Views.Results.DesignCheckRow;

public partial class StrutAngleEditorView : ReactiveUserControl<StrutAngleEditorViewModel>
{
    public StrutAngleEditorView()
    {
        InitializeComponent();

		this.WhenActivated(d =>
		{
			this.OneWayBind(ViewModel, vm => vm.CotThetaMaximum, v => v.CotThetaBox.Maximum)
				.DisposeWith(d);
			this.Bind(ViewModel, vm => vm.CotTheta, v => v.CotThetaBox.Value)
				.DisposeWith(d);
			this.WhenAnyValue(x => x.ViewModel.ProposalText)
				.Subscribe(text =>
				{
					// Null text is passed on as an empty string, while the row's visibility still
					// follows the null itself.
					InlineMath.SetText(ProposalText, text ?? "");
					ProposalRow.Visibility = (text != null).ToVisibility();
				})
				.DisposeWith(d);
			this.WhenAnyValue(x => x.ViewModel.AdoptableCotTheta)
				.Subscribe(v => AdoptButton.Visibility = v.HasValue.ToVisibility())
				.DisposeWith(d);
			this.BindCommand(ViewModel, vm => vm.Adopt, v => v.AdoptButton)
				.DisposeWith(d);
		});
    }
}
