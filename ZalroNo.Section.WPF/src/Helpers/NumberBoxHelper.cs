using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using ZalroNo.UI;
using ZalroNo.UI.Behaviors;
using ZalroNo.UI.Controls;

using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Reusable NumberField behaviors.
/// </summary>
public static class NumberBoxHelper {
	/// <summary>
	/// Enables mouse wheel increment/decrement on a NumberField.
	/// Hover tracking: a wheel event within 300 ms of the cursor entering the field is ignored,
	/// so a scroll that merely passes over the field does not change its value.
	/// Keyboard focus: always steps regardless of when the cursor entered.
	/// Returns a disposable that must be disposed when the control is unloaded.
	/// </summary>
	public static IDisposable SubscribeMouseWheel(this NumberField numberBox) {
		// Stays zero until the first MouseEnter, so the elapsed time is huge and a wheel event
		// then is never ignored.
		long mouseEnterTicks = 0;

		var hoverDisposable = numberBox.Events().MouseEnter.Subscribe(_ => mouseEnterTicks = Environment.TickCount64);

		var wheelDisposable = numberBox.Events().PreviewMouseWheel.Subscribe(e => {
			// Left unhandled when the setting is off, so the wheel still scrolls the surrounding
			// area.
			if (!ScrollWheelSettings.IsScrollToChangeEnabled) return;

			bool hasFocus = numberBox.IsKeyboardFocusWithin;
			bool recentlyEntered = Environment.TickCount64 - mouseEnterTicks < 300;

			if (!hasFocus && recentlyEntered) return;

			// A zero delta counts as a decrease.
			bool increase = e.Delta > 0;
			numberBox.StepBy(increase ? numberBox.SmallChange : -numberBox.SmallChange);
			// Handling the preview event keeps the surrounding area from scrolling as well.
			e.Handled = true;
		});

		return new CompositeDisposable(hoverDisposable, wheelDisposable);
	}

	/// <summary>
	/// Scales <see cref="NumberField.SmallChange"/> to match the current magnitude of the value.
	/// Large fields (e.g. moments, forces) step in proportionally larger increments.
	/// </summary>
	public static IDisposable SubscribeAdaptiveSmallChange(this NumberField numberBox, double baseStep = 50) {
		// A null value falls back to Minimum. StartWith sets SmallChange at once, before any edit.
		var magnitude = numberBox.Events().ValueChanged
			.Select(e => e.NewValue ?? numberBox.Minimum)
			.StartWith(numberBox.Value ?? numberBox.Minimum);

		return magnitude.Subscribe(value => {
			// With baseStep 50: 15000 steps by 500, 3000 by 100, 500 by 50. Thresholds compare the
			// signed value, so -20000 gets the base step.
			numberBox.SmallChange = value switch {
				>= 10000 => baseStep * 10,
				>= 2000 => baseStep * 2,
				_ => baseStep,
			};
		});
	}
}
