/*
 * Drives the slab prestress panel. Once the view is active, it wires the view model's layer grid,
 * per-metre force summary, placement and cover messages, error-chip columns and detailing checks
 * to the controls, and ties every subscription to the activation disposable so it ends when the
 * view deactivates. Placement rejections are turned into a callout anchored to the grid cell of
 * the rejected layer and field, via ResolveCalloutTarget. The depth column header follows the
 * current axis labels and is refreshed whenever those labels change.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Prestress;

public partial class SlabPrestressView : ReactiveUserControl<SlabPrestressViewModel>
{
    public SlabPrestressView()
    {
        InitializeComponent();

        // Everything inside runs on each activation; the subscriptions are added to d so they are
        // released on deactivation instead of piling up across activations.
        this.WhenActivated(d =>
        {
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d);
            // The grid gets the view model as its own DataContext too, so bindings declared on its
            // columns resolve against the view model rather than against each row item.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.LayersDataGrid.DataContext)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Layers, v => v.LayersDataGrid.ItemsSource)
                .DisposeWith(d);

            // Wire the container's + button to the VM command.
            this.WhenAnyValue(x => x.ViewModel.AddLayerCommand)
                .Subscribe(cmd => LayersContainer.AddCommand = cmd)
                .DisposeWith(d);

            // Hide the populated body when no layers exist; show the
            // empty-state placeholder in its place. Mutually-exclusive
            // visibility, no overlap.
            this.WhenAnyValue(x => x.ViewModel.LayerCount)
                .Subscribe(count =>
                {
                    // A count of zero shows only the empty-state placeholder; any positive count
                    // shows only the summary, so exactly one of the two is visible.
                    var hasLayers = count > 0;
                    SummarySection.Visibility = hasLayers.ToVisibility();
                    NotPrestressedEmptyState.Visibility = (!hasLayers).ToVisibility();
                })
                .DisposeWith(d);

            // Per-metre values are formatted with zero decimal places before being shown in the
            // row.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.TotalAreaPerMetre,
                    v => v.TotalAreaRow.Value,
                    perMetre => DisplayFormat.AsDecimals(perMetre, 0))
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.InitialForcePerMetre,
                    v => v.InitialForceRow.Value,
                    perMetre => DisplayFormat.AsDecimals(perMetre, 0))
                .DisposeWith(d);

            // Effective force rows (transfer + final): without
            // effective forces, the row shows "-".
            this.WhenAnyValue(
                    x => x.ViewModel.HasEffectiveForces,
                    x => x.ViewModel.ForceAtTransferPerMetre)
                .Subscribe(t => TransferForceRow.Value =
                    t.Item1 ? DisplayFormat.AsDecimals(t.Item2, 0) : "-")
                .DisposeWith(d);

            this.WhenAnyValue(
                    x => x.ViewModel.HasEffectiveForces,
                    x => x.ViewModel.ForceFinalPerMetre)
                .Subscribe(t => FinalForceRow.Value =
                    t.Item1 ? DisplayFormat.AsDecimals(t.Item2, 0) : "-")
                .DisposeWith(d);

            // Inline placement validation: dismiss on Deactivated so the
            // popup can't outlive the tab that raised it.
            d.Add(Disposable.Create(PlacementCallout.Dismiss));

            // The callout touches UI elements, so each rejection is moved to the main thread
            // scheduler before the callout is shown.
            this.WhenAnyObservable(x => x.ViewModel.PlacementRejected)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(rejection =>
                    PlacementCallout.Show(ResolveCalloutTarget(rejection), rejection.Message))
                .DisposeWith(d);

            BlockedAddToast.ShowEach(this, this.WhenAnyObservable(x => x.ViewModel.AddBlocked), d);

            // The error-chip column appears only while at least one layer has a visible error
            // chip, and collapses otherwise.
            this.WhenAnyValue(x => x.ViewModel.Placement.AnyVisibleErrorChip)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(any => LayerErrorChipColumn.Visibility = any.ToVisibility())
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.PlacementValidationMessage,
                    v => v.PlacementValidationMessage.Message)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.Cover.AnyVisibleStrandLayerChip)
                .Subscribe(any =>
                    CoverViolationChipColumn.Visibility = any.ToVisibility())
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm => DetailingChecksControl.DataContext = vm?.Cover)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.Cover.DetailingChecks,
                    v => v.DetailingChecksControl.ItemsSource)
                .DisposeWith(d);

            // The section is collapsed when the check list is empty.
            this.WhenAnyValue(x => x.ViewModel.Cover.DetailingChecks)
                .Select(checks => (checks.Count > 0).ToVisibility())
                .Subscribe(vis => DetailingChecksSection.Visibility = vis)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.Cover.CoverMessage)
                .Subscribe(message => CoverMessage.Message = message)
                .DisposeWith(d);

            // Called once up front so the header is correct before the first LabelsChanged
            // notification arrives.
            UpdateHeaders();

            // Label changes are moved to the main thread because UpdateHeaders writes a column
            // header.
            AxisLabels.LabelsChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => UpdateHeaders())
                .DisposeWith(d);
        });
    }

    private void UpdateHeaders()
    {
        DepthColumn.Header = AxisLabels.VerticalCoordMm_LaTeX;
    }

    /// <summary>
    /// Locates the grid cell of the rejected layer for the edited field,
    /// so the callout can anchor to it.
    /// </summary>
    private FrameworkElement? ResolveCalloutTarget(
        Core.ViewModels.Reinforcement.SlabLayerOverlapRejection rejection)
    {
        // Yields null when there is no view model or no layer with the rejected id, so there is no
        // cell to anchor to.
        var layer = ViewModel?.Layers.FirstOrDefault(l => l.Id == rejection.LayerId);
        if (layer is null) return null;

        // Field names are matched as exact strings, and an unrecognised name gives a null column.
        // The cast on the first arm gives the switch the common type DataGridColumn, which lets
        // the other arms convert to it.
        var column = rejection.EditedField switch
        {
            "StrandArea" => (System.Windows.Controls.DataGridColumn)AreaColumn,
            "Spacing" => SpacingColumn,
            "Depth" => DepthColumn,
            "Cover" => CoverColumn,
            _ => null,
        };

        // Hands the row item and column to the locator, which finds the matching cell in
        // LayersDataGrid.
        return DataGridCellLocator.ResolveCell(LayersDataGrid, layer, column);
    }
}
