/*
 * Shows the shell's status bar: version, analysis status text and licence text are bound from the
 * view model, and a coloured dot reflects the analysis state. While the analysis is Calculating
 * the dot pulses in opacity; any other state stops the pulse and paints the dot and its glow in
 * that state's colour. Whenever the layout resizes, the view decides whether the full entry set or
 * the reduced set is shown and how much width the status text may take. PlaySaveFlash briefly
 * fades a flash overlay in and out.
 */
using ZalroNo.Desktop.Animations;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Shell;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace ZalroNo.Section.WPF.Views.Shell;

public partial class StatusBarView : ReactiveUserControl<StatusBarViewModel>
{
    /// <summary>
    /// Added to the required width while the status text is collapsed. Re-showing the text
    /// therefore needs this much more room than hiding it did.
    /// </summary>
    private const double LeadingDividerWidth = 21;

    // Narrowest status text still shown; below this it is collapsed.
    private const double LeastReadableStatus = 60;

    /// <summary>
    /// The attention-colour pulse played on the dot while the analysis status
    /// is implicit; stopped once the status changes.
    /// </summary>
    private Storyboard? _statusDotPulseStoryboard;

    public StatusBarView()
    {
        InitializeComponent();

        // Any of these three elements resizing can change which entry set fits, so each one
        // triggers a recompute.
        WholeEntries.SizeChanged += (_, _) => ShowChecksIfTheyFit();
        Line.SizeChanged += (_, _) => ShowChecksIfTheyFit();
        EntriesWithoutChecks.SizeChanged += (_, _) => ShowChecksIfTheyFit();

        this.WhenActivated(d =>
        {
            // Keeps DataContext pointing at the current view model as it changes.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);
            this.OneWayBind(ViewModel!, vm => vm.Version, v => v.VersionText.Text, v => $"v{v}").DisposeWith(d);
            this.OneWayBind(ViewModel!, vm => vm.Reading.Status, v => v.StatusText.Text).DisposeWith(d);
            this.OneWayBind(ViewModel!, vm => vm.Licence.Text, v => v.LicenseStatusText.Text).DisposeWith(d);

            // The brush is looked up as a resource reference so a theme switch repaints it.
            this.WhenAnyValue(x => x.ViewModel!.Licence.BrushKey)
                .Where(key => key.Length > 0)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(key => this.LicenseStatusText.SetResourceReference(TextBlock.ForegroundProperty, key))
                .DisposeWith(d);

            // DistinctUntilChanged matters because StartStatusDotPulse never stops an earlier
            // storyboard, so a repeated Calculating would stack pulses.
            this.WhenAnyValue(x => x.ViewModel!.Reading.Analysis)
                .DistinctUntilChanged()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(status =>
                {
                    if (status is AnalysisStatus.Calculating)
                    {
                        StartStatusDotPulse();
                    }
                    else
                    {
                        // Stops any running pulse and settles the dot in the colour for the new
                        // state.
                        StopStatusDotPulse(StatusBarColours.Dot(status));
                    }
                })
                .DisposeWith(d);
        });
    }

    private void ShowChecksIfTheyFit()
    {
        // A zero ActualWidth for WholeEntries is taken to mean the full set did not fit, so the
        // reduced set is shown instead.
        var whole = WholeEntries.ActualWidth > 0;
        Entries.Visibility = whole ? Visibility.Visible : Visibility.Hidden;
        EntriesWithoutChecks.Visibility = whole ? Visibility.Hidden : Visibility.Visible;

        var available = Line.ColumnDefinitions[1].ActualWidth + Line.ColumnDefinitions[4].ActualWidth;
        var required = EntriesWithoutChecks.DesiredSize.Width + (StatusText.Visibility is Visibility.Collapsed ? LeadingDividerWidth : 0);
        // Example: with 300 available and a reduced set of 250, a visible status gets 50. That is
        // below 60, so the status collapses. The next pass then requires 271 and gets 29, so it
        // stays hidden until more room appears.
        var entry = whole ? double.PositiveInfinity : available - required;

        StatusText.Visibility = entry < LeastReadableStatus ? Visibility.Collapsed : Visibility.Visible;
        // Clamped because a shortfall would make entry negative.
        StatusText.MaxWidth = Math.Max(0, entry);
    }

    private void StartStatusDotPulse()
    {
        var colour = StatusBarColours.Dot(AnalysisStatus.Calculating);
        StatusDot.Fill = new SolidColorBrush(colour);
        StatusDotGlow.Color = colour;

        // Under reduced motion the dot still takes the Calculating colour but no storyboard is
        // created.
        if (AnimationHelper.IsReducedMotion)
        {
            return;
        }

        _statusDotPulseStoryboard = new Storyboard();
        // Opacity swings from 0.4 to 1 and back, a 1.5-second cycle that repeats until stopped.
        var pulse = new DoubleAnimation
        {
            From = 0.4,
            To = 1.0,
            Duration = TimeSpan.FromMilliseconds(750),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };
        Storyboard.SetTarget(pulse, StatusDot);
        Storyboard.SetTargetProperty(pulse, new PropertyPath(OpacityProperty));
        _statusDotPulseStoryboard.Children.Add(pulse);
        _statusDotPulseStoryboard.Begin();
    }

    private void StopStatusDotPulse(Color settled)
    {
        // The storyboard may be null when reduced motion skipped it or no pulse ever started.
        _statusDotPulseStoryboard?.Stop();
        _statusDotPulseStoryboard = null;
        StatusDot.Fill = new SolidColorBrush(settled);
        StatusDotGlow.Color = settled;
        // Restores full opacity so the settled dot is solid wherever the pulse was stopped.
        StatusDot.Opacity = 1;
    }

    public void PlaySaveFlash()
    {
        if (AnimationHelper.IsReducedMotion) return;

        // Opacity rises to 0.2 within 100 ms and falls back to 0 at 400 ms. Calling this again
        // replaces a flash that is still running.
        var animation = new DoubleAnimationUsingKeyFrames();
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100))));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400))));
        StatusBarFlash.BeginAnimation(OpacityProperty, animation);
    }
}
