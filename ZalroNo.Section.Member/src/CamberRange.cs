/*
 * Turns a worked-out member camber into a low and a high value by subtracting and adding one band
 * built from the creep and shrinkage parts alone. Each part is re-entered as a named given, the
 * band combines the scaled parts as a root of summed squares, and both ends reuse the total
 * camber's symbol with a "low" or "high" subscript.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Member;

/// <summary>
/// Where the camber could end up while only creep and shrinkage vary, at the eight-in-ten fractile.
/// </summary>
/// <param name="Low">The lower end of the range.</param>
/// <param name="High">The upper end of the range.</param>
public sealed record CamberRange(CalcValue<Length> Low, CalcValue<Length> High)
{
    private const string Clause = "fib MC2010 §5.1.9.4";

    internal static CamberRange Of(MemberCamber camber)
    {
        var parts = camber.Parts;
        var camberExpr = Given(camber.Total);
        var creepGiven = Given(parts.Creep);
        var shrinkageGiven = Given(parts.Shrinkage);
        // Differential shrinkage, when present, joins ordinary shrinkage before scaling, so both
        // take the shrinkage factor together.
        var change = parts.DifferentialShrinkage is { } differential
            ? shrinkageGiven + Given(differential)
            : shrinkageGiven;

        var k_c = Expr.Var(new SymbolDef("k", "cr", true), 0.32, 2) with { Label = "creep scatter, 8 in 10" };
        var k_s = Expr.Var(new SymbolDef("k", "cs", true), 0.45, 2) with
        {
            Label = "shrinkage scatter, 8 in 10"
        };

        // Example: creep 10 mm and shrinkage change 4 mm give √((0.32·10)² + (0.45·4)²) = √13.48 ≈
        // 3.67 mm, so the range is total ± 3.67 mm.
        var band = Expr.Step(
            new SymbolDef("\\Delta\\delta", "80", true),
            Expr.Sqrt(Expr.Pow(k_c * creepGiven, 2) + Expr.Pow(k_s * change, 2)),
            description: "How far the scatter of creep and shrinkage alone moves the camber, either way, in 8 cases in 10",
            conversion: UnitConversion.Millimeters,
            mandatoryDecimals: 2) with
        { EurocodeRef = Clause };

        // The total's expression must be a NamedExpr, or this cast throws.
        var headline = ((NamedExpr)camber.Total.Expr).Symbol;
        return new CamberRange(
            Low: (Expr.Step(
                    new SymbolDef(headline.Base, Subscript(headline, "low"), true),
                    camberExpr - band,
                    "Lower end of the range the camber could take from the scatter of creep and shrinkage",
                    conversion: UnitConversion.Millimeters,
                    mandatoryDecimals: 2) with
                { EurocodeRef = Clause }).AsCalcValue<Length>(),
            High: (Expr.Step(
                    new SymbolDef(headline.Base, Subscript(headline, "high"), true),
                    camberExpr + band,
                    "Upper end of the range the camber could take from the scatter of creep and shrinkage",
                    conversion: UnitConversion.Millimeters,
                    mandatoryDecimals: 2) with
                { EurocodeRef = Clause }).AsCalcValue<Length>());
    }

    /// <summary>
    /// A symbol with subscript "tot" gets "tot,low"; one without gets just "low".
    /// </summary>
    private static string Subscript(SymbolDef symbol, string end) =>
        string.IsNullOrEmpty(symbol.Subscript) ? end : symbol.Subscript + "," + end;

    /// <summary>
    /// A worked-out part of the camber, taken as a named given value.
    /// </summary>
    private static Var Given(CalcValue<Length> part)
    {
        // Each part must be a StepExpr; its symbol and description carry over, so the given reads
        // as the earlier step.
        var step = (StepExpr)part.Expr;
        return Expr.Var(step.Symbol, part.Value, LengthUnit.Meter, 2) with { Label = step.Description };
    }
}
