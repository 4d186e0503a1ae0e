/*
 * Binds a section-picker view model to a WPF view made of a search box, filter chips, a rail of
 * sections, a detail pane with a profile sheet and preview, empty-state panes and a footer. Every
 * binding and subscription made on activation is added to the activation's disposable, so it ends
 * when the view deactivates. Two flags, one driven by the outline-stating mode and one by the
 * empty-state check, feed a single method that chooses between the outline pane and the detail
 * scroller. The outline pane is built lazily the first time it must show. A highlight change
 * schedules a rail scroll after layout has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Geometry;

public partial class SectionPickerView : ReactiveUserControl<SectionPickerViewModel>
{
    /// <summary>
    /// Mirrors the view model's IsStatingOutline. It is read together with _isEmptyState whenever
    /// pane visibility is recomputed.
    /// </summary>
    private bool _isStatingOutline;

    /// <summary>
    /// True while the no-match pane or the hidden-only pane is shown. It hides the outline pane and
    /// the detail scroller alike.
    /// </summary>
    private bool _isEmptyState;

    /// <summary>
    /// Null until the outline pane is first needed. It is built once, bound to the Boundary of the
    /// view model present at that moment, and reused on later activations.
    /// </summary>
    private StatedBoundaryView? _outlinePane;

    public SectionPickerView()
    {
        InitializeComponent();

        // Set up in the constructor rather than on activation. The helper receives selectors over
        // the view model instead of a live instance.
        SegmentedChoiceBinding.BindOptions<SectionPickerViewModel, CommonSizeStep>(
            CommonWidthSegment,
            vm => vm.WhenAnyValue(x => x.CommonWidths),
            step => step.Label,
            vm => vm.PickCommonWidthCommand);

        SegmentedChoiceBinding.BindOptions<SectionPickerViewModel, CommonSizeStep>(
            CommonHeightSegment,
            vm => vm.WhenAnyValue(x => x.CommonHeights),
            step => step.Label,
            vm => vm.PickCommonHeightCommand);

        // All wiring below is redone on each activation and disposed through d on deactivation.
        this.WhenActivated(
                d =>
                {
                    // Keeps DataContext equal to ViewModel, so plain XAML bindings inside the view
                    // resolve against the same object.
                    this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);

                    // --- Search, chips, rail ---
                    this.Bind(ViewModel, vm => vm.SearchQuery, v => v.SearchBox.Text).DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Listing.FamilyChips, v => v.FamilyChips.ItemsSource)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Listing.CountryTags, v => v.CountryChips.ItemsSource)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Listing.SupplierTags, v => v.SupplierChips.ItemsSource)
                        .DisposeWith(d);

                    // The separator shows only when there are family chips and at least one
                    // country or supplier tag. With 3 family chips, 0 countries and 2 suppliers it
                    // shows. With no family chips it stays hidden whatever the tag counts are.
                    this.WhenAnyValue(x => x.ViewModel.Listing)
                        .Select(l => l.FamilyChips.Length > 0 && l.CountryTags.Length + l.SupplierTags.Length > 0)
                        .Subscribe(hasTags => TagSeparator.Visibility = hasTags.ToVisibility())
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.RailItems, v => v.RailHost.ItemsSource).DisposeWith(d);

                    // The self-weight column heading appears only when the current listing has
                    // products.
                    this.WhenAnyValue(x => x.ViewModel.Listing)
                        .Subscribe(
                            l => SelfWeightColumnHeading.Visibility = l.HasProducts.ToVisibility())
                        .DisposeWith(d);

                    // --- Hidden-by-tags notice ---
                    this.OneWayBind(ViewModel, vm => vm.HiddenByTagsMessage,
                        v => v.HiddenNotice.Message).DisposeWith(d);

                    // A null message hides the notice. Any non-null message shows it, including an
                    // empty one.
                    this.WhenAnyValue(x => x.ViewModel.HiddenByTagsMessage)
                        .Subscribe(
                            message => HiddenNotice.Visibility = (message != null).ToVisibility())
                        .DisposeWith(d);

                    // Captions are assigned in code on every activation rather than bound.
                    HiddenNotice.ActionLabel = "Switch all tags on";

                    this.OneWayBind(ViewModel, vm => vm.ShowHiddenCommand,
                        v => v.HiddenNotice.ActionCommand).DisposeWith(d);

                    // --- Missing from catalog ---
                    OutsideCatalogTitleText.Text = "Products outside the catalog";
                    AskForProductButton.Content = "Ask for this product";
                    AskForMissingProductButton.Content = "Ask for this product";
                    ImportDrawingButton.Content = "Import a drawing...";
                    ImportFromSearchButton.Content = "Import a drawing...";
                    // This button and the one below it drive the same AskForProductCommand from
                    // two different places in the layout.
                    AskForProductButton.Events().Click
                        .Select(_ => Unit.Default)
                        .InvokeCommand(this, x => x.ViewModel.AskForProductCommand)
                        .DisposeWith(d);
                    AskForMissingProductButton.Events().Click
                        .Select(_ => Unit.Default)
                        .InvokeCommand(this, x => x.ViewModel.AskForProductCommand)
                        .DisposeWith(d);

                    // The import button in the missing-from-catalog card depends on the scope,
                    // while the search-result import button depends on the listing (see
                    // ShowEmptyState).
                    this.WhenAnyValue(x => x.ViewModel.Scope)
                        .Subscribe(
                            scope => ImportDrawingButton.Visibility = scope.OffersImport.ToVisibility())
                        .DisposeWith(d);

                    // --- Parameters drawer: rows bound, common-size drawer bound ---
                    this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource)
                        .DisposeWith(d);

                    // A null CommonSizes hides the whole common-size row and clears the family
                    // text.
                    this.WhenAnyValue(x => x.ViewModel.CommonSizes)
                        .Subscribe(
                            ladders =>
                            {
                                CommonFamilyText.Text = ladders?.Family;
                                CommonSizeRow.Visibility = (ladders != null).ToVisibility();
                            })
                        .DisposeWith(d);

                    // --- Removed-pieces notice: one line per removed piece. ---
                    this.WhenAnyValue(x => x.ViewModel.RemovedPieces)
                        .Subscribe(
                            pieces =>
                            {
                                // Each removed piece becomes one line of the notice. An empty list
                                // hides the notice.
                                RemovedPiecesNotice.Message = string.Join("\n", pieces);
                                RemovedPiecesNotice.Visibility = (pieces.Count > 0).ToVisibility();
                            })
                        .DisposeWith(d);

                    // Both import buttons run the same import command.
                    ImportDrawingButton.Events().Click.Select(_ => Unit.Default)
                        .Merge(ImportFromSearchButton.Events().Click.Select(_ => Unit.Default))
                        .InvokeCommand(this, x => x.ViewModel.ImportDrawingCommand)
                        .DisposeWith(d);

                    // --- Profile sheet of the highlighted section. ---
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightedSheet,
                        v => v.ProfileSheet.Sheet).DisposeWith(d);

                    // The standing and withdrawal notes are bound separately from the sheet, so
                    // each reaches the profile sheet on its own change.
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightedStandingNote,
                        v => v.ProfileSheet.StandingNote).DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightedWithdrawalNote,
                        v => v.ProfileSheet.WithdrawalNote).DisposeWith(d);

                    // --- Preview of the highlighted section's shape and strands. ---
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightedGeometry,
                        v => v.DetailPreview.SectionGeometry).DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightedStrands,
                        v => v.DetailPreview.Strands).DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightedLadder,
                        v => v.ProfileSheet.StrandLadder).DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.StrandPremises,
                        v => v.ProfileSheet.StrandPremises).DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightRungCommand,
                        v => v.ProfileSheet.StrandRungCommand).DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.HighlightAlternativeCommand,
                        v => v.ProfileSheet.StrandAlternativeCommand).DisposeWith(d);

                    // --- The outline pane while stating the outline, the detail otherwise.
                    // Built on first use. ---
                    this.WhenAnyValue(x => x.ViewModel.IsStatingOutline)
                        .Subscribe(
                            stating =>
                            {
                                // The flag is stored before visibility is reapplied, because the
                                // pane choice also depends on _isEmptyState.
                                _isStatingOutline = stating;
                                ApplyPaneVisibility();
                            })
                        .DisposeWith(d);

                    // Both values are watched together, so the detail refreshes when either the
                    // highlight or its sheet changes.
                    this.WhenAnyValue(
                            x => x.ViewModel.Highlighted,
                            x => x.ViewModel.HighlightedSheet)
                        .Subscribe(t => ShowDetail(t.Item1, t.Item2))
                        .DisposeWith(d);

                    // Keep the highlighted row in view when the highlight moves.
                    this.WhenAnyValue(x => x.ViewModel.Highlighted)
                        .Subscribe(_ => Dispatcher.BeginInvoke(
                            DispatcherPriority.Loaded,
                            new System.Action(ScrollHighlightIntoView)))
                        .DisposeWith(d);

                    // The empty state is recomputed whenever either the listing or the query
                    // changes. A new query with the same listing can still switch the no-match
                    // pane on or off.
                    this.WhenAnyValue(
                            x => x.ViewModel.Listing,
                            x => x.ViewModel.SearchQuery)
                        .Subscribe(t => ShowEmptyState(t.Item1, t.Item2))
                        .DisposeWith(d);

                    // --- The empty detail pane's link (the same ShowHiddenCommand as the
                    // banner above). ---
                    ShowHiddenFromDetailButton.Content = "Switch all tags on";

                    // The same ShowHiddenCommand is also bound to the hidden-by-tags notice's
                    // action.
                    ShowHiddenFromDetailButton.Events().Click
                        .Select(_ => Unit.Default)
                        .InvokeCommand(this, x => x.ViewModel.ShowHiddenCommand)
                        .DisposeWith(d);

                    // --- Footer: hint, confirm label, and Cancel/Confirm wiring. ---
                    this.OneWayBind(ViewModel, vm => vm.FooterHint, v => v.FooterHintText.Text).DisposeWith(d);

                    // BindCommand ties the button to UseHighlightedCommand, so its enabled state
                    // follows the command's CanExecute.
                    this.BindCommand(ViewModel, vm => vm.UseHighlightedCommand, v => v.UseSectionButton)
                        .DisposeWith(d);

                    this.OneWayBind(
                        ViewModel,
                        vm => vm.ConfirmLabel,
                        v => v.UseSectionButton.Content).DisposeWith(d);

                    // --- The declaration strip: visible only while the outline is
                    // declared, with the available declarations. ---
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.DeclaresTheOutline,
                        v => v.OutlineDeclarationStrip.Visibility).DisposeWith(d);

                    // Selection is kept in sync by hand in both directions: view model to box in
                    // the next subscription, and box to view model in the one after it.
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.OutlineDeclarations,
                        v => v.OutlineDeclarationBox.ItemsSource).DisposeWith(d);

                    this.WhenAnyValue(x => x.ViewModel.OutlineDeclaration)
                        .Subscribe(declaration => OutlineDeclarationBox.SelectedItem = declaration)
                        .DisposeWith(d);

                    // OfType drops non-declaration selections, including null, so clearing the box
                    // never writes null back to the view model.
                    OutlineDeclarationBox.Events().SelectionChanged
                        .Select(_ => OutlineDeclarationBox.SelectedItem)
                        .OfType<SectionDeclaration>()
                        .Subscribe(declaration => ViewModel.OutlineDeclaration = declaration)
                        .DisposeWith(d);

                    // Cancel goes through the command rather than closing anything here.
                    CancelButton.Events().Click
                        .Select(_ => Unit.Default)
                        .InvokeCommand(this, x => x.ViewModel.CancelCommand)
                        .DisposeWith(d);

                    // The search box takes the keys on every activation.
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Loaded,
                        new System.Action(
                            () =>
                            {
                                // Focusing is deferred to Loaded priority so the box exists in the
                                // visual tree. Keyboard.Focus is called as well, because Focus
                                // alone sets logical focus.
                                SearchBox.Focus();
                                Keyboard.Focus(SearchBox);
                            }));
                });
    }

    // Scrolls the rail just enough for the highlighted row's container to sit inside
    // the viewport; a row already in view is left alone.
    private void ScrollHighlightIntoView()
    {
        // This runs at Loaded priority after the highlight changes, so containers for a new
        // listing have been generated and laid out by then.
        SectionChoice? highlighted = ViewModel?.Highlighted;

        if (highlighted is null)
        {
            return;
        }

        // The rail can hold items other than section rows, so only SectionRailRow items are
        // searched, matched by choice id.
        SectionRailRow? row = ViewModel
            .RailItems
            ?.OfType<SectionRailRow>()
            .FirstOrDefault(r => r.Choice.Id == highlighted.Id);

        if (row is null)
        {
            return;
        }

        // A row whose container has not been generated (for example, not yet realized) yields
        // nothing here, and no scroll happens.
        DependencyObject container = RailHost.ItemContainerGenerator.ContainerFromItem(row);

        if (container is not FrameworkElement element)
        {
            return;
        }

        // Positions are measured relative to the scroller's content, so the row must live inside
        // it.
        if (RailScroller.Content is not FrameworkElement content
            || content.IsAncestorOf(element) is false)
        {
            return;
        }

        // This is the row's top relative to the scrolled content, so it can be compared directly
        // with VerticalOffset.
        double top = element.TransformToAncestor(content).Transform(default).Y;
        double bottom = top + element.ActualHeight;
        double viewTop = RailScroller.VerticalOffset;
        double viewBottom = viewTop + RailScroller.ViewportHeight;

        // For a row above the view, scroll to the last row top at or before one row-height above
        // it. This keeps the preceding row visible. Example: height 30 and top 300 give a limit of
        // 270.5, so a row top at 270 becomes the offset. With no candidate, the scroll goes to 0.
        if (top < viewTop)
        {
            RailScroller.ScrollToVerticalOffset(
                RailRowTops(content)
                    .Where(rowTop => rowTop <= top - element.ActualHeight + 0.5)
                    .DefaultIfEmpty(0)
                    .Max());
        }
        else if (bottom > viewBottom)
        {
            // For a row below the view, scroll to the first row top that still brings its bottom
            // inside the viewport. Example: top 600, height 30 and viewport 200 give a limit of
            // 429.5, so a row top at 450 becomes the offset and the view spans 450 to 650. With no
            // candidate, the row's own top is used.
            RailScroller.ScrollToVerticalOffset(
                RailRowTops(content)
                    .Where(rowTop => rowTop >= bottom - RailScroller.ViewportHeight - 0.5)
                    .DefaultIfEmpty(top)
                    .Min());
        }
    }

    // The tops of the rail's realized, visible containers, relative to the scrolled content.
    private IEnumerable<double> RailRowTops(FrameworkElement content)
        => RailHost.Items
            .Cast<object>()
            .Select(item => RailHost.ItemContainerGenerator.ContainerFromItem(item))
            .OfType<FrameworkElement>()
            .Where(row => row.IsVisible && content.IsAncestorOf(row))
            .Select(row => row.TransformToAncestor(content).Transform(default).Y);

    /// <summary>
    /// The single place where the outline pane and the detail scroller are chosen. It is called
    /// whenever either flag changes.
    /// </summary>
    private void ApplyPaneVisibility()
    {
        // The empty state wins over outline stating: when nothing matches, neither pane shows.
        bool showOutline = _isStatingOutline && _isEmptyState is false;

        if (showOutline)
        {
            // The pane is built before it is made visible, so its host never shows empty.
            BuildOutlinePane();
        }

        OutlinePaneHost.Visibility = showOutline.ToVisibility();
        // The detail shows only when there is no empty state and the outline pane is not up. Both
        // panes can therefore be hidden at once.
        DetailScroller.Visibility = (_isEmptyState is false && showOutline is false).ToVisibility();
    }

    private void BuildOutlinePane()
    {
        // Does nothing if the pane already exists, or if there is no view model to take Boundary
        // from.
        if (_outlinePane is not null || ViewModel is not { } vm)
        {
            return;
        }

        _outlinePane = new StatedBoundaryView
        {
            ViewModel = vm.Boundary
        };

        // Gives the lazily created pane a stable automation id.
        AutomationProperties.SetAutomationId(_outlinePane, "PickerOutlinePane");
        OutlinePaneHost.Content = _outlinePane;
    }

    private void ShowDetail(SectionChoice? highlighted, PickedProfileSheet? sheet)
    {
        DetailArtBand.Visibility = (highlighted is not null).ToVisibility();
        ProfileSheet.Visibility = (sheet is not null).ToVisibility();

        // Match picks the first projection for a parametric choice and null for any other kind of
        // choice.
        ParametricSectionChoice? parametric = highlighted?.Match(
            p => p,
            _ => null);

        ShapeDetail.Visibility = (parametric is not null).ToVisibility();

        if (parametric is null)
        {
            return;
        }

        ShapeTitleText.Text = parametric.Name;
        ShapeSubtitleText.Text = parametric.Description;
        ShapeNotBuiltNotice.Message = "This shape is not available.";

        // The not-built notice shows only for a parametric shape whose IsBuilt is false.
        ShapeNotBuiltNotice.Visibility = (parametric.IsBuilt is false).ToVisibility();
    }

    private void ShowEmptyState(SectionPickerListing listing, string query)
    {
        // A blank query never counts as no-match. The query "  " trims to length 0, so the
        // no-match pane stays hidden even when the listing has no matches.
        bool noMatch = listing.HasNoMatches && query.Trim().Length > 0;
        bool hiddenOnly = listing.IsHiddenOnly;

        NoMatchPane.Visibility = noMatch.ToVisibility();

        // The missing-from-catalog offer: asking for the product unless the search
        // finds an import, importing a drawing when it does.
        OutsideCatalogCard.Visibility = (listing.FindsImport is false).ToVisibility();

        // Exactly one of the ask and import offers is visible, switched by FindsImport.
        AskForMissingProductButton.Visibility = (listing.FindsImport is false).ToVisibility();

        ImportFromSearchButton.Visibility = listing.FindsImport.ToVisibility();

        HiddenOnlyPane.Visibility = hiddenOnly.ToVisibility();

        // Set before reapplying pane visibility, which reads this flag.
        _isEmptyState = noMatch || hiddenOnly;

        ApplyPaneVisibility();

        if (noMatch)
        {
            // Texts are written only while their pane is visible. Hidden panes keep their old
            // text.
            NoMatchTitleText.Text = listing.FindsImport
                ? "Import a section from a drawing"
                : "Not in the catalog";

            NoMatchBodyText.Text = listing.FindsImport
                ? SectionPickerCopy.ImportMatchBody(query)
                : SectionPickerCopy.NoMatchBody(query);
        }

        if (hiddenOnly)
        {
            // The title and body are built from the count of sections hidden by tags.
            HiddenOnlyTitleText.Text = SectionPickerCopy.HiddenOnlyTitle(listing.HiddenByTagsCount);
            HiddenOnlyBodyText.Text = SectionPickerCopy.HiddenOnlyBody(listing.HiddenByTagsCount);
        }
    }
}
