using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The national annex's gate on the empirical EC2 eq. 7.11 effective-tension-area depth
/// (<see cref="EffectiveTensionDepthFloor"/>), turned into the <see cref="EffectiveTensionDepth"/>
/// representation that owns the witness for the chosen branch.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Recommended"/> yields the recommended-procedure steps, whose witness contains no
/// floor expression (EC2 does not mention it). <see cref="FlooredPastSteel"/> yields the
/// floor-carrying steps, whose witness is the recommended chain plus the single guarded
/// <c>floored = max(…)</c> step and the cited gate — sound for the elements that procedure
/// applies to (grillage beams: top cover &lt; 3(b+h)/5). See the type header of
/// <see cref="EffectiveTensionDepthFloor"/> and <see cref="EffectiveTensionDepth"/>.
/// </para>
/// </remarks>
public abstract record EffectiveTensionDepthRule
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the switches in Bending
    /// and ThroughTension cover every variant.
    /// </summary>
    private EffectiveTensionDepthRule() { }

    /// <summary>
    /// EC2 eq. 7.11 witness, shared by both floor-carrying representations: the Norwegian NA
    /// deviation citation. The specific expression is carried by the
    /// <see cref="EffectiveTensionDepth.FlooredBending"/> /
    /// <see cref="EffectiveTensionDepth.FlooredThroughTension"/> steps, not by this one.
    /// </summary>
    public const string NorwegianFloorWitnesses =
        "Norwegian NA: h_c,eff ≥ h − d + 1,5φ (ISY Design 10.4 p. 53; G-PROG 7.00 p. 92).";

    /// <summary>
    /// Maps the national annex's floor corollary to the rule variant that selects the matching
    /// <see cref="EffectiveTensionDepth"/> representation in <see cref="Bending"/> /
    /// <see cref="ThroughTension"/>.
    /// </summary>
    public static EffectiveTensionDepthRule For(IEurocode2NationalAnnex nationalAnnex) =>
        nationalAnnex.EffectiveTensionDepthFloor.Match<EffectiveTensionDepthRule>(
            _ => new Recommended(),
            floor => new FlooredPastSteel(floor.Citation)
        );

    /// <summary>
    /// EC2 eq. 7.11 bending effective height `h_c,eff`, as the representation that owns the
    /// witness for the branch this rule selects (<see cref="EffectiveTensionDepth.Bending"/> or
    /// <see cref="EffectiveTensionDepth.FlooredBending"/>). <paramref name="d"/> is measured to
    /// the <strong>top</strong> bars, <paramref name="phiOfSteelDIsMeasuredTo"/> to those same bars,
    /// <paramref name="x"/> is the compression depth, all from the decompressed section.
    /// </summary>
    public EffectiveTensionDepth Bending(Length h, Length d, Length x, Length phiOfSteelDIsMeasuredTo, EffectiveDepthSteel steel) =>
        this switch
        {
            Recommended => new EffectiveTensionDepth.Bending(h, d, x, steel),
            FlooredPastSteel floored => new EffectiveTensionDepth.FlooredBending(h, d, x, phiOfSteelDIsMeasuredTo, steel, floored.Citation),
        };

    /// <summary>
    /// EC2 §7.3.3(3) centric-tension effective depth `h_c,eff`, as the representation that owns
    /// the witness for the branch this rule selects. <paramref name="edgeDistance"/> and
    /// <paramref name="h"/> are the normal bar-to-near-edge distance and the section depth;
    /// <paramref name="phiOfFaceSteel"/> is the steel the floor corollary is expressed in (the
    /// face bars).
    /// </summary>
    public EffectiveTensionDepth ThroughTension(Length edgeDistance, Length h, Length phiOfFaceSteel, EffectiveDepthSteel steel) =>
        this switch
        {
            Recommended => new EffectiveTensionDepth.ThroughTension(edgeDistance, h, steel),
            FlooredPastSteel floored => new EffectiveTensionDepth.FlooredThroughTension(edgeDistance, h, phiOfFaceSteel, steel, floored.Citation),
        };

    /// <summary>
    /// Carries no data: this variant builds EC2's recommended expression with no floor and no
    /// citation.
    /// </summary>
    public sealed record Recommended : EffectiveTensionDepthRule;

    /// <param name="Citation">
    /// The Norwegian NA deviation citation the floor's witness carries (stamped from the
    /// national annex by <see cref="For"/>): how the floor traces to a cited national-annex
    /// clause, kept beside the expression that applies it.
    /// </param>
    public sealed record FlooredPastSteel(string Citation) : EffectiveTensionDepthRule;

    /// <summary>
    /// EC2 (7.11) bending effective height <c>h_c,eff</c>, evaluated by the crack-width calculator.
    /// </summary>
    internal static Length EnBending(Length h, Length d, Length x) =>
        Length.FromMillimeters(EC2CrackWidthCalculator.hc_eff(h.Millimeters, d.Millimeters, x.Millimeters));

    /// <summary>
    /// φ_eq — equivalent reinforcement diameter (Mathematica <c>equiv_φ_s</c>): bar diameters weighted
    /// by their own diameter, Σ(φᵢ²)/Σ(φᵢ), for the EC2 effective-tension-area term 5(c + φ/2) and strand
    /// k₂. All bars equal φ gives exactly φ; mixed bars give the diameter-weighted mean (larger bars
    /// disproportionately).
    /// </summary>
    public static Length EquivalentDiameterOfAreas(IEnumerable<Area> barAreas) =>
        EquivalentDiameterOf(barAreas.Select(RebarGeometry.DiameterOf));

    /// <summary>
    /// Equivalent tendon diameter per EC2 eq. (6.64), <c>φ_p = 1.6·√A_p</c> (suggested for any
    /// tendon product §6.8.2(2)); a seven-wire strand §3.3.6(6)(c) gives <c>φ_p = 1.75·φ_wire</c>,
    /// φ_wire recovered from area and nominal diameter.
    /// </summary>
    public static Length TendonDiameterOf(StrandGeometry tendon) =>
        Length.FromMillimeters(TendonDiameterStep(tendon).Evaluate());

    /// <inheritdoc cref="TendonDiameterStep(TendonMakeup, Area)"/>
    public static StepExpr TendonDiameterStep(StrandGeometry tendon) =>
        TendonDiameterStep(tendon.Material.Makeup, tendon.Area);

    /// <summary>
    /// The equivalent tendon's diameter as an exact expression, both EC2 rules: the bundle rule
    /// (6.64) <c>φ_p = 1,6·√A_p</c>, and — for a single tendon producible from seven-wire strand —
    /// the stranded rule (6.65) <c>φ_p = 1,75·φ_wire</c> with the wire diameter recovered from the
    /// tendon area, <c>φ_wire = √(4·A_p/(7π))</c> (prEN 1992-1-1 §3.3.6(6)(c), CAT §9.2.5), the
    /// chain shown as derived steps. Any other single tendon, and every bundle, keeps the bundle
    /// rule; root sites reject a negative radicand.
    /// </summary>
    public static StepExpr TendonDiameterStep(TendonMakeup makeup, Area tendonArea)
    {
        // A_p is taken in mm², so both square-root forms give φ_p in mm. The label appears in the
        // step trace.
        Var A_p = Expr.Var("A_p", tendonArea.SquareMillimeters, "mm²")
                                with { Label = "area of one tendon" };
        // Bundles and single wire or bar tendons use (6.64); only a single seven-wire strand takes
        // the stranded rule. A makeup matching no arm throws SwitchExpressionException at runtime.
        return makeup switch
        {
            TendonMakeup.Bundle => BundleDiameter(A_p),
            TendonMakeup.Single { Product: PrestressingSteelProduct.SevenWireStrand } => SevenWireStrandDiameter(A_p),
            TendonMakeup.Single { Product: PrestressingSteelProduct.Wire or PrestressingSteelProduct.Bar } => BundleDiameter(A_p),
        };
    }

    /// <summary>(6.64): <c>φ_p = 1,6·√A_p</c> from the tendon area.</summary>
    private static StepExpr BundleDiameter(Var A_p) =>
        Expr.Step("φ_p", 1.6 * Expr.Sqrt(A_p), "Equivalent tendon diameter",
            UnitConversion.Millimeters)
            with { EurocodeRef = TendonDiameterRef };

    /// <summary>§3.3.6(6)(c)/(9.15): <c>φ_wire = √(4·A_p / (7π))</c> from the tendon area.</summary>
    private static StepExpr SevenWireStrandDiameter(Var A_p)
    {
        // π is a named constant so the rendered chain shows the symbol rather than its digits.
        NamedExpr pi = Expr.Named("π", new Const(Math.PI));
        // Seven equal wires share A_p, so 7·π·φ_wire²/4 = A_p. For example, A_p = 100 mm² gives
        // φ_wire = √(400/21.99) ≈ 4.26 mm. By contrast, the bundle rule gives 1.6·√100 = 16 mm.
        StepExpr phi_wire = Expr.Step(
            "φ_wire",
            Expr.Sqrt(4 * A_p / (7 * pi)),
            "Diameter of one of seven equal wires",
            UnitConversion.Millimeters);

        // phi_wire is nested as its own step, so the witness shows the wire diameter before φ_p.
        // Continuing the example, 1.75·4.26 ≈ 7.46 mm.
        return Expr.Step("φ_p", 1.75 * phi_wire, "Equivalent tendon diameter",
            UnitConversion.Millimeters)
            with { EurocodeRef = TendonDiameterRef };
    }

    /// <summary>
    /// Both the bundle and the seven-wire results are stamped with this reference.
    /// </summary>
    private const string TendonDiameterRef = "EC2 Eq. 6.64";

    /// <summary>
    /// Σφ²/Σφ weights each bar by its diameter. For example, bars of 20, 20 and 10 mm give (400 +
    /// 400 + 100)/50 = 18 mm, where the plain mean would be 16.7 mm. Equal bars return that
    /// diameter exactly.
    /// </summary>
    public static Length EquivalentDiameterOf(IEnumerable<Length> barDiameters)
    {
        // The sequence is materialised once because it is summed twice below, and a lazy source
        // would otherwise be enumerated twice.
        List<double> diameters = [.. barDiameters.Select(phi => phi.Millimeters)];
        double sum = diameters.Sum();
        // An empty sequence, or one whose diameters sum to zero or less, returns 0 mm instead of
        // dividing by zero.
        return Length.FromMillimeters(sum > 0 ? diameters.Sum(phi => phi * phi) / sum : 0);
    }



    /// <summary>Smaller of two lengths (UnitsNet has no <c>Min</c> on <c>Length</c>).</summary>
    internal static Length Min(Length a, Length b) => a < b ? a : b;

    /// <summary>Larger of two lengths (UnitsNet has no <c>Max</c> on <c>Length</c>).</summary>
    internal static Length Max(Length a, Length b) => a > b ? a : b;
}
