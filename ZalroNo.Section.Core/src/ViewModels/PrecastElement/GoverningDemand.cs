using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The single largest demand on the bending or shear chart, for its <i>Governs</i> line.
/// It is one value found once, for the tab's current section, and carries its position as
/// given rather than swept.
///
/// Its wording is built once, from the value itself: the plain text of the demand, with the
/// equation that maximised it and where it was found, and the same text without the equation
/// for the <e>at x = …</e> label inside the plot.
/// </summary>
public abstract record GoverningDemand
{
    /// <summary>
    /// Two positions closer than this, in metres, are taken as the same section.
    /// </summary>
    private const double SamePosition_m = 1e-6;

    /// <summary>
    /// The demand expression itself, reached internally for the current value a series
    /// carries; never exposed, as its wording is the public, projected face.
    /// </summary>
    private readonly Expr _demand;

    /// <summary>The symbol of the demand, in LaTeX.</summary>
    public string SymbolLatex { get; }

    /// <summary>The governing demand's reading, with the equation that maximised it and its position.</summary>
    public string Reading { get; }

    /// <summary>The governing demand's reading without the equation, <e>at x = …</e>, used for its label inside the plot.</summary>
    public string AtPosition { get; }

    /// <summary>The equation that maximised it, or <see langword="null"/> for a non-equation envelope.</summary>
    public CombinationEquationKey? Equation { get; }

    /// <summary>The section it was found at, in the session's length unit; without it two equal demands that sit some distance apart would look alike.</summary>
    public double X_m { get; }

    /// <param name="demand">The maximised demand, signed.</param>
    /// <param name="equation">The equation that maximised it, or <see langword="null"/> for a non-equation envelope.</param>
    /// <param name="x_m">The section it was found at, in the session's length unit.</param>
    private GoverningDemand(Expr demand, CombinationEquationKey? equation, double x_m)
    {
        SymbolLatex = demand.ToSymbol();
        Equation = equation;
        X_m = x_m;
        // Kept so Labels and RepeatedBy evaluate the demand at the time they compare it against
        // the drawn, rounded figure. Positions match within SamePosition_m, so a point at x =
        // 2.5000004 counts as the same section as X_m = 2.5.
        _demand = demand;
        Reading = MemberDrawingCopy.GoverningDemand(demand.ResultPlainText, equation, x_m);
        // Passing no equation gives the shorter wording for the in-plot label, built from the same
        // text so both readings agree.
        AtPosition = MemberDrawingCopy.GoverningDemand(demand.ResultPlainText, null, x_m);
    }

    /// <summary>
    /// Whether the drawn Load Combination is the one this demand was maximised by: the same
    /// equation, or the ultimate envelope for a demand maximised by an ultimate equation.
    /// A serviceability envelope never covers it.
    /// </summary>
    internal bool Covers(ChartCombination shown) => shown switch
    {
        ChartCombination.Equation equation => Equation == equation.Key,
        ChartCombination.UltimateEnvelope => Equation.HasValue && CombinationEquationKeyLimitStates.LimitState(Equation.GetValueOrDefault()) == LimitState.ULS,
        ChartCombination.ServiceabilityEnvelope => false,
    };

    /// <summary>
    /// Whether the drawn curve reads <b>this</b> extreme: the same maximising combination, the
    /// same section, and the same value in the rounded figure that is drawn.
    /// </summary>
    internal bool Labels(CurvePoint extreme, ChartCombination shown) { return Covers(shown) && (Math.Abs(extreme.X - X_m) < SamePosition_m && MemberDrawingCopy.Reading(extreme.Y) == MemberDrawingCopy.Reading(_demand.Evaluate())); }

    /// <summary>
    /// Whether a drawn reading is this same demand: the same maximising combination, a point
    /// at the same section within <see cref="SamePosition_m"/>, equal in the rounded figure.
    /// </summary>
    internal bool RepeatedBy(CurveSeriesData? reading, ChartCombination shown)
    { return Covers(shown) && reading != null && reading.Points.Any(read => Math.Abs(read.X - X_m) < SamePosition_m && MemberDrawingCopy.Reading(read.Y) == MemberDrawingCopy.Reading(_demand.Evaluate())); }

    /// <summary>
    /// Constructs the explicit governing demand for the bending or shear chart, from the
    /// maximised demand and where it was found, with the equation that maximised it where
    /// there is one. The demand is projected into its wording once, here, so the display
    /// never assembles an equation for it.
    /// </summary>
    /// <param name="check">The design check whose maximised demand the chart carries; its governing load case names the equation, or an envelope.</param>
    /// <param name="x_m">The section it was found at, in the session's length unit.</param>
    public static GoverningDemand? Of(DesignCheckResult check, double x_m)
    {
        // A null check throws, while a check without a usable demand returns null.
        ArgumentNullException.ThrowIfNull(check);

        Expr? demand = DemandLimitProjection.Demand(check);
        // A demand that is absent, or is neither a Var nor a NamedExpr and so carries no unit,
        // gives no Governs line.
        if (demand == null || Named(demand) is not { } unit)
            return null;

        // This is null when the governing load case names an envelope. Covers is then false for
        // every drawn combination, so Labels and RepeatedBy never match it and the chart keeps its
        // own line.
        CombinationEquationKey? equation = MemberCombinationNames.EquationOf(check.GoverningLoadCaseName);

        // Only the bending check yields a Moment, and only the two shear checks yield a
        // Shear. Each also needs the demand's unit to be that chart's moment or force label, total
        // or per metre. A unit of the wrong kind, or any other check type, gives no governing
        // demand rather than one on the wrong chart.
        return check.CheckType switch
        {
            DesignCheckType.UlsBending =>
                unit == PerMetreUnits.Total.MomentLabel || unit == PerMetreUnits.PerMetre.MomentLabel
                        ? new Moment(demand, equation, x_m)
                        : null,

            DesignCheckType.UlsShear
                or DesignCheckType.HollowCoreWebShear =>
                unit == PerMetreUnits.Total.ForceLabel || unit == PerMetreUnits.PerMetre.ForceLabel
                        ? new Shear(demand, equation, x_m)
                        : null,

            _ => null,
        };
    }

    /// <summary>The analysis unit the demand is expressed in, for a variable or a named expression; any other expression has none.</summary>
    private static string? Named(Expr demand) => demand switch
    {
        Var v => v.Unit,
        NamedExpr n => n.Unit,
        _ => null,
    };

    /// <summary>A governing demand on the bending chart, a moment in the analysis' moment unit, total or per metre.</summary>
    public sealed record Moment : GoverningDemand
    {
        /// <summary>
        /// The base constructor is private, so these two nested records are the only kinds. The
        /// internal constructor leaves Of as the only way to create one from outside the assembly.
        /// </summary>
        internal Moment(Expr demand, CombinationEquationKey? equation, double x_m) : base(demand, equation, x_m)
        {
        }
    }

    /// <summary>A governing demand on the shear chart, a force in the analysis' force unit, total or per metre.</summary>
    public sealed record Shear : GoverningDemand
    {
        internal Shear(Expr demand, CombinationEquationKey? equation, double x_m) : base(demand, equation, x_m)
        {
        }
    }
}
