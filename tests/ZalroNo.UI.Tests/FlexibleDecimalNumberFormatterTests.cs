using System.Globalization;
using ZalroNo.UI.Helpers;

namespace ZalroNo.UI.Tests;

public class FlexibleDecimalNumberFormatterTests
{
    [Theory]
    // Either separator is the decimal one.
    [InlineData("2,5", 2.5)]
    [InlineData("2.5", 2.5)]
    // Surrounding blanks go and a Unicode minus reads as '-'.
    [InlineData("  \u22123,25 ", -3.25)]
    // A comma before four digits is a decimal comma, not grouping.
    [InlineData("1,2345", 1.2345)]
    // A comma before exactly three digits reads as thousands grouping and is refused.
    [InlineData("1,234", null)]
    // Two separators are refused.
    [InlineData("1.234,5", null)]
    [InlineData("", null)]
    [InlineData("abc", null)]
    // Non-finite numbers are refused, including one that overflows.
    [InlineData("Infinity", null)]
    [InlineData("1e400", null)]
    public void ParseDouble_accepts_either_decimal_separator_only(string text, double? expected)
    {
        Assert.Equal(expected, FlexibleDecimalNumberFormatter.Instance.ParseDouble(text));
    }

    [Fact]
    public void FormatDouble_writes_the_current_culture_and_nothing_for_no_value()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            // German writes the decimal comma.
            Assert.Equal("2,5", FlexibleDecimalNumberFormatter.Instance.FormatDouble(2.5));
            Assert.Equal("", FlexibleDecimalNumberFormatter.Instance.FormatDouble(null));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
