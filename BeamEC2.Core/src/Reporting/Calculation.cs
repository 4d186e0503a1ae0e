/*
 * Wraps a computed value of type T with a success flag, a symbol, an error message and the LaTeX
 * lines that record how it was obtained. Factory methods format the value through a
 * caller-supplied formatter into a LatexEquationLine and pass it to the private constructor, which
 * drops blank lines and keeps the last line for ResStr. Implicit conversions and operators let an
 * instance stand in for its Result, and the Migrate_ methods reshape stored JSON for the
 * Migratable versioning.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using CommunityToolkit.HighPerformance.Buffers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Reporting;

/// <summary>
/// Represents the outcome of a calculation, including success status, units, and the result. This class is serializable
/// and supports data versioning for backward compatibility.
/// </summary>
[DataContract]
[Migratable("1606147643")]
[DebuggerStepThrough]
public partial class Calculation<T> where T : IComparable<T>
{
    public static Calculation<T> SymbolOnly(T value, string symbol, Func<T, UnitValue> resultFormatter)
    {
        // With no expressions, the line's LaTeX is just the symbol, an equals sign and the
        // formatted result, then a double thin space.
        return new(symbol, true, value, [new(symbol, resultFormatter(value), "", "", "")], string.Empty);
    }
    public static Calculation<T> Custom(T value, string symbol, Func<T, UnitValue> resultFormatter, string customText)
    {
        return new(symbol, true, value, [ Reporting.LatexEquationLine.Custom(symbol, resultFormatter(value), customText)], string.Empty);
    }
    public static Calculation<T> Custom(T value, IReadOnlyCollection<LatexEquationLine> previousLatexEquationLines, string symbol, Func<T, UnitValue> resultFormatter, string customText)
    {
        // The new line goes after the earlier ones, so a chained result keeps its whole derivation
        // and the new line is the one ResStr reads.
        return new(symbol, true, value, [.. previousLatexEquationLines, Reporting.LatexEquationLine.Custom(symbol, resultFormatter(value), customText)], string.Empty);
    }
    public static Calculation<T> UserDefined(T value, string symbol, Func<T, UnitValue> resultFormatter)
    {
        return new(symbol, true, value, [Reporting.LatexEquationLine.Custom(symbol, resultFormatter(value), "User-defined value.")], string.Empty);
    }

    public static Calculation<T> NationalAnnexDefined(T value, string description, string symbol, Func<T, UnitValue> resultFormatter)
    {
        return new(symbol, true, value, [Reporting.LatexEquationLine.Custom(symbol, resultFormatter(value), "Value defined in National Annex.")], string.Empty);
    }
    public static Calculation<T> Success(T value)
    {
        // The default line has a null NormalLatex, so it is filtered out, which leaves
        // LatexEquationLines empty while LatexEquationLine still holds that default line.
        return new(string.Empty, true, value, [new()], string.Empty);
    }


    [DataMember] public int Version { get; } = 1;

    [JsonConstructor]
    private Calculation(string symbol, bool wasSuccessful, T result, List<LatexEquationLine> latexEquationLines, string errorMessage)
    {
        WasSuccessful = wasSuccessful;
        Result = result;
        LatexEquationLines = latexEquationLines.Where(x => !string.IsNullOrWhiteSpace(x.NormalLatex)).ToList();
        ErrorMessage = errorMessage;
        // This is taken from the unfiltered list, so the last line is kept even when it was
        // dropped above; an empty list yields the default struct.
        LatexEquationLine = latexEquationLines.LastOrDefault();
        // Non-empty symbols are interned in the shared pool; null and empty symbols pass through
        // unchanged.
        Symbol = string.IsNullOrEmpty(symbol) ? symbol : StringPool.Shared.GetOrAdd(symbol);
    }
    
    [DataMember] public bool WasSuccessful { get; }

    [DataMember] public T Result { get; }

    public string Symbol { get; }

    public LatexEquationLine LatexEquationLine { get; }

    [DataMember] public List<LatexEquationLine> LatexEquationLines { get; }

    [DataMember] public string ErrorMessage { get; }
    public string ResStr => LatexEquationLine.Result.ToLaTeX();

    public string ResStrWithUnit => LatexEquationLine.Result.ToLaTeX(true);
    public static implicit operator T(Calculation<T> calculationResult) => calculationResult.Result;
    public static implicit operator Calculation<T>(T value) => Success(value);

    public override string ToString() => Result.ToString()!;
    /// <summary>
    /// Each line of the message becomes its own \text{} line; a null message gives one empty
    /// \text{} line, which is not blank and so is kept.
    /// </summary>
    public static Calculation<T> Error(T errorValue = default!, string errorMessage = "Calculation error.") =>
        new("", false, errorValue, (errorMessage ?? "").Split('\n').Select(LatexEquationLine.Text).ToList(), errorMessage);

    /// <summary>
    /// Unless the first property's text contains a Json.NET "$ref" reference, any stored
    /// LatexEquationLines are replaced by an empty list.
    /// </summary>
    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        if (!data.First!.ToString().Contains("$ref"))
        {
            data["LatexEquationLines"] = JToken.FromObject(new List<LatexEquationLine>());
        }
        return data;
    }


    /// <summary>
    /// The multiplication is resolved at run time through dynamic, so it throws if T has no such
    /// operator or the product is not a T. For example, a Length of 2 m times 1.5 gives 3 m.
    /// </summary>
    public static Calculation<T> operator *(Calculation<T> a, Calculation<double> b) => (T)(object)((dynamic)a.Result * b.Result)!;
    /// <summary>
    /// The double converts implicitly to a successful Calculation&lt;double&gt;, which routes the
    /// call to the operator above.
    /// </summary>
    public static T operator *(double multiplier, Calculation<T> calculation) => calculation * multiplier;
    /// <summary>
    /// The int is widened first, so 3 becomes 3.0 and is then handled as a double multiplier.
    /// </summary>
    public static T operator *(int multiplier, Calculation<T> calculation) => calculation * Convert.ToDouble(multiplier);
    public static T operator +(T a, Calculation<T> b) => (T)((dynamic)a + b.Result);

    #region Comparison
    /// <summary>
    /// a.Result is a T, so these resolve to the T-versus-Calculation operators below, which use
    /// Comparer&lt;T&gt;.Default.
    /// </summary>
    public static bool operator >(Calculation<T> a, Calculation<T> b) => a.Result > b;
    public static bool operator <(Calculation<T> a, Calculation<T> b) => a.Result < b;
    public static bool operator >=(Calculation<T> a, Calculation<T> b) => a.Result >= b;
    public static bool operator <=(Calculation<T> a, Calculation<T> b) => a.Result <= b;
    public static bool operator >(T a, Calculation<T> b) => Comparer<T>.Default.Compare(a, b.Result) > 0;
    public static bool operator <(T a, Calculation<T> b) => Comparer<T>.Default.Compare(a, b.Result) < 0;
    public static bool operator >=(T a, Calculation<T> b) => Comparer<T>.Default.Compare(a, b.Result) >= 0;
    public static bool operator <=(T a, Calculation<T> b) => Comparer<T>.Default.Compare(a, b.Result) <= 0;
    public static bool operator >(Calculation<T> a, T b) => Comparer<T>.Default.Compare(a.Result, b) > 0;
    public static bool operator <(Calculation<T> a, T b) => Comparer<T>.Default.Compare(a.Result, b) < 0;
    public static bool operator >=(Calculation<T> a, T b) => Comparer<T>.Default.Compare(a.Result, b) >= 0;
    public static bool operator <=(Calculation<T> a, T b) => Comparer<T>.Default.Compare(a.Result, b) <= 0;
    public static bool operator >(Calculation<T> a, double b) => Convert.ToDouble(a.Result) > b;
    public static bool operator <(Calculation<T> a, double b) => Convert.ToDouble(a.Result) < b;
    public static bool operator >=(Calculation<T> a, double b) => Convert.ToDouble(a.Result) >= b;
    public static bool operator <=(Calculation<T> a, double b) => Convert.ToDouble(a.Result) <= b;
    public static bool operator >(Calculation<T> a, int b) => Convert.ToDouble(a.Result) > b;
    public static bool operator <(Calculation<T> a, int b) => Convert.ToDouble(a.Result) < b;
    public static bool operator >=(Calculation<T> a, int b) => Convert.ToDouble(a.Result) >= b;
    public static bool operator <=(Calculation<T> a, int b) => Convert.ToDouble(a.Result) <= b;
    public static bool operator >(double b, Calculation<T> a) => b > Convert.ToDouble(a.Result);
    public static bool operator <(double b, Calculation<T> a) => b < Convert.ToDouble(a.Result);
    public static bool operator >(int b, Calculation<T> a) => b > Convert.ToDouble(a.Result);
    public static bool operator <(int b, Calculation<T> a) => b < Convert.ToDouble(a.Result);
    
    #endregion
    private static JToken Migrate_2(JObject data, JsonSerializer serializer) => data;

    /// <summary>
    /// The null symbol stays null in the constructor, and the empty list makes LatexEquationLine
    /// the default struct.
    /// </summary>
    public static Calculation<T> Default { get; } = new(null!, false, default!, new(), "No calculation available.");
    public readonly record struct LatexSymbol(string Main, string Sub) : IEquatable<LatexSymbol>
    {
        public string Main { get; init; } = Main;
        public string Sub { get; init; } = Sub;

        public string Symbol => Main + Sub.Sub();

        public static implicit operator string(LatexSymbol symb) => symb.Symbol;

        public override string ToString() => Symbol ?? "";
    }
}
