/*
 * Shows a ForcePerLength as a number in the settings unit and parses typed arithmetic back into a
 * ForcePerLength in that unit. Unlike several sibling converters, Convert catches its own errors:
 * a wrong input type is logged and displays as 0. Both directions read the unit from
 * SettingsService on each call.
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

public class ForcePerLengthToDoubleConverter : IValueConverter
{
    private readonly SettingsService _settingsService;

    public ForcePerLengthToDoubleConverter()
    {
        // The service comes from the Splat locator at construction, so it must be registered
        // before the XAML that creates this converter loads.
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    private ForcePerLengthUnit Unit => _settingsService.ForcePerLengthUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            ForcePerLength forcePerLength;
            // The local name aside, the check only accepts a ForcePerLength. Any other type
            // throws, and the catch below turns that into 0.
            if (value is ForcePerLength temperature)
                forcePerLength = temperature;
            else
                throw new ArgumentException($@"Invalid parameter. " +
                                            $@"Expected type {typeof(ForcePerLength)}, actual: {value.GetType()}");


            return forcePerLength.As(Unit);
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            return 0d;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Commas become decimal points, and grouping spaces between digits are removed, e.g.
            // "12 000,5" becomes "12000.5". NCalc then evaluates the result.
            var expression = new Expression(Regex.Replace(value.ToString()!.Replace(",", "."), @"(?<=\d)[\s\u00A0]+(?=\d)", ""));
            // The result text is normalised to the culture's decimal separator before parsing, and
            // is then taken in the settings unit.
            return ForcePerLength.From(double.Parse(expression.Evaluate().ToString()!
                .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", culture.NumberFormat.NumberDecimalSeparator), culture), Unit);
        }
        catch (Exception evaluationException)
        {
            Log.Error(evaluationException.Message);
            // On failure the error is logged and zero is written back instead of the typed text.
            return ForcePerLength.Zero;
        }
    }
}
