using System;
using System.Collections.Concurrent;
using System.Globalization;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using Expr = ZalroNo.Section.DomainObjects.Expressions.Expr;

/// <summary>
/// EC2 symbol for the area of reinforcement actually provided, with the
/// step expressions that sum it from bars, slab layers and pretensioned
/// equivalents. Source this rather than "As,prov" literals so the
/// derivation, notation panel and inputs stay consistent.
/// </summary>
public sealed class ProvidedSteel
{
    /// <summary>
    /// Shared by every instance and thread and keyed by the rounded diameter; GetOrAdd may run
    /// OneBarArea twice under a race but keeps one step per size.
    /// </summary>
    private static readonly ConcurrentDictionary<double, StepExpr> OneBarAreaBySize = new();

    /// <summary>As,prov — EC2 7.3.3(2) tension partition (upper bound).</summary>
    public static readonly ProvidedSteel TensionPartition =
        new(SymbolDef.Natural("A_s,prov"), "Provided reinforcement (tension partition)");

    /// <summary>As,bars — ordinary reinforcement in the tension zone.</summary>
    public static readonly ProvidedSteel TensionBars =
        new(SymbolDef.Natural("A_s,bars"), "Ordinary reinforcement in the tension zone");

    /// <summary>As,tot — total longitudinal reinforcement.</summary>
    public static readonly ProvidedSteel Total =
        new(SymbolDef.Natural("A_s,tot"), "Provided reinforcement (total)");

    private readonly SymbolDef _symbol;
    private readonly string _description;

    private ProvidedSteel(SymbolDef symbol, string description)
    {
        _symbol = symbol;
        _description = description;
    }

    /// <summary>
    /// The steel posed as a step summing one term per bar size. Bars of
    /// one size collapse to one <c>n·Aϕ</c> term; sizes follow in
    /// descending diameter. The sum is stated in the area conversion of
    /// <paramref name="units"/>.
    /// </summary>
    /// <param name="diameters">Assigned bar diameters; empty (zero) cells skipped.</param>
    /// <param name="units">Unit set whose area conversion the sum is stated in.</param>
    public StepExpr OfBars(IEnumerable<Length> diameters, PerMetreUnits units)
    {
        var terms = new List<Expr>();
        terms.AddRange(BarTerms(diameters));

        // The sum is stated in the caller's area conversion, while each one-bar term keeps plain
        // square millimetres.
        return Sum(terms, units.Area);
    }

    /// <summary>
    /// The steel posed as a row per slab layer — A = π·ϕᵢ²/(4·sᵢ) —
    /// summed as <c>As = A1 + … + An</c>, so the governing line names
    /// where the provided steel comes from. A single layer is posed
    /// directly under this instance's unindexed symbol.
    /// </summary>
    public StepExpr OfLayers(IReadOnlyList<SlabLayerMark> layers)
    {
        // Only exactly one layer takes the unindexed form; an empty list falls through and sums to
        // a zero constant.
        if (layers.Count == 1)
        {
            var layer = layers[0];
            return Expr.Step(_symbol, LayerArea(layer, index: null), _description,
                UnitConversion.SquareMillimetersPerMetre);
        }

        var terms = new List<Expr>();
        // Rows are numbered from 1, the same index LayerArea gives that layer's ϕ and s.
        terms.AddRange(layers.Select((layer, i) =>
            Expr.Step(SymbolDef.Natural("A_s").Indexed(i + 1), LayerArea(layer, i + 1),
                DetailingNoteCopy.SlabLayer(
                    Diameter(layer.Diameter), Spacing(layer.Spacing)),
                UnitConversion.SquareMillimetersPerMetre)));

        return Sum(terms, UnitConversion.SquareMillimetersPerMetre);
    }

    /// <summary>
    /// The EC2 5.10.1(6) equivalent reinforcement of bonded pretensioned
    /// strands, A_p,eq = A_p·f_p0.1k/f_yk, at the detailing factor.
    /// </summary>
    public static StepExpr PretensionedEquivalentArea(
        double area_mm2, Pressure proofStress, Pressure barYieldStrength,
        PerMetreUnits units)
    {
        var A_p = Expr.Var("A_p", area_mm2, units.AreaLabel)
            with { Label = "bonded pretensioned strands in tension" };
        var f_p01k = Expr.Var(
            "f_p0,1k", proofStress.Megapascals, "MPa")
            with { Label = "tendon 0.1\u202F% proof stress" };
        var f_yk = Expr.Var("f_yk", barYieldStrength.Megapascals, "MPa")
            with { Label = "characteristic yield strength" };
        // For 100 mm² of strand, f_p0,1k 1600 MPa and f_yk 500 MPa: 100·1600/500 = 320 mm².
        return Expr.Step("A_p,eq", A_p * (f_p01k / f_yk),
                "Equivalent reinforcement area of bonded pretensioned strands",
                units.Area)
            with { EurocodeRef = "EC2 5.10.1(6)" };
    }

    /// <summary>
    /// Everything the layout holds in the tension zone as one sum — the bar
    /// steel plus the EC2 5.10.1(6) equivalent area of the bonded
    /// pretensioned strands — bars first, then the equivalents; a layout
    /// with no bar steel is just the equivalent term.
    /// </summary>
    /// <param name="bars">Bar steel as area; left out unless its value is positive.</param>
    /// <param name="equivalents">Equivalent area of the pretensioned strands.</param>
    public StepExpr OfBarsAndPretensioned(
        StepExpr bars, StepExpr equivalents, PerMetreUnits units)
        => Sum(bars.Evaluate() > 0
            ? new[] { bars, equivalents }
            : new[] { equivalents }, units.Area);

    private StepExpr Sum(IReadOnlyList<Expr> terms, UnitConversion conversion)
    {
        // No terms gives an explicit zero rather than failing on terms[0]; the left fold keeps the
        // terms in the order given.
        Expr sum = terms.Count == 0
            ? new Const(0, null)
            : terms.Skip(1).Aggregate(terms[0], (acc, next) => acc + next);
        return Expr.Step(_symbol, sum, _description, conversion);
    }

    /// <summary>
    /// Empty (zero-diameter) cells contribute nothing and are skipped.
    /// Diameters are rounded before grouping so that floating
    /// representation can't fragment one size into two terms; sizes emit
    /// in descending order, each as its count times the catalogue area of
    /// one bar.
    /// </summary>
    private static IEnumerable<Expr> BarTerms(IEnumerable<Length> diameters)
        => diameters
            .Select(d => Math.Round(d.Millimeters, 6))
            .Where(d => d > 0)
            .GroupBy(d => d)
            .OrderByDescending(size => size.Key)
            .Select(size => Times(size.Count(), OneBarAreaBySize.GetOrAdd(size.Key, OneBarArea)));

    private static StepExpr OneBarArea(double diameter_mm)
    {
        var dMm = Diameter(Length.FromMillimeters(diameter_mm));
        return Expr.Step(
                SymbolDef.Natural("A").WithSubscriptSuffix("ϕ" + dMm),
                new Const(ReinforcementBarCatalog.BarAreaMm2(diameter_mm)),
                description: DetailingNoteCopy.OneBarArea(dMm),
                conversion: UnitConversion.SquareMillimeters);
    }

    private static Expr Times(int count, StepExpr area)
        => count == 1 ? area : new Const(count) * area;

    /// <summary>
    /// A = π·ϕ²/(4·s) for one layer: π keeps its symbol, every input
    /// carries its labelled unit, and <paramref name="index"/> indexes both
    /// symbols per layer so the rows of several layers never collide
    /// (unindexed for a single layer).
    /// </summary>
    private static Expr LayerArea(SlabLayerMark layer, int? index)
    {
        // Named so the derivation shows the π symbol instead of its digits.
        var pi = Expr.Named("π", new Const(Math.PI));
        var diameter = Expr.Var(
            SymbolDef.Natural("ϕ").Indexed(index), layer.Diameter.Millimeters, "mm")
            with { Label = "bar diameter" };
        // Spacing is taken in metres while the diameter stays in millimetres, so the quotient
        // comes out in mm² per metre width.
        var spacing = Expr.Var(
            SymbolDef.Natural("s").Indexed(index), layer.Spacing.Meters, "m")
            with { Label = "bar spacing" };
        // With ϕ = 12 mm and s = 0.2 m: π·144/(4·0.2) ≈ 565.5 mm²/m, which is why layer sums use
        // the millimetre-per-metre conversion.
        return pi * Expr.Pow(diameter, 2) / (new Const(4) * spacing);
    }

    /// <summary>
    /// Invariant culture keeps the decimal point fixed whatever the machine locale.
    /// </summary>
    private static string Diameter(Length d) => DisplayFormat.AsBarDiameter(d.Millimeters, CultureInfo.InvariantCulture);

    /// <summary>
    /// At most one decimal: 150 mm prints as "150", 187.5 mm as "187.5".
    /// </summary>
    private static string Spacing(Length s) => s.Millimeters.ToString("0.#", CultureInfo.InvariantCulture);
}
