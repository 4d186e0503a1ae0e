using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Assembles the <see cref="DesignProposal"/> the comparison table lists, from
/// what the pipeline already produced -- the decoded section or its values, the
/// verification and its verdict, and the cover rule that built the section.
/// </summary>
public static class DesignProposalBuilder
{
    /// <param name="section">The decoded section.</param>
    /// <param name="verification">The verification run the row carries.</param>
    /// <param name="verdict">What that run resolved.</param>
    /// <param name="cover">The cover rule the link cover is derived from.</param>
    /// <param name="faces">The faces the bars are placed on.</param>
    /// <param name="criteria">The objective and the rates the candidate is priced against.</param>
    public static DesignProposal Build(
        DecodedSection section,
        DesignCheckRun verification,
        DesignVerdict verdict,
        BarCoverRule cover,
        BarFaces faces,
        DesignCriteria criteria,
        int evaluatedWhenVerified,
        int generationWhenVerified) =>
        Assemble(section.Geometry, section.Reinforcement, section.Stirrups,
            ReinforcementCandidateGenerator.Describe(section, faces), faces,
            verification, verdict, cover, criteria,
            evaluatedWhenVerified, generationWhenVerified);

    /// <summary>
    /// Assembles from the geometry, longitudinal reinforcement and stirrup values
    /// directly, describing their layout with the given cover rule and faces.
    /// </summary>
    public static DesignProposal Build(
        GeometryState geometry,
        ReinforcementState longitudinal,
        StirrupState stirrups,
        DesignCheckRun verification,
        DesignVerdict verdict,
        BarCoverRule cover,
        BarFaces faces,
        DesignCriteria criteria,
        int evaluatedWhenVerified,
        int generationWhenVerified) =>
        Assemble(geometry, longitudinal, stirrups,
            ReinforcementCandidateGenerator.Describe(geometry, longitudinal, stirrups, cover, faces), faces,
            verification, verdict, cover, criteria,
            evaluatedWhenVerified, generationWhenVerified);

    // ── The assembly ─────────────────────────────────────────────────────

    /// <summary>The one place the row is shaped, once the layout it wears is known.</summary>
    private static DesignProposal Assemble(
        GeometryState geometry, ReinforcementState longitudinal, StirrupState stirrups,
        LayoutWords layout, BarFaces faces,
        DesignCheckRun verification, DesignVerdict verdict,
        BarCoverRule cover, DesignCriteria criteria,
        int evaluatedWhenVerified, int generationWhenVerified)
    {
        // The takeoff is computed once and shared by the objective value and the row.
        var takeoff = QuantityTakeoffCalculator.Compute(
            geometry, longitudinal, stirrups, cover.LinkCover_mm(stirrups.Diameter));

        // The objective value and the row's takeoff come from the one takeoff computed above, so
        // the ranked number always matches the quantities shown. It is priced with the criteria's
        // rates as given. This builder does not check whether they resolved. Utilization,
        // governing check and feasibility all come from the verdict, while the verification run is
        // kept whole for the row. The evaluated and generation counts are stored exactly as the
        // caller passed them. The longitudinal reinforcement is stored as the candidate's
        // Reinforcement, next to the layout described for these faces.
        return new DesignProposal
        {
            Candidate = new DesignCandidate { Geometry = geometry, Reinforcement = longitudinal, Stirrups = stirrups, Layout = layout, Faces = faces },

            ObjectiveValue = criteria.Objective.PriceRated(takeoff, criteria.Rates),
            Takeoff = takeoff,
            EvaluatedWhenVerified = evaluatedWhenVerified,
            GenerationWhenVerified = generationWhenVerified,
            MaxUtilization = verdict.MaxEta,
            GoverningCheck = verdict.Governing,
            Feasibility = verdict.Feasibility,
            Verification = verification,
        };
    }
}
