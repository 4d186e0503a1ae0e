using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

public sealed partial class NumberField
{
    /// <summary>The unit written just after the field, such as "m".</summary>
    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register(nameof(Unit), typeof(string), typeof(NumberField),
            new PropertyMetadata(null, (d, _) => ((NumberField)d).ShowUnit()));

    public string? Unit
    {
        get => (string?)GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    private UnitAdorner? _unitAdorner;

    /// <summary>
    /// The unit is drawn on the field's adorner layer, which exists only once the field is loaded.
    /// </summary>
    private void ShowUnit()
    {
        if (_unitAdorner is not null)
        {
            _unitAdorner.InvalidateVisual();
            return;
        }

        if (!IsLoaded)
        {
            Loaded += AddUnitAdorner;
            return;
        }

        AddUnitAdorner(this, new RoutedEventArgs());
    }

    private void AddUnitAdorner(object sender, RoutedEventArgs e)
    {
        Loaded -= AddUnitAdorner;
        if (_unitAdorner is null && AdornerLayer.GetAdornerLayer(this) is { } layer)
            layer.Add(_unitAdorner = new UnitAdorner(this));
    }

    /// <summary>Draws the unit 4 px right of the field, centred on its height.</summary>
    private sealed class UnitAdorner(NumberField field) : Adorner(field)
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (string.IsNullOrEmpty(field.Unit))
                return;

            var text = new FormattedText(field.Unit, CultureInfo.CurrentCulture, field.FlowDirection,
                new Typeface(field.FontFamily, field.FontStyle, field.FontWeight, field.FontStretch),
                field.FontSize, field.Foreground, VisualTreeHelper.GetDpi(field).PixelsPerDip);
            drawingContext.DrawText(text, new Point(field.ActualWidth + 4, (field.ActualHeight - text.Height) / 2));
        }
    }
}
