using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using static ZalroNo.Section.WPF.Helpers.NumberBoxHelper;

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// Content of the CUSTOM steel grade editor dialog.
/// </summary>
public partial class CustomSteelGradeEditorContent : ReactiveUserControl<CustomSteelGradeEditorViewModel>
{
    public CustomSteelGradeEditorContent(CustomSteelGradeEditorViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        EsYours.Text = EpsilonUkYours.Text = HardeningRatioYours.Text = "your value";

        this.WhenActivated(d =>
        {
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.CustomName, v => v.GradeNameBox.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CustomNameNote, v => v.GradeNameNote.Text).DisposeWith(d);
            // The note collapses when it is null or empty, so no gap remains under the name.
            this.OneWayBind(ViewModel, vm => vm.CustomNameNote, v => v.GradeNameNote.Visibility,
                note => string.IsNullOrEmpty(note) ? Visibility.Collapsed : Visibility.Visible).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.CustomDescription, v => v.DescriptionBox.Text).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.CustomFyk, v => v.FykNumberBox.Value).DisposeWith(d);
            // Es goes through the shared row binding for each non-null view model. All of these
            // bindings end at deactivation.
            this.WhenAnyValue(x => x.ViewModel).WhereNotNull().Subscribe(vm =>
                GradePropertyRowBinding.Bind(vm.Es, EsNumberBox, EsDerived, null, EsClause, EsStated, EsUseCode).DisposeWith(d)).DisposeWith(d);

            RefusedEditBinding.Bind(this, ViewModel, vm => vm.CustomIsUnclassified, v => v.UnclassifiedCheckBox.IsChecked).DisposeWith(d);
            DuctilityBox(EpsilonUkNumberBox,
                this.WhenAnyValue(x => x.ViewModel!.CustomEpsilonUk),
                value => ViewModel!.CustomEpsilonUk = value).DisposeWith(d);
            DuctilityBox(HardeningRatioNumberBox,
                this.WhenAnyValue(x => x.ViewModel!.CustomHardeningRatio),
                value => ViewModel!.CustomHardeningRatio = value).DisposeWith(d);
            // The two ductility boxes are enabled only when unclassified, and the class segment
            // only when classified, so exactly one of the two inputs is editable.
            this.OneWayBind(ViewModel, vm => vm.CustomIsUnclassified, v => v.EpsilonUkNumberBox.IsEnabled).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CustomIsUnclassified, v => v.HardeningRatioNumberBox.IsEnabled).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CustomIsUnclassified, v => v.DuctilityClassSegment.IsEnabled,
                unclassified => !unclassified).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel!.EpsilonUkRow).Subscribe(row => StateProvenance(row, EpsilonUkProducedBy, EpsilonUkClause, EpsilonUkYours)).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel!.HardeningRatioRow).Subscribe(row => StateProvenance(row, HardeningRatioProducedBy, HardeningRatioClause, HardeningRatioYours)).DisposeWith(d);

            // Flipping to Unclassified must NOT touch the two values: a ductile value stays
            // on file for switching back. Note what the segment is NOT bound to — the values.
            // A value on file that matches no enabled radio would otherwise deselect it
            // without that selection ever being a user act. The class is chosen by hand.
            this.WhenAnyValue(x => x.ViewModel!.CustomDuctilityClassTag).Subscribe(
                tag => DuctilityClassSegment.SelectedValue = tag).DisposeWith(d);
            // WhereNotNull keeps a cleared selection from writing null into the class tag; only a
            // selected tag reaches the view model.
            this.WhenAnyValue(x => x.DuctilityClassSegment.SelectedValue).WhereNotNull().Subscribe(
                tag => ViewModel?.CustomDuctilityClassTag = tag).DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel!.CustomBondTag).Subscribe(
                tag => BondSegment.SelectedValue = tag).DisposeWith(d);
            this.WhenAnyValue(x => x.BondSegment.SelectedValue).WhereNotNull().Subscribe(
                tag => ViewModel?.CustomBondTag = tag).DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel!.CustomFormingTag).Subscribe(
                tag => FormingSegment.SelectedValue = tag).DisposeWith(d);
            // Forming reads only UserSelectionChanged, not SelectedValue, so the tag pushed in
            // from the view model just above is never written straight back to it.
            FormingSegment.Events().UserSelectionChanged.WhereNotNull().Subscribe(
                tag => ViewModel?.CustomFormingTag = tag).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.FormingNote, v => v.FormingNote.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.FormingNote, v => v.FormingNote.Visibility,
                note => string.IsNullOrEmpty(note) ? Visibility.Collapsed : Visibility.Visible).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CustomAnnexCScopeNote, v => v.AnnexCScopeNote.Text).DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.ResetToCodeValuesCommand, v => v.ResetToCodeValuesButton).DisposeWith(d);
            // Reset is shown only while some entry differs from what the code would give.
            this.OneWayBind(ViewModel, vm => vm.AnythingToHandBackToTheCode, v => v.ResetToCodeValuesButton.Visibility,
                hasAnything => hasAnything.ToVisibility()).DisposeWith(d);

            FykNumberBox.SubscribeMouseWheel().DisposeWith(d);

            // Focus is deferred to Loaded priority so it runs once the controls are laid out. With
            // no fyk yet, the engineer starts there; otherwise the name is selected for renaming.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
            {
                if (ViewModel?.CustomFyk is null) FykNumberBox.Focus();
                else { GradeNameBox.Focus(); GradeNameBox.SelectAll(); }
            });
        });
    }

    /// <summary>
    /// One value's outbound edge. A changed value on the box is reported back to the
    /// form only while the form is unclassified; in a class the box is locked and a
    /// re-report would write the number it shows.
    /// </summary>
    // A NumberField never shows a blank over a set value: an emptied field is put
    // back to what it held.
    // The shown number is kept so that it can be restored.
    private IDisposable DuctilityBox(NumberField box, IObservable<double> number, Action<double> report)
    {
        // Holds 0 until the first value from the view model arrives.
        double shown = 0;
        return new CompositeDisposable(
            number.Subscribe(value => box.Value = shown = value),
            box.Events().ValueChanged.Subscribe(e =>
            {
                if (ViewModel is not { CustomIsUnclassified: true }) return;
                if (e.NewValue is { } value) report(value);
                else box.Value = shown;
            }),
            box.SubscribeMouseWheel());
    }

    /// <summary>
    /// Shows what a ductility value produced, the clause it reads across to, and whether
    /// it is the engineer's own value.
    /// </summary>
    private static void StateProvenance(DuctilityProvenance row, System.Windows.Controls.TextBlock producedBy,
        ZalroNo.Section.WPF.Controls.Badge clause, ZalroNo.Section.WPF.Controls.Badge yours)
    {
        producedBy.Text = row.ProducedBy;
        // An empty produced-by text or clause is collapsed rather than left as blank space beside
        // the box.
        producedBy.Visibility = (row.ProducedBy.Length > 0).ToVisibility();
        clause.Text = row.Clause;
        clause.Visibility = (row.Clause.Length > 0).ToVisibility();
        // The "your value" badge is shown only when the row marks the value as the engineer's own.
        yours.Visibility = row.IsTheEngineers.ToVisibility();
    }
}
