using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Controls;


/// <summary>
/// Static registry of pinned popups: at most one window per container, held until that window
/// closes.
/// </summary>
public static class PinnedPopupHost
{
	// Keyed by container so the same control in a second window tracks separately.
	private static readonly Dictionary<InfoPopupContainer, Entry> _pinned = new();

	// Containers whose pinned window has closed once; they are not auto-pinned again.
	private static readonly ConditionalWeakTable<InfoPopupContainer, object> _autoPinDone = new();

	/// <summary>
	/// This runs on first use of the class, so toggle popups opened before any member of it is
	/// touched are not auto-pinned.
	/// </summary>
	static PinnedPopupHost()
	{
		// One subscription covers all toggle popups.
		TogglePopupButton.PopupOpened += OnAnyTogglePopupOpened;
	}

	/// <summary>
	/// Handlers are added on every call, so attaching the same container twice doubles them; only
	/// the ContainsKey guard in OnPin keeps that to one window.
	/// </summary>
	public static void Attach(InfoPopupContainer container)
	{
		container.PinRequested += OnPin;
		container.UnpinRequested += OnUnpin;
		container.CloseRequested += OnClose;
		// Pinning at Loaded on a dispatcher step lets the popup be positioned
		// first, so the window inherits real coordinates instead of the screen origin.
		container.Loaded += OnContainerLoaded;
	}

	private static void OnAnyTogglePopupOpened(object? sender, PopupOpenedEventArgs a)
	{
		if (sender is TogglePopupButton { Content: InfoPopupContainer container })
			TryAutoPin(container);
	}

	private static void OnContainerLoaded(object sender, RoutedEventArgs a)
	{
		if (sender is InfoPopupContainer container)
			TryAutoPin(container);
	}

	private static void TryAutoPin(InfoPopupContainer container)
	{
		// Checked again inside the deferred action, because the container can be pinned or its
		// toggle closed before the dispatcher gets there.
		if (!container.OpenPinned || _pinned.ContainsKey(container))
			return;

		// Defer to the next dispatcher step and re-check: only pin if the
		// requesting toggle button is still the one that shows it.
		container.Dispatcher.BeginInvoke(
			System.Windows.Threading.DispatcherPriority.Loaded,
			new Action(() =>
			{
				if (container.IsLoaded && ShouldAutoPin(container))
					OnPin(container, EventArgs.Empty);
			}));
	}

	private static bool ShouldAutoPin(InfoPopupContainer container)
	{
		if (!container.OpenPinned || _pinned.ContainsKey(container)
			|| _autoPinDone.TryGetValue(container, out _))
			return false;

		// A toggle hosts lazily; only pin for the button still requesting it.
		return FindContentControlAncestor(container) is not TogglePopupButton button
			|| button.IsPopupOpen;
	}

	public static int GetActiveWindowCount() => _pinned.Count;

	public static void CloseAll()
	{
		foreach (var entry in _pinned.Values.ToList())
		{
			// The Closed handler removes the entry; tolerate a window that is
			// already on its way out.
			try { entry.Window.Close(); }
			catch (InvalidOperationException) { }
		}
		// Closed handlers have already removed the entries whose windows closed; this drops any
		// whose Close threw.
		_pinned.Clear();
	}

	private static void OnPin(object? sender, EventArgs a)
	{
		if (sender is not InfoPopupContainer container)
			return;
		// Re-entrancy guard: a container can raise PinRequested twice before
		// unpin detaches it. The first entry still owns the container.
		if (_pinned.ContainsKey(container))
			return;

		// FindContentControlAncestor walks the *logical* tree rather than relying
		// on VisualParent, because VisualParent can transiently be null when we're
		// called from within a dispatcher action.
		var originalParent = FindContentControlAncestor(container);
		// Without a content-control host there is nowhere to hand the container back to, so it
		// stays unpinned.
		if (originalParent is null) return;

		// Capture the position before detaching so the window opens where the popup was.
		var screenPosition = container.PointToScreen(new Point(0, 0));
		if (PresentationSource.FromVisual(container)?.CompositionTarget is { } target)
			screenPosition = target.TransformFromDevice.Transform(screenPosition);

		// Snapshot first: detaching changes the logical parent, which would
		// otherwise erase the inherited DataContext before the window reads it.
		var capturedContext = container.DataContext;

		originalParent.Content = null;

		// A toggle button's open state would otherwise stay latched open after the
		// pin effectively consumes the popup, blocking any further open request.
		if (originalParent is TogglePopupButton toggle)
			toggle.IsPopupOpen = false;

		// The entry must exist before the handlers below, since they capture it.
		var entry = new Entry
		{
			Window = new PinnedPopupWindow(container, screenPosition),
			OriginalParent = originalParent,
			DisposalNotifier = capturedContext as INotifyDisposed,
		};
		entry.Window.DataContext = capturedContext;

		var disposalNotifier = entry.DisposalNotifier;
		if (disposalNotifier is not null)
		{
			// Disposal of the context closes the window, which runs the same teardown as a user
			// close.
			entry.DisposalHandler = (_, _) => entry.Window.Close();
			disposalNotifier.Disposed += entry.DisposalHandler;
		}

		entry.Window.Closed += (_, _) =>
		{
			// Order matters: the entry is removed first so a later pin of this container is not
			// rejected.
			_pinned.Remove(container);
			_autoPinDone.AddOrUpdate(container, new object());
			container.SetIsPinned(false);
			if (disposalNotifier is not null && entry.DisposalHandler is { } handler)
				disposalNotifier.Disposed -= handler;

			// Detach from the window before handing back so the same container can
			// be parented a second time without breaking WPF's visual tree.
			if (ReferenceEquals(entry.Window.Content, container))
				entry.Window.Content = null;

			originalParent.Content = container;

			// An explicit unpin should leave the popup open where it was; a plain
			// close means the user was done with it and must not pop back.
			if (entry.IsUnpinRestore)
			{
				if (originalParent is TogglePopupButton toggle)
					toggle.IsPopupOpen = true;
			}
		};

		// Registered before Show so a PinRequested raised during Show hits the guard.
		_pinned[container] = entry;

		container.SetIsPinned(true);
		entry.Window.Show();
	}

	private static void OnUnpin(object? sender, EventArgs a)
	{
		if (sender is not InfoPopupContainer container)
			return;

		// An unpin for a container that is not pinned is ignored.
		if (!_pinned.TryGetValue(container, out var entry))
			return;

		// Close drives the existing Closed teardown, which reparents the
		// container back out of the window before returning it to the host.
		// The flag marks this close as a restore request rather than a dismissal.
		entry.IsUnpinRestore = true;
		entry.Window.Close();
	}

	private static void OnClose(object? sender, EventArgs a)
	{
		if (sender is not InfoPopupContainer container)
			return;

		if (_pinned.TryGetValue(container, out var entry))
			entry.Window.Close();
	}

	/// <summary>
	/// Starts at the parent, so the child itself is never returned; null when no ContentControl
	/// lies above it in the logical tree.
	/// </summary>
	private static ContentControl? FindContentControlAncestor(DependencyObject child)
	{
		var current = LogicalTreeHelper.GetParent(child);
		while (current is not null && current is not ContentControl)
			current = LogicalTreeHelper.GetParent(current);

		return current as ContentControl;
	}

	private sealed class Entry
	{
		public required PinnedPopupWindow Window { get; init; }
		public required ContentControl OriginalParent { get; init; }

		// Unpin sets this before closing so the Closed handler knows the close is
		// a restore, which re-opens the popup instead of letting it stay closed.
		public bool IsUnpinRestore { get; set; }

		// Detected from the context present at pin time rather than keyed off a
		// concrete host type.
		public INotifyDisposed? DisposalNotifier { get; init; }
		public EventHandler? DisposalHandler { get; set; }
	}
}
