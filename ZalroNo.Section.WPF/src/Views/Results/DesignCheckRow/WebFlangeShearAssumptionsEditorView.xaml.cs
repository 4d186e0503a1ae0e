/*
 * Binds a web-flange shear assumptions editor to its view model while the control is active.
 * CotThetaF and the flange transverse diameter and spacing are edited two-way. The CotThetaF
 * maximum, its ranges tooltip and the flange steel label and grade tooltip flow one-way from the
 * view model.
 */
using System.Reactive.Disposables;
using ReactiveUI;

using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.WPF.Views.Results.DesignCheckRow;

public partial class WebFlangeShearAssumptionsEditorView : ReactiveUserControl<WebFlangeShearAssumptionsEditorViewModel>
{
    public WebFlangeShearAssumptionsEditorView()
    {
        InitializeComponent();

		// Each binding is added to d, so every one is disposed when the view deactivates.
		this.WhenActivated(d =>
		{
			this.Bind(ViewModel, vm => vm.CotThetaF, v => v.CotThetaFBox.Value)
				.DisposeWith(d);
			this.OneWayBind(ViewModel, vm => vm.CotThetaFMaximum, v => v.CotThetaFBox.Maximum)
				.DisposeWith(d);
			this.OneWayBind(ViewModel, vm => vm.CotThetaFRanges, v => v.CotThetaFBox.ToolTip)
				.DisposeWith(d);
			this.Bind(ViewModel, vm => vm.FlangeTransverseDiameter, v => v.FlangeDiameterBox.Value)
				.DisposeWith(d);
			this.Bind(ViewModel, vm => vm.FlangeTransverseSpacing, v => v.FlangeSpacingBox.Value)
				.DisposeWith(d);
			this.OneWayBind(ViewModel, vm => vm.FlangeTransverseLabel, v => v.FlangeSteelLabelText.Text)
				.DisposeWith(d);
			this.OneWayBind(ViewModel, vm => vm.FlangeGradeToolTip, v => v.FlangeSteelLabelText.ToolTip)
				.DisposeWith(d);
		});
    }


}
