/*
 * Holds one rendered LaTeX line of a calculation report together with the UnitValue it shows. The
 * main constructor assembles symbol, symbolic expression, numeric expression and result joined by
 * equals signs, plus custom text, wraps long parts onto continuation lines and interns the string.
 * Only Result is a data member, and Migrate_1 removes the fields that older stored data still
 * carries.
 */
using System.Runtime.Serialization;
using System.Text;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using CommunityToolkit.HighPerformance.Buffers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Reporting;

[DataContract]
[Migratable("2012594947")]
public readonly struct LatexEquationLine
{
    private const string infinity = "\\infty";
    private const string infinitySymbol = "∞";
    private const string infinityPercentage = "∞\\%";
    private const string infinitySpacePercentage = "∞ \\%";
    private const string comma = ",";
    private const string dot = ".";
    private const string spacePlaceHolder = "-SPACE-";
    private const string latexSpace = "\\,";
    private const string latexDoubleSpace = "\\,\\,";

    public static LatexEquationLine Custom(string symbol, UnitValue value, string customText)
    {
        return new(symbol, value, "", "", customText);
    }
    public static LatexEquationLine Text(string text) => new(text);
    /// <summary>
    /// Plain text is wrapped in \text{} and the value is set to NaN with empty strings.
    /// </summary>
    private LatexEquationLine(string text)
    {
        NormalLatex = StringPool.Shared.GetOrAdd(@"\text{" + text + "}");
        Result = new(double.NaN, string.Empty, string.Empty, string.Empty);
    }
    [JsonConstructor]
    public LatexEquationLine(string symbol, UnitValue value, string symbolicExpression = "", string numericExpression = "", string customText = "")
    {
        Result = value;
        // Infinity symbols are replaced with the \infty command.
        var result = Result.ToLaTeX(true).Replace(infinitySymbol, infinity);
        // For example, symbolic 200, numeric 100 and result 30 characters total 330, which is over
        // 320, so the numeric part moves to a new line; numeric plus result is only 130, so the
        // result stays on that line.
        var resultLongerThan320 = symbolicExpression.Length + numericExpression.Length + result.Length > 320;
        var separateResultOnNewLine = resultLongerThan320 && numericExpression.Length + result.Length > 320;
        // Continuation lines begin with the symbol coloured white, so the symbol takes up space
        // without showing.
        NormalLatex = StringPool.Shared.GetOrAdd(new StringBuilder()
            .AppendIf(!string.IsNullOrWhiteSpace(symbol), $"{symbol}=")
            .AppendIf(!string.IsNullOrWhiteSpace(symbolicExpression), $"{symbolicExpression}=")
            .AppendIf(!string.IsNullOrWhiteSpace(numericExpression) && !resultLongerThan320, $"{numericExpression.Replace(infinitySymbol, infinity)}=")
            .AppendIf(!string.IsNullOrWhiteSpace(numericExpression) && resultLongerThan320, $"\\\\ \\color{{white}}{{ {symbol} }}={numericExpression.Replace(infinitySymbol, infinity)}=")
            .AppendIf(!string.IsNullOrWhiteSpace(result) && !separateResultOnNewLine, $"{result}")
            .AppendIf(!string.IsNullOrWhiteSpace(result) && separateResultOnNewLine, "\\\\ \\color{white}{ " + symbol + " }=" + result)
            .AppendIf(!string.IsNullOrWhiteSpace(symbol), latexDoubleSpace)
            .AppendIf(!string.IsNullOrWhiteSpace(customText), $@"\text{{{customText}}}")
            .ToString());
    }
    /// <summary>
    /// The LaTeX is taken as given, without interning or replacing infinity symbols.
    /// </summary>
    public LatexEquationLine(UnitValue value, string normalLatex)
    {
        Result = value;
        NormalLatex = normalLatex;
    }
    [DataMember] public UnitValue Result { get; }
    public string NormalLatex { get; }

    /// <summary>
    /// Unless the first property's text contains "$ref", the expression, symbol, description and
    /// custom-text fields are removed, so only the stored Result is read.
    /// </summary>
    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        if (!data.First!.ToString().Contains("$ref"))
        {
            data.Remove("Description");
            data.Remove("Symbol");
            data.Remove("SymbolicExpression");
            data.Remove("NumericExpression");
            data.Remove("CustomText");
        }
        return data;
    }
}
