/*
 * Shows a RotationalStiffness as a number in the settings unit and parses typed arithmetic back in
 * that unit. A stiffness stored at double.MaxValue newton-metres per degree is shown as positive
 * infinity instead of a converted number. Both directions catch their own errors, log them and
 * fall back to zero.
 */
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Globalization;
using BeamEC2.Model.Service;
using MathNet.Numerics;
using NCalc;
using Serilog;
using Splat;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.Resources.Converters.Units;

public class RotationalStiffnessToDoubleConverter : IValueConverter
{
    private readonly SettingsService _settingsService;

    public RotationalStiffnessToDoubleConverter()
    {
        // The service is resolved once from the Splat locator, so it must be registered before
        // construction.
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    private RotationalStiffnessUnit Unit => _settingsService.RotationalStiffnessUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            RotationalStiffness rotationalStiffness;
            // The variable name aside, only a RotationalStiffness passes this check. Any other
            // type is caught below and displays as 0.
            if (value is RotationalStiffness temperature)
                rotationalStiffness = temperature;
            else
                throw new ArgumentException($@"Invalid parameter. " +
                                            $@"Expected type {typeof(RotationalStiffness)}, actual: {value.GetType()}");

            // The comparison uses the stored N·m/deg value, so the sentinel is detected whatever
            // unit the settings choose. Converting double.MaxValue to another unit could otherwise
            // produce a huge or overflowing number.
            if (Precision.AlmostEqual(rotationalStiffness.NewtonMetersPerDegree, double.MaxValue))
                return double.PositiveInfinity;
            
            return rotationalStiffness.As(Unit);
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
            // Commas become decimal points, and spaces between digits are removed, e.g. "50 000,5"
            // becomes "50000.5" before NCalc evaluates it.
            var expression = new Expression(Regex.Replace(value.ToString()!.Replace(",", "."), @"(?<=\d)[\s\u00A0]+(?=\d)", ""));
            // Typing "∞" or other non-numeric text fails in evaluation or parsing and leads to the
            // zero fallback.
            return RotationalStiffness.From(double.Parse(expression.Evaluate().ToString()!
                .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", culture.NumberFormat.NumberDecimalSeparator), culture), Unit);
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            // Failures are logged and write back zero stiffness.
            return RotationalStiffness.Zero;
        }
    }
}
