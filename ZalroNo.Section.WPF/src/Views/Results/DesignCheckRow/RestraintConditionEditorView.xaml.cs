/*
 * Links a restraint-condition editor's pickers, numeric boxes and input sections to its view model
 * each time the control is activated. Option lists flow one way into each picker's ItemsSource,
 * while each selected key and numeric value is bound through RefusedEditBinding.Bind. Boolean
 * view-model flags become Visibility through ToVisibility, so only the input groups that the view
 * model marks as applicable are shown. Every binding is added to the activation disposable, which
 * ties its lifetime to the control's activation.
 */
using System.Reactive.Disposables;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Results.DesignCheckRow;

public partial class RestraintConditionEditorView : ReactiveUserControl<RestraintConditionEditorViewModel>
{
    public RestraintConditionEditorView()
    {
        // This must run before WhenActivated, because the bindings below refer to named controls
        // such as KindPicker, which are created when the XAML is loaded.
        InitializeComponent();

        // The lambda runs on each activation, and d disposes the bindings on deactivation, so a
        // control that is activated again does not pile up duplicate bindings.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.RestraintOptions, v => v.KindPicker.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintKindKey, v => v.KindPicker.SelectedValue).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.RestraintMethodologyOptions, v => v.MethodologyPicker.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintMethodologyKey, v => v.MethodologyPicker.SelectedValue).DisposeWith(d);
            // The methodology picker's section is visible only while SupportsRestraintMethodology
            // is true, and collapsed otherwise.
            this.OneWayBind(ViewModel, vm => vm.SupportsRestraintMethodology,
                v => v.MethodologySection.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintRAx, v => v.RAxBox.Value).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.HasEnEdgeParameters,
                v => v.EnEdgeSection.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintR1, v => v.R1Box.Value).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintR2, v => v.R2Box.Value).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintR3, v => v.R3Box.Value).DisposeWith(d);
            // The edge, end-onset and internal groups each have their own rock and sand pickers,
            // but all of them bind the same RestraintAggregateRockKey and
            // RestraintAggregateSandKey, so a choice made in one group shows up in the others.
            this.OneWayBind(ViewModel, vm => vm.RestraintAggregateRockOptions, v => v.EdgeRockCombo.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintAggregateRockKey, v => v.EdgeRockCombo.SelectedValue).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RestraintAggregateSandOptions, v => v.EdgeSandPicker.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintAggregateSandKey, v => v.EdgeSandPicker.SelectedValue).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.HasCiriaEdgeParameters,
                v => v.CiriaEdgeSection.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintT1, v => v.T1Box.Value).DisposeWith(d);
            // T1 has its own visibility flag, separate from HasCiriaEdgeParameters, so its box can
            // be shown or hidden on its own.
            this.OneWayBind(ViewModel, vm => vm.ShowsT1Parameter,
                v => v.T1Section.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintREnd, v => v.REndBox.Value).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RestraintAggregateRockOptions, v => v.EndRockCombo.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintAggregateRockKey, v => v.EndRockCombo.SelectedValue).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RestraintAggregateSandOptions, v => v.EndSandCombo.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintAggregateSandKey, v => v.EndSandCombo.SelectedValue).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ShowsCiriaEndOnsetInputs,
                v => v.EndOnsetSection.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintDeltaT, v => v.DeltaTBox.Value).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RestraintAggregateRockOptions, v => v.InternalRockCombo.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintAggregateRockKey, v => v.InternalRockCombo.SelectedValue).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RestraintAggregateSandOptions, v => v.InternalSandPicker.ItemsSource).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintAggregateSandKey, v => v.InternalSandPicker.SelectedValue).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ShowsCiriaInternalInputs,
                v => v.InternalSection.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintT2, v => v.T2Box.Value).DisposeWith(d);
            // The T2 section follows the general HasEdgeParameters flag rather than the EN- or
            // CIRIA-specific flags.
            this.OneWayBind(ViewModel, vm => vm.HasEdgeParameters,
                v => v.T2Section.Visibility, flag => flag.ToVisibility()).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.RestraintEarlyAgeDays, v => v.EarlyAgeBox.Value).DisposeWith(d);
            // The early-age days input is visible only while IsRestrained is true.
            this.OneWayBind(ViewModel, vm => vm.IsRestrained,
                v => v.EarlyAgeSection.Visibility, flag => flag.ToVisibility()).DisposeWith(d);
        });
    }
}
