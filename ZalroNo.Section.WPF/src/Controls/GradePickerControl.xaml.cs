using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Compact grade picker: a segmented selector for grade families above a Popup that hosts the
/// ViewModel-driven search box, the applied source tags, the grade list and a button to create a
/// custom grade.
/// </summary>
public partial class GradePickerControl : ReactiveUserControl<GradePickerViewModel>
{
    /// <inheritdoc />
    public GradePickerControl()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // DataContext follows the ViewModel so plain {Binding} expressions in the markup and
            // item templates resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.Segments, v => v.GradeSegment.ItemsSource)
                .DisposeWith(d);

            // The ViewModel decides which segment appears chosen.
            this.WhenAnyValue(x => x.ViewModel.SelectedSegmentValue)
                .Subscribe(value => GradeSegment.SelectedValue = value)
                .DisposeWith(d);

            // A real user pick on the group -> hand its Value to the ViewModel's ActivateSegmentCommand.
            GradeSegment.Events().UserSelectionChanged
                .WhereNotNull()
                .Subscribe(ActivateSegment)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ListItems, v => v.ListItemsHost.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SearchQuery, v => v.SearchBox.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.SourceTags, v => v.SourceTagsHost.ItemsSource)
                .DisposeWith(d);

            // Hidden while no tag is applied.
            this.OneWayBind(ViewModel, vm => vm.HasSourceTags,
                    v => v.SourceTagsRow.Visibility)
                .DisposeWith(d);

            // The bool becomes a Visibility through ReactiveUI's converter; the text shares row 2
            // with the scroller and draws over it.
            this.OneWayBind(ViewModel, vm => vm.HasNoMatches,
                    v => v.NoMatchText.Visibility)
                .DisposeWith(d);

            // Two-way, so a close done by the Popup itself is written back to IsListOpen.
            this.Bind(ViewModel, vm => vm.IsListOpen, v => v.ListPopup.IsOpen)
                .DisposeWith(d);

            // Focus the search box once the popup is actually open; Loaded priority so it
            // runs after the Popup's IsOpen updates.
            this.WhenAnyValue(x => x.ViewModel.IsListOpen)
                .Where(isOpen => isOpen)
                .Subscribe(_ => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(FocusSearchAndShowSelection)))
                .DisposeWith(d);

            // InvokeCommand skips clicks while the command cannot execute.
            CreateCustomGradeButton.Events().Click
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.CreateCustomGradeCommand)
                .DisposeWith(d);

            RubberBandScroll.Attach(ListPopupRoot, ListScroller)
                .DisposeWith(d);

            // Esc in the search box closes the list.
            SearchBox.Events().PreviewKeyDown
                .Where(e => e.Key == Key.Escape)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.CloseListCommand)
                .DisposeWith(d);
        });
    }

    /// <summary>Gets or sets whether the segmented selector is shown in its compact form.</summary>
    public bool IsCompact
    {
        // Plain CLR property rather than a dependency property, so it cannot be a binding or style
        // target.
        get => GradeSegment.IsCompact;
        set => GradeSegment.IsCompact = value;
    }

    /// <summary>Hands a user-picked segment Value -- a family Id or the "__more__" sentinel -- to the
    /// ViewModel's ActivateSegmentCommand. For "__more__" the group is reverted to the selected
    /// grade's Id.</summary>
    private void ActivateSegment(string value)
    {
        // Execute is cold, so the bare Subscribe is what runs the command. With no selected grade
        // the group reverts to an empty value.
        var vm = ViewModel;
        if (vm is null)
            return;

        // Fire-and-forget.
        vm.ActivateSegmentCommand.Execute(value).Subscribe();

        // "__more__" never stays a segment's own selection.
        if (value == "__more__")
            GradeSegment.SelectedValue = vm.SelectedGrade?.Id ?? "";
    }

    /// <summary>Refreshes the Popup's own position (toggling HorizontalOffset)
    /// so it anchors to the current position, then focuses the search
    /// box and scrolls the selected grade into view.</summary>
    private void FocusSearchAndShowSelection()
    {
        // Reposition first so focusing and scrolling act on the popup's final placement.
        RePlacePopup();
        SearchBox.Focus();
        Keyboard.Focus(SearchBox);
        ScrollSelectionIntoView();
    }
    private void RePlacePopup()
    {
        // The net offset is unchanged; the change alone makes the Popup recompute its placement
        // against GradeSegment.
        ListPopup.HorizontalOffset += 1;
        ListPopup.HorizontalOffset -= 1;
    }

    /// <summary>Brings the selected grade's container into the scroller's viewport, centering it.
    /// The computed offset is clamped by the ScrollViewer's own clamping.</summary>
    private void ScrollSelectionIntoView()
    {
        // Only GradeListRow items count; with no selected row nothing scrolls.
        var item = ViewModel?.ListItems.OfType<GradeListRow>().FirstOrDefault(r => r.IsSelected);
        if (item is null)
            return;
        // There is no container while the row is not yet generated, and then nothing scrolls.
        if (ListItemsHost.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container)
            return;
        // TransformToAncestor throws unless the scroller's content really contains the container.
        if (ListScroller.Content is not FrameworkElement extentElement ||
            !extentElement.IsAncestorOf(container))
            return;

        // Y is the needed vertical offset.
        double y = container
            .TransformToAncestor(extentElement)
            .Transform(new Point())
            .Y;
        // This centers the row. For y 400, viewport 200 and row height 24, the offset is 400 - 88
        // = 312.
        ListScroller.ScrollToVerticalOffset(y - (ListScroller.ViewportHeight - container.ActualHeight) / 2);
    }
}
