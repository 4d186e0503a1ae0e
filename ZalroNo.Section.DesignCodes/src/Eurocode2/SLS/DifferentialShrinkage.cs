/*
 * Builds, as traced expression steps, the strain that differential shrinkage leaves in a topped
 * concrete section. Each concrete that shrinks becomes a restraining force at its own centroid.
 * The forces are summed and divided by the composite section's axial rigidity, and their moments
 * about the age-adjusted centroid give curvatures. When any force sits off the vertical centroidal
 * axis, or the product rigidity is not negligible, Release solves the coupled two-axis bending
 * equations instead of one curvature. The result wraps a function that gives the strain at any
 * point of the section.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;
using UnitsNet.Units;

using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;

using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The strains that differential shrinkage between a topping and the slab below it leaves in the topped section, both concretes taken at their age-adjusted moduli.
/// </summary>
public static class DifferentialShrinkage
{
    /// <summary>The symbol of the free shrinkage strain difference.</summary>
    public const string FreeStrainDifferenceSymbol = "\\Delta\\varepsilon_{\\mathrm{cs}}";

    /// <summary>The symbol of the stress in the restrained concrete.</summary>
    public const string ConcreteStressSymbol = "\\sigma_{\\mathrm{c},\\Delta\\mathrm{cs}}";

    /// <summary>The symbol of the stress in the reinforcing bars.</summary>
    public const string BarStressSymbol = "\\sigma_{\\mathrm{s},\\Delta\\mathrm{cs}}";

    /// <summary>The symbol of the stress in the tendons.</summary>
    public const string TendonStressSymbol = "\\sigma_{\\mathrm{p},\\Delta\\mathrm{cs}}";

    /// <summary>The ageing coefficient χ of the age-adjusted effective modulus.</summary>
    public const double AgeingCoefficient = 0.8;

    /// <summary>
    /// Shown to two decimals and used in every modulus AgeAdjustedModulus builds: with φ = 2 the
    /// divisor is 1 + 0.8 × 2 = 2.6, so an E_cm of 33 000 MPa gives about 12 690 MPa, shown in GPa.
    /// </summary>
    private static readonly Var AgeingCoefficientExpr = Expr.Var("χ", AgeingCoefficient, 2)
    with { Label = "ageing coefficient", Explanation = "Ageing coefficient of the age-adjusted effective modulus, for a stress that builds up as the concrete shrinks." };

    /// <summary>The age-adjusted effective modulus <c>E_c,eff = E_cm / (1 + χ φ)</c>.</summary>
    public static CalcValue<Pressure> AgeAdjustedModulus(SymbolDef symbol, Expr meanModulus, Expr creepCoefficient, string description)
        => Expr.Step(symbol, meanModulus / (1 + AgeingCoefficientExpr * creepCoefficient), description, Megapascals_to_GPa, 2)
        .AsCalcValue<Pressure>();

    /// <summary>The differential strain <c>Δε_cs = ε_cs,top - (ε_cs,slab,t - ε_cs,slab,t0)</c> that the topping would shrink beyond the slab carrying it if it were unrestrained.</summary>
    public static Expr FreeStrainDifference(Expr topping, Expr slabAtEvaluation, Expr slabAtCasting)
        => Expr.Step((SymbolDef)FreeStrainDifferenceSymbol, topping - (slabAtEvaluation - slabAtCasting), "Shrinkage of the topping less the shrinkage of the slab after the topping is cast", PermilleIdentity, 3);

    /// <summary>
    /// The release of the differential shrinkage on a topped section: the axial strain and curvatures of the age-adjusted composite section under the forces that release the restrained shrinkage of each concrete that shrinks, as a strain at any point of the section.
    /// </summary>
    public static DifferentialShrinkageRelease Release(ToppedSection topped, AgeAdjustedConcrete slab, AgeAdjustedConcrete topping)
    {
        // The composite is built from the two moduli supplied, so its centroid, EA and EI reflect
        // the age-adjusted stiffnesses, and every lever below is measured from that centroid.
        AgeAdjustedComposite section = topped.AgeAdjusted(slab.E.Value, topping.E.Value);
        List<ShrinkingPart> parts = [];

        // A concrete that is not the Shrinking kind adds no force but still stiffens the section
        // through its modulus.
        if (slab is AgeAdjustedConcrete.Shrinking shrinkingSlab)
            parts.Add(new(shrinkingSlab, section.Slab, "s", "slab",
                "Force that releases the restrained shrinkage of the slab concrete",
                "Height of the slab concrete's centroid above the centroid of the age-adjusted composite section.",
                "Offset of the slab concrete's centroid from the centroid of the age-adjusted composite section, across the width."));

        // When only one concrete shrinks it becomes parts[0], and its explanations then label the
        // eccentricity of the single-force moment.
        if (topping is AgeAdjustedConcrete.Shrinking shrinkingTopping)
            parts.Add(new(shrinkingTopping, section.Topping, "t", "topping",
                "Force that releases the restrained shrinkage of the topping concrete",
                "Height of the topping's centroid above the centroid of the age-adjusted composite section.",
                "Offset of the topping's centroid from the centroid of the age-adjusted composite section, across the width."));

        // With neither concrete shrinking there is no force to release, so the call fails instead
        // of returning a zero strain.
        if (parts.Count == 0)
            throw new ArgumentException("A differential shrinkage release needs a concrete that shrinks.", nameof(topping));

        var forces = parts.Select(p =>
        {
            // The suffixes s and t appear only when both concretes shrink; a lone force is simply
            // N_cs.
            var symbol = parts.Count == 1 ? SymbolDef.Natural("N_cs") : SymbolDef.Natural($"N_cs,{p.Suffix}");
            // N = E_c,eff × A_c × free strain. For example, 12 690 MPa × 100 000 mm² × 0.0002
            // gives 253 800 N, shown as about 253.8 kN.
            var force =
                p.Concrete.Modulus.Expr *
                (Expr.Var(SymbolDef.Natural($"A_c,{p.Suffix}"), p.Geometry.Area, AreaUnit.SquareMillimeter) with { Label = $"{p.Name} concrete area" })
                * p.Concrete.FreeStrain;
            // Each force stays paired with its part, so the moments can use that part's centroid
            // and wording.
            return (p, force: (Expr)Expr.Step(
                symbol,
                force,
                parts.Count == 1
                    ? "Force that releases the restrained differential shrinkage, at the centroid of the topping"
                    : p.ForceDescription,
                Newtons_to_kN));
        }).ToList();

        // A single force is used directly as the total, with no extra summing step.
        Expr forceSum = forces.Count == 1
            ? forces[0].force
            : Expr.Step("N_cs", forces.Select(f => f.force).Aggregate((a, b) => a + b),
                "Sum of the released shrinkage forces", Kilonewtons);

        var axialRigidity = (Expr.Var((SymbolDef)"EA_{\\mathrm{eff}}", section.EA, ForceUnit.Kilonewton) with { Label = "axial rigidity", Explanation = "Axial rigidity of the composite section, each concrete at its age-adjusted modulus and the steel at its own." });
        // ε_0 = ΣN / EA_eff is the same at every point of the section; the curvature terms are
        // added to it.
        StepExpr axial = Expr.Step("ε_0", forceSum / axialRigidity, "Axial strain of the age-adjusted composite section", Permille, 3);

        // The section counts as biaxial when a shrinking part's centroid sits visibly off the
        // vertical centroidal axis, or when |EI_xy| reaches a millionth of √(EI_xx EI_yy).
        // HorizontalLever is a local function, so it can be called here before its declaration.
        bool biaxial = parts.Any(p => !LengthPrecision.ShowsAsZero(HorizontalLever(p.Geometry.Centroid))) || Math.Abs(section.EI_xy) >= 1e-6 * Math.Sqrt(section.EI_xx * section.EI_yy);

        // Positive for points above the age-adjusted centroid.
        Length VerticalLever(Point point) => point.Y - section.Centroid.Y;

        Length HorizontalLever(Point point) => point.X - section.Centroid.X;

        // The symbols carry an axis suffix, such as e_s,y or e_t,x, only in the biaxial case.
        Expr Eccentricity(ShrinkingPart part, string axis, Length value, string explanation)
            => Expr.Var(SymbolDef.Natural(biaxial ? $"e_{part.Suffix},{axis}" : $"e_{part.Suffix}"), value, LengthUnit.Meter, 3, 0)
            with { Label = axis == "y" ? $"{part.Name} centroid height" : $"{part.Name} centroid offset", Explanation = explanation };

        Expr Moment(string axis, Func<Point, Length> lever, string explanation)
        {
            // With two forces, each term takes its own part's height or offset explanation and the
            // explanation argument goes unused; a single force uses the argument.
            if (forces.Count != 1)
                return forces.Select(f => f.force * Eccentricity(f.p, axis, lever(f.p.Geometry.Centroid), axis == "y" ? f.p.HeightExplanation : f.p.OffsetExplanation))
                    .Aggregate((a, b) => a + b);

            return forces[0].force * Eccentricity(forces[0].p, axis, lever(forces[0].p.Geometry.Centroid), explanation);
        }

        // The symbol gains ",x" only in the biaxial case, and the rigidity is divided by 1000 to
        // be shown in kN·m².
        var flexuralRigidity = Expr.Var((SymbolDef)(biaxial ? "EI_{\\mathrm{eff},x}" : "EI_{\\mathrm{eff}}"), section.EI_xx / 1000, "kN·m²")
        with { Label = biaxial ? "flexural rigidity about x" : "flexural rigidity", Explanation = "Flexural rigidity of the composite section about its horizontal axis, each concrete at its age-adjusted modulus." };

        if (!biaxial)
        {
            // M_cs = Σ N × e, where e is each force's height above the age-adjusted centroid.
            StepExpr moment = Expr.Step("M_cs", Moment("y", VerticalLever, parts[0].HeightExplanation),
                "Moment of the released forces about the centroid of the age-adjusted composite section", KilonewtonMeters);

            // κ_cs = M_cs / EI_eff. The strain at a point is then ε_0 + κ_cs z, with z that
            // point's height above the centroid.
            StepExpr curvature = Expr.Step("κ_cs", moment / flexuralRigidity, "Curvature of the age-adjusted composite section", PerMetre_to_PermillePerMetre, 3);

            // The returned function makes a fresh height variable for each point it is asked
            // about.
            return new DifferentialShrinkageRelease(
                slab, topping,
                p => axial + curvature * Height(VerticalLever(p), "z"));
        }

        // The section bends about both axes; the curvatures solve M_x = EI_x κ_x + EI_xy κ_y and M_y = EI_xy κ_x + EI_y κ_y.
        Var parallelAxisY = Expr.Var((SymbolDef)"EI_{\\mathrm{eff},y}", section.EI_yy / 1000, "kN·m²")
            with { Label = "flexural rigidity about y", Explanation = "Flexural rigidity of the composite section about its vertical axis, each concrete at its age-adjusted modulus." };
        // This couples the two bending equations; when it is zero they separate.
        Var offDiagonal = Expr.Var((SymbolDef)"EI_{\\mathrm{eff},xy}", section.EI_xy / 1000, "kN·m²")
            with { Label = "product rigidity", Explanation = "Product rigidity of the composite section, each concrete at its age-adjusted modulus." };

        // Both moments sum the same forces but use different levers: heights for bending about x,
        // offsets for bending about y.
        StepExpr momentAboutX = Expr.Step("M_cs,x", Moment("y", VerticalLever, parts[0].HeightExplanation), "Moment of the released forces about the horizontal axis through the age-adjusted centroid", KilonewtonMeters);
        StepExpr momentAboutY = Expr.Step("M_cs,y", Moment("x", HorizontalLever, parts[0].OffsetExplanation), "Moment of the released forces about the vertical axis through the age-adjusted centroid", KilonewtonMeters);

        // Determinant of the 2×2 rigidity matrix, EI_x EI_y − EI_xy², used by Cramer's rule in
        // both curvatures.
        Expr determinant = flexuralRigidity * parallelAxisY - offDiagonal * offDiagonal;
        // With EI_xy = 0 this reduces to κ_x = M_x EI_y / (EI_x EI_y) = M_x / EI_x, the uniaxial
        // result.
        StepExpr kappa_x = Expr.Step("κ_cs,x", (momentAboutX * parallelAxisY - momentAboutY * offDiagonal) / determinant, "Curvature of the age-adjusted composite section about its horizontal axis", PerMetre_to_PermillePerMetre, 3);
        StepExpr kappa_y = Expr.Step("κ_cs,y", (momentAboutY * flexuralRigidity - momentAboutX * offDiagonal) / determinant, "Curvature of the age-adjusted composite section about its vertical axis", PerMetre_to_PermillePerMetre, 3);

        // Here the height symbol is z_y and the offset is z_x, so the two lever arms stay distinct
        // in the output.
        return new DifferentialShrinkageRelease(
            slab, topping,
            p => axial + kappa_x * Height(VerticalLever(p), "z_y") + kappa_y * Offset(HorizontalLever(p)));
    }

    /// <summary>
    /// Given in metres to three decimals, matching curvatures per metre.
    /// </summary>
    private static Expr Height(Length height, [NaturalNotation] string symbol)
        => Expr.Var(symbol, height, LengthUnit.Meter, 3, 0)
        with { Label = "height above the centroid", Explanation = "Height of the point above the centroid of the age-adjusted composite section." };

    private static Expr Offset(Length offset)
        => Expr.Var("z_x", offset, LengthUnit.Meter, 3, 0)
        with { Label = "offset from the centroid", Explanation = "Offset of the point from the centroid of the age-adjusted composite section, across the width." };

    /// <summary>
    /// Bundles a shrinking concrete with its geometry in the age-adjusted section and the suffix,
    /// name and text used to label its force and levers.
    /// </summary>
    private sealed record ShrinkingPart(
        AgeAdjustedConcrete.Shrinking Concrete,
        ConcretePart Geometry,
        string Suffix,
        string Name,
        string ForceDescription,
        string HeightExplanation,
        string OffsetExplanation);
}
