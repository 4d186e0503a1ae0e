/*
 * Connects a ReportViewModel to the report options panel while the view is active. The view model
 * is also pushed into DataContext, each section and content checkbox is two-way bound to its
 * Include flag, and the export button runs ExportReportCommand. The format picker is synced by
 * hand in both directions around SelectedFormat. A null picker selection is dropped rather than
 * written back, so the view never sets the view model's format to null.
 */
using System;
using ZalroNo.Section.Core.ViewModels;
using ReactiveUI.Wpf;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq;
using static ZalroNo.Section.WPF.RefusedEditBinding;

namespace ZalroNo.Section.WPF.Views
{
    public partial class ReportView : ReactiveUserControl<ReportViewModel>
    {
        public ReportView()
        {
            // Runs first so the named checkboxes, FormatToggle and ExportButton exist before any
            // activation callback reaches them.
            InitializeComponent();

            // All bindings are made on activation and disposed together on deactivation, so a view
            // taken out of the tree stops writing to its view model.
            this.WhenActivated(disposables =>
            {
                // Mirror the ViewModel into the view's own DataContext
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Bind checkboxes
                this.Bind(ViewModel, vm => vm!.IncludeGeometry, v => v.GeometryCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeMaterials, v => v.MaterialsCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeReinforcement, v => v.ReinforcementCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeShear, v => v.ShearCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeLoadCases, v => v.LoadCasesCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeCombinations, v => v.CombinationsCheckBox.IsChecked)
                    .DisposeWith(disposables);
                // Each of these pairs works both ways: unchecking a box sets its flag false in the
                // view model, and a flag changed in the view model redraws its checkbox.
                this.Bind(ViewModel, vm => vm!.IncludeResults, v => v.ResultsCheckBox.IsChecked)
                    .DisposeWith(disposables);

                // Both directions driven by ViewModel.SelectedFormat (the single source of truth).

                // VM -> view: keep the format picker's displayed selection in sync with the VM.
                this.WhenAnyValue(x => x.ViewModel!.SelectedFormat)
                    .Subscribe(fmt => FormatToggle.SelectedValue = fmt)
                    .DisposeWith(disposables);

                // view -> VM: only non-null selections.
                this.WhenAnyValue(x => x.FormatToggle.SelectedValue)
                    .Where(v => v != null)
                    .Subscribe(val => ViewModel!.SelectedFormat = val!)
                    .DisposeWith(disposables);

                // Bind content options
                this.Bind(ViewModel, vm => vm!.IncludeCalculationSteps, v => v.CalcStepsCheckBox.IsChecked)
                    .DisposeWith(disposables);
                // Content options use the same two-way binding as the section checkboxes.
                this.Bind(ViewModel, vm => vm!.IncludeDiagrams, v => v.DiagramsCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeInteractionDiagrams, v => v.InteractionDiagramsCheckBox.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm!.IncludeEC2References, v => v.EC2ReferencesCheckBox.IsChecked)
                    .DisposeWith(disposables);

                // Bind Commands
                this.BindCommand(ViewModel, vm => vm!.ExportReportCommand, v => v.ExportButton)
                    .DisposeWith(disposables);
            });
        }
    }
}
