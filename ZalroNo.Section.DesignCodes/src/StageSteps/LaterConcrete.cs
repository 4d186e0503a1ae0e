using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>Concrete that cast onto the member after the previous stage [STEPS2] took its
/// stress, and so acts from a later step onward through the member's whole history [STEPS2]:
/// an overlay or pour cast at the third-point top [COMP-ADG] or on the deck as the composite
/// joint [COMP-RODRIGUEZ], and its rebar. Its scheme is the member's own declared one — one
/// scheme for the whole history [STEPS1] — and it needs no basis of its own: each stage of the
/// design it creeps to [STEELCOMP1], so its stress is its usual instant/long-term integrand
/// alone with no reference rung (REF-2103 p.1).</summary>
/// <param name="actsFromStage">The earliest stage [STEPS1] step this concrete acts the whole
/// time through — an overlay or pour cast mid-history acts from the stage it is cast at. A
/// stage is numbered from 1, []S-6.5</param>
/// <param name="regions">The concrete's regions — a solid polygon is a region's outer
/// boundary, a void a hole [geometry].</param>
/// <param name="rebar">The rebar passing through the later concrete.</param>
/// <param name="creepReferenceModulus_MPa">The creep reference modulus the concrete's strain
/// is divided by to carry a stress in equivalent steel: `Ec0,28` for a static design. The
/// reference for the concrete acting from its pour forward.</param>
/// <param name="strips">The strip count the fibre cloud slices the later concrete into.</param>
public sealed record LaterConcrete
{
    /// <summary>Builds the later concrete, validating it can act as advertised.</summary>
    /// <exception cref="ArgumentException">A later concrete must cast onto the member as a
    /// stage after transfer, from at least one solid region, with at least four strips, a
    /// creep reference modulus above zero, and every rebar layer an area and a modulus above
    /// zero — the strain rung the creep invert divides by cannot be inverted at zero.</exception>
    public LaterConcrete(
        int actsFromStage,
        ImmutableArray<ConcreteRegion> regions,
        ImmutableArray<RebarLayer> rebar,
        CalcExpr creepReferenceModulus_MPa,
        int strips)
    {
        // Stage 0 is the transfer stage, so the earliest a later concrete can act from is stage 1;
        // zero and negative stages throw.
        if (actsFromStage < 1)
        {
            throw new ArgumentException(
                $"Concrete cast on the member acts from a stage after transfer; got stage {actsFromStage}.",
                nameof(actsFromStage));
        }
        // An empty array, or one holding only voids, throws.
        if (!regions.Any(region => region is ConcreteRegion.SolidPolygon))
        {
            throw new ArgumentException(
                "Later concrete needs at least one solid region.", nameof(regions));
        }
        // Four strips is the floor here, below the ten a stage section demands of its own
        // concrete.
        if (strips < 4)
        {
            throw new ArgumentException(
                $"Later concrete needs at least 4 strips; got {strips}.", nameof(strips));
        }
        // The test is negated so that a NaN modulus fails as well: every comparison with NaN is
        // false, so `NaN > 0.0` is false and this throws along with zero and negative values.
        if (!(creepReferenceModulus_MPa.Value > 0.0))
        {
            throw new ArgumentException(
                $"The creep reference modulus must be above zero; got " +
                $"{creepReferenceModulus_MPa.Value} MPa.", nameof(creepReferenceModulus_MPa));
        }
        // The same negated form is applied to each layer, so a NaN area or modulus is rejected
        // along with a zero or negative one. An empty rebar array passes, since Any over no layers
        // is false.
        if (rebar.Any(layer => !(layer.Area_m2 > 0.0) || !(layer.Es_MPa > 0.0)))
        {
            throw new ArgumentException(
                "Every rebar layer needs an area and a modulus above zero.", nameof(rebar));
        }
        // These properties have no setter or init accessor, so a with-expression copies them
        // unchanged and cannot bring in values the checks above would refuse.
        ActsFromStage = actsFromStage;
        Regions = regions;
        Rebar = rebar;
        CreepReferenceModulus_MPa = creepReferenceModulus_MPa;
        Strips = strips;
    }

    /// <summary>The earliest stage [STEPS1] step this concrete acts the whole time through — an
    /// overlay or pour cast mid-history acts from the stage it is cast at. A stage is numbered
    /// from 1, []S-6.5</summary>
    public int ActsFromStage { get; }

    /// <summary>The concrete's regions — a solid polygon is a region's outer boundary, a void
    /// a hole [geometry].</summary>
    public ImmutableArray<ConcreteRegion> Regions { get; }

    /// <summary>The rebar passing through the later concrete.</summary>
    public ImmutableArray<RebarLayer> Rebar { get; }

    /// <summary>The creep reference modulus the concrete's strain is divided by to carry a
    /// stress in equivalent steel — `Ec0,28` for a static design. The reference for the
    /// concrete acting from its pour forward.</summary>
    public CalcExpr CreepReferenceModulus_MPa { get; }

    /// <summary>The strip count the fibre cloud slices the later concrete into.</summary>
    public int Strips { get; }
}
