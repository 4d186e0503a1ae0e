using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Dialogs;

public partial class CustomConcreteGradeEditorContent : ReactiveUserControl<CustomConcreteGradeEditorViewModel>
{
    public CustomConcreteGradeEditorContent(CustomConcreteGradeEditorViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();

        // Each property's symbol, shown as a typeset formula via WpfMath.
        FckSymbol.Formula = "f_{\\mathrm{ck}}";
        FcmSymbol.Formula = "f_{\\mathrm{cm}}";
        FctmSymbol.Formula = "f_{\\mathrm{ctm}}";
        FctkSymbol.Formula = "f_{\\mathrm{ctk,0.05}}";
        EcmSymbol.Formula = "E_{\\mathrm{cm}}";
        Ecu3Symbol.Formula = "\\varepsilon_{\\mathrm{cu3}}";

        // Every binding and subscription below lives only while the control is active: it is
        // disposed on deactivation and made again on the next activation, so each must go into
        // disposables.
        this.WhenActivated(disposables =>
        {
            // The optional "grade name" label.
            RefusedEditBinding.Bind(this, ViewModel, x => x.CustomName, x => x.GradeNameBox.Text)
                .DisposeWith(disposables);
            // The note is hidden while there is nothing to say.
            this.OneWayBind(ViewModel, x => x.CustomNameNote, x => x.GradeNameNote.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.CustomNameNote, x => x.GradeNameNote.Visibility,
                note => string.IsNullOrEmpty(note) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposables);

            RefusedEditBinding.Bind(this, ViewModel, x => x.CustomDescription, x => x.DescriptionBox.Text)
                .DisposeWith(disposables);
            RefusedEditBinding.Bind(this, ViewModel, x => x.CustomFck, x => x.FckNumberBox.Value).DisposeWith(disposables);

            // The badge worn by a value the user has stated.
            FcmYours.Text = FctmYours.Text = FctkYours.Text = EcmYours.Text = Ecu3Yours.Text = "your value";

            // Each derived property: its formula and clause while derived,
            // or the stated value with a way back to the code value.
            this.WhenAnyValue(x => x.ViewModel).WhereNotNull().Subscribe(vm =>
            {
                // Rows are bound inside the subscription because each needs the viewmodel's
                // property object itself (vm.Fcm and so on), not a path; a new viewmodel binds its
                // rows afresh.
                GradePropertyRowBinding.Bind(vm.Fcm, FcmNumberBox, FcmDerived, FcmFormula, FcmClause, FcmStated, FcmUseCode)
                    .DisposeWith(disposables);
                GradePropertyRowBinding.Bind(vm.Fctm, FctmNumberBox, FctmDerived, FctmFormula, FctmClause, FctmStated, FctmUseCode)
                    .DisposeWith(disposables);
                GradePropertyRowBinding.Bind(vm.Fctk, FctkNumberBox, FctkDerived, FctkFormula, FctkClause, FctkStated, FctkUseCode)
                    .DisposeWith(disposables);
                GradePropertyRowBinding.Bind(vm.Ecm, EcmNumberBox, EcmDerived, EcmFormula, EcmClause, EcmStated, EcmUseCode)
                    .DisposeWith(disposables);
                GradePropertyRowBinding.Bind(vm.Ecu3, Ecu3NumberBox, Ecu3Derived, Ecu3Formula, Ecu3Clause, Ecu3Stated, Ecu3UseCode)
                    .DisposeWith(disposables);
            }).DisposeWith(disposables);

            // "reset" - clear them all back to derived.
            this.BindCommand(ViewModel, x => x.ResetToCodeValuesCommand, x => x.ResetToCodeValuesButton)
                .DisposeWith(disposables);
            // Shown only while at least one property holds a stated value, since a reset would
            // otherwise have nothing to clear.
            this.OneWayBind(ViewModel, x => x.AnyPropertyIsStated, x => x.ResetToCodeValuesButton.Visibility, Helpers.VisibilityExtensions.ToVisibility)
                .DisposeWith(disposables);

            // Wheel stepping is wired here for the fck field only.
            NumberBoxHelper.SubscribeMouseWheel(FckNumberBox).DisposeWith(disposables);

            // Land the caret in the grade name so the window opens ready
            // to type.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                () =>
                {
                    // Queued at Loaded priority because during activation the box may not yet sit
                    // in a visible window, where Focus would take no effect.
                    GradeNameBox.Focus();
                    GradeNameBox.SelectAll();
                });
        });
    }
}
