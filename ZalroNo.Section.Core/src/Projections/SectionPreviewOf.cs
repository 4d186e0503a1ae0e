using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The one reading of a design's placed layout into section-figure geometry, so the tab preview
/// and the Proposals page cannot draw the same geometry two ways.
/// </summary>
public sealed record ProposalSectionPreview(
    GeometryState Geometry,
    IReadOnlyList<BarDisplayData> Bars,
    StirrupDisplayData? Stirrups)
{
    /// <summary>
    /// Nominal cover comes from the state the proposal was verified under, not the live application
    /// state, so the preview matches the check it was ranked on. Geometry is the candidate's, so a
    /// resizing proposal draws at its new size.
    /// </summary>
    public static ProposalSectionPreview Of(DesignProposal proposal) =>
        new(proposal.Candidate.Geometry,
            SectionPreviewOf.Bars(proposal.Candidate.Reinforcement),
            SectionPreviewOf.Stirrups(proposal.Candidate.Stirrups, proposal.Verification.Inputs.State));
}

public static class SectionPreviewOf
{
    /// <summary>
    /// Only position and diameter carry over. Order follows the reinforcement's own bar order, and
    /// an empty bar set gives an empty list.
    /// </summary>
    public static IReadOnlyList<BarDisplayData> Bars(ReinforcementState reinforcement) =>
        reinforcement.Bars.Select(b => new BarDisplayData(b.X, b.Y, b.Diameter)).ToList();

    /// <summary>
    /// Section-figure geometry for a layout's pretension strands, in the same continuous
    /// x/y-from-centroid space <see cref="Bars"/> uses. The derivation is the layout's own
    /// <see cref="PrestressLayout.ResolvePlacements(double)"/>; this is only its draw shape.
    /// </summary>
    public static ImmutableArray<StrandDisplayData> Strands(PrestressLayout layout, double width_mm) =>
        ImmutableCollectionsMarshal.AsImmutableArray(
            layout.ResolvePlacements(width_mm)
                .Select(p => new StrandDisplayData(p.X, p.Y, p.Area_mm2))
                .ToArray());

    /// <summary>
    /// The stirrup set, or null when disabled: the proposal's transverse geometry belongs in
    /// section visualization.
    /// </summary>
    public static StirrupDisplayData? Stirrups(StirrupState? stirrups, ApplicationState state) =>
        stirrups is not null && stirrups.IsEnabled
            ? new StirrupDisplayData(
                IsEnabled: true,
                Diameter: stirrups.Diameter,
                Legs: Visualization.StirrupLegs.Of(stirrups),
                BendDiameter: stirrups.BendDiameter,
                Cover: stirrups.Cover,
                RequiredLinkCoverMm: Validation.ReinforcementOccupancy.NominalCover_mm(state))
            : null;
}
