namespace ZalroNo.Section.Core.ViewModels.Strands;

using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;

/// <summary>A strand layout's own bars and whether each fits where it lies.</summary>
/// <param name="Strands">Every bar in the layout, in the layout's order.</param>
/// <param name="Fitting">The bars that fit, sized by their steel area.</param>
/// <param name="Refused">The bars that don't fit, drawn in the individual strand diameter.</param>
/// <param name="WholeRefusal">Why the whole layout refuses — an arm the section's layout cannot take; null otherwise.</param>
public sealed record StrandConfigurationFit(ImmutableArray<StrandConfigurationStrand> Strands, ImmutableArray<StrandDisplayData> Fitting, ImmutableArray<BarDisplayData> Refused, string? WholeRefusal)
{
    /// <summary>Bars in all, fitting or not.</summary>
    public int Total => this.Strands.Sum(s => s.StrandCount);

    /// <summary>Bars that fit.</summary>
    public int FitCount => this.WholeRefusal is not null ? 0 : this.Strands.Where(s => s.Fits).Sum(s => s.StrandCount);

    /// <summary>Bars that don't.</summary>
    public int RefusedCount => this.Total - this.FitCount;

    /// <summary>Every fitting bar's unit id — none when the whole layout refuses.</summary>
    public ImmutableHashSet<Guid> FittingUnits => this.WholeRefusal is not null ? ImmutableHashSet<Guid>.Empty : ImmutableHashSet.Create([.. this.Strands.Where(s => s.Fits).Select(s => s.Id)]);

    /// <summary>The fit of each of a pattern's bars, as its selection would place them on this section — one bar per distinct bar across its units.</summary>
    /// <param name="pattern">The saved pattern whose layout is being shown.</param>
    /// <param name="section">The section the layout would be placed into.</param>
    public static StrandConfigurationFit Of(SavedStrandPattern pattern, StrandPatternSection section)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        ArgumentNullException.ThrowIfNull(section);

        var units = StrandPatternSelection.UnitsOf(pattern.Layout);

        // A layout on the wrong arm is refused whole, before the fit is asked.
        if (!SavedStrandPatternApply.FitsTheArmOf(section.Prestressing.Layout, pattern.Layout))
            return new StrandConfigurationFit([.. units.Select(u => new StrandConfigurationStrand(u.Id, u.Name, u.Where, 1, null))], ImmutableArray<StrandDisplayData>.Empty, ImmutableArray<BarDisplayData>.Empty, StrandConfigurationCopy.OtherArm(pattern.Layout is SmearedSlabStrands));

        // Only a discrete layout is checked bar by bar. Any other layout reports each unit once,
        // with no refusal reason and nothing to draw.
        if (pattern.Layout is not DiscreteStrands discrete)
            return new StrandConfigurationFit([.. units.Select(u => new StrandConfigurationStrand(u.Id, u.Name, u.Where, 1, null))], ImmutableArray<StrandDisplayData>.Empty, ImmutableArray<BarDisplayData>.Empty, null);

        // The pattern's bars replace the section's own layout, so the check keeps the section's
        // other prestressing settings but tests only the pattern's bars.
        var disks = ReinforcementOccupancy.PrestressDisks(section.Prestressing with { Layout = discrete }).ToList();
        // When no outline can be built, null is passed on to the environment.
        Polygon? outline = SectionGeometryBuilder.BuildRenderOutline(section.Geometry)?.Polygon;
        IReadOnlyList<GeometryProblem> problems = ReinforcementPlacementValidator.Validate(disks, ReinforcementOccupancy.EnvironmentWithoutCage(outline, section.Geometry));
        // Unit ids must be distinct, or ToDictionary throws. Every strand's id must also be among
        // the units, or the lookups below throw.
        var byId = units.ToDictionary(u => u.Id);

        // One per distinct bar — units asking the same bar are one bar, as the saved selections hold them.
        var strands = discrete.Strands.Select(s =>
        {
            Guid id = s.Id;
            string name = byId[s.Id].Name;
            string where = byId[s.Id].Where;
            // A zero or negative strand count still counts as one bar.
            int count = Math.Max(1, s.StrandCount);

            // The bar's own problems only.
            var own = problems
                .Where(p => p.PieceId == s.Id)
                .ToList();

            string? reason = RefusalOf(own);
            return new StrandConfigurationStrand(id, name, where, count, reason);
        });

        // This runs the lazy query once, so the problem filtering is not repeated each time the
        // strands are read.
        var strandIds = strands.ToImmutableArray();
        // Refusal is by id, so bars sharing an id are drawn together as refused if any one of them
        // refuses.
        var refusedIds = strandIds.Where(s => !s.Fits).Select(s => s.Id).ToHashSet();
        // The drawn size is the total steel area, for example 140 mm² × 3 strands = 420 mm².
        var renderFits = discrete.Strands
            .Where(s => !refusedIds.Contains(s.Id))
            .Select(s => new StrandDisplayData(s.X, s.Y, s.A_p_strand_mm2 * Math.Max(1, s.StrandCount)))
            .ToImmutableArray();
        // Refused bars are drawn at a single strand's diameter, whatever their count.
        var renderFalls = discrete.Strands
            .Where(s => refusedIds.Contains(s.Id))
            .Select(s => new BarDisplayData(s.X, s.Y, discrete.IndividualStrandDiameter_mm))
            .ToImmutableArray();

        return new StrandConfigurationFit(strandIds, renderFits, renderFalls, null);
    }

    /// <summary>Why a bar refuses, from its governing problem; null when it has none or when the governing one is not its own to show.</summary>
    private static string? RefusalOf(IReadOnlyList<GeometryProblem> problems)
    {
        // With no problems, the bar has no refusal reason.
        if (problems.Count == 0)
            return null;

        // The cause that governs picks the message. A cause not listed here throws a
        // SwitchExpressionException.
        return GeometryProblem.Governing(problems) switch
        {
            GeometryProblem.Cause.Outside => problems.OfType<GeometryProblem.Outside>().Any(o => o.InAVoid) ? "in a void" : "outside the section",
            GeometryProblem.Cause.NoCover => "too close to the face",
            GeometryProblem.Cause.Overlap => "overlaps another strand",
            GeometryProblem.Cause.TooClose => "too close to another strand",
            GeometryProblem.Cause.LinkClash => null,
        };
    }
}
