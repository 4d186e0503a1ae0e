/*
 * Shows a Pressure as a number in the pressure unit from settings. ConvertBack evaluates typed
 * arithmetic, such as "235/1,15", into a Pressure in that unit. Convert throws on any other input
 * type, and ConvertBack logs failures and returns zero.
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

public class PressureToDoubleConverter : IValueConverter
{
    private readonly SettingsService _settingsService;

    public PressureToDoubleConverter()
    {
        // This resolves through the Splat locator, so SettingsService must be registered before
        // the converter is created.
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    private PressureUnit Unit => _settingsService.PressureUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Pressure pressure;
        if (value is Pressure temperature)
            pressure = temperature;
        else
            throw new ArgumentException($@"Invalid parameter. " +
                                        $@"Expected type {typeof(Pressure)}, actual: {value.GetType()}");

        return pressure.As(Unit);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Commas become dots, and grouping spaces between digits are stripped, e.g. "1 000,5"
            // becomes "1000.5" before NCalc evaluates it.
            var expression = new Expression(Regex.Replace(value.ToString()!.Replace(",", "."), @"(?<=\d)[\s\u00A0]+(?=\d)", ""));
            // The result is parsed with the culture's decimal separator and taken in the current
            // settings unit.
            return Pressure.From(double.Parse(expression.Evaluate().ToString()!
                .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", culture.NumberFormat.NumberDecimalSeparator), culture), Unit);
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            // On any failure the error is logged and zero pressure is written back.
            return Pressure.Zero;
        }
    }
}
