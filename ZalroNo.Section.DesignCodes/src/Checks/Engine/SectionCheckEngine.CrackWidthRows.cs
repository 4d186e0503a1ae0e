using System.Collections.Generic;
using System.Threading;
using ZalroNo.Section.DomainObjects.Bending;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>A row that stands without a crack width limit, with the reason no limit applies beside it.</summary>
    private static DesignCheckResult WithNoLimitDisclosure(DesignCheckResult row, NoCrackWidthLimit? noLimit) => noLimit switch
    {
        null => row,
        NoCrackWidthLimit.SetByTheAnnex set => BesideNote(row, $"The National Annex sets no crack width limit for {set.ExposureClass}."),
        _ => BesideNote(row, "No max crack width is set in Exposure Class settings."),
    };

    /// <summary>Every evaluated case was withheld: the row could not be evaluated, and lists them.</summary>
    private static DesignCheckResult OnlyWithheldCases(
        CheckContext<SectionCheckInput, IDesignCase> ctx, WithheldCases withheld, bool codePrescribedHasCombinations)
        => ctx.CouldNotEvaluateGeometryRow(withheld, codePrescribedHasCombinations);

    /// <summary>
    /// The cracking sweep of a staged section: each SLS case's uncracked staged stresses read against the
    /// cracking stress of the concrete each fibre is in, and the faces where a fibre goes past it.
    /// </summary>
    private static (SlsCrackingSweep Sweep, IReadOnlySet<BendingSense> CrackedFaces) SweepStagedSlsCracking(
        SectionCheckInput basis, SectionStaging.Composite staged, List<IDesignCase> slsAllCases,
        RichResultsBuilder rich, CancellationToken ct)
    {
        var nationalAnnex = basis.DesignCode.NationalAnnex;
        var slabCriterion = CrackingCriterion(nationalAnnex, basis.Project.Exposure, basis.ConcreteGrade).Criterion;
        var toppingCriterion = CrackingCriterion(nationalAnnex, basis.Project.Exposure, staged.Cast.Grade).Criterion;
        var centroid = staged.Topped.Composite.ElasticCentroid.Y;
        var faces = new HashSet<BendingSense>();
        foreach (var loadCase in slsAllCases)
        {
            ct.ThrowIfCancellationRequested();
            if (!staged.Splits.ByCase.TryGetValue(loadCase.Id, out var split)) continue;
            var stresses = staged.Topped.UncrackedUnder(split.SlabAloneElastic, split.CompositeElastic, staged.Release);
            foreach (var fibre in stresses.Slab)
                if (fibre.Stress.Total > slabCriterion)
                    faces.Add(fibre.Stress.Location.Y > centroid ? BendingSense.Hogging : BendingSense.Sagging);
            foreach (var fibre in stresses.Topping)
                if (fibre.Stress.Total > toppingCriterion)
                    faces.Add(fibre.Stress.Location.Y > centroid ? BendingSense.Hogging : BendingSense.Sagging);
        }
        return (new SlsCrackingSweep(slabCriterion, faces.Count > 0, []), faces);
    }
}
