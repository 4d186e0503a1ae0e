using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// An <see cref="ItemsControl"/> that, with <see cref="Recycles"/>, keeps cleared containers aside and reuses them for
/// the next arrivals. A container still holding keyboard focus is never kept, and the control itself is not focusable.
/// </summary>
public sealed class Repeater : ItemsControl
{
	/// <summary>
	/// Takes the control itself out of keyboard focus and clears its focus visual.
	/// </summary>
	static Repeater()
	{
		// Only the control itself is taken out of tab and keyboard focus; its item containers stay
		// focusable.
		FocusableProperty.OverrideMetadata(
			typeof(Repeater),
			new FrameworkPropertyMetadata(false));
		// A null style means no focus visual is drawn around the control.
		FocusVisualStyleProperty.OverrideMetadata(
			typeof(Repeater),
			new FrameworkPropertyMetadata(null));
	}

	/// <summary>
	/// The most containers kept aside for reuse.
	/// </summary>
	private const int MostSpares = 16;

	/// <summary>
	/// Whether cleared containers are kept aside and recycled into the next arrival, <c>false</c> changes
	/// nothing from a plain control.
	/// </summary>
	public static readonly DependencyProperty RecyclesProperty = DependencyProperty.Register(
		nameof(Recycles), typeof(bool), typeof(Repeater), new PropertyMetadata(false));
	/// <summary>
	/// Containers kept aside for reuse.
	/// </summary>
	private readonly Stack<DependencyObject> _spares = new();

	/// <summary>
	/// gets or assigns a value indicating whether cleared containers are kept aside and recycled into the next arrivals
	/// </summary>
	public bool Recycles
	{
		get { return (bool)GetValue(RecyclesProperty); }
		set { SetValue(RecyclesProperty, value); }
	}

	/// <summary>
	/// Reuses a spare container when recycling, otherwise creates a new one.
	/// </summary>
	protected override DependencyObject GetContainerForItemOverride() =>
		Recycles && _spares.TryPop(out DependencyObject? spare)
			? spare
			: base.GetContainerForItemOverride();

	/// <summary>
	/// Keeps a cleared container aside for reuse, unless recycling is off, the store is full or the
	/// container still holds keyboard focus.
	/// </summary>
	protected override void ClearContainerForItemOverride(DependencyObject element, object item)
	{
		// The base clear runs first, so a container is reset before it is stored.
		base.ClearContainerForItemOverride(element, item);

		// Beyond 16, cleared containers are dropped. Turning Recycles off does not empty the
		// stack; it only stops new pushes and pops.
		if (!Recycles || _spares.Count >= MostSpares)
		{
			return;
		}

		// a container still holding keyboard focus is not reused
		if (element is UIElement container && !container.IsKeyboardFocusWithin)
		{
			// Kept last in, first out, so the most recently cleared container is reused first.
			_spares.Push(element);
		}
	}

	/// <summary>
	/// Exposes the control to automation as a plain framework element.
	/// </summary>
	protected override AutomationPeer OnCreateAutomationPeer() => new FrameworkElementAutomationPeer(this);
}
