/*
 * Feeds the picker's row list and the selected grouping, case and utilization texts from the view
 * model, and links the popup's open state to the view model's IsOpen. Opening the popup or
 * changing the selection queues a scroll to the selected row at Loaded dispatcher priority, after
 * layout has run. All bindings and subscriptions are disposed when the view deactivates.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Controls;

public partial class LoadGroupingPickerControl : ReactiveUserControl<LoadGroupingPickerViewModel>
{
    public LoadGroupingPickerControl()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Rows,
                view => view.PickerItemsControl.ItemsSource).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SelectedGroupingName,
                view => view.PickerGroupingNameText.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SelectedCaseName,
                view => view.PickerCaseNameText.Text).DisposeWith(d);
            // The separator between grouping and case names shows only when a case name is
            // present; a null or empty name hides it.
            this.OneWayBind(
                ViewModel,
                vm => vm.SelectedCaseName,
                view => view.PickerFaceSeparator.Visibility,
                name => VisibilityExtensions.ToVisibility(!string.IsNullOrEmpty(name))).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SelectedCaseUtilization,
                view => view.PickerUtilizationText.Text).DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.IsOpen,
                view => view.PickerButton.IsPopupOpen).DisposeWith(d);

            // Bring the selected row into view once the opened popup has been laid out.
            RefusedEditBinding.WhenAnyValue(this, x => x.PickerButton.IsPopupOpen)
                .Where(open => open)
                .Subscribe(_ => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, ScrollSelectedRowIntoView))
                .DisposeWith(d);

            // Follow every later change of the selection the same way.
            this.WhenAnyValue(
                    x => x.ViewModel!.SelectedGroupingName,
                    x => x.ViewModel!.SelectedCaseName)
                .Skip(1)
                .Subscribe(_ => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, ScrollSelectedRowIntoView))
                .DisposeWith(d);

            // Keep mouse-wheel scrolling inside the popup.
            PopupWheelHelper.ContainWheel(PickerPopupRoot, PickerScroller).DisposeWith(d);
        });
    }

    private void ScrollSelectedRowIntoView()
    {
        // Only grouping and member rows can be selected here, so section headers never match, and
        // the first selected row in list order wins.
        var row = ViewModel?.Rows.FirstOrDefault(row =>
            row is LoadGroupingRowViewModel { IsSelected: true }
            or LoadGroupingMemberRowViewModel { IsSelected: true });
        if (row is null) return;

        // ContainerFromItem yields null when no container exists for the row yet, and then no
        // scroll happens.
        if (PickerItemsControl.ItemContainerGenerator.ContainerFromItem(row) is FrameworkElement container)
            container.BringIntoView();
    }
}
