using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.WPF.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views;

/// <summary>The Fire designer: the fire class, a beam's exposure and the member condition.</summary>
public partial class FireView : ReactiveUserControl<FireViewModel>
{
    public FireView()
    {
        InitializeComponent();

        // The class options are shown by name; the user's pick goes back to the matching class.
        FireInput.ClassOptions.UserSelectionChanged += (_, label) =>
        {
            var vm = ViewModel;
            // The event can fire before a view model is attached, so it is ignored then.
            if (vm is null) return;
            // Matches by display text, so labels must be unique: with two equal labels the first
            // class wins. An unknown label leaves the selection unchanged.
            var choice = vm.Classes.FirstOrDefault(c => c.ToString() == label);
            if (choice is not null) vm.SelectedClass = choice;
        };

        this.WhenActivated(d =>
        {
            // Filled on each activation from the current view model, and null when there is none.
            FireInput.ClassOptions.ItemsSource = ViewModel?.Classes.Select(c => c.ToString()).ToArray();
            this.Bind(ViewModel, vm => vm.IsFireOn, v => v.FireInput.FireDesignToggle.IsChecked)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Member, v => v.MemberSection.ViewModel)
                .DisposeWith(d);

            // The chosen class to the segmented control — the strings are the one name in
            // both directions.
            this.WhenAnyValue(x => x.ViewModel!.SelectedClass)
                .Subscribe(selected => FireInput.ClassOptions.SelectedValue = selected?.ToString())
                .DisposeWith(d);

            // The toggle governs the flow: off and every control steps back.
            this.WhenAnyValue(x => x.ViewModel!.IsFireOn).Subscribe(on =>
            {
                // Disabling the whole member section also locks its nested bindings' controls, but
                // their values stay in the view model.
                ExposurePanel.ExposureSegment.IsEnabled = on;
                MemberSection.IsEnabled = on;
            }).DisposeWith(d);
            // Only a beam has an exposure to ask about; other members never show the choice.
            this.WhenAnyValue(x => x.ViewModel!.ShowsExposure).Subscribe(shows =>
                    ExposurePanel.Visibility = shows ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(d);
            // Two-way: the control shows the view model's exposure and writes the user's pick
            // back.
            ExposurePanel.ExposureSegment.Bind(this.WhenAnyValue(x => x.ViewModel!.Exposure),
                    exposure => ViewModel!.Exposure = exposure)
                .DisposeWith(d);
        });
    }
}
