using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>The section a transfer stage solves at one stage — the transfer stage itself
/// ([STEEL0], [STEPS2]): the full member at transfer [STEPS1]. The elastic rung reads this
/// step-0 section with the member's own modulus [STEEL0]: the precompressed tensile zone
/// plays its part at transfer as the section's kern rule resolves it [MEMBER]. What the
/// stage carries is each fibre's material and the two references that fibre strain is held
/// against — concrete strain against the creep reference modulus, bar strain against the
/// steel.</summary>
/// <param name="concrete">The member's concrete as declared while the steel acts alone
/// [module 5.1.5]: the closed boundary of each region as coordinates in millimetres, a solid
/// polygon a region's outer boundary and a void one a hole [geometry].</param>
/// <param name="rebar">The mild steel the steel carries.</param>
/// <param name="tendons">The prestressing steel with its initial jacked stress, which the
/// elastic rung hands to the steel holder as an initial tensile stress [module 5.1.5.4].</param>
/// <param name="creepReferenceModulus_MPa">The creep reference modulus the concrete's strain
/// is divided by to carry a stress in equivalent steel: `Ec0,28` for a static design. REF-2103
/// carries concrete stress in `Ec0,28` steel [REF-2103 p.1, eq. 2-1].</param>
/// <param name="strips">The strip count the fibre cloud slices every region's concrete into
/// [param]. It is coarse rather than exact — the cloud's integrals are trapezoidal sums, and
/// the central flexural rebar marks the strip-edge coordinates so the tendons alone carry the
/// trapezoid error (see <c>StageSolver</c>). At least ten.</param>
/// <param name="laterConcretes">The concrete that casts onto the member after this stage
/// [STEPS1] and acts the rest of the history [STEPS2] — an overlay or pour — listed in the
/// order it starts to act (see <see cref="LaterConcretes"/>). Its scheme is the one the history
/// is bound to [STEPS1].</param>
/// <exception cref="ArgumentException">A stage section needs at least one solid concrete
/// region, at least ten strips, a creep reference modulus above zero, every rebar layer an
/// area and a modulus above zero — the strain rung the creep invert divides by cannot be
/// inverted at zero — every tendon layer a strand area and a modulus above zero — the strain
/// rung the pretension and the steel rungs divide by cannot be inverted at zero — every tendon
/// layer an initial stress of at least zero — a tendon jacks no stress negative — every
/// pretensioned strand layer bonded over a finite length of at least zero there — its transfer
/// interval holds a bond limit of stress per millimetre only over a finite length, and no
/// bonded extent is below nothing — and the later concretes listed in the order they start to
/// act.</exception>
public sealed record StageSection
{
    /// <summary>Builds a stage section — a transfer stage that carries no later concrete — with
    /// the same validation as the full constructor [STEELCOMP1]: a later concrete acts only from
    /// a stage after the transfer, so at the transfer stage it is neither cast nor read. See the
    /// full constructor for what each argument is, what falls outside the fibre cloud, and what
    /// it is validated against.</summary>
    public StageSection(
        ImmutableArray<ConcreteRegion> concrete,
        ImmutableArray<RebarLayer> rebar,
        ImmutableArray<TendonLayer> tendons,
        CalcExpr creepReferenceModulus_MPa,
        int strips)
        : this(concrete, rebar, tendons, creepReferenceModulus_MPa, strips,
            ImmutableArray<LaterConcrete>.Empty)
    {
    }

    /// <summary>Builds a stage section, validating what it carries — any later concrete whose
    /// stage steps are out of order is rejected, as is a section its concrete, a
    /// later concrete, or its strips cannot declare [param, STEELCOMP1].</summary>
    /// <exception cref="ArgumentException">A stage section needs its later concretes listed in
    /// the order they start to act — each later concrete's <see cref="LaterConcrete.ActsFromStage"/>
    /// is at or above the one before — at least one solid concrete region, at least ten
    /// strips, a creep reference modulus above zero, every rebar layer an area and a modulus
    /// above zero — the strain rung the creep invert divides by cannot be inverted at zero —
    /// every tendon layer a strand area and a modulus above zero — the
    /// strain rung the pretension and the steel rungs divide by cannot be inverted at
    /// zero — every tendon layer an initial stress of at least zero — a tendon jacks no
    /// stress negative — and every pretensioned strand layer bonded over a finite length of at
    /// least zero there — its transfer interval holds a bond limit of stress per millimetre only
    /// over a finite length, and no bonded extent is below nothing.</exception>
    public StageSection(
        ImmutableArray<ConcreteRegion> concrete,
        ImmutableArray<RebarLayer> rebar,
        ImmutableArray<TendonLayer> tendons,
        CalcExpr creepReferenceModulus_MPa,
        int strips,
        ImmutableArray<LaterConcrete> laterConcretes)
    {
        // Later concretes are numbered the order they act.
        if (laterConcretes.Zip(laterConcretes.Skip(1)).Any(pair => pair.Item2.ActsFromStage <
            pair.Item1.ActsFromStage))
        {
            // Only a later concrete that starts before the one listed ahead of it is rejected, and
            // equal stages pass, so stages 1, 1, 3 are accepted while 2, 1 throws. Zip with
            // Skip(1) pairs each entry with the next, so an empty or one-item list forms no pair
            // and always passes. This check runs first, so an out-of-order list is the error
            // reported even when other arguments are also bad.
            throw new ArgumentException(
                "Later concretes are listed in the order they start to act.",
                nameof(laterConcretes));
        }

        // An empty array, or one holding only voids, throws.
        if (!concrete.Any(region => region is ConcreteRegion.SolidPolygon))
        {
            throw new ArgumentException(
                "A stage section needs at least one solid concrete region.", nameof(concrete));
        }
        // The floor of ten applies to the member's own concrete; each later concrete carries its
        // own strip count with a floor of four.
        if (strips < 10)
        {
            throw new ArgumentException(
                $"A stage section needs at least 10 strips; got {strips}.", nameof(strips));
        }
        // The test is negated so that NaN, which fails every comparison, throws along with zero
        // and negative values.
        if (!(creepReferenceModulus_MPa.Value > 0.0))
        {
            throw new ArgumentException(
                $"The creep reference modulus must be above zero; got " +
                $"{creepReferenceModulus_MPa.Value} MPa.", nameof(creepReferenceModulus_MPa));
        }
        // This is the same rule a later concrete applies to its rebar; an empty rebar array
        // passes.
        if (rebar.Any(layer => !(layer.Area_m2 > 0.0) || !(layer.Es_MPa > 0.0)))
        {
            throw new ArgumentException(
                "Every rebar layer needs an area and a modulus above zero.", nameof(rebar));
        }
        // Area and modulus must be strictly above zero, but an initial stress of exactly zero is
        // allowed. The negated comparisons also reject NaN in any of the three values, since every
        // comparison with NaN is false.
        if (tendons.Any(layer => !(layer.Area_m2 > 0.0) || !(layer.Ep_MPa > 0.0) ||
            !(layer.InitialStress_MPa >= 0.0)))
        {
            throw new ArgumentException(
                "Every tendon layer needs an area and a modulus above zero and an initial stress" +
                " of at least zero.",
                nameof(tendons));
        }
        // A negative length or one a non-finite number makes is rejected, so the thermal
        // interval never draws a bond limit over nothing or over an infinite span.
        if (tendons.Any(layer => layer.Bond is TendonBond.Pretensioned p &&
            (!(p.BondedLength_m >= 0.0) || !double.IsFinite(p.BondedLength_m))))
        {
            // NaN fails `>= 0.0` and positive infinity fails IsFinite, so both throw along with
            // negative lengths, while a bonded length of exactly zero is accepted. Only
            // pretensioned layers are tested here; a tendon with any other bond is not checked by
            // this clause.
            throw new ArgumentException(
                "A pretensioned strand layer is bonded over a finite length of at least zero at " +
                "the section.",
                nameof(tendons));
        }

        // These are assigned only after every check has passed. The properties are get-only, so a
        // with-expression copies them as they are and cannot slip past this validation.
        Concrete = concrete;
        Rebar = rebar;
        Tendons = tendons;
        CreepReferenceModulus_MPa = creepReferenceModulus_MPa;
        Strips = strips;
        LaterConcretes = laterConcretes;
    }

    /// <summary>The member's later concretes — an overlay or pour cast on the member once the
    /// previous stage [STEPS2], which a stage from <see cref="LaterConcrete.ActsFromStage"/> on
    /// carries alongside its own. Empty when there is none.</summary>
    public ImmutableArray<LaterConcrete> LaterConcretes { get; }

    /// <summary>The member's concrete as declared while the steel acts alone [module 5.1.5]:
    /// the closed boundary of each region as coordinates in millimetres, a solid polygon a
    /// region's outer boundary and a void one a hole [geometry].</summary>
    public ImmutableArray<ConcreteRegion> Concrete { get; }

    /// <summary>The mild steel the steel carries.</summary>
    public ImmutableArray<RebarLayer> Rebar { get; }

    /// <summary>The prestressing steel with its initial jacked stress, which the elastic
    /// rung hands to the steel holder as an initial tensile stress [module 5.1.5.4].</summary>
    public ImmutableArray<TendonLayer> Tendons { get; }

    /// <summary>The creep reference modulus the concrete's strain is divided by to carry a
    /// stress in equivalent steel: `Ec0,28` for a static design. REF-2103 carries concrete
    /// stress in `Ec0,28` steel [REF-2103 p.1, eq. 2-1].</summary>
    public CalcExpr CreepReferenceModulus_MPa { get; }

    /// <summary>The strip count the fibre cloud slices every region's concrete into [param]. It
    /// is coarse rather than exact — the cloud's integrals are trapezoidal sums, and the central
    /// flexural rebar marks the strip-edge coordinates so the tendons alone carry the trapezoid
    /// error (see <c>StageSolver</c>). At least ten.</summary>
    public int Strips { get; }
}
