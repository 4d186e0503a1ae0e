using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;


/// <summary>
/// Borderless, transparent window that holds a pinned container at the popup's former screen spot.
/// </summary>
public sealed class PinnedPopupWindow : Window
{
	public PinnedPopupWindow(InfoPopupContainer container, Point screenPosition)
	{
		WindowStyle = WindowStyle.None;
		// WPF only accepts AllowsTransparency together with WindowStyle.None, and both must be set
		// before Show.
		AllowsTransparency = true;
		ResizeMode = ResizeMode.NoResize;
		ShowInTaskbar = false;
		Background = Brushes.Transparent;
		SizeToContent = SizeToContent.WidthAndHeight;

		Left = screenPosition.X;
		Top = screenPosition.Y;
		// An owned window stays above its owner and is closed with it, which runs the host's
		// teardown and returns the container.
		Owner = TryGetOwner();
		
		// Replicate what an info popup inherits, so it looks and feels
		// indistinguishable from a normal info popup:
		StateWhatAnAnchoredPopupInheritsFromTheShellWindow();

		Content = container;

		// Dragging is opt-in per press so the container's own buttons and inputs
		// keep receiving clicks; only press on the popup chrome itself (outside
		// any interactive descendant) is treated as a drag gesture.
		MouseLeftButtonDown += (_, e) =>
		{
			if (e.LeftButton != MouseButtonState.Pressed)
				return;

			if (e.OriginalSource is DependencyObject source && HasInteractiveAncestor(source))
				return;

			DragMove();
		};
	}

	private void StateWhatAnAnchoredPopupInheritsFromTheShellWindow()
	{
		SetResourceReference(TextElement.ForegroundProperty, "TextFillColorPrimaryBrush");
		SetResourceReference(FontSizeProperty, "FontSizeMD");
		SetResourceReference(FontFamilyProperty, "InterFontFamily");
		
		TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
		TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);
		TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
	}

	private static Window? TryGetOwner()
	{
		// Application.Current is null in unit-test hosts and headless contexts.
		try { return Application.Current?.MainWindow; }
		catch (InvalidOperationException) { return null; }
	}

	/// <summary>
	/// Walks the visual tree (the logical tree for non-visual elements such as text inlines) from
	/// the pressed element upward; ButtonBase covers buttons, toggles and check boxes, TextBoxBase
	/// text inputs, Selector lists and combo boxes.
	/// </summary>
	internal static bool HasInteractiveAncestor(DependencyObject element)
	{
		var current = element;
		while (current is not null)
		{
			if (current is ButtonBase or TextBoxBase or Selector)
				return true;
			current = current is Visual or System.Windows.Media.Media3D.Visual3D
				? VisualTreeHelper.GetParent(current)
				: LogicalTreeHelper.GetParent(current);
		}
		return false;
	}
}
