using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The check families of one element paired by the reading each family governs by: the measured
/// reading the section grid scores with its governing force and run, and the reason carried
/// instead where a family ran no check to score: a judgement a check family switches off, a
/// family with no non-Advisory check in the design, or a check family not run at a length where
/// it applies.
/// </summary>
public sealed record FamilyWorst(
    FamilyReading? Shear,
    FamilyReading? EndZone,
    FamilyReading? Bending,
    FamilyReading? Stresses,
    FamilyReading? Fire,
    FamilyReading? Detailing)
{
    /// <summary>
    /// The identity with no family's reading and no gap, absence or awaited input carried.
    /// </summary>
    public static FamilyWorst None { get; } = new(null, null, null, null, null, null);

    /// <summary>
    /// The worst reading that does not pass on test evidence among the shear, end zone, bending,
    /// stress and fire families; null where every such reading passes or none was taken.
    /// </summary>
    public FamilyReading? GoverningForce =>
        new[] { Shear, EndZone, Bending, Stresses, Fire }
            .OfType<FamilyReading>()
            .Where(reading => !reading.PassesOnTestEvidence)
            .MaxBy(reading => reading.Worst);

    /// <summary>The families holding a check that could not be checked.</summary>
    public FamilyGaps Gaps { get; init; } = FamilyGaps.None;

    /// <summary>The strongest reason each family ran no measured check.</summary>
    public FamilyAbsences Absences { get; init; } = FamilyAbsences.None;

    /// <summary>The first input each family still waits for.</summary>
    public FamilyAwaits Awaits { get; init; } = FamilyAwaits.None;

    /// <summary>Whether a check was switched off because the strands are accepted as placed.</summary>
    public bool AcceptsTheStrandsAsPlaced { get; init; }

    /// <summary>
    /// The worst reading of every family over the activated, judged checks, together with the
    /// families that could not be checked, the strongest reason each family ran no measured check,
    /// and the input each family waits for.
    /// </summary>
    public static FamilyWorst Of(IEnumerable<DesignCheckResult> checks)
    {
        // Only activated checks with a Judged standing count here. They are materialized once
        // because the four groupings below each enumerate them again.
        var judged = ImmutableArray.ToImmutableArray(
            checks.Where(check => check.IsActivated && check.Standing is RowStanding.Judged));
        // The awaited inputs are drawn from every judged check, measured or not, while the
        // absences come only from checks not judged on their utilization. A family can therefore
        // carry both a reading and an awaited input.
        var (measured, gaps, absent, waits) = (
            judged.Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization)
                .ToLookup(check => CheckFamily.Of(check.CheckType)),
            judged.Where(MemberGap.CouldNotBeChecked)
                .Select(check => CheckFamily.Of(check.CheckType)).ToHashSet(),
            judged.Where(check => !DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(check))
                .Select(check => (Family: CheckFamily.Of(check.CheckType), Absence: Absence.Of(check)))
                .Where(row => row.Absence is not null)
                .ToLookup(row => row.Family, row => row.Absence!),
            judged.Select(check => (Family: CheckFamily.Of(check.CheckType), NotStated: Absence.Of(check) as Absence.NotStated))
                .Where(row => row.NotStated is not null)
                .ToLookup(row => row.Family, row => row.NotStated!.Input));

        // A lookup returns an empty sequence for a family with no measured check, so WorstOf
        // yields null for that family.
        FamilyReading? Worst(CheckFamily family) => WorstOf(measured[family]);
        Absence? Absent(CheckFamily family) => Absence.Strongest(absent[family]);
        // This is the first awaited input in the order the checks arrive, or null when the family
        // awaits none.
        AwaitedInput? Awaited(CheckFamily family) => waits[family].FirstOrDefault();

        return new FamilyWorst(
            Worst(new CheckFamily.Shear()),
            Worst(new CheckFamily.EndZone()),
            Worst(new CheckFamily.Bending()),
            Worst(new CheckFamily.Stresses()),
            Worst(new CheckFamily.Fire()),
            Worst(new CheckFamily.Detailing()))
        {
            // Each family is looked up by a freshly built CheckFamily instance, so the set and the
            // lookups must match families by value equality.
            Gaps = new FamilyGaps(
                gaps.Contains(new CheckFamily.Shear()),
                gaps.Contains(new CheckFamily.EndZone()),
                gaps.Contains(new CheckFamily.Bending()),
                gaps.Contains(new CheckFamily.Stresses()),
                gaps.Contains(new CheckFamily.Fire()),
                gaps.Contains(new CheckFamily.Detailing())),
            Absences = new FamilyAbsences(
                Absent(new CheckFamily.Shear()),
                Absent(new CheckFamily.EndZone()),
                Absent(new CheckFamily.Bending()),
                Absent(new CheckFamily.Stresses()),
                Absent(new CheckFamily.Fire()),
                Absent(new CheckFamily.Detailing())),
            Awaits = new FamilyAwaits(
                Awaited(new CheckFamily.Shear()),
                Awaited(new CheckFamily.EndZone()),
                Awaited(new CheckFamily.Bending()),
                Awaited(new CheckFamily.Stresses()),
                Awaited(new CheckFamily.Fire()),
                Awaited(new CheckFamily.Detailing())),
            AcceptsTheStrandsAsPlaced = judged.Any(check =>
                check.SwitchedOffBy is CheckSwitch.StrandDetailing),
        };
    }

    /// <summary>
    /// The worst measured reading of a whole group of checks taken together, whether any of them
    /// could not be checked, and the strongest reason carried by those not judged on their
    /// utilization.
    /// </summary>
    public static FamilyGroup OfGroup(IEnumerable<DesignCheckResult> checks)
    {
        // A null group throws here rather than being read as empty.
        ArgumentNullException.ThrowIfNull(checks);

        // This uses the same activated and Judged filter as Of, so a group and its families are
        // summarised over the same checks.
        var judged = ImmutableArray.ToImmutableArray(
            checks.Where(check => check.IsActivated && check.Standing is RowStanding.Judged));

        return new FamilyGroup(
            WorstOf(judged.Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization)),
            judged.Any(MemberGap.CouldNotBeChecked),
            Absence.Strongest(judged
                .Where(check => !DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(check))
                .Select(Absence.Of)
                .OfType<Absence>()));
    }

    /// <summary>
    /// The reading of a set of measured checks: the highest passing check among those not passing
    /// on test evidence alone, else the highest of those, else the highest check passing on test
    /// evidence alone; the highest check passing on test evidence alone is carried beside the
    /// first two. Null where no check was measured.
    /// </summary>
    private static FamilyReading? WorstOf(IEnumerable<DesignCheckResult> measured)
    {
        // The input is listed once because it is filtered twice below.
        var readings = measured.ToList();
        // This is the highest-utilization check passing on test evidence alone. It is carried
        // beside whichever reading is chosen, and it becomes the reading itself only when nothing
        // else was measured.
        var underLimit = readings.Where(FamilyReading.PassesOnTestEvidenceAlone)
            .MaxBy(check => check.Utilization);
        var pastLimit = readings.Where(check => !FamilyReading.PassesOnTestEvidenceAlone(check)).ToList();
        // Among the checks not passing on test evidence alone, a passing one is preferred over a
        // higher failing one. With 0.8 Passed and 1.2 Failed, the reading is the 0.8 check, and
        // the second argument says whether any of those checks failed.
        var underLimitAfterALimit = pastLimit
            .Where(check => check.Status is DesignCheckStatus.Pass)
            .MaxBy(check => check.Utilization);
        var anyFailed = pastLimit.Any(check => check.Status is DesignCheckStatus.Fail);
        if (underLimitAfterALimit is null)
        {
            var overLimit = pastLimit.MaxBy(check => check.Utilization);
            // When there are no checks at all, the result is null. When there are only
            // test-evidence passes, the reading is the highest of them and nothing is carried
            // beside it.
            return overLimit is null
                ? (underLimit is null ? null : new FamilyReading(underLimit, false, null))
                : new FamilyReading(overLimit, anyFailed, underLimit);
        }

        return new FamilyReading(underLimitAfterALimit, anyFailed, underLimit);
    }

    /// <summary>
    /// Whether a check status marks a check that was not computed.
    /// </summary>
    internal static bool DidNotCompute(DesignCheckStatus status) => status switch
    {
        DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRun or DesignCheckStatus.NotImplemented or DesignCheckStatus.NotRequired or DesignCheckStatus.NotCalculated or DesignCheckStatus.Warning => true,
        DesignCheckStatus.Pass or DesignCheckStatus.Fail or DesignCheckStatus.OutOfRange or DesignCheckStatus.SignRetaining => false,
    };
}
