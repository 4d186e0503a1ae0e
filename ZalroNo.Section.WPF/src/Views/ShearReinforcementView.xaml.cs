/*
 * Connects the shear reinforcement results control to its view model through ReactiveUI bindings
 * that are set up each time the control is activated. Visibility switches between the
 * configuration panel and the concrete-only panel, and hides the detailing checks, uncracked shear
 * and torsion parts until they apply. Result rows and their info popups are filled one way from
 * view model properties. Every subscription is tied to the activation disposables, so all of them
 * end when the control deactivates.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.Core.ViewModels;
using System.Reactive.Disposables;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.WPF.Services;
using ZalroNo.UI;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.WPF.Views;

public partial class ShearReinforcementView : ReactiveUserControl<ShearReinforcementViewModel> {
    public ShearReinforcementView() {
        InitializeComponent();

        this.WhenActivated(disposables => {
            // Setting DataContext to the same view model lets plain XAML bindings and the
            // sub-controls read the object these code bindings use.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);

            // The two panels are mutually exclusive: IsEnabled true shows ConfigPanel and hides
            // ConcreteOnlyPanel, and false does the reverse, on every change.
            this.WhenAnyValue(x => x.ViewModel.IsEnabled)
                .Subscribe(isEnabled => {
                    ConfigPanel.Visibility = isEnabled.ToVisibility();
                    ConcreteOnlyPanel.Visibility = (!isEnabled).ToVisibility();
                })
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.DetailingChecks, v => v.DetailingChecksControl.ItemsSource)
                .DisposeWith(disposables);

            // The section shows only when the list has at least one check, so an empty list hides
            // it. Count is re-read when the DetailingChecks property value changes.
            this.WhenAnyValue(x => x.ViewModel.DetailingChecks)
                .Select(checks => (checks.Count > 0).ToVisibility())
                .Subscribe(vis => DetailingChecksSection.Visibility = vis)
                .DisposeWith(disposables);

            // Pass ViewModel to sub-controls
            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm => {
                    // Both sub-controls share this control's view model, and each ViewModel change
                    // is passed on to them.
                    LinksSwitch.ViewModel = vm;
                    LinksInput.ViewModel = vm;
                })
                .DisposeWith(disposables);

            // Allow uncracked shear toggle: prestressed only.
            this.WhenAnyValue(x => x.ViewModel.IsPrestressedSection)
                .Subscribe(isPrestressed => AllowUncrackedShearRow.Visibility = isPrestressed.ToVisibility())
                .DisposeWith(disposables);
            // Two-way binding lets the toggle write AllowUncrackedShear back to the view model.
            // The row holding the toggle is visible only for prestressed sections.
            this.Bind(ViewModel, vm => vm.AllowUncrackedShear, v => v.AllowUncrackedShearToggle.IsChecked)
                .DisposeWith(disposables);

            // These rows only display computed values, so the bindings run one way from view model
            // to view.
            this.OneWayBind(ViewModel, vm => vm.AswPerS, v => v.AswPerSRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AswMinPerS, v => v.AswMinPerSRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TRdmax, v => v.TRdmaxRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TorsionRefusal, v => v.TorsionRefusalText.Text).DisposeWith(disposables);

            // Torsion section visibility: hidden until a torsion decomposition is available.
            this.WhenAnyValue(x => x.ViewModel.HasTorsionDecomposition)
                .Select(has => has.ToVisibility())
                .BindTo(this, v => v.TorsionSection.Visibility)
                .DisposeWith(disposables);

            // Bw is bound to a row in each panel, so it stays visible whichever panel IsEnabled
            // selects.
            this.OneWayBind(ViewModel, vm => vm.Bw, v => v.BwRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Bw, v => v.BwConcreteOnlyRow.Value).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.AswPerSPopupContent, v => v.AswPerSInfoPopupContent.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AswMinPerSPopupContent, v => v.AswMinPerSInfoPopupContent.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TRdmaxPopupContent, v => v.TRdmaxInfoPopupContent.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.BwPopupContent, v => v.BwInfoPopupContent.ContentSnapshot).DisposeWith(disposables);
            // BwPopupContent feeds both Bw popups, so the two panels show the same explanation.
            this.OneWayBind(ViewModel, vm => vm.BwPopupContent, v => v.BwConcreteOnlyInfoPopupContent.ContentSnapshot).DisposeWith(disposables);
            // Each popup content gets its own copy-toast subscription, disposed with the others on
            // deactivation.
            AswPerSInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            AswMinPerSInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            TRdmaxInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            BwInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            BwConcreteOnlyInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
        });
    }
}
