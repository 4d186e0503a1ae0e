/*
 * Wires a slab reinforcement view model to its layer grid, summary rows, ratio info popup, overlap
 * callout, toasts, cover status and detailing checks. All of this happens on activation. Each
 * subscription is added to the activation disposable, so it ends on deactivation and is rebuilt on
 * the next activation. Overlap rejections are mapped to one grid cell through the rejected layer's
 * id and the name of the edited field. The depth column header follows changes to the axis labels.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Windows;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Helpers;


namespace ZalroNo.Section.WPF.Views.Reinforcement;

public partial class SlabReinforcementView : ReactiveUserControl<SlabReinforcementViewModel>
{
    public SlabReinforcementView()
    {
        InitializeComponent();
        // Everything registered with d, including the callout dismissal, is disposed when the view
        // deactivates.
        this.WhenActivated(d =>
        {
            // Block A — generic reactive bindings applied via API.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.LayersDataGrid.DataContext)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                               vm => vm.Layers,
                               v => v.LayersDataGrid.ItemsSource)
                 .DisposeWith(d);

            // Block B — subscribe-form lifecycle wiring.
            this.WhenAnyValue(x => x.ViewModel.AddLayerCommand)
                .Subscribe(cmd => LayersContainer.AddCommand = cmd)
                .DisposeWith(d);

            // Block C — summary output bindings.
            this.OneWayBind(ViewModel,
                               vm => vm.TotalAreaPerMetre,
                               v => v.TotalAreaRow.Value,
                               area => ZalroNo.Section.DomainObjects.Formatting.DisplayFormat.AsWholeDimension(area))
                 .DisposeWith(d);
            this.OneWayBind(ViewModel,
                               vm => vm.ReinforcementRatioText,
                               v => v.RatioRow.Value)           // computed + display formatting on backend
                 .DisposeWith(d);
            this.OneWayBind(ViewModel,
                               vm => vm.ReinforcementRatioPopupContent,
                               v => v.RatioInfoPopupContent.ContentSnapshot)
                 .DisposeWith(d);

            // The copy toast is tied to the popup content instance and is unsubscribed together
            // with the other activation bindings.
            ZalroNo.Desktop.Notifications.AnchoredToastHelper
                .SubscribeCopyToast(RatioInfoPopupContent)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                               vm => vm.SteelWeightPerArea,
                               v => v.WeightRow.Value,
                               weight => ZalroNo.Section.DomainObjects.Formatting.DisplayFormat.AsDecimals(weight, 1))
                 .DisposeWith(d);

            // Block D — overlap callout, toasts and cover status.
            d.Add(System.Reactive.Disposables.Disposable.Create(OverlapCallout.Dismiss));
            // The Dismiss action registered just above runs on deactivation, so no callout
            // outlives the view. Rejections are moved to the main thread because Show touches UI
            // elements.
            this.WhenAnyObservable(x => x.ViewModel.OverlapRejected)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(r => OverlapCallout.Show(ResolveCalloutTarget(r), r.Message))
                .DisposeWith(d);

            BlockedAddToast.ShowEach(this, this.WhenAnyObservable(x => x.ViewModel.AddBlocked), d);

            // The chip column is shown or hidden as a whole, depending on whether any visible bar
            // layer has a chip.
            this.WhenAnyValue(x => x.ViewModel.Cover.AnyVisibleBarLayerChip)
                .Subscribe(any => CoverViolationChipColumn.Visibility = any.ToVisibility())
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.Cover.CoverMessage)
                .Subscribe(message => CoverMessage.Message = message)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                               vm => vm.DetailingChecks,
                               v => v.DetailingChecksControl.ItemsSource)
                 .DisposeWith(d);

            // Called once right away, so the header is correct before LabelsChanged first fires.
            UpdateHeaders();
            ZalroNo.Section.WPF.Helpers.AxisLabels.LabelsChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => UpdateHeaders())
                .DisposeWith(d);
        });
    }

    private void UpdateHeaders()
    {
        DepthColumn.Header = ZalroNo.Section.WPF.Helpers.AxisLabels.VerticalCoordMm_LaTeX;
    }

    /// <summary>
    /// Returns null when there is no view model or no layer matches the rejection's id, for example
    /// after that layer has been removed.
    /// </summary>
    private FrameworkElement? ResolveCalloutTarget(SlabLayerOverlapRejection rejection)
    {
        var layer = ViewModel?.Layers.FirstOrDefault(l => l.Id == rejection.LayerId);
        if (layer is null) return null;
        // Maps the edited field name to its column. For example, "Spacing" gives SpacingColumn,
        // and an unrecognised name gives a null column.
        var column = rejection.EditedField switch
        {
            "Depth" => DepthColumn,
            "Cover" => CoverColumn,
            "DiameterText" => DiameterColumn,
            "Spacing" => SpacingColumn,
            _ => null,
        };
        // The column passed here may be null when the field name did not match any case above.
        return DataGridCellLocator.ResolveCell(LayersDataGrid, layer, column);
    }
}
