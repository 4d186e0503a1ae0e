/*
 * Shows a Force as a number in the force unit from settings. ConvertBack evaluates typed
 * arithmetic and returns a Force in that unit. Convert throws on any non-Force input, while
 * ConvertBack logs failures and returns zero.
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

public class ForceToDoubleConverter : IValueConverter
{
    private readonly SettingsService _settingsService;

    public ForceToDoubleConverter()
    {
        // The service is taken from the Splat locator once, so it must be registered before this
        // converter is constructed.
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    private ForceUnit Unit => _settingsService.ForceUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Force force;
        if (value is Force temperature)
            force = temperature;
        else
            throw new ArgumentException($@"Invalid parameter. " +
                                        $@"Expected type {typeof(Force)}, actual: {value.GetType()}");


        return force.As(Unit);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Commas turn into dots, and whitespace between digits is removed, so "2 500,75"
            // becomes "2500.75" before NCalc evaluates it.
            var expression = new Expression(Regex.Replace(value.ToString()!.Replace(",", "."), @"(?<=\d)[\s\u00A0]+(?=\d)", ""));
            // The evaluated text is parsed with the culture's decimal separator and interpreted in
            // the current settings unit.
            return Force.From(double.Parse(expression.Evaluate().ToString()!
                .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", culture.NumberFormat.NumberDecimalSeparator), culture), Unit);
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            // A failed parse is logged and produces zero force.
            return Force.Zero;
        }
    }
}
