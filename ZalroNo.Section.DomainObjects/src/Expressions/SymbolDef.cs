using System.Text.RegularExpressions;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// LaTeX rendering helpers for raw symbol strings.
/// </summary>
public static partial class SymbolText
{
	/// <summary>
	/// Renders letter subscripts upright (roman) in math mode.
	/// </summary>
	/// <param name="latex">A LaTeX math expression, possibly containing
	/// <c>Base_{Sub}</c> or <c>Base_Sub</c> subscripts.</param>
	/// <returns>The expression with every matching subscript wrapped in
	/// <c>\mathrm{}</c> so it typesets upright.</returns>
	/// <remarks>
	/// A subscript is rewritten when it is a single letter (<c>l_i</c>) or a braced
	/// group that contains at least one letter and no nested braces or backslashes
	/// (<c>V_{Ed}</c>). Subscripts without a letter, and subscripts already holding a
	/// command such as <c>\mathrm{}</c>, are left alone. The negative lookbehind skips
	/// an already escaped underscore.
	/// </remarks>
	public static string UprightSubscripts(string latex)
	{
		// Only one of the two groups matches per hit and the other is empty, so joining both gives
		// the subscript text: V_{Ed} becomes V_{\mathrm{Ed}} and l_i becomes l_{\mathrm{i}}. The
		// output holds a backslash inside braces, so a second pass leaves it unchanged.
		return PlainSubscript().Replace(latex, m =>
			"_{\\mathrm{" + m.Groups[1].Value + m.Groups[2].Value + "}}");
	}

	/// <summary>
	/// An unbraced subscript takes one letter only, as in LaTeX itself, so A_sl becomes
	/// A_{\mathrm{s}}l. A braced group needs at least one letter: _{12} is left as is, while _{i+1}
	/// is wrapped whole.
	/// </summary>
	[GeneratedRegex(@"(?<!\\)_(?:([A-Za-z])|\{([^{}\\]*[A-Za-z][^{}\\]*)\})")]
	private static partial Regex PlainSubscript();

	/// <summary>True for a raw precomposed Greek character (Greek and Coptic, or
	/// Greek Extended block).</summary>
	public static bool IsRawGreek(char c) => c is >= '\u0370' and <= '\u03ff' or >= '\u1f00' and <= '\u1fff';

	/// <summary>
	/// Rejects a pre-formatted <see cref="SymbolDef"/> string carrying a raw Greek
	/// character.
	/// </summary>
	/// <remarks>
	/// Such strings are rendered verbatim, so a raw character would reach the
	/// LaTeX output unconverted. The symbol must instead be built through
	/// <see cref="Expr.Var"/>, <see cref="Expr.Step"/> or <see cref="Expr.Named"/>,
	/// or with a named Greek letter (<c>SymbolDef.Greek("kappa", …)</c>).
	/// A <see langword="null"/> symbol is accepted.
	/// </remarks>
	public static void GuardNoRawGreek(string symbol, string paramName)
	{
		if (symbol == null)
		{
			return;
		}

		// Both checked blocks lie in the Basic Multilingual Plane, so testing each UTF-16 char is
		// enough, and a surrogate half never falls in either range.
		foreach (var ch in symbol)
		{
			if (IsRawGreek(ch))
			{
				throw new ArgumentException(
					$"Symbol '{symbol}' contains the raw Greek character '{ch}' (U+{(int)ch:X4}). " +
					"A pre-formatted SymbolDef is rendered verbatim and cannot convert it; build the symbol with Expr.Var/Expr.Step/Expr.Named (which route through ParseSymbol) or with SymbolDef.Greek(\"kappa\", ...) so it renders as a LaTeX command.",
					paramName);
			}
		}
	}
}

/// <summary>
/// A presentational symbol: base, optional plain subscript, font choice.
/// </summary>
/// <remarks>
/// When <see cref="UseMathrm"/> is set, the subscript is rendered inside
/// <c>\mathrm{}</c>; otherwise it is written as given. The base is always written
/// verbatim, so Greek letters are passed as a backslash-prefixed LaTeX command
/// (<c>@"\kappa"</c>). For a symbol that identifies one installed instance, use
/// <see cref="Indexed(int?)"/> so the index is part of the symbol itself.
/// </remarks>
public readonly record struct SymbolDef : System.IEquatable<SymbolDef>
{
	/// <summary>
	/// The base symbol, e.g. a Latin letter or a Greek LaTeX command.
	/// </summary>
	public string Base { get; }

	/// <summary>
	/// The plain subscript text, or <see langword="null"/> when there is none.
	/// </summary>
	public string Subscript { get; }

	/// <summary>
	/// Whether the subscript is rendered inside <c>\mathrm{}</c>.
	/// </summary>
	public bool UseMathrm { get; }

	/// <summary>
	/// Creates a symbol; an empty subscript is stored as <see langword="null"/>.
	/// </summary>
	/// <param name="baseSymbol">Greek command (<c>@"\kappa"</c>) or Latin letter.</param>
	/// <param name="subscript">Plain subscript text (no <c>\text{}</c> wrap).</param>
	/// <param name="useMathrm">Whether to wrap the subscript in <c>\mathrm{}</c>.</param>
	public SymbolDef(string baseSymbol, string subscript = null, bool useMathrm = true)
	{
		// Both parts are checked before anything is stored, so every path into the struct rejects
		// raw Greek, including the implicit string conversion.
		SymbolText.GuardNoRawGreek(baseSymbol, nameof(baseSymbol));
		SymbolText.GuardNoRawGreek(subscript, nameof(subscript));
		Base = baseSymbol;
		// Storing "" as null keeps ToLaTeX from emitting an empty _{\mathrm{}} and keeps
		// WithSubscriptSuffix from producing a leading comma. It also makes "" and null subscripts
		// compare equal.
		Subscript = subscript is "" ? null : subscript;
		UseMathrm = useMathrm;
	}

	/// <summary>
	/// Renders the symbol as a LaTeX math-mode string with an optional extra subscript.
	/// </summary>
	/// <param name="subscriptSuffix">When non-null, this value is appended to the
	/// stored <c>Subscript</c> after a comma for this render, or used as the subscript
	/// when the symbol has none. Plain text only — no <c>\text{}</c> wrapping is
	/// applied.</param>
	public string ToLaTeX(string subscriptSuffix = null)
	{
		// A stored subscript "Ed" with suffix "k" resolves to "Ed,k". With no stored subscript the
		// suffix is used alone, and with neither the result is null.
		var resolved = Subscript is null
			? subscriptSuffix
			: subscriptSuffix is null ? Subscript : $"{Subscript},{subscriptSuffix}";
		var subscriptLatex = resolved is null
			? null
			: UseMathrm
				? $"{Base}_{{\\mathrm{{{resolved}}}}}"
				: $"{Base}_{{{resolved}}}";
		// The regex skips subscripts that already hold \mathrm, so the mathrm branch is not
		// wrapped twice. A plain letter subscript from the other branch or from a verbatim base is
		// still made upright here, so V_{Ed} becomes V_{\mathrm{Ed}}.
		return SymbolText.UprightSubscripts(subscriptLatex ?? Base);
	}

	/// <summary>
	/// Convenience: <c>Greek("theta", "Ed")</c> — Greek letter with subscript.
	/// </summary>
	/// <param name="greekLetter">Name of the Greek command (e.g. <c>"theta"</c>), not its
	/// <c>\\</c>-prefixed form.</param>
	/// <param name="subscript">Plain subscript text.</param>
	public static SymbolDef Greek(string greekLetter, string subscript = null)
	{
		// Exactly one backslash is prepended, so passing "\kappa" instead of "kappa" yields a
		// double backslash.
		return new SymbolDef($"\\{greekLetter}", subscript, true);
	}

	/// <summary>
	/// Builds a simple (non-Greek) letter symbol with an optional subscript.
	/// </summary>
	/// <param name="letter">Latin letter text (e.g. <c>"a"</c>).</param>
	/// <param name="subscript">Plain subscript text, or <see langword="null"/>.</param>
	public static SymbolDef Simple(string letter, string subscript = null)
	{
		return new SymbolDef(letter, subscript, true);
	}

	/// <summary>
	/// Parses a natural-notation symbol using the central token parser.
	/// </summary>
	/// <param name="symbol">Plain symbol text in natural notation.</param>
	/// <returns>The symbol produced by <see cref="Expr.ParseSymbol"/>.</returns>
	public static SymbolDef Natural([NaturalNotation] string symbol)
	{
		return Expr.ParseSymbol(symbol);
	}

	/// <summary>
	/// Appends a subscript suffix
	/// (<c>Iy_{\mathrm{com}}</c> + <c>k</c> → <c>Iy_{\mathrm{com,k}}</c>).
	/// </summary>
	/// <param name="suffix">The suffix, e.g. <c>"k"</c>. Greek letters are
	/// converted to LaTeX commands; raw Unicode Greek is never emitted.</param>
	/// <remarks>A symbol without a separate subscript whose base already contains an
	/// underscore cannot take a suffix and throws
	/// <see cref="InvalidOperationException"/>.</remarks>
	public SymbolDef WithSubscriptSuffix(string suffix)
	{
		// A base like V_{Ed} from the implicit string conversion already has a subscript. Adding
		// another would render as a double subscript, which LaTeX rejects.
		if (Subscript is null && Base.Contains('_'))
		{
			throw new InvalidOperationException($"Verbatim symbol '{Base}' already carries its subscript in the base; write the suffixed symbol whole.");
		}

		// Conversion must happen before the constructor call, because the constructor's guard
		// throws on any raw Greek left in the subscript.
		var converted = Expr.ConvertAllGreekCharacters(suffix);
		return new SymbolDef(Base, Subscript is null ? converted : $"{Subscript},{converted}", UseMathrm);
	}

	/// <summary>
	/// Identifies one installed instance of a shared physical symbol: the
	/// base symbol with its <paramref name="index"/> appended as a subscript suffix
	/// (<c>Asl</c> + 2 → <c>Asl_{\mathrm{2}}</c>). A <see langword="null"/> index
	/// returns the symbol unchanged.
	/// </summary>
	/// <param name="index">The catalog position, or <see langword="null"/>.</param>
	public SymbolDef Indexed(int? index)
	{
		// Invariant culture keeps the digits, and any minus sign, independent of the current
		// culture. A base that carries its own underscore throws here through WithSubscriptSuffix.
		return index is null ? this : WithSubscriptSuffix(index.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Construction where <paramref name="fullSymbol"/> is treated as already-rendered LaTeX.
	/// </summary>
	/// <param name="fullSymbol">Full LaTeX symbol text used verbatim.</param>
	public static implicit operator SymbolDef(string fullSymbol)
	{
		// Verbatim text is stored as the base with mathrm off. The constructor guard still runs,
		// so a string with raw Greek throws at the point of conversion.
		return new SymbolDef(fullSymbol, null, false);
	}

	/// <summary>
	/// The symbol rendered as LaTeX, as by <see cref="ToLaTeX(string)"/> without a suffix.
	/// </summary>
	public override string ToString()
	{
		return ToLaTeX();
	}
}
