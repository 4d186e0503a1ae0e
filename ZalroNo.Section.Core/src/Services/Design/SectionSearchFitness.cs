using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Decode-memoised scoring the genome search runs on: builds, checks, bounds, prices — memoising
/// every layout it touches.
/// </summary>
/// <remarks>
/// <para>A verified figure always wins. Otherwise a layout's estimate is computed once, then sharpened
/// by the verified figure over the same bars and by the bending and concrete-stress bounds that earlier
/// verifications taught. The price is the quantity takeoff under the criteria's objective and rates.</para>
/// </remarks>
public sealed class SectionSearchFitness : ISectionFitness
{
    private readonly DesignCheckService _checks;
    private readonly ApplicationState _state;
    private readonly DesignCriteria _criteria;
    private readonly SectionSearchSpace _space;
    private readonly SectionDecodeContext _decode;

    /// <summary>
    /// All three memos compare keys ordinally, so only an exact key string hits.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConstraintViolation> _verified;
    /// <summary>
    /// Its key leaves out the stirrups, so layouts that differ only in stirrups share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConstraintViolation> _verifiedOverTheSameBars;
    private readonly ConcurrentDictionary<string, ConstraintViolation> _estimates;
    private readonly VerifiedBendingBounds _bendingBounds;
    private readonly VerifiedConcreteStressBounds _concreteStressBounds;
    /// <summary>
    /// Used as a concurrent set; the byte value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<DesignCheckType, byte> _everScored;

    /// <summary>Binds the memos and the vocabulary a run scores against — nothing decodes or scores until asked.</summary>
    public SectionSearchFitness(DesignCheckService checks, ApplicationState state, DesignCriteria criteria, SectionSearchSpace space, SectionDecodeContext decode)
    {
        _checks = checks;
        _state = state;
        _criteria = criteria;
        _space = space;
        _decode = decode;
        _verified = new ConcurrentDictionary<string, ConstraintViolation>(StringComparer.Ordinal);
        _verifiedOverTheSameBars = new ConcurrentDictionary<string, ConstraintViolation>(StringComparer.Ordinal);
        _estimates = new ConcurrentDictionary<string, ConstraintViolation>(StringComparer.Ordinal);
        _bendingBounds = new VerifiedBendingBounds();
        _concreteStressBounds = new VerifiedConcreteStressBounds();
        _everScored = new ConcurrentDictionary<DesignCheckType, byte>();
    }

    /// <summary>The check types the estimate tier has scored during this fitness's life.</summary>
    public ImmutableHashSet<DesignCheckType> EverScoredByEstimate => _everScored.Keys.ToImmutableHashSet();

    /// <summary>Decodes a genome — deterministically, through the search's own decode.</summary>
    public DecodedSection Decode(SectionGenome genome)
    {
        return SectionGenomeDecoder.Decode(genome, _space.Bounds, _decode);
    }

    /// <summary>The design one decoded genome checks and prices out as.</summary>
    public ApplicationState DesignFor(DecodedSection decoded)
    {
        // Reinforcement and stirrups come from the decoded genome. Everything else stays the
        // application state's.
        return (_state
            .WithGeometry(decoded.Geometry) with { Reinforcement = decoded.Reinforcement })
            .WithStirrups(decoded.Stirrups);
    }

    /// <summary>Both reuse keys a decoded genome answers to.</summary>
    public static LayoutKeys KeysOf(DecodedSection decoded)
    {
        return new LayoutKeys(
            DesignCandidate.KeyFor(decoded.Geometry, decoded.Reinforcement, decoded.Stirrups),
            DesignCandidate.KeyOverTheSameBars(decoded.Geometry, decoded.Reinforcement));
    }

    /// <summary>Whether this layout is already verified — figures in hand, no verifier call to spend.</summary>
    public bool IsVerified(LayoutKeys keys)
    {
        return _verified.ContainsKey(keys.Layout);
    }

    /// <summary>
    /// Records the verifier's verdict for a decoded genome and teaches the bending and concrete-stress
    /// bounds from the same figures.
    /// </summary>
    public void Verified(DecodedSection decoded, LayoutKeys keys, ConstraintViolation violation)
    {
        // A repeated verification overwrites the earlier verdict, so the last one wins.
        _verified[keys.Layout] = violation;
        _verifiedOverTheSameBars[keys.OverTheSameBars] = violation.OverTheSameBars();
        var bending = violation.Terms.UlsBending > 0;
        var stress = violation.Terms.SlsConcreteStress > 0;
        // Only a positive bending or concrete-stress term teaches a bound. A verdict with neither
        // skips resolving a design context.
        if (!bending && !stress)
        {
            return;
        }

        var context = DesignContext.Resolve(DesignFor(decoded), _criteria);
        if (bending)
        {
            // The term is passed as 1 + term, e.g. 0.15 becomes 1.15. That is the utilisation form
            // Graded reads back through WithUtilization.
            _bendingBounds.Teach(decoded.Reinforcement, 1 + violation.Terms.UlsBending, context);
        }

        if (stress)
        {
            _concreteStressBounds.Teach(decoded.Reinforcement, violation.Terms, context);
        }
    }

    /// <summary>Decodes and scores one genome: the takeoff's price and the graded violation.</summary>
    public ScoredCandidate Score(SectionGenome genome)
    {
        var decoded = Decode(genome);
        var design = DesignFor(decoded);
        var context = DesignContext.Resolve(design, _criteria);
        var keys = KeysOf(decoded);

        return new ScoredCandidate
        {
            Genome = decoded.Genome,
            Score = Price(QuantityTakeoffCalculator.Compute(
                decoded.Geometry, decoded.Reinforcement, decoded.Stirrups, context.BarCover.LinkCover_mm(decoded.Stirrups.Diameter))),
            Violation = Graded(design, context, keys, decoded.Reinforcement),
        };
    }

    /// <summary>The verified figure for a layout, else its memoised estimate sharpened by what verification has taught.</summary>
    private ConstraintViolation Graded(ApplicationState design, DesignContext context, LayoutKeys keys, ReinforcementState bars)
    {
        // A verified figure is returned as it stands, with no sharpening.
        if (_verified.TryGetValue(keys.Layout, out var verified))
        {
            return verified;
        }

        // The raw estimate is memoised and sharpening is applied on every call. Bounds taught
        // later therefore still reach layouts estimated earlier. Under concurrency GetOrAdd may
        // run Estimate more than once but keeps one value.
        var estimate = _estimates.GetOrAdd(keys.Layout, key => Estimate(design, context, key));
        // A verdict over the same bars sharpens this layout's estimate even when its stirrups
        // differ.
        if (_verifiedOverTheSameBars.TryGetValue(keys.OverTheSameBars, out var companion))
        {
            estimate = estimate.SharpenedBy(companion);
        }

        var verifiedBending = _bendingBounds.LowerBoundEta(bars, context);
        if (verifiedBending is { } eta)
        {
            estimate = estimate.SharpenedBy(ConstraintViolation.None.WithUtilization(DesignCheckType.UlsBending, eta));
        }

        var verifiedStress = _concreteStressBounds.LowerBound(bars, context);
        return verifiedStress is null ? estimate : estimate.SharpenedBy(verifiedStress);
    }

    /// <summary>The estimate tier's figure for one layout, recording every check type it scored.</summary>
    private ConstraintViolation Estimate(ApplicationState design, DesignContext context, string layoutKey)
    {
        // A null section throws, naming the layout key.
        var section = ConcreteSectionFactory.Create(design, default)
            ?? throw new InvalidOperationException("The search decoded a design no section could be built from: " + layoutKey + ".");

        var outcome = EstimateTier.Evaluate(_checks, design, section, context);
        foreach (var type in outcome.Scored)
        {
            // TryAdd ignores types already recorded, so repeats cost nothing.
            _everScored.TryAdd(type, 0);
        }

        return outcome.Violation;
    }

    /// <summary>The dimensionless total a priced candidate sorts by — small units of the objective's own unit.</summary>
    private double SortKey(DesignObjective objective, QuantityTakeoff takeoff)
    {
        return objective.SortKey(objective.PriceRated(takeoff, _criteria.Rates).Value);
    }

    /// <summary>The score a takeoff prices out at under the criteria's objective and rates.</summary>
    private CandidateScore Price(QuantityTakeoff takeoff)
    {
        return new CandidateScore(SortKey(_criteria.Objective, takeoff));
    }
}
