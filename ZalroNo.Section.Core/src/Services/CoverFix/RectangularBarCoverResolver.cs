/*
 * Adapts a straight panel to the bar-cover resolver contract: clear cover is read from the stored
 * concrete surface, while movability and target-cover placement go to CoverFixService with the
 * stored rectangular span.
 */
namespace ZalroNo.Section.Core.Services.CoverFix;

using ZalroNo.Section.Core.Validation;

/// <summary>
/// The resolver for a straight panel's reinforcement: the concrete surface's own clear-cover measure
/// and its rectangular line range.
/// </summary>
public sealed class RectangularBarCoverResolver : IBarCoverResolver
{
    private readonly ConcreteSurface _surface;
    private readonly CoverFixDomain.RectangularSpan _span;

    public RectangularBarCoverResolver(ConcreteSurface surface, CoverFixDomain.RectangularSpan span)
    {
        _surface = surface;
        _span = span;
    }

    /// <summary>
    /// The span plays no part in this measure; only the surface answers it.
    /// </summary>
    public double GetMinClearCover(double xMm, double yMm, double diameterMm) => _surface.Clearance_mm(xMm, yMm, diameterMm);

    public BarCoverMovability MovabilityAt(double xMm, double yMm, double diameterMm, double targetCoverMm)
        => CoverFixService.MovabilityOf(diameterMm, xMm, yMm, targetCoverMm, _span);

    /// <summary>
    /// Only the span, not the surface, is passed on, so placement is judged against the rectangular
    /// line range.
    /// </summary>
    public CoverPlacement ResolveForTargetCover(OccupancyDisk piece, double targetCoverMm, IReadOnlyList<OccupancyDisk> otherPieces)
        => CoverFixService.ResolveForTargetCover(piece, targetCoverMm, _span, otherPieces);
}
