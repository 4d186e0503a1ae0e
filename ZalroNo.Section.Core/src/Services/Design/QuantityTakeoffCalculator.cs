namespace ZalroNo.Section.Core.Services.Design;

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Deterministic quantity take-off: metered steel mass (longitudinal + transverse links) and concrete
/// volume per metre, for each candidate. Each is an <see cref="Expr"/> tree — the roundtripping
/// unit-carrying unknown's interim value composed like any other expression, so a candidate shows a
/// value while the section's dimensions are still open and the quantity resolves as they become firm.
/// </summary>
public static class QuantityTakeoffCalculator
{
    // Steel: kg per metre length per square millimetre of cross-section (7850 kg/m³ density).
    private const double SteelKgPerMetrePerMm2 = 0.0078500;
    // Concrete: m³ per metre length per square millimetre of area (1e-6 = mm² → m²).
    private const double ConcreteM3PerMetrePerMm2 = 0.000001;

    /// <summary>Computes the take-off from the full geometry record (where <c>AreaExpr</c> dispatches on
    /// shape), the reinforcement's actual bar sizes (mixed layouts — fewer large bars and more small
    /// ones in the same section — are legitimate), and any transverse stirrups.</summary>
    public static QuantityTakeoff Compute(
        GeometryState geometry,
        ReinforcementState reinforcement,
        StirrupState stirrups,
        double stirrupCoverMm)
    {
        double longitudinalSteelArea_mm2 = reinforcement.TotalBarArea_mm2;

        // 0.00785 kg/(m·mm²) is 7850 kg/m³ × 1e-6 m²/mm². For example, 1256.6 mm² of bars gives
        // 1256.6 × 0.00785 ≈ 9.86 kg/m.
        Expr steelMassPerMetre = Expr.Var("A_s,l", longitudinalSteelArea_mm2, "mm²") with { Label = "longitudinal reinforcement area" }
            * SteelKgPerMetrePerMm2;
        // A spacing of zero or less would divide by zero in the per-metre link count. Such links
        // add no mass, the same as disabled ones.
        if (stirrups.IsEnabled && stirrups.Spacing > 0)
        {
            double stirrupMassPerMetre = StirrupMassPerMetre(geometry, stirrups, stirrupCoverMm);
            steelMassPerMetre = steelMassPerMetre + Expr.Var("m_sw", stirrupMassPerMetre, "kg/m") with { Label = "link steel mass per metre" };
        }

        // Rectangles and strips spell out b × h so the take-off shows its factors; every other
        // shape uses its own AreaExpr. For example, 300 × 500 = 150000 mm² × 1e-6 = 0.15 m³/m.
        Expr concreteVolumePerMetre = geometry.Match<Expr>(
            r => Expr.Var("b", r.Width, "mm") with { Label = "section width" } * (Expr.Var("h", r.Height, "mm") with { Label = "section depth" }),
            _ => geometry.AreaExpr,
            _ => geometry.AreaExpr,
            _ => geometry.AreaExpr,
            s => Expr.Var("b", s.Width, "mm") with { Label = "strip width" } * (Expr.Var("h", s.Height, "mm") with { Label = "slab thickness" }),
            _ => geometry.AreaExpr,
            _ => geometry.AreaExpr,
            _ => geometry.AreaExpr) * ConcreteM3PerMetrePerMm2;

        // Both coefficients are full parametric substance, not bare doubles. `CalcExpr` is retained
        // only to attach the take-off's canonical unit as authored — the interim value is the same either way.
        return new QuantityTakeoff
        {
            SteelMassPerMetre = new CalcExpr(steelMassPerMetre, 1d),
            ConcreteVolumePerMetre = new CalcExpr(concreteVolumePerMetre, 1d),
            SectionHeight = new CalcExpr(Expr.Var("h", geometry.OverallHeight, "mm") with { Label = "section depth" }, 1d),
        };
    }

    /// <summary>Deterministic mass of transverse reinforcement per metre of girder, in kg/m.</summary>
    /// <remarks>
    /// <b>Known limitation:</b> this is still a bare <c>double</c>, not an <see cref="Expr"/> — the link
    /// share of <see cref="QuantityTakeoff.SteelMassPerMetre"/> is therefore only a constant fragment
    /// rather than a substance-typed sum, even though the rest of the computation is already expression-shaped.
    /// </remarks>
    private static double StirrupMassPerMetre(GeometryState geometry, StirrupState stirrups, double coverMm)
    {
        double barTypical_mm2 = ReinforcementBarCatalog.BarAreaMm2(stirrups.Diameter);

        // The leg length is clamped at zero when twice the cover exceeds the dimension, so the
        // link mass never goes negative.
        double legLengthX = Math.Max(geometry.OverallWidth - 2.0 * coverMm, 0);
        double legLengthY = Math.Max(geometry.OverallHeight - 2.0 * coverMm, 0);

        // A closed link has LegCount vertical legs plus two horizontal runs. Smeared links count
        // width ÷ transverse spacing vertical legs and no horizontal runs. For example, with a 300
        // × 500 section, 35 cover and 2 legs: 2 × 430 + 2 × 230 = 1320 mm.
        double stirrupHorizontalLength_mm = stirrups.Match(
            link => link.LegCount * legLengthY + 2.0 * legLengthX,
            smeared => geometry.OverallWidth / smeared.TransverseSpacing * legLengthY);

        // Links per metre; a 200 mm spacing gives 5.
        double transverseSpacingPerMetre = 1000.0 / stirrups.Spacing;

        // mm² × mm × kg/(m·mm²) ÷ 1000 gives kg per link. For example, 50.3 mm² × 1320 mm → 0.521
        // kg per link, × 5 per metre ≈ 2.60 kg/m.
        return barTypical_mm2 * stirrupHorizontalLength_mm * SteelKgPerMetrePerMm2 / 1000.0 * transverseSpacingPerMetre;
    }
}
