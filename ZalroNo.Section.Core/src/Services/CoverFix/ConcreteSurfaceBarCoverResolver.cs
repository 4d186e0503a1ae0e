using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// The cover sweep's rule, given from outside rather than taken on faith from the mapping it replaced. Each consumer
/// owes the sweep its own constructions — what a piece's outer face is, what it may not encroach on, what to do when a
/// bar cannot stand anywhere — and a constructions block cannot say which rule it is wearing. A rule that must match
/// a mapping's decisions must be read from that mapping, by its own authority.
/// </summary>
public sealed class ConcreteSurfaceBarCoverResolver(CoverFixDomain.ConcreteOutline domain) : IBarCoverResolver
{
    /// <summary>
    /// Clearance depends on both where the bar sits and its diameter, so the same bar can owe
    /// different cover at different points.
    /// </summary>
    public double GetMinClearCover(double xMm, double yMm, double diameterMm) =>
        domain.Regions.Surface.Clearance_mm(xMm, yMm, diameterMm);

    /// <summary>
    /// MovabilityOf takes the diameter first and the coordinates after, unlike this method's own
    /// parameter order.
    /// </summary>
    public BarCoverMovability MovabilityAt(double xMm, double yMm, double diameterMm, double targetCoverMm) =>
        CoverFixService.MovabilityOf(diameterMm, xMm, yMm, targetCoverMm, domain);

    /// <summary>
    /// This uses the same outline as MovabilityAt, so a piece judged movable is resolved against
    /// the same surface.
    /// </summary>
    public CoverPlacement ResolveForTargetCover(
        OccupancyDisk piece,
        double targetCoverMm,
        IReadOnlyList<OccupancyDisk> otherPieces) =>
        CoverFixService.ResolveForTargetCover(piece, targetCoverMm, domain, otherPieces);
}
