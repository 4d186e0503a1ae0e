using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The composite depth a <see cref="ShearTopping"/> gives a section, worked out
/// once for the routes that share it.
/// </summary>
internal sealed record ToppedUnitDepth(ShearTopping Topping)
{
    /// <summary>
    /// The clause the hollow-core reading is made under.
    /// </summary>
    public const string HollowCoreClause = "EN 1168 Annex F.4";

    /// <summary>
    /// The clause the sheardepth is shown under.
    /// </summary>
    public string RatioClause => Topping switch
    {
        ShearTopping.OnAHollowCoreUnit => HollowCoreClause,
        ShearTopping.OnASlabStrip => "EC2 6.2.2(1)",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Topping),
    };

    /// <summary>
    /// <c>d'</c> = <c>d</c> + <c>h_t</c>.
    /// </summary>
    public StepExpr EffectiveDepth(Var d)
    {
        var hT = ToppingThickness("Thickness of the structural topping.");
        // d' = d + h_t in millimetres. For example, d = 200 mm and h_t = 60 mm give d' = 260 mm.
        // Only the hollow-core branch cites a clause; the strip branch carries its reasoning as an
        // explanation instead.
        return Topping switch
        {
            ShearTopping.OnAHollowCoreUnit => Expr
                .Step("d'", d + hT, "Effective depth with the structural topping", UnitConversion.Millimeters)
                with { EurocodeRef = HollowCoreClause },
            ShearTopping.OnASlabStrip => Expr
                .Step("d'", d + hT, "Effective depth of the composite section", UnitConversion.Millimeters)
                with
            {
                Explanation = "The topping acts with the slab at the ultimate limit state, as it does for the moment resistance.",
            },
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Topping),
        };
    }

    /// <summary>
    /// <c>A'_c</c> = <c>A_c</c> + <c>b · h_t</c> of a strip, with the
    /// substitution that makes it up; <c>null</c> where nothing tops the web.
    /// </summary>
    public NamedExpr? CompositeConcreteArea(Area slabArea)
    {
        var hT = ToppingThickness("Thickness of the structural topping.");
        // A hollow-core unit returns null, leaving no composite area to use. A strip adds b·h_t,
        // for example 200 000 mm² + 1000 mm × 50 mm = 250 000 mm².
        return Topping switch
        {
            ShearTopping.OnAHollowCoreUnit => null,

            ShearTopping.OnASlabStrip strip => Expr
                .Step(
                    "A'_c",
                    Expr.Var("A_c", slabArea, AreaUnit.SquareMillimeter) with { Label = "concrete area" }
                        + Expr.Var("b", strip.StripWidth, LengthUnit.Millimeter) with { Label = "strip width" } * hT,
                    "Concrete area of the composite section",
                    UnitConversion.SquareMillimeters)
                with
                { EurocodeRef = "EC2 6.2.2(1)" },
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Topping),
        };
    }

    /// <summary>
    /// Set in millimetres to match d and b, so the sum d + h_t and the product b·h_t keep
    /// consistent units.
    /// </summary>
    private Var ToppingThickness(string explanation) =>
        Expr.Var("h_t", Topping.Thickness, LengthUnit.Millimeter) with { Label = "topping thickness", Explanation = explanation };

    /// <summary>
    /// The topping's depth where the options carry a topping, the shear acts
    /// along <see cref="ShearAxis.Vy"/> and the compression lies at the
    /// maximum fibre; otherwise <c>null</c>.
    /// </summary>
    public static ToppedUnitDepth? For(
        SectionShearGeometry geom,
        ShearCalculationOptions options) =>
        options.Topping is { } topping
            && geom.Axis == ShearAxis.Vy
            && geom.Partition.CompressionAtMaxFibre
                ? new ToppedUnitDepth(topping)
                : null;
}
