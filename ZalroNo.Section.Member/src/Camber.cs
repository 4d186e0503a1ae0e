/*
 * Computes a prestressed member's camber and shortening as symbolic calculation steps by virtual
 * work: each section's curvature is multiplied by the unit-load moment at that section and by its
 * tributary length, and the products are summed. The six-argument At builds one such integral per
 * cause through Integrated. It then adds the integrals into a total. The three-argument At asks
 * for the camber at midspan and also sums centroid strain over the tributary lengths to get the
 * shortening. When a topping is present, that shortening is built as an expression at the precast
 * slab's centroid.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

internal static class Camber
{
    /// <summary>
    /// Number of decimal places given to Expr.Step for every millimetre result in this class.
    /// </summary>
    internal const int MillimetreDecimals = 2;

    public static NamedAgeDeformation.Computed At(ImmutableArray<double>                  sections_m,
                                                  ImmutableArray<SectionDeformation>      deformations,
                                                  TwoSupports                             supports)
    {
        // The overload below works out its own tributary lengths; these are only for the
        // shortening sum.
        var tributary_m = VirtualWork.TributaryLengths_m(sections_m);

        // Sections that have a topping curvature switch the shortening from the plain
        // centroid-strain sum to the composite expression.
        bool hasToppings = deformations.Any(d => d.Curvature.Topping.HasValue);

        // Camber at midspan.
        var computed = At(sections_m, deformations, supports, (supports.Left_m + supports.Right_m) / 2.0,
                          CamberSymbols.Camber,
                          "Camber at midspan, up positive; the creep and shrinkage parts each carry the prestress loss they cause");

        // Shortening along the span from the strain at each section's centroid.
        double shortening_m = -deformations.Select((d, i) => d.CentroidStrain * tributary_m[i]).Sum();

        if (!hasToppings)
        {
            // With no topping, the shortening stays a plain number and no step for it is recorded.
            return new NamedAgeDeformation.Computed(computed, shortening_m);
        }

        // A section with no strain at the slab centroid falls back to its centroid strain as a
        // constant, so each section still gives one term.
        var centroidStrains = deformations.Select( (d,i) => (d.StrainAtSlabCentroid?.Expr ?? new Const(d.CentroidStrain))
                                                                                      * Expr.Var(new SymbolDef(@"\Delta x").Indexed(i + 1), tributary_m[i], "m") with{ Label = "tributary length" });

        // Aggregate has no seed, but hasToppings is true only when at least one deformation
        // exists, so the sequence is never empty here. The sign flip matches the plain sum above,
        // where a positive strain gives a negative shortening.
        CalcValue<UnitsNet.Length> compositeShortening = Expr.Step( new SymbolDef(@"\Delta L", "c"), -centroidStrains.Aggregate( ( first, second ) => first + second), "Composite shortening integrated along the span at the centroid of the precast slab", UnitConversion.Metres_to_mm, MillimetreDecimals).AsCalcValue<UnitsNet.Length>();

        // The numeric shortening is read back in metres from the composite step, and the step
        // itself is kept for display.
        return new NamedAgeDeformation.Computed(computed, compositeShortening.Value.Meters) { ShorteningAtSlabCentroid = compositeShortening };
    }

    public static MemberCamber At(ImmutableArray<double>                      sections_m,
                                  ImmutableArray<SectionDeformation>          deformations,
                                  TwoSupports                                 supports,
                                  double                                      target_m,
                                  CamberSymbols                               symbols,
                                  string                                      description)
    {
        // Sections and deformations are paired by index in every per-section sum, so a length
        // mismatch is rejected before any work is done.
        if (sections_m.Length != deformations.Length)
        {
            throw new ArgumentException($"Each section needs one deformation; got {sections_m.Length} sections " +
                                        $"and {deformations.Length} deformations.");
        }

        // The unit-load moments depend on target_m, so the camber is found only at that one point
        // of the span.
        var unitMoment_m  = VirtualWork.UnitLoadMoments_m(sections_m, supports, target_m);
        var tributary_m   = VirtualWork.TributaryLengths_m(sections_m);
        // The topping and differential shrinkage terms are built only if at least one section has
        // that curvature. A section without one gives a zero constant, so the indices still match
        // the sections.
        bool hasToppings  = deformations.Any(d => d.Curvature.Topping.HasValue);
        bool hasDifferentialShrinkage
                          = deformations.Any(d => d.Curvature.DifferentialShrinkage.HasValue);

        // The five base causes are always present; each becomes its own integral through the
        // OfCause helper below.
        var byCause = new CamberByCause(
            OfCause(symbols.Prestress,
                    "Camber from the prestress after relaxation; in a cracked section, also from " +
                    "the stresses the crack releases",
                    part => part.Prestress),
            OfCause(symbols.SelfWeight, "Camber from the self-weight",
                    part => part.SelfWeight),
            OfCause(symbols.AddedLoads, "Camber from the added loads",
                    part => part.AddedLoads),
            OfCause(symbols.Creep,
                    hasToppings
                        ? "Camber from creep on the composite section, with the prestress loss it causes"
                        : "Camber from creep, with the prestress loss it causes",
                    part => part.Creep),
            OfCause(symbols.Shrinkage,
                    hasToppings
                        ? "Camber from uniform shrinkage of the composite section, with the prestress " +
                          "loss it causes"
                        : "Camber from shrinkage, with the prestress loss it causes",
                    part => part.Shrinkage))
        {
            Topping = hasToppings
                          ? Integrated(symbols.Topping.Item1, symbols.Topping.Item2,
                                       "Camber from the topping's weight",
                                       ImmutableCollectionsMarshal.AsImmutableArray(
                                           deformations.Select(d => d.Curvature.Topping?.Expr ?? new Const(0))
                                                       .ToArray()),
                                       unitMoment_m, tributary_m)
                          : null,
            DifferentialShrinkage = hasDifferentialShrinkage
                ? Integrated(symbols.DifferentialShrinkage.Item1, symbols.DifferentialShrinkage.Item2,
                             "Camber from differential shrinkage between topping and slab, including " +
                             "the creep of its stresses",
                             ImmutableCollectionsMarshal.AsImmutableArray(
                                 deformations.Select(d => d.Curvature.DifferentialShrinkage?.Expr
                                                          ?? new Const(0)).ToArray()),
                             unitMoment_m, tributary_m)
                : null,
        };

        // The optional terms are added in a fixed order: topping after self-weight, and
        // differential shrinkage last. This sets how the total's expression reads.
        Expr sum = byCause.Prestress.Expr + byCause.SelfWeight.Expr;
        if (byCause.Topping is { } topping)
        {
            sum += topping.Expr;
        }
        sum = sum + byCause.AddedLoads.Expr
                  + byCause.Creep.Expr
                  + byCause.Shrinkage.Expr;
        if (byCause.DifferentialShrinkage is { } differentialShrinkage)
        {
            sum += differentialShrinkage.Expr;
        }

        // The total goes through UnitConversion.Millimeters, while the cause terms go through
        // Metres_to_mm.
        var total = Expr.Step(symbols.Total, sum,
                                          description, UnitConversion.Millimeters,
                                          MillimetreDecimals).AsCalcValue<UnitsNet.Length>();

        return new MemberCamber(total, byCause);

        // One cause's camber, from its per-section curvatures.
        CalcValue<UnitsNet.Length>
            OfCause((SymbolDef camber, SymbolDef curvature)                               symbol,
                    string                                                                partDescription,
                    Func<CurvatureByCause, CalcValue<UnitsNet.ReciprocalLength>>          partOf)
        {
            // Picks one cause's curvature from each section and integrates it with the unit
            // moments and tributary lengths captured from the enclosing method.
            return Integrated(symbol.camber, symbol.curvature, partDescription,
                              ImmutableCollectionsMarshal.AsImmutableArray(
                                  deformations.Select(deformation => partOf(deformation.Curvature).Expr).ToArray()),
                              unitMoment_m, tributary_m);
        }
    }

    // Per-section curvatures integrated against the unit-load moments over their tributary lengths.
    public static CalcValue<UnitsNet.Length>
        Integrated(SymbolDef camber, SymbolDef curvature, string description,
                   ImmutableArray<Expr> curvatures, ImmutableArray<double> unitMoment_m,
                   ImmutableArray<double> tributary_m)
    {
        // Each term is κ_i·m̄_i·Δx_i. For example, κ = 1e-4 /m, m̄ = 2 m and Δx = 5 m give 1e-3 m.
        var sectionTerms = curvatures.Select((section, i) =>
        {
            var unitMoment = Expr.Var(new SymbolDef(@"\bar{m}").Indexed(i + 1), unitMoment_m[i], "m")
                                 with { Label = "unit-load moment" };

            var tributary = Expr.Var(new SymbolDef(@"\Delta x").Indexed(i + 1), tributary_m[i], "m")
                                with { Label = "tributary length" };

            // The virtual work relation \displaystyle \Delta = \int_0^L \kappa_i \bar{m}_i \dif x for
            // this case.
            return Expr.Named(curvature.Indexed(i + 1), section, UnitConversion.PerMetre)
                 * unitMoment * tributary;
        }).ToList();

        // Seeding with the first term keeps a leading zero out of the expression. An empty
        // curvature list throws here on the index. Two terms of 1e-3 m sum to 2e-3 m, which the
        // negation turns into −2 mm.
        var workIntegral = sectionTerms.Skip(1).Aggregate(sectionTerms[0], (total, term) => total + term);

        // Upward is positive, so downward deformation under an upward virtual load has the opposite sign.
        return Expr.Step(camber, -workIntegral, description, UnitConversion.Metres_to_mm,
                                     MillimetreDecimals).AsCalcValue<UnitsNet.Length>();
    }
}
