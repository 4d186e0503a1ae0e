using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.MarkupExtensions;

/// <summary>
/// Measures a sample figure against the application's figure font, so a field is exactly
/// as wide as the widest number it will show.
/// </summary>
/// <remarks>
/// It is computed and bound rather than hard-coded, so it follows changes to font size or
/// font family. A style setter cannot do this: it cannot read the font it styles.
/// </remarks>
public static class FigureSlot
{
    /// <summary>
    /// The room a single-line text field takes around its text.
    /// </summary>
    private const double FieldChrome = 10;

    /// <summary>The width of <paramref name="sample"/>, in the application's body figures.</summary>
    public static double Width(string sample)
    {
        // Throws when no application is running, so these widths cannot be resolved without one.
        var application = System.Windows.Application.Current
            ?? throw new InvalidOperationException("A figure slot is measured against the application's font resources.");

        var typeface = application.TryFindResource("FigureFontFamily") is FontFamily figures
            ? figures
            : throw new InvalidOperationException("A figure slot needs the FigureFontFamily resource.");

        var size = application.TryFindResource("TypeSizeBody") is double body
            ? body
            : throw new InvalidOperationException("A figure slot needs the TypeSizeBody resource.");

        // Invariant culture and a pixelsPerDip of 1 keep the measurement the same on every machine
        // and locale.
        var formatted = new FormattedText(
            sample,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            new Typeface(typeface, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
            size,
            MeasuringInk.Brush,
            1d);

        // Rounded up so the text never clips. For example, 31.2 of text plus 10 of chrome gives
        // 42.
        return Math.Ceiling(formatted.WidthIncludingTrailingWhitespace + FieldChrome);
    }

    /// <summary>
    /// Leaves half the column gap to the right of a digit, so adjacent columns of figures
    /// do not read as one number.
    /// </summary>
    public static Thickness FieldTextInset { get; } = new(0, 0, 5, 0);
}

/// <summary>
/// Sizes a grid column, or any width, to <see cref="FigureSlot.Width"/>.
/// </summary>
public sealed class FigureSlotExtension(string sample) : MarkupExtension
{
    [ConstructorArgument("sample")]
    public string Sample { get; } = sample;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var width = FigureSlot.Width(Sample);

        // Column and row sizes need a GridLength. Any other target, or one that is not a
        // dependency property, gets a plain double.
        return serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget target
            && target.TargetProperty is DependencyProperty property
            && property.PropertyType == typeof(GridLength)
                ? new GridLength(width)
                : width;
    }
}
