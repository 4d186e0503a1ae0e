using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Automation;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.WPF.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views;

/// <summary>The member condition: support, bracing, buckling length and a wall's exposure.</summary>
public partial class MemberView : ReactiveUserControl<MemberViewModel>
{
    public MemberView()
    {
        InitializeComponent();
        // All subscriptions go into d and are dropped on deactivation, so reattaching the view
        // never stacks duplicate handlers.
        this.WhenActivated(d =>
        {
            // The support condition, both ways through its segmented control.
            SupportConditionSegment!.Bind(
                    this.WhenAnyValue(x => x.ViewModel!.SupportCondition),
                    condition => ViewModel!.SupportCondition = condition)
                .DisposeWith(d);

            // Bracing, both ways through its segmented control.
            BracingSegment!.Bind(
                    this.WhenAnyValue(x => x.ViewModel!.Bracing),
                    bracing => ViewModel!.Bracing = bracing)
                .DisposeWith(d);

            // The wall case: the wall's fire exposure.
            WallExposureSegment!.Bind(
                    this.WhenAnyValue(x => x.ViewModel!.WallExposure),
                    exposure => ViewModel!.WallExposure = exposure)
                .DisposeWith(d);

            // Buckling length in fire, bidirectional.
            // Format to 2 decimals when binding INTO the control,
            // so an upstream tick (clear height change, etc.) doesn't blow the
            // NumberBox's display into 17-digit noise. Flows back to the VM
            // rounded the same way.
            this.WhenAnyValue(x => x.ViewModel!.BucklingLengthInFire)
                .Subscribe(l => BucklingLengthNumberBox!.Value =
                    l is { } v ? Math.Round(v, 2) : null)
                .DisposeWith(d);
            // User edits are rounded to 2 decimals too, and a cleared box writes null. Rounding
            // again doesn't change an already rounded value, so echoes between box and view model
            // stay put: 3.14159 becomes 3.14 both ways.
            BucklingLengthNumberBox!.Events().ValueChanged.Subscribe(e =>
                    ViewModel!.BucklingLengthInFire = e.NewValue is { } v ? Math.Round(v, 2) : null)
                .DisposeWith(d);
            BucklingLengthNumberBox!.SubscribeMouseWheel().DisposeWith(d);

            // The compression facts: columns only.
            this.WhenAnyValue(x => x.ViewModel!.ShowsColumnFacts)
                .Subscribe(s => CompressionFacts.Visibility = s ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(d);

            // A wall: clear height stands in for the buckling length, and the wall's
            // exposure row shows.
            this.WhenAnyValue(x => x.ViewModel!.ShowsWallExposure).Subscribe(wall =>
            {
                // For a wall the value is the clear height, so the l_fi symbol hides and the hint
                // explains what the number means.
                WallExposureRow.Visibility = wall ? Visibility.Visible : Visibility.Collapsed;
                BucklingLengthLabel.Text = wall ? "Clear height" : "Buckling length,";
                BucklingLengthSymbol.Visibility = wall ? Visibility.Collapsed : Visibility.Visible;
                ClearHeightHint.Visibility = wall ? Visibility.Visible : Visibility.Collapsed;
                // The accessible name follows the label so screen readers announce the field by
                // its current meaning.
                BucklingLengthNumberBox.SetValue(AutomationProperties.NameProperty,
                    wall ? "Clear height" : "Buckling length in fire");
            }).DisposeWith(d);
        });
    }
}
