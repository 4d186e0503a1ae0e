/*
 * Sets up the drawing-import screen's wiring when the view is activated. Lists take the view
 * model's collections directly, selections and the set-aside checkbox are bound both ways, and
 * texts and buttons are bound one way. Preview and fit values are pushed into the preview control
 * by subscriptions. Section and diagnostics visibility is worked out from collection counts,
 * string lengths and nullable strings. Every subscription joins the activation's disposables, so
 * it ends when the view is deactivated.
 */
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Views.Geometry;

public partial class SectionImportView : ReactiveUserControl<SectionImportViewModel>
{
    public SectionImportView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Each ItemsSource is set once from whatever view model is present at activation;
            // these lists are not bound, so a view model swapped in later while active leaves them
            // on the earlier collections until the next activation.
            DeclarationList.ItemsSource = ViewModel?.Declarations;
            CandidateList.ItemsSource = ViewModel?.Candidates;
            LayerList.ItemsSource = ViewModel?.Layers;
            RingGroupList.ItemsSource = ViewModel?.RingGroups;

            // A fresh grouped view is built on each activation; with no view model it is null and
            // the refusals list shows nothing.
            RejectionList.ItemsSource = RefusalsByReason();

            DiagnosticsPopup.Title = "What the drawing read as";
            NothingToReportText.Text = "Every boundary on the layers being read was read, and every layer put something into a region.";
            RefusalsHeading.Text = "Boundaries not read";
            EmptyLayersHeading.Text = "Layers nothing was read from";
            EmptyLayersNote.Text = "Dimensions, hatching and title blocks land here, and so does the layer of any outline that was not read.";
            PassedHeading.Text = "Passed over";
            UnstatedStrandSizesHeading.Text = "Strands at a new tendon's size";

            // PreviewKeyDown tunnels from the control down to the focused element, so marking
            // Escape handled here stops it reaching the focused control. Escape is only taken
            // while the diagnostics popup is open; otherwise it passes through untouched.
            this.Events().PreviewKeyDown
                .Where(e => e.Key == Key.Escape && DiagnosticsButton.IsPopupOpen)
                .Subscribe(e =>
                {
                    DiagnosticsButton.IsPopupOpen = false;
                    e.Handled = true;
                })
                .DisposeWith(disposables);

            PreviewEmptyState.Subtitle = "No drawing yet. Choose a DWG or DXF file on the left.";

            // Each value the browse command emits queues a focus call at Input priority, so focus
            // moves back to the Browse button after the dispatcher has run work at higher
            // priorities.
            ViewModel?.BrowseCommand
                .Subscribe(_ => Dispatcher.BeginInvoke(DispatcherPriority.Input, () => BrowseButton.Focus()))
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.Declaration, v => v.DeclarationList.SelectedItem)
                .DisposeWith(disposables);

            // When the unit list is replaced, the view model's ChosenUnit is set as the selection
            // straight after the new ItemsSource, so the combo shows the view model's choice
            // within the new list.
            this.WhenAnyValue(v => v.ViewModel.UnitChoices)
                .Subscribe(choices =>
                {
                    UnitCombo.ItemsSource = choices;
                    UnitCombo.SelectedItem = ViewModel?.ChosenUnit;
                })
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ChosenUnit, v => v.UnitCombo.SelectedItem)
                .DisposeWith(disposables);

            // The combo's one-way binding cannot write back, so user picks are pushed to
            // ChosenUnit here. OfType drops a null selection, such as one left by a replaced list,
            // so ChosenUnit is never set to null from this path.
            UnitCombo.Events().SelectionChanged
                .Select(_ => UnitCombo.SelectedItem)
                .OfType<ImportUnitChoice>()
                .Where(_ => ViewModel is { })
                .Subscribe(unit => ViewModel!.ChosenUnit = unit)
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.SelectedCandidate, v => v.CandidateList.SelectedItem)
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.SelectedRejection, v => v.RejectionList.SelectedItem)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.FileName, v => v.FileNameText.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.UnitNote, v => v.UnitNoteText.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.PreviewProperties, v => v.PropertiesText.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ClosureNote, v => v.ClosureNoteText.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.Problem, v => v.ProblemMessage.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.DeclarationRefusal, v => v.DeclarationRefusalMessage.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.UnansweredGroup, v => v.RingAnswersMissingMessage.Text)
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.BrowseCommand, v => v.BrowseButton)
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.ImportCommand, v => v.ImportButton)
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton)
                .DisposeWith(disposables);

            // IsChecked is a nullable bool, and the binding carries the view model's flag both
            // ways.
            this.Bind(ViewModel, vm => vm.ShowsEveryRegion, v => v.IncludeSetAsideRegionsCheckBox.IsChecked)
                .DisposeWith(disposables);

            // The preview control's geometry, strands, bars and refused outlines are set by
            // subscription rather than by binding, each time the view model raises a new value.
            this.WhenAnyValue(v => v.ViewModel.Preview)
                .Subscribe(g => Preview.SectionGeometry = g)
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.PreviewStrands)
                .Subscribe(s => Preview.Strands = s)
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.PreviewBars)
                .Subscribe(b => Preview.Bars = b)
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.RefusedGhosts)
                .Subscribe(g => Preview.RefusedBoundaries = g)
                .DisposeWith(disposables);

            // The segment shows "Drawing" when the whole drawing is fitted and "Section"
            // otherwise, keeping it in step with the flag whichever side changed it.
            this.WhenAnyValue(v => v.ViewModel.FitsTheWholeDrawing)
                .Subscribe(fit =>
                {
                    Preview.FitsTheWholeDrawing = fit;
                    FitSegment.SelectedValue = fit
                        ? "Drawing"
                        : "Section";
                })
                .DisposeWith(disposables);

            // Null selections are skipped. "Drawing" sets the flag true, and any other value,
            // including "Section", sets it false.
            FitSegment.Events().UserSelectionChanged
                .WhereNotNull()
                .Where(_ => ViewModel is { })
                .Subscribe(v =>
                    ViewModel!.FitsTheWholeDrawing = v == "Drawing")
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.CanChooseFit)
                .Subscribe(can => FitSegment.Visibility = can.ToVisibility())
                .DisposeWith(disposables);

            // The candidates section appears with more than one candidate or any set-aside region.
            // For example, one candidate and no small regions hides it, while one candidate and
            // two small regions shows it together with the checkbox. The checkbox and its text
            // depend only on the set-aside count.
            this.WhenAnyValue(v => v.ViewModel.Candidates.Count,
                    v => v.ViewModel.SmallRegions)
                .Subscribe(t =>
                {
                    var (candidates, setAside) = t;
                    CandidatesSection.Visibility =
                        (candidates > 1 || setAside > 0).ToVisibility();

                    IncludeSetAsideRegionsCheckBox.Visibility = (setAside > 0).ToVisibility();
                    IncludeSetAsideRegionsText.Text =
                        SectionImportCopy.IncludeSetAsideRegions(setAside);
                })
                .DisposeWith(disposables);

            // Hidden until there is something to show, as the candidates and note sections are.
            this.WhenAnyValue(v => v.ViewModel.Layers.Count)
                .Subscribe(count => LayersSection.Visibility = (count > 0).ToVisibility())
                .DisposeWith(disposables);

            // The ring groups section stays hidden while there are no groups.
            this.WhenAnyValue(v => v.ViewModel.RingGroups.Count)
                .Subscribe(count => RingGroupsSection.Visibility = (count > 0).ToVisibility())
                .DisposeWith(disposables);

            // An empty file name means no drawing is loaded. Exactly one of the diagnostics button
            // and the empty-state message is visible at a time.
            this.WhenAnyValue(v => v.ViewModel.FileName)
                .Subscribe(name =>
                {
                    DiagnosticsButton.Visibility = (name.Length > 0).ToVisibility();
                    PreviewEmptyState.Visibility = (name.Length == 0).ToVisibility();
                })
                .DisposeWith(disposables);

            // These three values are watched together so the all-clear line is judged against all
            // of them at once.
            this.WhenAnyValue(
                    v => v.ViewModel.Diagnostics,
                    v => v.ViewModel.Rejections.Count,
                    v => v.ViewModel.UnstatedStrandSizes)
                .Subscribe(t =>
                {
                    var (d, refusalCount, unstated) = t;
                    RefusalsPanel.Visibility = (refusalCount > 0).ToVisibility();

                    // A null list both hides its panel and clears its text, so a panel never keeps
                    // an earlier drawing's list.
                    EmptyLayersText.Text = d.EmptyLayerList ?? "";
                    EmptyLayersPanel.Visibility = (d.EmptyLayerList is not null).ToVisibility();

                    PassedText.Text = d.PassedList ?? "";
                    PassedPanel.Visibility = (d.PassedList is not null).ToVisibility();

                    UnstatedStrandSizesText.Text = unstated ?? "";
                    UnstatedStrandSizesPanel.Visibility =
                        (unstated is not null).ToVisibility();

                    // An all-clear report is not worth a heading to itself; it is said once here.
                    NothingToReportText.Visibility =
                        (refusalCount == 0
                            && d.EmptyLayerList is null
                            && d.PassedList is null
                            && unstated is null).ToVisibility();
                })
                .DisposeWith(disposables);

            // The closure note is hidden whenever its text is empty.
            this.WhenAnyValue(v => v.ViewModel.ClosureNote)
                .Subscribe(n => ClosureNoteText.Visibility = (n.Length > 0).ToVisibility())
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Wraps Rejections in a view grouped by the Reason property. The converter's result for each
    /// reason is the group key, so refusals whose reasons convert to the same value share a
    /// heading. The view reflects later changes to the collection, so a new view is only needed
    /// when the view model changes.
    /// </summary>
    private ICollectionView? RefusalsByReason()
    {
        return ViewModel is null
            ? null
            : new CollectionViewSource
            {
                Source = ViewModel.Rejections,
                GroupDescriptions =
                {
                    new PropertyGroupDescription(
                        "Reason",
                        new ZalroNo.Section.WPF.Converters.RefusalFaultConverter())
                }
            }.View;
    }
}
