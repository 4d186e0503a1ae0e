using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The self weight of a hollow-core card and how that figure stands up against its own publication.
/// </summary>
public sealed record ProfileSelfWeight
{
    /// <summary>The density of plain concrete, ρ, in kg/m³.</summary>
    public const double ConcreteDensity_kg_per_m3 = 2500;
    /// <summary>The unit weight of plain concrete, γ, in kN/m³.</summary>
    public const double ConcreteUnitWeight_kN_per_m3 = 25;

    /// <summary>
    /// The cross-sectional area of the concrete — every hole already struck out — in mm².
    /// </summary>
    public required double ConcreteArea_mm2 { get; init; }
    /// <summary>The width of the module this card describes, in mm.</summary>
    public required double ModuleWidth_mm { get; init; }
    /// <summary>The publisher's printed self weight, or <see langword="null"/> where no figure was printed.</summary>
    public required PublishedSelfWeight? Published { get; init; }

    /// <summary>
    /// This cross-section's mass per metre run, computed from the size rather than restated:
    /// <c>m = A_c·ρ</c>.
    /// </summary>
    public CalcValue<LinearDensity> CalculatedPerMetre => new(
        new NamedExpr("m", ConcreteAreaVar * DensityVar, "kg/m"), LinearDensityUnit.KilogramPerMeter);

    /// <summary>
    /// The same mass in plan terms, spread over the module width: <c>m_A = m / b</c>.
    /// </summary>
    public CalcValue<AreaDensity> CalculatedPerSquareMetre => new(
        new NamedExpr("m_A", PerMetreStep / ModuleWidthVar, "kg/m²"), AreaDensityUnit.KilogramPerSquareMeter);

    /// <summary>
    /// <see cref="CalculatedPerMetre"/>'s value as a plain <see cref="double"/>, in kg/m.
    /// </summary>
    public double Calculated_kg_per_m => CalculatedPerMetre.Value.KilogramsPerMeter;

    /// <summary><see cref="CalculatedPerSquareMetre"/>'s value as a plain <see cref="double"/>, in kg/m².</summary>
    public double Calculated_kg_per_m2 => CalculatedPerSquareMetre.Value.KilogramsPerSquareMeter;

    /// <summary>
    /// This cross-section's weight per metre run at the unit weight
    /// <see cref="ConcreteUnitWeight_kN_per_m3"/>: <c>w = A_c·γ</c>.
    /// </summary>
    public CalcValue<ForcePerLength> CalculatedWeightPerMetre => new(
        new NamedExpr("w", ConcreteAreaVar * UnitWeightVar, "kN/m"), ForcePerLengthUnit.KilonewtonPerMeter);

    /// <summary>
    /// <see cref="CalculatedWeightPerMetre"/> spread over the module width: <c>w_A = w / b</c>.
    /// </summary>
    public CalcValue<Pressure> CalculatedWeightPerSquareMetre => new(
        new NamedExpr("w_A", WeightPerMetreStep / ModuleWidthVar, "kN/m²"), PressureUnit.KilonewtonPerSquareMeter);

    /// <summary><see cref="CalculatedWeightPerMetre"/>'s value as a plain <see cref="double"/>, in kN/m.</summary>
    public double Calculated_kN_per_m => CalculatedWeightPerMetre.Value.KilonewtonsPerMeter;

    /// <summary><see cref="CalculatedWeightPerSquareMetre"/>'s value as a plain <see cref="double"/>, in kN/m².</summary>
    public double Calculated_kN_per_m2 => CalculatedWeightPerSquareMetre.Value.KilonewtonsPerSquareMeter;

    /// <summary>
    /// Whether the publisher's figure is given in kN/m² rather than kg/m²; false where no figure was printed.
    /// </summary>
    public bool PublishedInKilonewtons
        => Published is not null && Published.Bare.Match(_ => false, _ => true);

    /// <inheritdoc cref="ConcreteArea_mm2"/>
    private Var ConcreteAreaVar => Expr.Var(
        "A_c", ConcreteArea_mm2 * 1e-6, "m²") with { Label = "concrete area" };

    /// <inheritdoc cref="ModuleWidth_mm"/>
    private Var ModuleWidthVar => Expr.Var(
        "b", ModuleWidth_mm * 1e-3, "m") with { Label = "module width" };

    /// <inheritdoc cref="ConcreteDensity_kg_per_m3"/>
    private static Var DensityVar
        => Expr.Var("ρ", ConcreteDensity_kg_per_m3, "kg/m³") with { Label = "concrete density" };

    /// <inheritdoc cref="ConcreteUnitWeight_kN_per_m3"/>
    private static Var UnitWeightVar
        => Expr.Var("γ", ConcreteUnitWeight_kN_per_m3, "kN/m³") with { Label = "concrete unit weight" };

    /// <summary>
    /// A card's self weight per metre run as a calculation step named by its own symbol (<c>w</c>).
    /// </summary>
    private StepExpr WeightPerMetreStep => new(
        SymbolDef.Simple("w"), ConcreteAreaVar * UnitWeightVar,
        Description: "Weight per metre run", Unit: "kN/m");

    /// <summary>
    /// A card's own mass per metre run as a calculation step named by its own symbol (<c>m</c>).
    /// </summary>
    private StepExpr PerMetreStep => new(
        SymbolDef.Simple("m"), ConcreteAreaVar * DensityVar,
        Description: "Mass per metre run", Unit: "kg/m");

    /// <summary>
    /// How far this card's own answer sits from the publisher's, in percent — positive when
    /// it comes in heavier. <c>null</c> when there is no printed figure, or a zero one, to compare against.
    /// </summary>
    public double? DeviationFromPublishedPercent
    {
        get
        {
            // This returns null when there is no publication, no bare figure, or a zero figure.
            // The zero check keeps the division below from producing infinity.
            if (Published?.Bare is not { Figure: { } figure and not 0 } bare)
                return null;
            // For example, a calculated 400 kg/m² against a printed 390 gives 100·(400/390 − 1) ≈
            // +2.56 %.
            return 100 * (CalculatedOverTheirModule(Published) / figure - 1);
        }
    }

    /// <summary>
    /// This card's self weight per metre run re-expressed per square metre in the unit of
    /// <paramref name="published"/>'s figure: divided by the recorded
    /// <see cref="PublishedSelfWeight.NormalisedOverModuleWidth_mm"/> where one is recorded,
    /// and by the card's own module width otherwise.
    /// </summary>
    private double CalculatedOverTheirModule(PublishedSelfWeight published)
    {
        // The per-metre value is taken in the published figure's own unit, mass or weight, so the
        // ratio in the caller has no unit. For example, A_c = 120000 mm² is 0.12 m², which gives
        // 300 kg/m at ρ = 2500 or 3.0 kN/m at γ = 25.
        double possessed = published.Bare.Match(
            _ => Calculated_kg_per_m,
            _ => ConcreteArea_mm2 * 1e-6 * ConcreteUnitWeight_kN_per_m3);
        // A recorded width of zero counts as not recorded, so it never becomes the divisor. For
        // example, 300 kg/m over a recorded 1200 mm is 1.2 m, giving 250 kg/m².
        double widthMetres = published.NormalisedOverModuleWidth_mm is { } recorded && recorded != 0
            ? recorded * 1e-3
            : ModuleWidth_mm * 1e-3;
        return possessed / widthMetres;
    }

    /// <summary>
    /// Whether the card's own placement answer agrees with the publisher's to within the
    /// precision the figure was printed to (never rounded to "agrees" beyond it).
    /// </summary>
    /// <remarks>
    /// Sign-blind: a gap on the high side counts the same as one on the low side.
    /// </remarks>
    public bool? AgreesWithPublished
    {
        get
        {
            // The percent deviation is turned back into an absolute gap in the printed unit,
            // |d|·figure/100 = |calculated − printed|. That gap must be strictly under half the
            // last printed digit. For example, a figure of 3.1 printed to 0.1 allows under 0.05,
            // so 3.14 agrees and 3.15 does not.
            if (Published is { Bare: { } bare } && DeviationFromPublishedPercent is { } deviation)
                return Math.Abs(deviation) * bare.Figure / 100 < bare.HalfLastPrintedDigit;
            // There is no printed or non-zero figure to judge against, so agreement is left
            // unknown rather than false.
            return null;
        }
    }

    /// <summary>Whether a printed figure exists to compare this card against at all.</summary>
    public bool IsPublished => Published is not null;
}
