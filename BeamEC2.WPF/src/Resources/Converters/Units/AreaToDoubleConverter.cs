/*
 * Shows an Area as a plain number in the area unit chosen in settings. ConvertBack evaluates typed
 * text as an arithmetic expression, such as "2*1,5", and builds an Area in that same unit. Unit is
 * read from SettingsService on every call, so changing the setting affects later conversions.
 */
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Globalization;
using BeamEC2.Model.Service;
using NCalc;
using Serilog;
using Splat;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.Resources.Converters.Units;

[ValueConversion(typeof(Area), typeof(double))]
public sealed class AreaToDoubleConverter : IValueConverter
{
    /// <summary>
    /// Resolved once from the Splat locator in the constructor. SettingsService must therefore be
    /// registered before any instance is created, including the static Default.
    /// </summary>
    private readonly SettingsService _settingsService;
    public static readonly AreaToDoubleConverter Default = new();

    public AreaToDoubleConverter()
    {
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    private AreaUnit Unit => _settingsService.AreaUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Area area;
        if (value is Area temperature)
            area = temperature;
        else
            throw new ArgumentException($@"Invalid parameter. " +
                                        $@"Expected type {typeof(Area)}, actual: {value.GetType()}");

        return area.As(Unit);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Commas become dots so NCalc sees decimal points, and spaces or no-break spaces
            // between digits are dropped. For example, "1 250,5" becomes "1250.5".
            var expression = new Expression(Regex.Replace(value.ToString()!.Replace(",", "."), @"(?<=\d)[\s\u00A0]+(?=\d)", ""));
            // The evaluated result is turned back into text. Both separators are mapped to the
            // culture's decimal separator so that double.Parse with that culture accepts the text.
            return Area.From(double.Parse(expression.Evaluate().ToString()!
                .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", culture.NumberFormat.NumberDecimalSeparator), culture), Unit);
        }
        catch (Exception e)
        {
            // Any parse or evaluation failure is logged and yields zero area rather than an
            // exception.
            Log.Error(e.Message);
            return Area.Zero;
        }
    }
}
