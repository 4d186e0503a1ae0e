using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalroNo.UI.Controls;

/// <summary>
/// A thin indeterminate marquee: it says that a computation is running,
/// not how long it will take. It is visible and animating while
/// <see cref="IsActive"/> is true and collapsed otherwise.
/// </summary>
public partial class RecomputeBar : UserControl
{
	public static readonly DependencyProperty IsActiveProperty =
		DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(RecomputeBar),
			new PropertyMetadata(false, OnIsActiveChanged));

	public bool IsActive
	{
		get => (bool)GetValue(IsActiveProperty);
		set => SetValue(IsActiveProperty, value);
	}

	/// <summary>The rounding of the track, so the bar can follow the edge of
	/// the control it sits on.</summary>
	public static readonly DependencyProperty CornerRadiusProperty =
		DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(RecomputeBar),
			new PropertyMetadata(default(CornerRadius), OnCornerRadiusChanged));

	public CornerRadius CornerRadius
	{
		get => (CornerRadius)GetValue(CornerRadiusProperty);
		set => SetValue(CornerRadiusProperty, value);
	}

	public RecomputeBar()
	{
		InitializeComponent();
		// A width change restarts the slide so its start and end match the new width.
		SizeChanged += (_, _) =>
		{
			if (IsActive)
				StartMarquee();
		};
	}

	private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not RecomputeBar bar)
			return;

		var active = (bool)e.NewValue;
		// This overrides the Collapsed set in the XAML whenever the bar becomes active.
		bar.Visibility = active ? Visibility.Visible : Visibility.Collapsed;

		if (active)
			bar.StartMarquee();
		else
			bar.StopMarquee();
	}

	private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is RecomputeBar bar)
			bar.Track.CornerRadius = (CornerRadius)e.NewValue;
	}

	// No endless animation when the system asks for reduced motion: the bar
	// then shows a static full-width segment instead.
	private static bool ReducedMotion => !SystemParameters.ClientAreaAnimation;

	private void StartMarquee()
	{
		if (ActualWidth <= 0)
			// Not laid out yet: SizeChanged fires as soon as there is something to
			// animate, so starting here would slide a segment with no width at all.
			return;

		if (ReducedMotion)
		{
			// The animation must be cleared first; while it runs, the animated value hides the
			// local X set below.
			SegmentTransform.BeginAnimation(TranslateTransform.XProperty, null);
			Segment.HorizontalAlignment = HorizontalAlignment.Stretch;
			// NaN means automatic width, letting Stretch fill the track.
			Segment.Width = double.NaN;
			SegmentTransform.X = 0;
			return;
		}

		Segment.HorizontalAlignment = HorizontalAlignment.Left;

		// The segment is about a third of the track (at least 80px); it enters
		// from off the left edge and leaves off the right side.
		var width = Math.Max(ActualWidth * 0.35, 80.0);
		Segment.Width = width;

		var slide = new DoubleAnimation
		{
			From = -width,
			To = ActualWidth,
			Duration = TimeSpan.FromMilliseconds(1300),
			RepeatBehavior = RepeatBehavior.Forever,
			EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
		};

		// A new BeginAnimation replaces the running one, so repeated starts from SizeChanged do
		// not stack.
		SegmentTransform.BeginAnimation(TranslateTransform.XProperty, slide);
	}

	/// <summary>
	/// Removing the animation returns X to its local value; the bar is collapsed at the same time.
	/// </summary>
	private void StopMarquee() =>
		SegmentTransform.BeginAnimation(TranslateTransform.XProperty, null);
}
