/*
 * Checks and holds what a surplus stage carries: its combination, concrete modulus, effective
 * tensile strength, surplus moment and any later concretes. The four-argument constructor passes
 * an empty later-concrete array to the full one, so both run the same checks, and a bad value
 * throws ArgumentException before any property is set.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// The stage a surplus is carried by and what it carries, for after this step's curvature.
/// </summary>
public sealed record SurplusInput
{
    public SurplusInput(SurplusCombination combination,
        CalcExpr concreteModulus_MPa,
        CalcExpr effectiveTensileStrength_MPa,
        double surplusMoment_kNm)
        : this(combination, concreteModulus_MPa, effectiveTensileStrength_MPa, surplusMoment_kNm, ImmutableArray<LaterConcreteSurplus>.Empty)
    {
    }

    public SurplusInput(SurplusCombination combination,
        CalcExpr concreteModulus_MPa,
        CalcExpr effectiveTensileStrength_MPa,
        double surplusMoment_kNm,
        ImmutableArray<LaterConcreteSurplus> laterConcretes)
    {
        // Written as not-above-zero so that a NaN modulus is rejected along with zero and
        // negatives; for example, a later concrete of 0 MPa fails here.
        if (laterConcretes.Any(later => !(later.ConcreteModulus_MPa.Value > 0)))
        {
            throw new ArgumentException(
                "The surplus is carried by moduli above zero.",
                nameof(laterConcretes));
        }

        ArgumentNullException.ThrowIfNull(combination);

        // Rejects NaN and both infinities, while a moment of zero or below passes.
        if (!double.IsFinite(surplusMoment_kNm))
        {
            throw new ArgumentException(
                $"The {combination.Name}'s surplus moment must be finite; got {surplusMoment_kNm} kNm.",
                nameof(surplusMoment_kNm));
        }

        // Uses the same not-above-zero form as the later-concrete check, so 0 MPa or NaN throws.
        if (!(concreteModulus_MPa.Value > 0))
        {
            throw new ArgumentException(
                $"The surplus is carried by a modulus above zero; got {concreteModulus_MPa.Value} MPa.",
                nameof(concreteModulus_MPa));
        }

        Combination = combination;
        ConcreteModulus_MPa = concreteModulus_MPa;
        EffectiveTensileStrength_MPa = effectiveTensileStrength_MPa;
        SurplusMoment_kNm = surplusMoment_kNm;
        LaterConcretes = laterConcretes;
    }

    public ImmutableArray<LaterConcreteSurplus> LaterConcretes { get; }

    public SurplusCombination Combination { get; }

    public CalcExpr ConcreteModulus_MPa { get; }

    public CalcExpr EffectiveTensileStrength_MPa { get; }

    public double SurplusMoment_kNm { get; }
}
