/*
 * Code-behind that connects a reinforcement view model to its WPF controls each time the control
 * is activated, registering every binding and subscription with the activation's disposables so
 * all are torn down on deactivation. The shared StateStore's IsSlab flag switches between the bar
 * editor and a slab editor that is built on first use. Summary and detailing sections are hidden
 * while the bar list is empty. Detailing output is dimmed and its recompute bars are shown while a
 * detailing computation is in flight.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Reinforcement;

public partial class ReinforcementView : ReactiveUserControl<ReinforcementViewModel>
{
    /// <summary>
    /// Set when slab mode is first entered during an activation; disposed and reset to null when
    /// that activation ends.
    /// </summary>
    private SlabReinforcementViewModel? _slabViewModel;

    public ReinforcementView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Setting DataContext lets plain XAML bindings resolve against the same view model
            // that the ReactiveUI bindings below use.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);

            SetupMemberTypeSwap(disposables);

            // Pass the ViewModel on to the bar table
            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm =>
                {
                    BarTable.ViewModel = vm;
                })
                .DisposeWith(disposables);

            this.OneWayBind(
                ViewModel,
                vm => vm!.Summary.TotalAreaText,
                v => v.TotalAreaRow.Value)
                .DisposeWith(disposables);

            this.OneWayBind(
                ViewModel,
                vm => vm!.Summary.ReinforcementRatioText,
                v => v.RatioRow.Value)
                .DisposeWith(disposables);

            this.OneWayBind(
                ViewModel,
                vm => vm!.Summary.TotalWeightText,
                v => v.WeightRow.Value)
                .DisposeWith(disposables);

            this.OneWayBind(
                ViewModel,
                vm => vm!.Detailing.BarClearSpacingText,
                v => v.BarClearSpacingRow.Value)
                .DisposeWith(disposables);

            // The spacing host collapses while the text is empty, so "" gives length 0 and hides
            // the row.
            this.OneWayBind(
                ViewModel,
                vm => vm!.Detailing.BarClearSpacingText,
                v => v.BarClearSpacingHost.Visibility,
                text => (text.Length > 0).ToVisibility())
                .DisposeWith(disposables);
            
            // Bind the panel's pre-formatted content to the popup.
            this.OneWayBind(
                    ViewModel,
                    vm => vm!.Summary.ReinforcementRatioPopupContent,
                    v => v.RatioInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);

            // The returned subscription joins the activation's disposables so copy toasts stop
            // when the view deactivates.
            RatioInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);

            // Show/hide results panels based on whether any bars exist
            this.WhenAnyValue(x => x.ViewModel.BarsGrid.Bars.Count)
                .Select(count => (count > 0).ToVisibility())
                .Subscribe(vis =>
                {
                    // Both result sections share one visibility, so they appear together once the
                    // first bar is added.
                    SummarySection.Visibility = vis;
                    DetailingChecksSection.Visibility = vis;
                })
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm =>
                {
                    // The checks control binds against the Cover object rather than the whole view
                    // model; a null view model clears it.
                    DetailingChecksControl.DataContext = vm?.Cover;
                })
                .DisposeWith(disposables);

            this.OneWayBind(
                ViewModel,
                vm => vm!.Detailing.DetailingChecks,
                v => v.DetailingChecksControl.ItemsSource)
                .DisposeWith(disposables);

            // Binding values based on computing state
            this.WhenAnyValue(x => x.ViewModel.Detailing.IsInFlight)
                .ObserveOn(RxSchedulers.MainThreadScheduler) 
                .Subscribe(inFlight =>
                {
                    // Opacity drops to 0.45 while a recompute runs; the next line copies it, so it
                    // must come after this assignment.
                    DetailingChecksControl.Opacity = inFlight ? 0.45 : 1.0;
                    BarClearSpacingRow.Opacity = DetailingChecksControl.Opacity;
                    DetailingRecomputeBar.IsActive = inFlight;
                    BarClearSpacingRecomputeBar.IsActive = inFlight;
                })
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Swaps between the bar editor and the slab editor whenever the store's IsSlab value changes.
    /// </summary>
    private void SetupMemberTypeSwap(CompositeDisposable disposables)
    {
        // Proceeds only when running inside App or when test services are set, since the view
        // model's dependencies come from App.Services.
        if (Application.Current is not App && App.TestServices == null) return;

        var stateStore = App.Services.GetRequiredService<StateStore>();

        stateStore.State
            .Select(s => s.IsSlab)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(isSlab =>
            {
                // The slab view and its view model are built only once per activation; later
                // switches back to slab reuse them.
                if (isSlab && SlabEditorHost.Content is null)
                {
                    _slabViewModel = new SlabReinforcementViewModel(
                    stateStore,
                    App.Services.GetRequiredService<IDesignCheckRunProvider>(),
                    App.Services.GetRequiredService<ICoordinateConventionSource>(),
                    App.Services.GetRequiredService<ICoverAdequacyService>());

                    SlabEditorHost.Content = new SlabReinforcementView { ViewModel = _slabViewModel };
                }

                // The two editors are shown exclusively, so exactly one is visible for any IsSlab
                // value.
                BarEditorRoot.Visibility = (!isSlab).ToVisibility();
                SlabEditorHost.Visibility = isSlab.ToVisibility();
            })
            .DisposeWith(disposables);

        // On deactivation the host is emptied before the view model is disposed, and the field is
        // cleared so the next activation builds a fresh slab editor.
        Disposable.Create(() =>
        {
            SlabEditorHost.Content = null;
            _slabViewModel?.Dispose();
            _slabViewModel = null;
        }).DisposeWith(disposables);
    }
}
