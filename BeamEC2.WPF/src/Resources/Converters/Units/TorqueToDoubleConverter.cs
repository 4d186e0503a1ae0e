/*
 * Shows a Torque as a number in the moment unit from settings, and parses typed arithmetic back
 * into a Torque in that unit. Convert throws on any non-Torque input, while ConvertBack logs
 * failures and returns zero.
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

public class TorqueToDoubleConverter : IValueConverter
{
    private readonly SettingsService _settingsService;

    public TorqueToDoubleConverter()
    {
        // The service comes from the Splat locator once, so it must be registered before this
        // converter is built.
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    /// <summary>
    /// The unit comes from the moment setting, so torque and bending moment share one display unit.
    /// </summary>
    private TorqueUnit Unit => _settingsService.MomentUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Torque torque;
        if (value is Torque temperature)
            torque = temperature;
        else
            throw new ArgumentException($@"Invalid parameter. " +
                                        $@"Expected type {typeof(Torque)}, actual: {value.GetType()}");

        return torque.As(Unit);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Commas become dots, and spaces between digits are removed, so "1 200,5" is evaluated
            // as "1200.5".
            var expression = new Expression(Regex.Replace(value.ToString()!.Replace(",", "."), @"(?<=\d)[\s\u00A0]+(?=\d)", ""));
            // The evaluated text is parsed with the culture's decimal separator and taken in the
            // moment unit.
            return Torque.From(double.Parse(expression.Evaluate().ToString()!
                .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", culture.NumberFormat.NumberDecimalSeparator), culture), Unit);
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            // Errors are logged, and zero torque is written back.
            return Torque.Zero;
        }
    }
}
