/*
 * Wires a geometry view model into a WPF control made of three grids: the outline points, the list
 * of holes, and the points of the selected hole, plus a section preview. All bindings and
 * subscriptions are created inside WhenActivated and added to one disposable set, so they are torn
 * down when the view deactivates. Selection flows both ways between the grids and the view model.
 * The preview mirrors the selected outline point and hole point, and clicks on the preview are
 * turned back into selection commands on the matching point table.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Geometry;

public partial class StatedBoundaryView : ReactiveUserControl<StatedBoundaryViewModel>
{
    public StatedBoundaryView()
    {
        // InitializeComponent has to run first, because every binding below refers to named
        // controls created from the XAML.
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.OutlineTable.Rows, v => v.OutlinePointsDataGrid.ItemsSource)
                .DisposeWith(disposables);
            // The outline grid's selected item and the view model's SelectedRow are joined through
            // the RefusedEditBinding helper instead of a plain Bind; the returned disposable is
            // kept like the others.
            RefusedEditBinding.Bind(
                    this,
                    ViewModel,
                    vm => vm.OutlineTable.SelectedRow,
                    v => v.OutlinePointsDataGrid.SelectedItem)
                .DisposeWith(disposables);
            this.BindCommand(
                    ViewModel,
                    vm => vm.OutlineTable.AddPointCommand,
                    v => v.AddBoundaryPointButton)
                .DisposeWith(disposables);
            this.BindCommand(
                    ViewModel,
                    vm => vm.OutlineTable.RemovePointCommand,
                    v => v.RemoveBoundaryPointButton)
                .DisposeWith(disposables);
            // The remove-point button shows only while an outline row is selected, so
            // RemovePointCommand is never reachable from the UI with nothing selected.
            this.WhenAnyValue(v => v.ViewModel.OutlineTable.SelectedRow)
                .Subscribe(row =>
                {
                    RemoveBoundaryPointButton.Visibility = (row is not null).ToVisibility();
                })
                .DisposeWith(disposables);

            // Combining the two column properties yields a tuple, which is deconstructed straight
            // into both headers, so the headers change together whenever either property changes.
            this.WhenAnyValue(v => v.ViewModel.OutlineTable.HorizontalColumn, v => v.ViewModel.OutlineTable.VerticalColumn)
                .Subscribe(headers =>
                {
                    (OutlineHorizontalColumn.Header, OutlineVerticalColumn.Header) =
                        headers;
                })
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.OutlineTable.Refusal, v => v.OutlineRefusalMessage.Message)
                .DisposeWith(disposables);

            // SelectedHole is pushed to the grid here, and the binding below carries the grid's
            // choice back to the view model.
            this.OneWayBind(ViewModel, vm => vm.Holes, v => v.HolesDataGrid.ItemsSource)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SelectedHole, v => v.HolesDataGrid.SelectedItem)
                .DisposeWith(disposables);
            // OfType drops null, so when the grid clears its selection the view model keeps its
            // current hole instead of being set to null.
            this.WhenAnyValue(v => v.HolesDataGrid.SelectedItem)
                .OfType<HoleRowViewModel>()
                .BindTo(this, v => v.ViewModel.SelectedHole)
                .DisposeWith(disposables);
            // When the holes grid ends up with no selected cells, for example after a Ctrl+click
            // deselect, the view model's hole is selected again in the grid.
            Observable
                .FromEventPattern<SelectedCellsChangedEventHandler,
                    SelectedCellsChangedEventArgs>(
                    h => HolesDataGrid.SelectedCellsChanged += h,
                    h => HolesDataGrid.SelectedCellsChanged -= h)
                .Where(_ => HolesDataGrid.SelectedCells.Count == 0)
                .SubscribeResilient(
                    _ =>
                    {
                        var hole = ViewModel.SelectedHole;
                        // If there is no hole, or the grid no longer holds it, there is nothing to
                        // restore.
                        if (hole is null ||
                            !HolesDataGrid.Items.Contains(hole))
                        {
                            return;
                        }

                        // Clearing the selection before setting it again makes the grid treat the
                        // assignment as a real change; assigning the same object that SelectedItem
                        // already holds would do nothing.
                        HolesDataGrid.SelectedItem = null;
                        HolesDataGrid.SelectedItem = hole;
                    })
                .DisposeWith(disposables);
            this.BindCommand(
                    ViewModel,
                    vm => vm.AddHoleCommand,
                    v => v.AddHoleButton)
                .DisposeWith(disposables);
            this.BindCommand(
                    ViewModel,
                    vm => vm.RemoveHoleCommand,
                    v => v.RemoveHoleButton)
                .DisposeWith(disposables);
            // With no hole the heading text is left unchanged; the panel that shows it is hidden
            // by the next subscription in that case.
            this.WhenAnyValue(v => v.ViewModel.SelectedHole)
                .Subscribe(hole =>
                {
                    RemoveHoleButton.Visibility = (hole is not null).ToVisibility();
                    if (hole is not null)
                    {
                        SelectedVoidHeader.Text =
                            StatedBoundaryCopy.SelectedVoidHeading(hole.Number);
                    }
                })
                .DisposeWith(disposables);
            // The hole-point area opens only when a hole is selected and HoleTable.IsShown is
            // true; open, its row takes the remaining space with a 60 minimum, and closed, it
            // shrinks to its content.
            this.WhenAnyValue(v => v.ViewModel.SelectedHole, v => v.ViewModel.HoleTable.IsShown,
                    (hole, stateable) => hole is not null &&
                        stateable)
                .Subscribe(open =>
                {
                    HolePointsBands.Visibility = open.ToVisibility();
                    HolePointsPanel.Visibility = open.ToVisibility();
                    HolePointsRow.Height = open ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
                    HolePointsRow.MinHeight = open ? 60 : 0;
                })
                .DisposeWith(disposables);
            // This repeats the outline wiring for the selected hole's point table, covering rows,
            // selection, add and remove, column headers and the refusal message.
            this.OneWayBind(ViewModel, vm => vm.HoleTable.Rows, v => v.HolePointsDataGrid.ItemsSource)
                .DisposeWith(disposables);
            RefusedEditBinding.Bind(
                    this,
                    ViewModel,
                    vm => vm.HoleTable.SelectedRow,
                    v => v.HolePointsDataGrid.SelectedItem)
                .DisposeWith(disposables);
            this.BindCommand(
                    ViewModel,
                    vm => vm.HoleTable.AddPointCommand,
                    v => v.AddHolePointButton)
                .DisposeWith(disposables);
            this.BindCommand(
                    ViewModel,
                    vm => vm.HoleTable.RemovePointCommand,
                    v => v.RemoveHolePointButton)
                .DisposeWith(disposables);
            this.WhenAnyValue(v => v.ViewModel.HoleTable.SelectedRow)
                .Subscribe(row =>
                {
                    RemoveHolePointButton.Visibility = (row is not null).ToVisibility();
                })
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.HoleTable.HorizontalColumn,
                    v => v.ViewModel.HoleTable.VerticalColumn)
                .Subscribe(headers =>
                {
                    (HoleHorizontalColumn.Header, HoleVerticalColumn.Header) =
                        headers;
                })
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.HoleTable.Refusal, v => v.HoleRefusalMessage.Message)
                .DisposeWith(disposables);

            // WhereNotNull keeps the last geometry in the preview when Section becomes null,
            // rather than clearing it.
            this.WhenAnyValue(v => v.ViewModel.Section)
                .WhereNotNull()
                .Subscribe(geometry => SectionPreview.SectionGeometry = geometry)
                .DisposeWith(disposables);

            //  輪郭表と断面プレビューの双方向連動:
            //  断面の枠をクリックすると、輪郭表の該当行を選択して編集が始まる。
            this.OneWayBind(ViewModel, vm => vm.OutlineTable.SelectedPointIndex, v => v.SectionPreview.HighlightedBoundaryPoint)
                .DisposeWith(disposables);
            // Each outline point clicked in the preview passes its int index to
            // SelectPointCommand, which updates SelectedPointIndex, and the preview's highlight
            // follows through the binding above.
            Observable.FromEvent<int>(
                    h => SectionPreview.BoundaryPointClicked += h,
                    h => SectionPreview.BoundaryPointClicked -= h)
                .InvokeCommand(this, v => v.ViewModel.OutlineTable.SelectPointCommand)
                .DisposeWith(disposables);

            //  選択中の空洞の枠と、断面プレビューの空洞入力の連動。
            this.OneWayBind(ViewModel, vm => vm.SelectedHole, v => v.SectionPreview.SelectedVoidIndex, hole => hole == null ? null : hole.Number - 1)
                .DisposeWith(disposables);
            // The void binding above maps a hole numbered 3 to void index 2 and no hole to null;
            // here the preview highlights the hole table's selected point.
            this.OneWayBind(ViewModel, vm => vm.HoleTable.SelectedPointIndex, v => v.SectionPreview.HighlightedVoidPoint)
                .DisposeWith(disposables);
            // Clicks on a void's boundary point in the preview select the matching row in the hole
            // point table.
            Observable.FromEvent<int>(
                    h => SectionPreview.VoidBoundaryPointClicked += h,
                    h => SectionPreview.VoidBoundaryPointClicked -= h)
                .InvokeCommand(this, v => v.ViewModel.HoleTable.SelectPointCommand)
                .DisposeWith(disposables);
        });
    }
}
