using System.Linq;

#nullable enable

namespace ZalroNo.Section.DomainObjects.Expressions
{
    /// <summary>
    ///  Represents a single step in a calculation that can be included in a LaTeX report.
    /// </summary>
    public record CalculationStep
    {
        /// <summary>
        /// The LaTeX symbol for this step's result (e.g., <c>"w_{top}"</c>, <c>"M_{Ed}"</c>).
        /// </summary>
        private readonly string _symbol;

        /// <summary>
        /// The expression whose result this step reports.
        /// </summary>
        private readonly Expr _expression;

        /// <summary>
        /// The original symbolic formula before decomposition into children, or null if simple.
        /// </summary>
        private readonly Expr? _formula;

        /// <summary>
        /// Optional unit string appended to the numeric result (e.g., <c>"kN\cdot m"</c>).
        /// </summary>
        private readonly string? _unit;
        /// <summary>
        /// Initializes a new step from a typed <see cref="SymbolDef"/> and its <see cref="Expr"/>.
        /// Symbol string is derived via <see cref="SymbolDef.ToLaTeX()"/>.
        /// </summary>
        public CalculationStep(SymbolDef symbol, Expr expression, Expr? formula = null, string? unit = null)
        {
            // The SymbolDef is turned into LaTeX once here, and only the string is kept.
            _symbol = symbol.ToLaTeX();
            _expression = expression;
            _formula = formula;
            _unit = unit;
        }

        /// <summary>
        /// The LaTeX symbol for this step's result.
        /// </summary>
        public string Symbol => _symbol;

        /// <summary>
        /// The expression whose result this step reports.
        /// </summary>
        public Expr Expression => _expression;

        /// <summary>
        /// The original symbolic formula, or null if the expression is simple.
        /// </summary>
        public Expr? Formula => _formula;

        /// <summary>
        /// Optional unit string.
        /// </summary>
        public string? Unit => _unit;

        /// <summary>
        /// The effective symbolic formula for rendering.
        /// </summary>
        private Expr? EffectiveFormula => Formula ?? (Expression is Var ? null : Expression);

        /// <summary>
        /// Applies var→numeric substitution to a NamedExpr's pre-computed numeric string.
        /// Returns the plain numeric string if no substitution applies.
        /// </summary>
        private string Substituted(string numeric)
        {
            if (Expression is not NamedExpr ne)
                return numeric;

            // EffectiveFormula is Formula when one was given. Otherwise it is null for a Var and
            // the Expression itself for anything else.
            var formula = EffectiveFormula;
            // When the formula is the expression itself, there is no separate formula to
            // substitute into, so the plain numeric string is used.
            if (formula == null || ReferenceEquals(formula, Expression))
                return numeric;

            // Only a NamedExpr holds the pre-computed numeric string that the substitution needs.
            // Other expressions skip it at the check above.
            return ne.Substituted(formula, numeric);
        }

        /// <summary>
        /// Renders this step as a LaTeX align* row.
        /// </summary>
        public string ToLaTeX()
        {
            // Assignment step: Symbol := Expression
            if (EffectiveFormula == null)
                return $"{Symbol} = {Expression.Result}";

            // Integral steps: use structured LaTeX rendering for the ∫ display
            if (EffectiveFormula is IntegralExpr)
                return $"{Symbol} = {EffectiveFormula!.ToSymbol()} = {Expression.Result}";

            // A full row has four parts: symbol = symbolic formula = substituted numbers = result.
            return BuildFullDerivation();
        }

        private string BuildFullDerivation()
        {
            var symbolic = EffectiveFormula!.ToSymbol();
            var numeric = Substituted(EffectiveFormula!.ToNumeric());
            var result = Expression.Result;
            return $"{Symbol} = {symbolic} = {numeric} = {result}";
        }

        /// <summary>
        /// This overload formats values with the unit preferences and always adds the SI annotation
        /// to the result. The order of the branches matches ToLaTeX().
        /// </summary>
        public string ToLaTeX(UnitPreferences prefs)
        {
            // Assignment step
            if (EffectiveFormula == null)
                return Symbol + " = " + Expression.ToNumeric(prefs, showUnits: true);

            // Integral rows leave out the substituted-numbers part, the same as in ToLaTeX().
            if (EffectiveFormula is IntegralExpr)
                return $"{Symbol} = {EffectiveFormula!.ToSymbol()} = {Expression.ToNumeric(prefs, showUnits: true)}";

            var symbolic   = EffectiveFormula!.ToSymbol();
            var numeric    = Substituted(EffectiveFormula!.ToNumeric(prefs, false));
            var result     = Expression.ToNumeric(prefs, showUnits: true);
            return $"{Symbol} = {symbolic} = {numeric} = {result}";
        }
        /// <summary>
        /// A step with no effective formula, such as one built from a Var, falls back to the
        /// expression's numeric form.
        /// </summary>
        public string ToSymbolicLaTeX()
        {
            // Symbolic: Symbol = Formula.ToSymbol()
            if (EffectiveFormula != null)
                return Symbol + " = " + EffectiveFormula.ToSymbol();

            // Fallback: Symbol = Expression.ToNumeric()
            return Symbol + " = " + Expression.ToNumeric();
        }

        public string ToNumericLaTeX()
        {
            // Both numeric overloads drop the symbolic part but keep the substitution and the
            // result.
            if (EffectiveFormula != null)
            {
                var numeric = Substituted(EffectiveFormula.ToNumeric());
                return $"{Symbol} = {numeric} = {Expression.Result}";
            }

            return Symbol + " = " + Expression.ToNumeric();
        }

        public string ToNumericLaTeX(UnitPreferences prefs)
        {
            if (EffectiveFormula != null)
            {
                // The numbers inside the formula use the preferences without the SI flag. Only the
                // final result carries the SI annotation.
                var numeric = Substituted(EffectiveFormula.ToNumeric(prefs, false));
                var result  = Expression.ToNumeric(prefs, showUnits: true);
                return $"{Symbol} = {numeric} = {result}";
            }

            return Symbol + " = " + Expression.ToNumeric(prefs, showUnits: true);
        }

        /// <summary>
        /// Creates a step from a leaf <see cref="Var"/>.
        /// </summary>
        public static CalculationStep FromVar(Var v) =>
            new(v.Symbol, v);

        /// <summary>
        /// Creates a step from a composite <see cref="NamedExpr"/>.
        /// </summary>
        public static CalculationStep FromNamedExpr(NamedExpr ne) =>
            new(ne.Symbol, ne, ne.Inner);
    }
}
