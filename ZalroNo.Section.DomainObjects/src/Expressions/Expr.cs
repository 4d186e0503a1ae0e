using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Base of the expression tree. Each node gives its symbolic form, its substituted numeric form and
/// its value. The operators and factories below only build nodes and evaluate nothing.
/// </summary>
public abstract record Expr
{
    private const double NearZeroThreshold = 1e-10;

    /// <summary>Display text for a percentage beyond the display range; the exact figure is left to a tooltip.</summary>
    public const string BeyondThePercentText = "> 999\u202F%";

    /// <summary>Figure-only form of <see cref="BeyondThePercentText"/>.</summary>
    public const string BeyondThePercentFigure = "> 999";

    /// <summary>
    /// A ratio of 9.9995 is 999.95 %, the point from which one decimal would print "1000.0". At or
    /// above it, the text and figure forms show the capped constants instead.
    /// </summary>
    private const double WidestPercentRatio = 9.9995;

    /// <summary>Definition count beyond which <see cref="ParseSymbol"/> no longer caches.</summary>
    private const int MaxParsedSymbols = 4096;
    /// <summary>
    /// Keys compare ordinally, so inputs differing in any character, trailing spaces included, are
    /// cached separately. The cache is shared by all threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SymbolDef> ParsedSymbols = new(StringComparer.Ordinal);

    public abstract double Evaluate();
    public abstract string ToSymbol();
    public abstract IReadOnlyList<Expr> Children { get; }
    public abstract string ToNumeric(bool showUnits);

    protected static string FormatValue(double v)
    {
        var nonFinite = DisplayDecimals.NonFiniteForLatex(v);
        if (nonFinite != null)
            return nonFinite;
        // Anything below 1e-10 in magnitude, floating-point residue included, prints as "0" rather
        // than in exponent form.
        if (Math.Abs(v) < NearZeroThreshold)
            return "0";
        var abs = Math.Abs(v);
        // Midrange values (10 000 ≤ |v| < 10⁶) print with a thousand separator.
        if (abs >= 10000 && abs < 1_000_000)
            return FormatWithThousandSeparator((long)Math.Round(v));
        if (abs < 1_000_000)
        {
            var s = v.ToString("G4", CultureInfo.InvariantCulture);
            if (s.Contains('E'))
            {
                var parts = s.Split('E');
                var mantissa = parts[0];
                var exp = int.Parse(parts[1]);
                // Small magnitudes keep the exponent form, and a mantissa of exactly 1 is left
                // out. 1.5e-7 reads "1.5E-07" and becomes "1.5 \cdot 10^{-7}"; 1e-7 becomes
                // "10^{-7}". int.Parse accepts the sign and leading zero of "-07".
                if (exp < 0)
                    return mantissa == "1" ? $@"10^{{{exp}}}" : $@"{mantissa} \cdot 10^{{{exp}}}";
                // G4 switches to exponent form once rounding carries to five digits, so a value
                // just below 10 000 such as 9999.7 comes back as "1E+04". The fixed pattern prints
                // "9999.7" instead, with at most four decimals.
                s = v.ToString("0.####", CultureInfo.InvariantCulture);
            }
            return s == "-0" ? "0" : s;
        }
        var sci = v.ToString("G4", CultureInfo.InvariantCulture);
        if (sci.Contains('E'))
        {
            var parts = sci.Split('E');
            var mantissa = parts[0];
            var exp = int.Parse(parts[1]);
            // Values of a million or more arrive here in exponent form: 1 234 567 gives
            // "1.235E+06" and so "1.235 \cdot 10^{6}".
            return mantissa == "1" ? $@"10^{{{exp}}}" : $@"{mantissa} \cdot 10^{{{exp}}}";
        }
        return sci;
    }

    /// <summary>
    /// Both spellings of the stress unit share the stress decimal rules.
    /// </summary>
    protected static bool IsStressUnit(string unit) => unit == "MPa" || unit == "N/mm²";

    /// <summary>Force and moment units: kN, kN·m, kNm, kN/m, kN·m/m, kNm/m.</summary>
    protected static bool IsDesignValueUnit(string unit) =>
        unit == "kN"
        || unit == "kN·m" || unit == "kNm" || unit == "kN/m" || unit == "kN·m/m" || unit == "kNm/m";

    protected static string FormatValueForUnit(double v, string unit)
    {
        // Non-finite and very large values take FormatValue's significant-figure path.
        if (!double.IsFinite(v) || Math.Abs(v) >= 1_000_000)
            return FormatValue(v);
        if (IsStressUnit(unit))
            return FormatValueWithDecimals(v, mandatory: DisplayDecimals.StressDecimals(v));
        // The decimal count is taken from the original v but applied to the value returned by
        // DesignValueAsShown.
        if (IsDesignValueUnit(unit))
            return FormatValueWithDecimals(
                DisplayDecimals.DesignValueAsShown(v),
                DisplayDecimals.DesignValueDecimals(v));
        return FormatValue(v);
    }

    /// <summary>Formats a value with a fixed count of mandatory decimals and up to <paramref name="optional"/> further decimals.</summary>
    protected static string FormatValueWithDecimals(double v, int mandatory, int optional = 0)
        => DisplayDecimals.WithDecimalsForLatex(v, mandatory, optional, DisplayDecimals.LatexNumberFormat);

    private static string FormatWithThousandSeparator(long v)
        => v.ToString("N0", DisplayDecimals.LatexNumberFormat);

    /// <summary>The single place a fraction of one becomes display text. A non-finite fraction takes the significant-figure branch.</summary>
    protected static string FormatRatio(double fraction, RatioDisplay display, bool latex = true)
    {
        // A non-finite fraction goes to FormatValue without a percent or per-mille sign.
        if (!double.IsFinite(fraction)) return FormatValue(fraction);
        switch (display)
        {
            case RatioDisplay.Percent:
                // LaTeX needs the escaped \% because a bare % starts a comment. Plain text joins
                // with a narrow no-break space (U+202F), which keeps the sign on the number's
                // line.
                return FormatPercentNumber(fraction * 100) + (latex ? @"\,\%" : '\u202F' + "%");
            case RatioDisplay.PerMille:
                var pm = fraction * 1000;
                // Per-mille always shows one decimal, plus up to PerMilleDecimals(pm) − 1 more. A
                // fraction of 0.0035 is formatted from 3.5.
                return FormatValueWithDecimals(pm, mandatory: 1, optional: DisplayDecimals.PerMilleDecimals(pm) - 1)
                    + (latex ? @"\,\permille" : '\u202F' + "‰");
            default:
                return FormatValue(fraction);
        }
    }

    /// <summary>One decimal, or exponent form for magnitudes below 0.01; values within ±1e-9 print as "0".</summary>
    private static string FormatPercentNumber(double pct)
        => pct <= -1E-9
            ? pct <= -0.01
                ? FormattableString.Invariant($"{pct:F1}")
                : FormattableString.Invariant($"{pct:E1}")
            : pct >= 0.01
                ? FormattableString.Invariant($"{pct:F1}")
                : pct >= 1E-9 ? FormattableString.Invariant($"{pct:E1}") : "0";

    public static string FormatPercent(double fraction) => FormatRatio(fraction, RatioDisplay.Percent, latex: true);

    /// <summary>Plain-text percentage, capped at <see cref="BeyondThePercentText"/>.</summary>
    public static string FormatPercentText(double fraction)
        => IsBeyondThePercentText(fraction)
            ? BeyondThePercentText
            : FormatPercentTextExact(fraction);

    /// <summary>Plain-text percentage without the display cap.</summary>
    public static string FormatPercentTextExact(double fraction)
        => double.IsFinite(fraction) ? FormatRatio(fraction, RatioDisplay.Percent, latex: false) : "∞";

    /// <summary>The percentage figure without a unit, capped at <see cref="BeyondThePercentFigure"/>.</summary>
    public static string FormatPercentFigure(double fraction)
        => IsBeyondThePercentText(fraction)
            ? BeyondThePercentFigure
            : FormatPercentNumber(fraction * 100);

    /// <summary>
    /// Only large positive finite ratios are capped. A negative ratio of any size, NaN or infinity
    /// is formatted in full.
    /// </summary>
    private static bool IsBeyondThePercentText(double fraction)
        => double.IsFinite(fraction) && fraction >= WidestPercentRatio;

    public static string FormatPerMille(double fraction) => FormatRatio(fraction, RatioDisplay.PerMille, latex: true);

    /// <summary>
    /// A null unit, or showUnit false, gives the number alone. When a unit is given, the number
    /// still follows that unit's decimal rules.
    /// </summary>
    protected static string FormatWithUnit(double value, string unit, bool showUnit)
        => unit != null && showUnit ? $"{FormatValueForUnit(value, unit)} \\, {FormatUnitForLatex(unit)}" : FormatValueForUnit(value, unit);

    protected static string FormatWithUnit(string formattedValue, string unit, bool showUnit)
        => unit != null && showUnit ? $"{formattedValue} \\, {FormatUnitForLatex(unit)}" : formattedValue;

    protected static string FormatUnitForLatex(string unit) => unit switch
    {
        "mm²" => @"\mathrm{mm}^2",
        "m²" => @"\mathrm{m}^2",
        "cm²" => @"\mathrm{cm}^2",
        "mm³" => @"\mathrm{mm}^3",
        "m³" => @"\mathrm{m}^3",
        "cm³" => @"\mathrm{cm}^3",
        "mm⁴" => @"\mathrm{mm}^4",
        "m⁴" => @"\mathrm{m}^4",
        "kN·m" => @"\mathrm{kNm}",
        "N·m" => @"\mathrm{Nm}",
        "kN·mm" => @"\mathrm{kNmm}",
        "N·mm" => @"\mathrm{Nmm}",
        "N/mm²" => @"\mathrm{N/mm}^2",
        // A bare "%" would begin a LaTeX comment that swallows the rest of the fragment.
        "%" => @"\%",
        "°C" => @"{}^{\circ}\mathrm{C}",
        "‰" => @"\permille",
        "‰/m" => @"\permille\mathrm{/m}",
        _ => ComposeUnitForLatex(unit)
    };

    /// <summary>Renders composed units ("kN/mm", "kN/mm²", "kN/m³" and the like), turning superscript and subscript digits into LaTeX exponents and indices.</summary>
    private static string ComposeUnitForLatex(string unit)
    {
        // The middle dot is dropped before rendering, so "kN·m/m" becomes \mathrm{kNm/m}, matching
        // FormatUnitForPlainText.
        unit = unit.Replace("·", "");
        // Units without exponents, indices or spaces go into a single \mathrm group.
        if (!unit.Any(c => SuperscriptDigit(c).HasValue || SubscriptDigit(c).HasValue || c == ' '))
            return $@"\mathrm{{{unit}}}";
        var latex = new StringBuilder();
        var run = new StringBuilder();
        void Flush()
        {
            if (run.Length == 0) return;
            latex.Append($@"\mathrm{{{run}}}");
            run.Clear();
        }
        // Each superscript or subscript digit closes the current letter run, so "kN/m³" becomes
        // \mathrm{kN/m}^3. A space becomes the thin space \,.
        foreach (var c in unit)
        {
            if (SuperscriptDigit(c) is { } sup) { Flush(); latex.Append('^').Append(sup); }
            else if (SubscriptDigit(c) is { } sub) { Flush(); latex.Append('_').Append(sub); }
            else if (c == ' ') { Flush(); latex.Append(@"\,"); }
            else run.Append(c);
        }
        // Letters after the last exponent still need their own group: "m²/s" ends in \mathrm{/s}.
        Flush();
        return latex.ToString();
    }

    private static char? SuperscriptDigit(char c) => c switch
    {
        '⁰' => '0', '¹' => '1', '²' => '2', '³' => '3', '⁴' => '4',
        '⁵' => '5', '⁶' => '6', '⁷' => '7', '⁸' => '8', '⁹' => '9',
        _ => null
    };

    private static char? SubscriptDigit(char c) => c switch
    {
        '₀' => '0', '₁' => '1', '₂' => '2', '₃' => '3', '₄' => '4',
        '₅' => '5', '₆' => '6', '₇' => '7', '₈' => '8', '₉' => '9',
        _ => null
    };

    protected static string FormatUnitForPlainText(string unit) => unit.Replace("·", "");

    /// <summary>Unit-suffixed LaTeX composed from a <see cref="FormatValueForUnit"/> result and the unit table.</summary>
    protected static string FormatResult(double value, string unit)
        => unit == null
            ? FormatValue(value)
            : FormatValueForUnit(value, unit) + @" \, " + FormatUnitForLatex(unit);

    /// <summary>Unit-suffixed plain text of <see cref="FormatResult(double, string)"/> with identical number formatting.</summary>
    protected static string FormatResultPlainText(double value, string unit)
        => unit == null
            ? PlainNumber(FormatValue(value))
            : DisplayFormat.WithUnit(PlainNumber(FormatValueForUnit(value, unit)), FormatUnitForPlainText(unit));

    /// <summary>The plain-text reading of a LaTeX number: the group separator of <see cref="DisplayDecimals.LatexNumberFormat"/> is removed.</summary>
    protected static string PlainNumber(string latexNumber)
        => latexNumber.Replace(DisplayDecimals.LatexNumberFormat.NumberGroupSeparator, "");

    protected static string FormatResult(string formattedValue, string unit)
        => unit != null
            ? $"{formattedValue} \\, {FormatUnitForLatex(unit)}"
            : formattedValue;

    protected static string FormatResultPlainText(string formattedValue, string unit)
        => unit != null
            ? DisplayFormat.WithUnit(PlainNumber(formattedValue), FormatUnitForPlainText(unit))
            : PlainNumber(formattedValue);

    public string ToNumeric() => ToNumeric(false);

    /// <summary>
    /// The default ignores prefs.
    /// </summary>
    public virtual string ToNumeric(UnitPreferences prefs, bool showUnits) => ToNumeric(showUnits);

    /// <summary>
    /// Joins the symbol, the substituted numbers without units and the significant-figure value as
    /// "symbol = numbers = value".
    /// </summary>
    public string ToFull() => $"{ToSymbol()} = {ToNumeric()} = {FormatValue(Evaluate())}";

    public virtual string ToDerivation() => ToFull();
    public virtual string Result => FormatValue(Evaluate());

    /// <summary>
    /// The numeric form widened by <paramref name="extraDecimals"/>, or <see langword="null"/> when this node has no finite
    /// substituted value or its numeric rendering cannot be read back.
    /// </summary>
    public virtual WidenedNumeric ToNumericWidened(int extraDecimals)
    {
        // The unwidened numeric text is read back first. The third item of that reading becomes
        // the mandatory decimal count and extraDecimals the optional count, so the widened text
        // builds on the decimals already shown.
        if (SubstitutedValue is not { } value || !double.IsFinite(value)
            || WidenedNumeric.Read(ToNumeric()) is not { } measured
            || WidenedNumeric.Read(FormatValueWithDecimals(value, measured.Item3, extraDecimals))
                is not { } extra)
            return null;
        return new WidenedNumeric(extra.Item1, extra.Item2);
    }

    /// <summary>The result text with its numeric part printed with <paramref name="extraDecimals"/> more decimals.</summary>
    /// <remarks>
    /// Widens only when <see cref="Result"/> equals or begins with the unwidened numeric form.
    /// </remarks>
    public string ResultWidened(int extraDecimals)
    {
        var zero = ToNumericWidened(0);
        var more = zero != null ? ToNumericWidened(extraDecimals) : null;
        // The splice only works if Result starts with exactly the unwidened numeric text, so the
        // rest of Result can follow the wider number. With Result "12.5 \, \mathrm{kN}" and
        // widened text "12.534", the answer is "12.534 \, \mathrm{kN}". Any other Result gives
        // null rather than a mismatched join.
        if (more == null || (Result != zero.Latex && !Result.StartsWith(zero.Latex + " ", StringComparison.Ordinal)))
            return null;
        return more.Latex + Result[zero.Latex.Length..];
    }

    public virtual string ResultPlainText => PlainNumber(FormatValue(Evaluate()));

    /// <summary>Plain-text counterpart of <see cref="ResultWidened(int)"/>; a node whose plain text it cannot match answers <see langword="null"/>.</summary>
    public string ResultPlainTextWidened(int extraDecimals)
    {
        var zero = ToNumericWidened(0);
        var more = zero != null ? ToNumericWidened(extraDecimals) : null;
        // The plain-text result carries no group separators, so the baseline is stripped the same
        // way before comparing. The slice length also comes from that stripped text.
        var plain = zero != null ? PlainNumber(zero.Latex) : null;
        if (more == null || (ResultPlainText != plain && !ResultPlainText.StartsWith(plain + " ", StringComparison.Ordinal)))
            return null;
        return PlainNumber(more.Latex) + ResultPlainText[plain.Length..];
    }
    public virtual string ResultValue => FormatValue(Evaluate());
    public virtual string ResultUnit => null;

    /// <summary>The numeric value this node displays in place of its symbolic form, when it has one; <see langword="null"/> otherwise.</summary>
    protected virtual double? SubstitutedValue => null;

    public CalculationReport ToCalculationReport() => ExprReportGenerator.Generate(this);
    public static Expr operator +(Expr left, Expr right) => new Add(left, right);
    public static Expr operator -(Expr left, Expr right) => new Sub(left, right);
    public static Expr operator *(Expr left, Expr right) => new Mul(left, right);
    public static Expr operator /(Expr left, Expr right) => new Div(left, right);
    public static Expr operator -(Expr expr) => new Neg(expr);
    /// <summary>
    /// Lets plain numbers join an expression, as in x * 2; each becomes a Const node.
    /// </summary>
    public static implicit operator Expr(double value) => new Const(value);

    public static Expr Sqrt(Expr inner) => new SqrtExpr(inner);
    public static Expr Pow(Expr @base, double exponent) => new PowExpr(@base, exponent);
    public static Expr Pow(Expr @base, Expr exponent) => new PowByExpr(@base, exponent);
    public static Expr Exp(Expr inner) => new ExpExpr(inner);
    public static Expr Ln(Expr inner) => new LnExpr(inner);
    public static Expr Round(Expr inner) => new RoundExpr(inner);
    public static Expr Min(Expr a, Expr b) => new MinExpr(a, b);
    public static Expr Max(Expr a, Expr b) => new MaxExpr(a, b);
    public static Expr Clamp(Expr value, Expr lower = null, Expr upper = null) => new ClampExpr(value, lower, upper);
    public static Expr Abs(Expr inner) => new AbsExpr(inner);
    /// <summary>
    /// Extra forms nest to the right: EqualForms(a, b, c, d) builds EqualFormsExpr(a,
    /// EqualFormsExpr(b, EqualFormsExpr(c, d))). A null or empty params array gives a single pair.
    /// </summary>
    public static Expr EqualForms(Expr first, Expr second, params Expr[] more) =>
        new EqualFormsExpr(first, more != null && more.Length >= 1 ? EqualForms(second, more[0], more[1..]) : second);

    public static Var Var(string symbol, double value, string unit = null) =>
        Var(ParseSymbol(symbol), value, unit);

    public static Var Var(SymbolDef symbol, double value, string unit = null) =>
        new(symbol, value, unit);

    public static Var Var(string symbol, double value, int mandatoryDecimals) =>
        Var(ParseSymbol(symbol), value, mandatoryDecimals);

    public static Var Var(SymbolDef symbol, double value, int mandatoryDecimals) =>
        new(symbol, value, null) { MandatoryDecimals = mandatoryDecimals };

    public static Var Var(string symbol, UnitsNet.IQuantity quantity, Enum unit) =>
        Var(ParseSymbol(symbol), quantity, unit);

    /// <summary>
    /// Creates a Var with a UnitsNet quantity converted to a specific unit.
    /// Example: Var("F_ed", forceEd, ForceUnit.Kilonewton)
    /// </summary>
    public static Var Var(SymbolDef symbol, UnitsNet.IQuantity quantity, Enum unit) =>
        new(symbol, quantity.As(unit), UnitFormatting.GetUnitString(unit));

    public static Var Var(string symbol, UnitsNet.IQuantity quantity, Enum unit, int mandatoryDecimals, int optionalDecimals = 0) =>
        Var(ParseSymbol(symbol), quantity, unit, mandatoryDecimals, optionalDecimals);

    public static Var Var(SymbolDef symbol, UnitsNet.IQuantity quantity, Enum unit, int mandatoryDecimals, int optionalDecimals = 0) =>
        new(symbol, quantity.As(unit), UnitFormatting.GetUnitString(unit))
        { MandatoryDecimals = mandatoryDecimals, OptionalDecimals = optionalDecimals };

    public static NamedExpr Named(string symbol, Expr inner) =>
        Named(ParseSymbol(symbol), inner);

    public static NamedExpr Named(SymbolDef symbol, Expr inner) =>
        new(symbol, inner, null, null, null);

    /// <summary>A computed quantity reported in the given unit: the conversion's label becomes the unit, and its factor and the conversion itself are recorded on the result.</summary>
    public static NamedExpr Named(string symbol, Expr inner, UnitConversion conversion) =>
        Named(ParseSymbol(symbol), inner, conversion);

    /// <inheritdoc cref="Named(string, Expr, UnitConversion)"/>
    public static NamedExpr Named(SymbolDef symbol, Expr inner, UnitConversion conversion) =>
        new(symbol, inner, conversion.Label, null, null)
        {
            UnitScaleFactor = conversion.Factor,
            Conversion = conversion,
        };

    public static NamedExpr Named(string symbol, Expr inner, int mandatoryDecimals, int optionalDecimals = 0) =>
        Named(ParseSymbol(symbol), inner, mandatoryDecimals, optionalDecimals);

    public static NamedExpr Named(SymbolDef symbol, Expr inner, int mandatoryDecimals, int optionalDecimals = 0) =>
        new(symbol, inner, null, mandatoryDecimals, optionalDecimals);

    public static StepExpr Step(
        string symbol,
        Expr inner,
        string description,
        UnitConversion conversion,
        int? mandatoryDecimals = null,
        int? optionalDecimals = null) =>
        Step(ParseSymbol(symbol), inner, description, conversion, mandatoryDecimals, optionalDecimals);

    public static StepExpr Step(
        SymbolDef symbol,
        Expr inner,
        string description,
        UnitConversion conversion,
        int? mandatoryDecimals = null,
        int? optionalDecimals = null) =>
        new(symbol, inner, description, conversion.Label, mandatoryDecimals, optionalDecimals)
        {
            UnitScaleFactor = conversion.Factor,
            Conversion = conversion,
        };

    /// <summary>A step with no unit: a dimensionless result.</summary>
    public static StepExpr Step(string symbol, Expr inner, string description, int? mandatoryDecimals = null, int? optionalDecimals = null) =>
        Step(ParseSymbol(symbol), inner, description, UnitConversion.Dimensionless, mandatoryDecimals, optionalDecimals);

    /// <inheritdoc cref="Step(string, Expr, string, int?, int?)"/>
    public static StepExpr Step(SymbolDef symbol, Expr inner, string description, int? mandatoryDecimals = null, int? optionalDecimals = null) =>
        Step(symbol, inner, description, UnitConversion.Dimensionless, mandatoryDecimals, optionalDecimals);

    /// <summary>Named expression displayed in per-mille ('‰'). Multiplies the underlying result by 1000 so the number is followed by the per-mille unit.</summary>
    public static NamedExpr NamedPerMille(string symbol, Expr inner, int mandatoryDecimals = 1, int optionalDecimals = 3) =>
        NamedPerMille(ParseSymbol(symbol), inner, mandatoryDecimals, optionalDecimals);

    /// <inheritdoc cref="NamedPerMille(string, Expr, int, int)"/>
    public static NamedExpr NamedPerMille(SymbolDef symbol, Expr inner, int mandatoryDecimals = 1, int optionalDecimals = 3) =>
        new(symbol, inner * 1000, "‰", mandatoryDecimals, optionalDecimals);

    /// <summary>Dimensionless strain rendered as a per-mille Var (ε × 1000) with the given mandatory/optional decimal split.</summary>
    public static Var Strain(string symbol, double dimensionlessStrain, int mandatoryDecimals = 1, int optionalDecimals = 3) =>
        Strain(ParseSymbol(symbol), dimensionlessStrain, mandatoryDecimals, optionalDecimals);

    /// <inheritdoc cref="Strain(string, double, int, int)"/>
    public static Var Strain(SymbolDef symbol, double dimensionlessStrain, int mandatoryDecimals = 1, int optionalDecimals = 3) =>
        new(symbol, dimensionlessStrain * 1000, "‰")
        {
            MandatoryDecimals = mandatoryDecimals,
            OptionalDecimals = optionalDecimals,
        };

    /// <summary>
    /// Splits a symbol input into its head and optional subscript at the first underscore, after converting Greek
    /// characters to LaTeX via <see cref="GreekToLaTeX"/>. Results are cached.
    /// </summary>
    internal static SymbolDef ParseSymbol(string symbol)
    {
        if (ParsedSymbols.TryGetValue(symbol, out var cached))
            return cached;

        var parsed = ParseSymbolText(symbol);
        // Once the cache holds the limit, new symbols are parsed on every call and nothing is
        // evicted. Concurrent callers may both parse the same symbol; TryAdd keeps one, and each
        // caller returns a parse of the same text.
        if (ParsedSymbols.Count < MaxParsedSymbols)
            ParsedSymbols.TryAdd(symbol, parsed);
        return parsed;
    }

    private static SymbolDef ParseSymbolText(string symbol)
    {
        var converted = ConvertAllGreekCharacters(symbol);

        // Greek letters are converted first, and their LaTeX commands contain no underscore, so
        // the split still falls at the input's first underscore. "σ_c,d" gives head "\sigma" and
        // subscript "c,d"; "A_s_1" gives "A" and "s_1". A trailing underscore leaves an empty,
        // non-null subscript.
        var subIndex = converted.IndexOf('_');
        if (subIndex < 0)
        {
            return new SymbolDef(converted, null, true);
        }
        else
        {
            var head = converted.Substring(0, subIndex);
            var sub = converted.Substring(subIndex + 1);
            return new SymbolDef(head, sub, true);
        }
    }

    /// <summary>
    /// Converts raw Greek Unicode characters in a symbol string to their LaTeX
    /// escape sequences; a Greek character without a mapping is an error.
    /// </summary>
    internal static string ConvertAllGreekCharacters(string s)
    {
        var sb = new StringBuilder(s.Length + 20);
        foreach (var c in s)
        {
            var latex = GreekToLaTeX(c);
            if (latex != null)
            {
                sb.Append(latex);
                continue;
            }
            // A raw Greek letter without a mapping throws rather than passing through into the
            // markup.
            if (SymbolText.IsRawGreek(c))
            {
                throw new InvalidOperationException(
                    $"No LaTeX mapping for Greek character '{c}' (U+{(int)c:X4}) in Expr.GreekToLaTeX; " +
                    $"add one (the WpfMath fork must also have a glyph for the target command).");
            }
            sb.Append(c);
        }
        // Trailing whitespace is dropped, so "M_Ed " and "M_Ed" parse alike.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// ε maps to \varepsilon and ϵ to \epsilon, φ to \varphi and ϕ to \phi, so the rendered glyph
    /// follows the shape of the Unicode letter rather than the command name. Capitals that look
    /// like Latin letters map to those letters because LaTeX has no commands for them. ∞ is not
    /// Greek but is converted here so an infinity sign in a symbol renders as \infty.
    /// </summary>
    private static string GreekToLaTeX(char c) => c switch
    {
        'α' => @"\alpha", 'β' => @"\beta", 'γ' => @"\gamma", 'δ' => @"\delta",
        'ε' => @"\varepsilon", 'ζ' => @"\zeta", 'η' => @"\eta", 'θ' => @"\theta",
        'ι' => @"\iota", 'κ' => @"\kappa", 'λ' => @"\lambda", 'μ' => @"\mu",
        'ν' => @"\nu", 'ξ' => @"\xi", 'ο' => @"\omicron", 'π' => @"\pi",
        'ρ' => @"\rho", 'σ' => @"\sigma", 'ς' => @"\varsigma", 'τ' => @"\tau",
        'υ' => @"\upsilon", 'φ' => @"\varphi", 'χ' => @"\chi", 'ψ' => @"\psi",
        'ω' => @"\omega", 'ϑ' => @"\vartheta", 'ϖ' => @"\varpi", 'ϱ' => @"\varrho",
        'ϕ' => @"\phi", 'ϵ' => @"\epsilon",
        'Γ' => @"\Gamma", 'Δ' => @"\Delta", 'Θ' => @"\Theta", 'Λ' => @"\Lambda",
        'Ξ' => @"\Xi", 'Π' => @"\Pi", 'Σ' => @"\Sigma", 'Υ' => @"\Upsilon",
        'Φ' => @"\Phi", 'Ψ' => @"\Psi", 'Ω' => @"\Omega",
        // Capital Greek letters that coincide with Latin letters:
        'Α' => @"A", 'Β' => @"B", 'Ε' => @"E", 'Ζ' => @"Z", 'Η' => @"H",
        'Ι' => @"I", 'Κ' => @"K", 'Μ' => @"M", 'Ν' => @"N", 'Ο' => @"O",
        'Ρ' => @"P", 'Τ' => @"T", 'Χ' => @"X",
        '∞' => @"\infty",
        _ => null
    };

}
