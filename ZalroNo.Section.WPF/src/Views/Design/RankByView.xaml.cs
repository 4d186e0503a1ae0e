using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Helpers;

namespace ZalroNo.Section.WPF.Views.Design;

public partial class RankByView : ReactiveUserControl<RankByViewModel>
{
    public RankByView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Choices, v => v.RankBySegment.ItemsSource).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.Chosen).Subscribe(objective =>
                RankBySegment.SelectedValue = objective.Key).DisposeWith(d);
            // Maps the picked key back to its objective. Single throws unless exactly one choice
            // carries that key, and nothing changes while no ViewModel is attached.
            RankBySegment.Events().UserSelectionChanged.WhereNotNull().SubscribeResilient(key =>
            {
                if (ViewModel is { } vm)
                    vm.Chosen = vm.Choices.Single(c => c.Key == key).Objective;
            }).DisposeWith(d);
            // The whole block shows only while the choice is offered; the plain
            // designation line takes its place otherwise.
            this.WhenAnyValue(x => x.ViewModel.IsOffered).Subscribe(offered =>
            {
                OfferedHead.Visibility = offered.ToVisibility();
                OfferedBody.Visibility = offered.ToVisibility();
                // This is the inverse of the two blocks above, so exactly one of the offered
                // controls or the fixed designation line is showing.
                SectionFixedText.Visibility = (!offered).ToVisibility();
            }).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Disclosures, v => v.DisclosureNotes.ItemsSource).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SectionFixedLine, v => v.SectionFixedText.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Rates, v => v.RatesHost.ItemsSource).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RatesSource, v => v.RatesSourceText.Text).DisposeWith(d);
            // Only a null source hides the note.
            this.WhenAnyValue(x => x.ViewModel.RatesSource).Subscribe(source =>
                RatesSourceText.Visibility = (source is not null).ToVisibility()).DisposeWith(d);
            // IsDefaultOrEmpty covers an uninitialised array as well as an empty one. Either way
            // the whole foot, editor button included, is hidden.
            this.WhenAnyValue(x => x.ViewModel.Rates).Subscribe(rates =>
                RatesFoot.Visibility = (!rates.IsDefaultOrEmpty).ToVisibility()).DisposeWith(d);
            // The form's echo beside the control.
            this.OneWayBind(ViewModel, vm => vm.Sentence, v => v.SentenceText.Text).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.Sentence).Subscribe(line =>
                SentenceText.Visibility = (line is not null).ToVisibility()).DisposeWith(d);
            // The activator names the field it belongs to.
            this.WhenAnyValue(x => x.ViewModel.ChangeAccessibleName).Subscribe(name =>
                AutomationProperties.SetName(ChangeRatesButton, name ?? string.Empty)).DisposeWith(d);
            // The editor's own pieces.
            this.WhenAnyValue(x => x.ViewModel.Editor).Subscribe(editor =>
                RatesEditor.ViewModel = editor).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Editor.Title, v => v.RatesPopup.Title).DisposeWith(d);
            // Two-way: the button opens or closes the editor, and any change to Editor.IsOpen in
            // the ViewModel updates the button.
            this.Bind(ViewModel, vm => vm.Editor.IsOpen, v => v.ChangeRatesButton.IsPopupOpen).DisposeWith(d);
            // Only the opening edge moves focus. The focus call is queued on the dispatcher at
            // Input priority, so it runs after the open has been processed.
            this.WhenAnyValue(x => x.ViewModel.Editor.IsOpen).Where(open => open).Subscribe(_ =>
                RatesEditor.FocusChosenSource()).DisposeWith(d);
        });
    }
}

/// <summary>
/// A ranking's reference data, edited in place — the source groups,
/// with a reset and the note beneath.
/// </summary>
public partial class RankingRatesView : ReactiveUserControl<RankingRatesViewModel>
{
    public RankingRatesView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Groups, v => v.GroupsHost.ItemsSource).DisposeWith(d);
            // The table's one note line.
            this.OneWayBind(ViewModel, vm => vm.Note, v => v.NoteText.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ResetCommand, v => v.ResetButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.DoneButton).DisposeWith(d);
        });
    }

    /// <summary>
    /// Moves keyboard focus to the checked source option (the first one when none is checked).
    /// Called when the popup opens. The View reaches into its own visual tree; the ViewModel only
    /// publishes which editor belongs over which field.
    /// </summary>
    public void FocusChosenSource() => Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
        () =>
        {
            // The checked option wins, otherwise the first option found; with no radio buttons in
            // the editor, focus stays where it is.
            var target = this.FindDescendants<System.Windows.Controls.RadioButton>().FirstOrDefault(r => r.IsChecked == true)
                ?? this.FindDescendants<System.Windows.Controls.RadioButton>().FirstOrDefault();
            if (target is not null)
                System.Windows.Input.Keyboard.Focus(target);
        });
}
