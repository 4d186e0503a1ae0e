using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A marker for a point of the section: its origin, centroid or elastic centroid.
/// </summary>
public partial class SectionMarkerControl : UserControl
{
	/// <summary>
	/// The kind of point marked.
	/// </summary>
	public static readonly DependencyProperty MarkerTypeProperty = DependencyProperty.Register(
		nameof(MarkerType),
		typeof(SectionMarkerType),
		typeof(SectionMarkerControl),
		new PropertyMetadata(SectionMarkerType.Origin, OnMarkerTypeChanged));

	/// <summary>
	/// The inverse of the view scale, keeping the marker at a constant size.
	/// </summary>
	public static readonly DependencyProperty InverseScaleProperty = DependencyProperty.Register(
		nameof(InverseScale),
		typeof(double),
		typeof(SectionMarkerControl),
		new PropertyMetadata(1d, OnInverseScaleChanged));

	/// <summary>
	/// The key of the negated inverse scale.
	/// </summary>
	private static readonly DependencyPropertyKey NegativeInverseScalePropertyKey =
		DependencyProperty.RegisterReadOnly(
			nameof(NegativeInverseScale),
			typeof(double),
			typeof(SectionMarkerControl),
			new PropertyMetadata(-1d));

	/// <summary>
	/// The negated inverse scale.
	/// </summary>
	public static readonly DependencyProperty NegativeInverseScaleProperty = NegativeInverseScalePropertyKey.DependencyProperty;

	/// <summary>
	/// The key of whether the marker is the origin.
	/// </summary>
	private static readonly DependencyPropertyKey IsOriginPropertyKey =
		DependencyProperty.RegisterReadOnly(
			nameof(IsOrigin),
			typeof(bool),
			typeof(SectionMarkerControl),
			new PropertyMetadata(true));

	/// <summary>
	/// Whether the marker is the origin.
	/// </summary>
	public static readonly DependencyProperty IsOriginProperty = IsOriginPropertyKey.DependencyProperty;

	/// <summary>
	/// The key of whether the marker is the centroid.
	/// </summary>
	private static readonly DependencyPropertyKey IsCentroidPropertyKey =
		DependencyProperty.RegisterReadOnly(
			nameof(IsCentroid),
			typeof(bool),
			typeof(SectionMarkerControl),
			new PropertyMetadata(false));

	/// <summary>
	/// Whether the marker is the centroid.
	/// </summary>
	public static readonly DependencyProperty IsCentroidProperty = IsCentroidPropertyKey.DependencyProperty;
	/// <summary>
	/// The key of whether the marker is the elastic centroid.
	/// </summary>
	private static readonly DependencyPropertyKey IsElasticCentroidPropertyKey =
		DependencyProperty.RegisterReadOnly(
			nameof(IsElasticCentroid),
			typeof(bool),
			typeof(SectionMarkerControl),
			new PropertyMetadata(false));

	/// <summary>
	/// Whether the marker is the elastic centroid.
	/// </summary>
	public static readonly DependencyProperty IsElasticCentroidProperty = IsElasticCentroidPropertyKey.DependencyProperty;

	/// <summary>
	/// Whether the marker lies over a void.
	/// </summary>
	public static readonly DependencyProperty OverVoidProperty = DependencyProperty.Register(
		nameof(OverVoid),
		typeof(bool),
		typeof(SectionMarkerControl),
		new PropertyMetadata(false));

	/// <summary>
	/// Whether the label is placed below the marker.
	/// </summary>
	public static readonly DependencyProperty LabelBelowProperty = DependencyProperty.Register(
		nameof(LabelBelow),
		typeof(bool),
		typeof(SectionMarkerControl),
		new PropertyMetadata(false));

	/// <summary>
	/// Initializes a new instance of the <see cref="SectionMarkerControl"/> class.
	/// </summary>
	public SectionMarkerControl() => InitializeComponent();

	/// <summary>
	/// gets or assigns the marker type
	/// </summary>
	public SectionMarkerType MarkerType
	{
		// The default of Origin matches the read-only defaults below (IsOrigin true, the others
		// false). The callback does not run for a default, so these must be changed together.
		get { return (SectionMarkerType)GetValue(MarkerTypeProperty); }
		set { SetValue(MarkerTypeProperty, value); }
	}

	/// <summary>
	/// gets or assigns the inverse scale
	/// </summary>
	public double InverseScale
	{
		get { return (double)GetValue(InverseScaleProperty); }
		// The callback mirrors each new value into NegativeInverseScale. For example, 0.25 gives
		// -0.25, and the default 1 matches the read-only default -1.
		set { SetValue(InverseScaleProperty, value); }
	}

	/// <summary>
	/// gets the negated inverse scale
	/// </summary>
	public double NegativeInverseScale => (double)GetValue(NegativeInverseScaleProperty);

	/// <summary>
	/// gets a value indicating whether origin
	/// </summary>
	public bool IsOrigin => (bool)GetValue(IsOriginProperty);

	/// <summary>
	/// gets a value indicating whether centroid
	/// </summary>
	public bool IsCentroid => (bool)GetValue(IsCentroidProperty);

	/// <summary>
	/// gets a value indicating whether elastic centroid
	/// </summary>
	public bool IsElasticCentroid => (bool)GetValue(IsElasticCentroidProperty);

	/// <summary>
	/// gets or assigns a value indicating whether the marker lies over a void
	/// </summary>
	public bool OverVoid
	{
		// Nothing in this class reacts to OverVoid or LabelBelow changing.
		get { return (bool)GetValue(OverVoidProperty); }
		set { SetValue(OverVoidProperty, value); }
	}

	/// <summary>
	/// gets or assigns a value indicating whether the label is placed below the marker
	/// </summary>
	public bool LabelBelow
	{
		get { return (bool)GetValue(LabelBelowProperty); }
		set { SetValue(LabelBelowProperty, value); }
	}

	/// <summary>
	/// Keeps the negated inverse scale in step with the inverse scale.
	/// </summary>
	private static void OnInverseScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((SectionMarkerControl)d).SetValue(NegativeInverseScalePropertyKey, -(double)e.NewValue);
	}

	/// <summary>
	/// marker type changed.
	/// </summary>
	private static void OnMarkerTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// The casts hold because the callback is registered only for MarkerType on this type.
		var marker = (SectionMarkerControl)d;
		var value = (SectionMarkerType)e.NewValue;

		// For the three named values exactly one flag is true. Any other value sets all three
		// false, and the XAML then collapses every marker canvas.
		marker.SetValue(IsOriginPropertyKey, value == SectionMarkerType.Origin);
		marker.SetValue(IsCentroidPropertyKey, value == SectionMarkerType.Centroid);
		marker.SetValue(IsElasticCentroidPropertyKey, value == SectionMarkerType.ElasticCentroid);
	}
}
