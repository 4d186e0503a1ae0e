using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

/// <summary>
/// A dismissible, honestly labelled hint for a product, with an optional link
/// and a dismissal that can be remembered per key.
/// </summary>

[TemplatePart(Name = ActionPart, Type = typeof(ButtonBase))]
[TemplatePart(Name = ClosePart, Type = typeof(ButtonBase))]
public sealed class ProductCard : Control
{
	private const string ActionPart = "PART_Action";
	private const string ClosePart = "PART_Close";

	public static readonly DependencyProperty ProductNameProperty = DependencyProperty.Register(
		nameof(ProductName), typeof(string), typeof(ProductCard), new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty LineProperty = DependencyProperty.Register(
		nameof(Line), typeof(string), typeof(ProductCard), new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty OfferProperty = DependencyProperty.Register(
		nameof(Offer), typeof(string), typeof(ProductCard));

	public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
		nameof(Icon), typeof(ImageSource), typeof(ProductCard));

	public static readonly DependencyProperty LinkProperty = DependencyProperty.Register(
		nameof(Link), typeof(Uri), typeof(ProductCard));

	public static readonly DependencyProperty ActionLabelProperty = DependencyProperty.Register(
		nameof(ActionLabel), typeof(string), typeof(ProductCard), new PropertyMetadata("Try it free"));

	/// <summary>
	/// A key change only re-reads the store; it can set a dismissal but never clears one.
	/// </summary>
	public static readonly DependencyProperty RememberKeyProperty = DependencyProperty.Register(
		nameof(RememberKey), typeof(string), typeof(ProductCard),
		new PropertyMetadata(null, static (d, _) => ((ProductCard)d).Recall()));

	/// <summary>Where dismissals are remembered: one file per key in the
	/// user's local application data.</summary>
	public static string MemoryFolder { get; set; } = Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
		"ZalroNo", "product-cards");

	static ProductCard()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(ProductCard), new FrameworkPropertyMetadata(typeof(ProductCard)));

		// Host controls may re-set Visibility, so a dismissal is enforced by
		// coercion rather than by a one-off assignment.
		VisibilityProperty.OverrideMetadata(typeof(ProductCard), new FrameworkPropertyMetadata(
			Visibility.Visible, null,
			(d, value) => ((ProductCard)d).dismissed ? Visibility.Collapsed : value));
	}

	private ButtonBase? action;
	private ButtonBase? close;
	/// <summary>
	/// Goes only from false to true; nothing shown here resets it.
	/// </summary>
	private bool dismissed;

	public string ProductName { get => (string)GetValue(ProductNameProperty); set => SetValue(ProductNameProperty, value); }
	public string Line { get => (string)GetValue(LineProperty); set => SetValue(LineProperty, value); }
	public string? Offer { get => (string?)GetValue(OfferProperty); set => SetValue(OfferProperty, value); }	
	public ImageSource? Icon { get => (ImageSource?)GetValue(IconProperty); set => SetValue(IconProperty, value); }
	public Uri? Link { get => (Uri?)GetValue(LinkProperty); set => SetValue(LinkProperty, value); }
	public string ActionLabel { get => (string)GetValue(ActionLabelProperty); set => SetValue(ActionLabelProperty, value); }
	public string? RememberKey { get => (string?)GetValue(RememberKeyProperty); set => SetValue(RememberKeyProperty, value); }
	public event EventHandler? Dismissed;

	/// <summary>True after <see cref="Dismiss"/> and for as long as a remembered
	/// dismissal applies. A dismissed card stays collapsed.</summary>
	public bool IsDismissed => dismissed;

	/// <summary>Whether <paramref name="rememberKey"/> has been dismissed on this machine.</summary>
	public static bool WasDismissed(string rememberKey)
	{
		// The file's existence is the whole record; its timestamp content is never read.
		try
		{
			return File.Exists(MemoryPath(rememberKey));
		}

		// A damaged store or a bad name must read as "not dismissed": the card
		// appears, and dismissing it lets the store repair itself.
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
		{
			return false;
		}
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// OnApplyTemplate can run more than once; unhooking first stops the
		// handlers from being attached again on each re-templating.
		if (action is not null)
			action.Click -= OnAction;
		if (close is not null)
			close.Click -= OnClose;

		action = GetTemplateChild(ActionPart) as ButtonBase;
		close = GetTemplateChild(ClosePart) as ButtonBase;

		if (action is not null)
			action.Click += OnAction;
		if (close is not null)
			close.Click += OnClose;
	}

	public void Dismiss()
	{
		MarkDismissed();

		// With no key the dismissal lives only as long as this instance.
		if (!string.IsNullOrWhiteSpace(RememberKey))
		{
			try
			{
				Directory.CreateDirectory(MemoryFolder);
				// Written after MarkDismissed, so the card is already hidden if this write fails.
				File.WriteAllText(MemoryPath(RememberKey), DateTime.UtcNow.ToString("O"));
			}

			// Losing the record must not block dismissing: the card has to go
			// away this session even if the store is read-only or unwritable.
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
			{
			}
		}

		// Raised on every call, including when the record could not be saved.
		Dismissed?.Invoke(this, EventArgs.Empty);
	}

	private void MarkDismissed()
	{
		dismissed = true;
		CoerceValue(VisibilityProperty);
	}

	private void OnAction(object sender, RoutedEventArgs e)
	{
		if (Link is null)
			return;

		// UseShellExecute is needed for a URI to open in its default handler; without it the
		// string would be run as an executable.
		Process.Start(new ProcessStartInfo(Link.AbsoluteUri) { UseShellExecute = true });
	}

	private void OnClose(object sender, RoutedEventArgs e) => Dismiss();

	private void Recall()
	{
		if (!string.IsNullOrWhiteSpace(RememberKey) && WasDismissed(RememberKey))
			MarkDismissed();
	}

	private static string MemoryPath(string rememberKey)
	{
		// Invalid file-name characters are dropped, e.g. "a/b" becomes "ab", so keys differing
		// only in such characters share one file.
		var safe = string.Concat(rememberKey.Split(Path.GetInvalidFileNameChars()));
		return Path.Combine(MemoryFolder, safe + ".dismissed");
	}
}
