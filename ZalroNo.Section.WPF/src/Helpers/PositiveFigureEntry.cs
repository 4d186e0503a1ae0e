using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using ZalroNo.UI.Controls;

using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Entries that only take figures above zero: a value at or below zero that
/// lands in the <see cref="NumberField"/> is cleared, and a step key pressed
/// while the box is empty is refused. Set on a box once and never cleared;
/// the behavior attaches when the box loads and is disposed when it unloads.
/// </summary>
public static class PositiveFigureEntry {
	public static readonly DependencyProperty LeavesNoFigureForAnEntryNotAboveZeroProperty =
		DependencyProperty.RegisterAttached(
			"LeavesNoFigureForAnEntryNotAboveZero",
			typeof(bool),
			typeof(PositiveFigureEntry),
			new PropertyMetadata(false, OnLeavesNoFigureForAnEntryNotAboveZeroChanged));

	private static readonly DependencyProperty AttachedEntryProperty =
		DependencyProperty.RegisterAttached(
			"AttachedEntry",
			typeof(IDisposable),
			typeof(PositiveFigureEntry));

	public static bool GetLeavesNoFigureForAnEntryNotAboveZero(NumberField box)
		=> (bool)box.GetValue(LeavesNoFigureForAnEntryNotAboveZeroProperty);

	public static void SetLeavesNoFigureForAnEntryNotAboveZero(NumberField box, bool value)
		=> box.SetValue(LeavesNoFigureForAnEntryNotAboveZeroProperty, value);

	private static void OnLeavesNoFigureForAnEntryNotAboveZeroChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		// Only True on a NumberField is accepted. Clearing or setting False throws, so the
		// Loaded/Unloaded handlers are added once.
		if (d is not NumberField box || e.NewValue is not true)
			throw new InvalidOperationException("LeavesNoFigureForAnEntryNotAboveZeroProperty is set True on a NumberField, never cleared.");
		// Built anew on each Load and disposed on each Unload. The null check stops a repeated
		// Loaded from subscribing twice.
		box.Loaded += (_, _) => {
			if (box.GetValue(AttachedEntryProperty) == null)
				box.SetValue(AttachedEntryProperty, LeaveNoFigureForAnEntryNotAboveZero(box));
		};
		box.Unloaded += (_, _) => {
			(box.GetValue(AttachedEntryProperty) as IDisposable)?.Dispose();
			box.ClearValue(AttachedEntryProperty);
		};
	}

	public static IDisposable LeaveNoFigureForAnEntryNotAboveZero(NumberField box) {
		// !(value > 0) also clears values that compare false with zero, such as NaN.
		var recoerce = box.Events().ValueChanged
			.Where(e => e.NewValue is { } value && !(value > 0))
			.Subscribe(_ => box.SetCurrentValue(NumberField.ValueProperty, null));
		// PreviewKeyDown tunnels through the parent before the box, so handling it there stops the
		// box's own step. Throws if the box has no parent when it loads.
		var refusal = (box.Parent as UIElement
				?? throw new InvalidOperationException($"{box.Name} has no parent to stop a step from empty in."))
			.Events().PreviewKeyDown
			.Where(e => e.OriginalSource == box && IsStep(e.Key) && IsEmpty(box))
			.Subscribe(e => e.Handled = true);
		return new CompositeDisposable(recoerce, refusal);
	}

	private static bool IsStep(Key key) => key is
		Key.PageUp or Key.PageDown or Key.Up or Key.Down;

	/// <summary>
	/// Empty means no value and no typed text, so a half-typed entry can still be stepped.
	/// </summary>
	private static bool IsEmpty(NumberField box) => box.Value is null && string.IsNullOrWhiteSpace(box.Text);
}
