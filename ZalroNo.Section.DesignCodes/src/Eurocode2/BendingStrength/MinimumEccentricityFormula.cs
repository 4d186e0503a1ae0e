using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>Eurocode 2 minimum eccentricity (EN 1992-1-1, clause 6.1(4)).</summary>
public static class MinimumEccentricityFormula
{
    /// <summary>h/30 per clause 6.1(4).</summary>
    public const double DepthDivisor = 30.0;

    /// <summary>The 20 mm absolute floor.</summary>
    public static readonly Length AbsoluteMinimum = Length.FromMillimeters(20.0);

    /// <summary>e₀ = max(h/30, 20 mm) for a section of depth <paramref name="h"/>.</summary>
    public static Length E0(Length h) =>
        Length.FromMillimeters(System.Math.Max(h.Millimeters / DepthDivisor, AbsoluteMinimum.Millimeters));

    /// <summary>e₀ = max(h/30, 20 mm) as an expression, in mm.</summary>
    public static StepExpr E0Expr(Length h, IEurocode2Version version) =>
        Expr.Step("e_0",
            Expr.Max(
                Expr.Var("h", h.Millimeters, "mm") with { Label = "section depth" } / new Const(DepthDivisor),
                new Const(AbsoluteMinimum.Millimeters, "mm")),
            "Minimum eccentricity",
            UnitConversion.Millimeters) with
        { EurocodeRef = version?.MinimumEccentricityClause };

    /// <summary>
    /// The least moment the minimum eccentricity carries: e_0 times the design axial force.
    /// The magnitude of the axial force is used.
    /// </summary>
    public static Torque MinimumMoment(Force N_Ed, Length e0)
        => Torque.FromNewtonMeters(Math.Abs(N_Ed.Newtons) * e0.Meters);

    /// <summary>M_Ed,min = |N_Ed| · e₀ as an expression.</summary>
    public static StepExpr MinimumMomentExpr(
        Expr N_Ed, StepExpr e0, IEurocode2Version version, PerMetreUnits units) =>
        Expr.Step("M_Ed,min", Expr.Abs(N_Ed) * e0, "Minimum design moment", units.MomentFromKnMm) with
        { EurocodeRef = version?.MinimumEccentricityClause };

    /// <summary>
    /// The design moment as max(combination moment, minimum moment): the larger moment the check tests.
    /// </summary>
    public static StepExpr DesignMomentExpr(
        [NaturalNotation] string symbol, [NaturalNotation] string combinationSymbol, Torque combinationMoment, StepExpr minimum,
        IEurocode2Version version, PerMetreUnits units) =>
        Expr.Step(symbol, Expr.Max(
                Expr.Var(combinationSymbol, combinationMoment.KilonewtonMeters, units.MomentLabel)
                    with { Label = "combination design moment" },
                minimum),
            "Design moment",
            units.MomentKnm) with
        { EurocodeRef = version?.MinimumEccentricityClause };

    /// <summary>
    /// The design moment taken as the minimum moment, acting opposite to the combination's own moment.
    /// </summary>
    public static StepExpr ReversedDesignMomentExpr(
        [NaturalNotation] string symbol, StepExpr minimum, IEurocode2Version version, PerMetreUnits units) =>
        Expr.Step(symbol, minimum, "Design moment", units.MomentKnm) with
        {
            EurocodeRef = version?.MinimumEccentricityClause,
            Annotation = "Acts opposite to this combination's moment."
        };
}
