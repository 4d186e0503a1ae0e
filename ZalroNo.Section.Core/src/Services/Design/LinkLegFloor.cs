using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The smallest <c>Links</c> gene a decoded section may carry. A beam's and a slab's count is read off the
/// transverse link spacing limit of the section the decoded bars make; a column's off the restraint its
/// compressed bars need. A prestressed section, which a plain-rebar build refuses, keeps two.
/// </summary>
public static class LinkLegFloor
{
    /// <summary>
    /// Every path below starts from or falls back to this count.
    /// </summary>
    public const int ClosedLinkLegs = 2;

    /// <remarks>
    /// Decode re-asks the same section for every candidate: <see cref="SectionOfTheDecodedBars"/> every time,
    /// <see cref="TransverseLimit_mm(GeometryState, ReinforcementState, SectionDecodeContext, Func{ConcreteSection, MaxLinkSpacings})"/>
    /// and <see cref="CompressedBars"/> per candidate. They memo on the only value decode varies — the sampled
    /// <c>(GeometryState, Bars)</c> — within the run, which is snapshot-only so the memo cannot go stale;
    /// a throw is not stored, so a malformed snapshot re-derives each call rather than pinning.
    /// </remarks>
    private static readonly ConditionalWeakTable<SectionDecodeContext, ConcurrentDictionary<(GeometryState, string), double?>> TransverseLimitsPerRun = new();
    /// <summary>
    /// The memos are keyed by the run's context through a weak table, so each run's entries go once
    /// its context is collected.
    /// </summary>
    private static readonly ConditionalWeakTable<SectionDecodeContext, ConcurrentDictionary<(GeometryState Geometry, string Bars), IReadOnlySet<ReinforcementBarState>>> CompressedBarsPerRun = new();

    /// <summary>
    /// The legs a decoded section's links reach: the count the enforcement writes into the gene, floored
    /// at <see cref="ClosedLinkLegs"/> so the decoded array's minimum is the value a section holds
    /// whether that count is entered (<see cref="StirrupState.ClosedLink"/>) or derived from the
    /// transverse spacing the gene carries (<see cref="StirrupState.SmearedLinks"/>).
    /// </summary>
    public static int Legs(GeometryState geometry, ReinforcementState bars, StirrupState links, SectionDecodeContext context) => context.MemberType switch
    {
        MemberType.Beam => IsAColumnForItsLinks(geometry, context) ? ColumnLegs(geometry, bars, links, context) : BeamLegs(geometry, bars, links, context),
        MemberType.Slab => SlabLegs(geometry, bars, context),
        MemberType.HollowCoreSlab => throw HoldsNoCage(),
    };

    /// <summary>
    /// <paramref name="links"/> carrying <paramref name="legs"/>: an entered reach
    /// (<see cref="StirrupState.ClosedLink"/>) carries it directly; a derived one
    /// (<see cref="StirrupState.SmearedLinks"/>) carries the transverse spacing <paramref name="legs"/>
    /// reaches over <paramref name="geometry"/>'s width — the designer's legs travel as spacing in the gene.
    /// </summary>
    public static StirrupState WithLegs(GeometryState geometry, StirrupState links, int legs)
        => links.Match<StirrupState>(
            link => link with { LegCount = legs },
            smeared => smeared with { TransverseSpacing = SlabTransverseSpacing_mm(geometry.OverallWidth, legs) });

    /// <summary>
    /// The reach <paramref name="links"/> carries expressed as transverse legs — the count a designer can
    /// set whichever form the gene holds: an entered reach carries it directly, a derived one the legs its
    /// spacing reaches over <paramref name="geometry"/>'s width.
    /// </summary>
    public static int EnteredLegs(GeometryState geometry, StirrupState links)
        => links.Match(
            link => link.LegCount,
            smeared => (int)Math.Round(geometry.OverallWidth / smeared.TransverseSpacing));

    /// <summary>
    /// Legs throws this for the hollow core case because its genes never reach decoding.
    /// </summary>
    private static UnreachableException HoldsNoCage() => new("A hollow core unit holds no cage, so its link genes are pinned linkless and never decoded into legs.");

    /// <summary>
    /// The spacing <paramref name="legs"/> spread across <paramref name="stripWidth_mm"/> leaves, floored
    /// to whole millimetres.
    /// </summary>
    public static double SlabTransverseSpacing_mm(double stripWidth_mm, int legs) => Math.Floor(stripWidth_mm / legs);

    private static int SlabLegs(GeometryState geometry, ReinforcementState bars, SectionDecodeContext context)
    {
        // The limit is null for a prestressed section or one with no transverse limit, and either
        // case keeps two legs.
        if (TransverseLimit_mm(geometry, bars, context, section => MaxLinkSpacings.OfSlab(section, ShearAxis.Vy)) is not { } limit_mm)
        {
            return ClosedLinkLegs;
        }

        var stripWidth_mm = geometry.OverallWidth;
        // The count starts at two because the smallest decoded value is a closed link's two legs.
        var legs = ClosedLinkLegs;
        // The bound stops the loop once there are as many legs as millimetres of width, where the
        // floored spacing has reached 1 mm. Without it a limit below 1 mm would never be met. For
        // example, width 1000 with a 300 limit: 2 legs give 500, 3 give 333 and 4 give 250, so 4
        // is returned.
        while (legs < stripWidth_mm && SlabTransverseSpacing_mm(stripWidth_mm, legs) > limit_mm)
        {
            legs++;
        }

        return legs;
    }

    /// <summary>
    /// The fewest legs whose transverse pitch across the placed cage is no more than the transverse
    /// spacing EC2 - 9.2.2 caps a beam link at.
    /// </summary>
    private static int BeamLegs(GeometryState geometry, ReinforcementState bars, StirrupState links, SectionDecodeContext context)
    {
        // A section whose links are not detailed vertically has no transverse check, so it keeps
        // the closed link's two legs.
        if (!context.LinkDetailingDirections.Contains(ShearAxis.Vy))
        {
            return ClosedLinkLegs;
        }

        // With no placed cage there is no leg span to pitch against.
        if (PlacedCage(geometry, bars, links, context) is not { } cage)
        {
            return ClosedLinkLegs;
        }

        if (TransverseLimit_mm(geometry, bars, context, section => MaxLinkSpacings.OfBeam(context.Cover.NationalAnnex.BeamLinkSpacingLimits, section, ShearAxis.Vy)) is not { } limit_mm)
        {
            return ClosedLinkLegs;
        }

        var legs = ClosedLinkLegs;
        // The loop stops as soon as the pitch is within the limit or no pitch can be laid out for
        // this count.
        while (StirrupLegLayout.LegPitchMm(cage.TransverseLegSpan_mm, legs) is { } pitch_mm && pitch_mm > limit_mm)
        {
            legs++;
        }

        return legs;
    }

    /// <summary>
    /// Whether any of the ULS cases makes the section a compression member, whose links are detailed as a
    /// column's.
    /// </summary>
    private static bool IsAColumnForItsLinks(GeometryState geometry, SectionDecodeContext context)
        => DesignCheckService.CompressionMemberCase(ForceRegimeBasisOf.For(context.DesignCode, context.SectionBuild.ConcreteGrade, geometry), geometry, context.UlsCases) is not null;

    /// <summary>
    /// The section the decoded bars make, built as a beam or column. <c>null</c> for a prestressed
    /// section, whose strand tendons a plain-rebar build would refuse.
    /// </summary>
    private static ConcreteSection? SectionOfTheDecodedBars(GeometryState geometry, ReinforcementState bars, SectionDecodeContext context) => context.SectionBuild.Prestressing.IsPrestressed
        ? null
        : ConcreteSectionFactory.BuildResult(context.SectionBuild with
        {
            MemberType = MemberType.Beam, Geometry = geometry, Reinforcement = bars,
        }, CancellationToken.None, CoordinateConvention.YZ).Section;

    /// <summary>
    /// The fewest legs making every held longitudinal bar within 150 mm of a leg — EC2 - 9.5.3(6).
    /// </summary>
    private static int ColumnLegs(GeometryState geometry, ReinforcementState bars, StirrupState links, SectionDecodeContext context)
    {
        // The checks short-circuit in order, so an empty bar set builds neither a cage nor a
        // section. CompressedBars is null when the section cannot be built, as for a prestressed
        // one.
        if (bars.Bars.Count == 0 || PlacedCage(geometry, bars, links, context) is not { } cage || CompressedBars(geometry, bars, context) is not { } held)
        {
            return ClosedLinkLegs;
        }

        // At most one leg per bar is tried, with the floor kept at two so that a one-bar section
        // still tries a closed link.
        for (var legs = ClosedLinkLegs; legs <= Math.Max(ClosedLinkLegs, bars.Bars.Count); legs++)
        {
            // 150 mm is the distance EC2 - 9.5.3(6) allows between a held bar and a leg.
            if (ColumnBarRestraint.FarthestFromAHeldBar_mm(bars.Bars, held, cage, legs) <= 150d)
            {
                return legs;
            }
        }

        // When no count brings every held bar within 150 mm, the closed link's two legs are kept
        // rather than an unbounded count.
        return ClosedLinkLegs;
    }

    private static StirrupCage.Placed? PlacedCage(GeometryState geometry, ReinforcementState bars, StirrupState links, SectionDecodeContext context)
        => StirrupCage.For(links, geometry, bars, context.Cover.RequiredLinkCover_mm(links.Diameter)).AsPlaced;

    /// <summary>
    /// The bars the ULS cases compress in the section the decoded bars make. <c>null</c> when that section
    /// cannot be built.
    /// </summary>
    private static IReadOnlySet<ReinforcementBarState>? CompressedBars(GeometryState geometry, ReinforcementState bars, SectionDecodeContext context)
        => CompressedBarsPerRun
            .GetValue(context, _ => new ConcurrentDictionary<(GeometryState, string), IReadOnlySet<ReinforcementBarState>?>())
            .GetOrAdd((geometry, ExactBarsKey(bars)), _ => SectionOfTheDecodedBars(geometry, bars, context) is { } section
                ? ColumnBarRestraint.CompressedBars(section, bars.Bars, context.MemberType, context.MinimumEccentricity, context.UlsCases)
                : null);

    /// <summary>
    /// The transverse link spacing limit <paramref name="spacingsOf"/> reads off the section the decoded
    /// bars make, and null for a section whose plain-rebar build cannot build or that has no limit.
    /// </summary>
    private static double? TransverseLimit_mm(GeometryState geometry, ReinforcementState bars, SectionDecodeContext context, Func<ConcreteSection, MaxLinkSpacings> spacingsOf)
        => TransverseLimitsPerRun
            .GetValue(context, _ => new ConcurrentDictionary<(GeometryState, string), double?>())
            .GetOrAdd((geometry, ExactBarsKey(bars)), _ => SectionOfTheDecodedBars(geometry, bars, context) is { } section
                ? spacingsOf(section) is { } limit
                    ? limit.Transverse.Evaluate()
                    : null
                : null);

    /// <summary>
    /// The round-trip format keeps bars that differ only in their last bits on separate keys, and
    /// invariant culture keeps the separators fixed. Bar order is part of the key, so a reordered
    /// set is derived again.
    /// </summary>
    private static string ExactBarsKey(ReinforcementState bars)
        => string.Join("|", bars.Bars.Select(bar => FormattableString.Invariant($"{bar.X:R},{bar.Y:R},{bar.Diameter:R}")));
}
