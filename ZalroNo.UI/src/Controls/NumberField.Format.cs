using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;

namespace ZalroNo.UI.Controls;

public sealed partial class NumberField
{
    /// <summary>
    /// A .NET number format for the shown value, such as <c>#,##0 'mm'</c>; unset, the value is
    /// shown in its shortest form within the decimal places.
    /// </summary>
    public static readonly DependencyProperty FormatProperty =
        DependencyProperty.Register(nameof(Format), typeof(string), typeof(NumberField),
            new PropertyMetadata(null, (d, _) => ((NumberField)d).ShowValue()));

    public string? Format
    {
        get => (string?)GetValue(FormatProperty);
        set => SetValue(FormatProperty, value);
    }

    private string FormatNumber(double value) =>
        Format is { Length: > 0 } format
            ? value.ToString(format, CultureInfo.CurrentCulture)
            : FormatPlain(value);

    /// <summary>
    /// The number in text shown through <see cref="Format"/>: its quoted literals and the group
    /// separators before three digits taken out, so "1,200 mm" reads 1200, while "1,5 m" keeps
    /// its decimal comma and reads 1.5.
    /// </summary>
    private string Unformatted(string text)
    {
        if (Format is not { Length: > 0 } format)
            return text;

        foreach (Match literal in Regex.Matches(format, "'([^']*)'|\"([^\"]*)\""))
        {
            var part = literal.Groups[1].Success ? literal.Groups[1].Value : literal.Groups[2].Value;
            if (part.Trim().Length > 0)
                text = text.Replace(part.Trim(), string.Empty, StringComparison.Ordinal);
        }

        return Regex.Replace(text, Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator) + @"(?=\d{3}(?!\d))", string.Empty).Trim();
    }
}
