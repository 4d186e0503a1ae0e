using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZalroNo.UI.Models;

namespace ZalroNo.Desktop.Controls;

/// <summary>
/// Popup body: the inputs and the calculation steps of a <see cref="PopupContent"/>.
///
/// Everything renders off a single <see cref="ContentSnapshot"/> dependency property.
/// </summary>
public partial class PopupContentView : UserControl
{
	/// <summary>
	/// The number of steps laid out at once when the remaining steps are laid out in later batches.
	/// </summary>
	public const int StepsInTheFirstScreen = 12;

	/// <summary>Steps laid out per batch once the first screen is showing.</summary>
	private const int StepsPerLaterBatch = 4;

	/// <summary>The snapshot the view renders; CoerceValueCallback substitutes
	/// <see cref="PopupContent.Empty"/> if a null ever lands.</summary>
	public static readonly DependencyProperty ContentSnapshotProperty =
		DependencyProperty.Register(nameof(ContentSnapshot), typeof(PopupContent), typeof(PopupContentView),
			new PropertyMetadata(PopupContent.Empty, OnContentSnapshotChanged, CoerceContentSnapshot));

	/// <summary>
	/// When set, a snapshot with more than <see cref="StepsInTheFirstScreen"/> steps shows that many steps at once
	/// and appends the rest in later batches at background priority.
	/// </summary>
	public static readonly DependencyProperty LaysOutStepsPastTheFirstScreenAfterItShowsProperty =
		DependencyProperty.Register(nameof(LaysOutStepsPastTheFirstScreenAfterItShows), typeof(bool), typeof(PopupContentView), new PropertyMetadata(false));

	public PopupContent ContentSnapshot
	{
		get => (PopupContent)GetValue(ContentSnapshotProperty);
		set => SetValue(ContentSnapshotProperty, value);
	}

	public bool LaysOutStepsPastTheFirstScreenAfterItShows
	{
		get => (bool)GetValue(LaysOutStepsPastTheFirstScreenAfterItShowsProperty);
		set => SetValue(LaysOutStepsPastTheFirstScreenAfterItShowsProperty, value);
	}

	/// <summary>The source snapshot's steps while <see cref="_arriving"/> is building.</summary>
	private ImmutableArray<CalculationStep> _arrivingFrom = ImmutableArray<CalculationStep>.Empty;

	private ObservableCollection<CalculationStep>? _arriving;

	public PopupContentView()
	{
		InitializeComponent();
		ApplySnapshot(ContentSnapshot); // the default value raises no change callback
	}

	private static object CoerceContentSnapshot(DependencyObject d, object? baseValue) =>
		baseValue ?? PopupContent.Empty;

	private static void OnContentSnapshotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
		((PopupContentView)d).ApplySnapshot((PopupContent)e.NewValue);

	private void ApplySnapshot(PopupContent snapshot)
	{
		InputsItemsControl.ItemsSource = snapshot.Inputs;
		InputsPanel.Visibility = snapshot.Inputs.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
		ImmutableArray<CalculationStep> newSteps = snapshot.Steps;

		// Short lists, or the feature turned off, bind the immutable array directly. Nulling
		// _arriving makes any pending batch callback from an earlier snapshot stop.
		if (!LaysOutStepsPastTheFirstScreenAfterItShows || newSteps.Length <= StepsInTheFirstScreen)
		{
			_arriving = null;
			CalculationStepsItemsControl.ItemsSource = newSteps;
			return;
		}

		// For example, 30 steps show 12 now, then grow to 16, 20, 24, 28 and 30 over five
		// background batches.
		ObservableCollection<CalculationStep> collection = new(newSteps.Take(StepsInTheFirstScreen));
		_arriving = collection;
		_arrivingFrom = newSteps;
		CalculationStepsItemsControl.ItemsSource = collection;
		LayOutTheNextBatchAfterThisFrame(collection);
	}

	/// <summary>
	/// Lays out every remaining step at once.
	/// </summary>
	public void LayOutEveryStepNow()
	{
		// This has an effect only while batches are still pending.
		if (_arriving is { } arriving)
			Append(arriving, int.MaxValue);
	}

	private void LayOutTheNextBatchAfterThisFrame(ObservableCollection<CalculationStep> arriving)
		=> Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
		{
			// The identity check drops callbacks left from an earlier snapshot or from a list
			// already finished. Each batch schedules the next only after its own adds, so at most
			// one batch is ever queued.
			if (ReferenceEquals(arriving, _arriving) && Append(arriving, StepsPerLaterBatch))
				LayOutTheNextBatchAfterThisFrame(arriving);
		}));

	/// <summary>Adds up to <paramref name="count"/> more steps and returns whether more remain.</summary>
	private bool Append(ObservableCollection<CalculationStep> arriving, int count)
	{
		// Long arithmetic keeps count = int.MaxValue from overflowing. For example, 12 +
		// int.MaxValue clamps to the snapshot's length.
		int until = (int)Math.Min(_arrivingFrom.Length, (long)arriving.Count + count);
		for (int index = arriving.Count; index < until; index++)
			arriving.Add(_arrivingFrom[index]);
		if (arriving.Count < _arrivingFrom.Length)
			return true;
		// Once complete, LayOutEveryStepNow does nothing and a queued callback fails its identity
		// check.
		_arriving = null;
		return false;
	}
}
