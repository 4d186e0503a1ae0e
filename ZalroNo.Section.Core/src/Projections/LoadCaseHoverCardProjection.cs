using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization.StrainThumbnail;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The hover card of a load case: its design action and, where the outcome was evaluated, the section state
/// its stress field describes. The strain diagram's values come through the one
/// <see cref="CompressionZoneProjection"/>.
/// </summary>
public static class LoadCaseHoverCardProjection
{
    private const string NeutralAxisLabel = "Neutral axis $x$";
    private const string DesignNeutralAxisLabel = "Neutral axis $x_{Ed}$";
    private const string ConcreteStressLabel = "Concrete stress $\\sigma_{c}$";
    private const string SteelStressLabel = "Steel stress $\\sigma_{s}$";

    /// <summary>
    /// <paramref name="loadCase"/>'s hover card. <paramref name="memberType"/> and the named
    /// <paramref name="section"/> are the member and cross-section carrying the outcome's stress field,
    /// the same the outcome was checked against.
    /// </summary>
    public static LoadCaseHoverCard For(
        LoadCombinationState loadCase,
        MemberType memberType,
        ConcreteSection section,
        SlsCaseOutcome outcome,
        InteractionChartAxes axes)
    {
        // The title is built once and shared by both the drawn and the withheld card.
        var title = Title(loadCase.Name, loadCase.LimitState);
        // The switch has no discard arm, so an outcome type it does not name throws
        // SwitchExpressionException.
        return outcome switch
        {
            SlsCaseOutcome.Evaluated e => Drawn(
                title, loadCase, memberType, section, e.Field, axes),
            SlsCaseOutcome.Withheld withheld => new LoadCaseHoverCard.Withheld(title, withheld.DisclosureReason),
        };
    }

    /// <summary>
    /// The hover card of an acting force: its design action and, where a stress block closes along one,
    /// the section state it carries. Solves the working state itself; a caller that already holds one uses
    /// <see cref="ForDesignAction(string, ConcreteSection, WorkingStateOutcome)"/> and shares it with the
    /// interaction curve's pick.
    /// </summary>
    public static LoadCaseHoverCard ForDesignAction(
        string title, Force N, Torque M_x, Torque M_y,
        ConcreteSection section, CancellationToken ct = default)
        => ForDesignAction(title, section, section.SolveWorkingState(N, M_x, M_y, ct));

    /// <summary>The hover card of an acting force's <paramref name="outcome"/>.</summary>
    public static LoadCaseHoverCard ForDesignAction(string title, ConcreteSection section, WorkingStateOutcome outcome)
        => outcome switch
        {
            WorkingStateOutcome.Converged c => DesignDrawn(title, section, c.State),
            WorkingStateOutcome.NoEquilibrium => new LoadCaseHoverCard.Withheld(title, "The section cannot carry this load."),
            WorkingStateOutcome.NonConvergence => new LoadCaseHoverCard.Withheld(title, "The working state at this load did not converge."),
            WorkingStateOutcome.Unavailable u => new LoadCaseHoverCard.Withheld(title, Unavailable(u.Reason)),
        };

    /// <summary>The title under a load case's ordinal: its name, then its limit state's word lower-cased.</summary>
    public static string Title(string name, LimitState limitState)
        => $"{name}, {EvaluatedCombinationProjection.Word(limitState).ToLowerInvariant()}";

    /// <summary>
    /// The three rows of an acting force against the chart's own axes - its symbol and its SI unit, the
    /// pin's formatting, and no gradient classes. The one set of rows shared by the design envelope and any
    /// chart that draws its acting actions, so they cannot drift apart.
    /// </summary>
    public static IReadOnlyList<EnvelopeHoverRow> ForceRows(
        double n_kN, double mx_kNm, double my_kNm, InteractionChartAxes axes)
    {
        // The row order is N, Mx, My against the Axial, MomentH and MomentV axes. Every row has an
        // empty class and no band.
        return
        [
            new EnvelopeHoverRow(LoadCaseHoverCardCopy.NormalForce(axes.Axial.Label),
                DisplayFormat.AsDesignValue(n_kN), axes.Axial.Unit, string.Empty, null),
            new EnvelopeHoverRow(LoadCaseHoverCardCopy.Bending(axes.MomentH.Label),
                DisplayFormat.AsDesignValue(mx_kNm), axes.MomentH.Unit, string.Empty, null),
            new EnvelopeHoverRow(LoadCaseHoverCardCopy.Bending(axes.MomentV.Label),
                DisplayFormat.AsDesignValue(my_kNm), axes.MomentV.Unit, string.Empty, null),
        ];
    }

    /// <summary>
    /// The design-check <c>Utilisation, η</c> row of a card that carries an acting action — the ratio
    /// against the capacity in the acting direction, or the no-bending sentinel, under the band that ratio
    /// falls in. Shared by the design envelope and any chart that draws its acting actions.
    /// </summary>
    public static EnvelopeHoverRow UtilisationRow(double? ratio, UtilizationBand band) =>
        ratio is { } r
            ? new EnvelopeHoverRow("Utilisation, $\\eta$", Expr.FormatPercentFigure(r), "\u202F%".Trim(), string.Empty, band)
            : new EnvelopeHoverRow("Utilisation, $\\eta$", "no bending capacity in this direction",
                string.Empty, string.Empty, null);

    private static LoadCaseHoverCard.Drawn Drawn(
        string title, LoadCombinationState loadCase, MemberType memberType, ConcreteSection section,
        StressAnalysisResult field, InteractionChartAxes axes)
    {
        var actions = DesignActions.For(loadCase.CachedForces, memberType);
        var projection = CompressionZoneProjection.FromSls(section, loadCase, memberType, field);
        var θ = projection.BendingAxis;

        var plane = Plane(section, θ, field);
        var ε_near = plane.NearFibre;
        var ε_far = plane.FarFibre;
        var sectionDepth = plane.SectionDepth;

        // The neutral axis depth reported with the stress field, as the workspace draws it. Without one,
        // or without a positive near-fibre strain, the depth is infinite on the strained side.
        var depthNA = field.NeutralAxisDepth is { } na && ε_near > 0
            ? projection.NeutralAxisDepth
            : Length.FromMeters(ε_near > 0 ? UnboundedDepth.Meters : -UnboundedDepth.Meters);

        List<EnvelopeHoverRow> rows =
        [
            ..ForceRows(actions.N.Kilonewtons, actions.Mx.KilonewtonMeters, actions.My.KilonewtonMeters, axes),
            EnvelopeHoverCardProjection.NeutralAxis(NeutralAxisLabel, depthNA.Millimeters),
        ];

        var concrete = ConcreteStress(field);
        rows.Add(concrete is { } σ_c
            ? Stress(ConcreteStressLabel, σ_c)
            : new EnvelopeHoverRow(ConcreteStressLabel, LoadCaseHoverCardCopy.NoConcreteInCompression, string.Empty, string.Empty, null));
        // A field without bars gets no steel row at all, rather than the "none in tension"
        // sentinel.
        if (field.LumpedReinforcementStresses.Count > 0)
            rows.Add(SlsStressReadings.SteelStress(field) is { } σ_s
                ? Stress(SteelStressLabel, σ_s)
                : new EnvelopeHoverRow(SteelStressLabel, LoadCaseHoverCardCopy.NoBarInTension, string.Empty, string.Empty, null));

        // A cracked section draws its thumbnail only down to the neutral axis. An uncracked one
        // draws it over the full section depth.
        return new LoadCaseHoverCard.Drawn(title,
            field.IsCracked ? "Cracked at $f_{ctm}$ (Stadium II)" : "Uncracked at $f_{ctm}$ (Stadium I)",
            rows,
            new DeferredStrainThumbnail(() => StrainThumbnailProjection.Build(
                section, θ, depthNA, ε_near, ε_far, field.IsCracked ? depthNA : sectionDepth)));
    }

    private static LoadCaseHoverCard.Drawn DesignDrawn(string title, ConcreteSection section, WorkingState state)
    {
        var ε_c = state.StrainAtExtremeCompressionFibre;

        // Without a positive strain at the extreme compression fibre the neutral axis is absent rather than
        // at the section's edge.
        var depthNA = ε_c > 0
            ? state.DepthNA
            : Length.FromMeters(-UnboundedDepth.Meters);

        List<EnvelopeHoverRow> rows =
        [
            EnvelopeHoverCardProjection.NeutralAxis(DesignNeutralAxisLabel, depthNA.Millimeters),
            EnvelopeHoverCardProjection.Strain("Concrete strain $\\varepsilon_{c}$", ε_c),
        ];

        // Only the first entries, one per lumped bar geometry, count as bars. The steel row shows
        // the smallest strain among them.
        var bars = state.Reinforcement.Take(section.LumpedReinforcementGeometries.Count).ToList();
        if (bars.Count > 0)
            rows.Add(EnvelopeHoverCardProjection.Strain(
                "Steel strain $\\varepsilon_{s}$", bars.Min(b => b.Strain)));

        // The design card carries no cracked or uncracked note. Its thumbnail always stops at the
        // neutral axis depth, which may be negative infinity.
        return new LoadCaseHoverCard.Drawn(title, null, rows,
            new DeferredStrainThumbnail(() => StrainThumbnailProjection.Build(
                section, state.Theta, depthNA, ε_c, state.StrainAtFarFibre, depthNA)),
            state.StressBlockReplacedByParabola
                ? LoadCaseHoverCardCopy.SolvedOnTheParabolaRectangle
                : null);
    }

    /// <summary>
    /// A reason not listed here throws SwitchExpressionException rather than falling back to a
    /// generic clause.
    /// </summary>
    private static string Unavailable(WorkingStateUnavailability reason) => reason switch
    {
        WorkingStateUnavailability.StressBlockConcrete =>
            "The rectangular stress block has no working state. Choose the parabola-rectangle law for the concrete to draw one.",
        WorkingStateUnavailability.UnbondedTendon =>
            "An unbonded tendon's stress depends on the whole member, so the section alone has no working state.",
        WorkingStateUnavailability.NoBondedReinforcement => "A section without bars or bonded strands has no working state."
    };

    /// <summary>
    /// The concrete stress the card reports - the concrete field's minimum stress, or none where the field
    /// holds no stresses.
    /// </summary>
    private static Pressure? ConcreteStress(StressAnalysisResult field)
        => field.ConcreteStressField.HasStresses
            ? field.ConcreteStressField.GetMinStress().Item2
            : null;

    /// <summary>
    /// The near- and far-fibre strains of the plane fitted by least squares through the stress field's
    /// fibres in <paramref name="θ"/>, with the depths measured from the section's extreme fibre, and the
    /// section's extreme-fibre depth.
    /// </summary>
    private static (double NearFibre, double FarFibre, Length SectionDepth) Plane(
        ConcreteSection section, Angle θ, StressAnalysisResult field)
    {
        var (extremeFibre, sectionDepth) = ConcreteSection.CalculateExtremeFibre_Local(section.Points, θ);

        var fibres = new List<(double Depth, double Strain)>();
        if (field.ConcreteStressField.HasStresses)
        {
            // The concrete's modulus is the first concrete geometry's.
            var concreteE_cm = section.ConcreteGeometries.Select(g => g.Material)
                .OfType<Concrete>().First().ElasticModulus.Megapascals;

            // Only the concrete field's two extreme points enter the fit, not every concrete
            // fibre.
            foreach (var (point, stress) in new[] { field.ConcreteStressField.GetMinStress(), field.ConcreteStressField.GetMaxStress() })
                fibres.Add((PerpendicularDepth(point), -stress.Megapascals / concreteE_cm));
        }
        foreach (var bar in field.LumpedReinforcementStresses.GetAll())
        {
            // A bar without a source geometry, or with a modulus that is not positive, reads 0
            // here and is left out of the fit.
            var e_cm = (bar.SourceGeometry?.Material.ElasticModulus.Megapascals).GetValueOrDefault();
            if (e_cm > 0)
                fibres.Add((PerpendicularDepth(bar.Location), -bar.Stress.Megapascals / e_cm));
        }
        // With no concrete stresses and no bar that has a positive modulus, there is nothing to
        // fit, so both strains are zero.
        if (fibres.Count == 0)
            return (0, 0, sectionDepth);

        var meanDepth = fibres.Average(s => s.Depth);
        var meanStrain = fibres.Average(s => s.Strain);
        // The least-squares slope of strain over depth. For example, fibres at (0 mm, −0.001) and
        // (400 mm, 0.002) give a mean depth of 200 and a mean strain of 0.0005. The slope is 0.6 /
        // 80000 = 7.5e-6 per mm, so the near fibre is −0.001 and, in a 500 mm section, the far
        // fibre is 0.00275.
        var total = fibres.Sum(s => Math.Pow(s.Depth - meanDepth, 2));
        // When every fibre sits at one depth the spread is zero, so the slope is taken as 0 and
        // both fibres read the mean strain.
        var slope = total > 1e-9
            ? fibres.Sum(s => (s.Depth - meanDepth) * (s.Strain - meanStrain)) / total
            : 0;
        // The near fibre is the fitted line at depth 0, the extreme fibre. The far fibre is the
        // line at the section's full depth.
        return (meanStrain - slope * meanDepth,
            meanStrain + slope * (sectionDepth.Millimeters - meanDepth),
            sectionDepth);

        // Depth is measured from the extreme fibre into the section, in the frame rotated by θ.
        double PerpendicularDepth(Point p) => (extremeFibre.Y - p.ToLocal(θ).Y).Millimeters;
    }

    private static EnvelopeHoverRow Stress(string label, Pressure σ) => new(
        label,
        DisplayFormat.AsStress(Math.Abs(σ.Megapascals)),
        σ.Megapascals < 0 ? "MPa compression" : σ.Megapascals > 0 ? "MPa tension" : "MPa",
        string.Empty,
        null);
}
