/*
 * Shows a Length in the settings unit and parses typed text back into a Length. The text may be
 * arithmetic, may use L for the beam length from SpanService, and may end with a unit suffix. With
 * a suffix, UnitsNet parses the number together with the unit. Without one, the number is taken in
 * the settings unit. When the text cannot be turned into a Length, the original input is returned.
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

public class LengthToDoubleConverter : IValueConverter
{
    /// <summary>
    /// Matches a lone L or l with no letter, digit or dot on either side. For example, "L/2" and
    /// "0.5*L" match, while "2L" and "Lx" do not.
    /// </summary>
    private static readonly Regex BeamLengthToken = new(@"(?<![A-Za-z0-9.])[Ll](?![A-Za-z0-9.])", RegexOptions.Compiled);

    private readonly SettingsService _settingsService;

    public LengthToDoubleConverter()
    {
        _settingsService = Locator.Current.GetService<SettingsService>();
    }

    private LengthUnit Unit => _settingsService.LengthUnit;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Length length;
        if (value is Length temperature)
            length = temperature;
        else
            throw new ArgumentException($@"Invalid parameter. " +
                                        $@"Expected type {typeof(Length)}, actual: {value.GetType()}");

        return length.As(Unit);
    }


    /// <summary>
    /// Steps run in order: separators are normalised first, then L is substituted, then any unit
    /// suffix is split off. The split must come last, or the L itself would be taken as a unit.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            var expressionString = value.ToString()!
                .Replace(",", ".");
            expressionString =
                Regex.Replace(expressionString!, @"(?<=\d)[\s\u00A0]+(?=\d)", "");

            // L is replaced with the beam length in the settings unit, e.g. with a 6 m beam and
            // metres "L/2" becomes "6/2".
            if (BeamLengthToken.IsMatch(expressionString))
            {
                // If SpanService is not registered, or has no positive beam length, the input is
                // returned unchanged instead of producing a wrong value.
                var beamLength = Locator.Current.GetService<SpanService>()?.BeamLength ?? Length.Zero;
                if (beamLength <= Length.Zero)
                    return value;
                // The invariant culture keeps a dot as the decimal point, so NCalc can read the
                // substituted number.
                expressionString = BeamLengthToken.Replace(
                    expressionString,
                    beamLength.As(Unit).ToString(CultureInfo.InvariantCulture));
            }

            // The first letter marks where the unit begins. For example, "3.5+1 cm" splits into
            // the formula "3.5+1 " and the unit "cm".
            var unitStringStartIndex =
                expressionString!.IndexOfAny(
                    anyOf: "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray());

            string unitString = string.Empty;
            string numberFormula;

            if (unitStringStartIndex != -1)
            {
                numberFormula = expressionString.Substring(0, unitStringStartIndex);
                unitString = expressionString.Substring(startIndex: unitStringStartIndex);
            }
            else
            {
                numberFormula = expressionString;
            }

            var expression = new Expression(numberFormula);
            // The formula is evaluated first so that arithmetic works with an explicit unit too,
            // e.g. "2*1.5 m" becomes 3 plus "m".
            var number = expression.Evaluate().ToString()!;
            if (!string.IsNullOrEmpty(unitString))
            {
                // When UnitsNet cannot parse the number with its unit, execution falls through and
                // the input text is returned.
                if (Length.TryParse(number + unitString, out var length))
                    return length;
            }
            else
            {
                // Without a suffix the number is taken in the settings unit, e.g. with metres
                // "1.5" means 1.5 m.
                return Length.From(double.Parse(
                    number.ToString()!
                        .Replace(".", culture.NumberFormat.NumberDecimalSeparator)
                        .Replace(",", culture.NumberFormat.NumberDecimalSeparator),
                    culture), Unit);
            }
        }
        catch (Exception e)
        {
            // Evaluation errors are logged, and the typed value is handed back instead of a zero
            // length.
            Log.Error(e.Message);
            return value;
        }

        return value;
    }
}
