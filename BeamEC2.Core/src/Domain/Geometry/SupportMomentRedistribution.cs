/*
 * Decides, for each support of a continuous beam, whether that support's moment redistribution
 * factor applies, and uses 1.0 where it does not. The supports are taken in order as each span's
 * left support followed by the last span's right support, so n spans give n+1 supports.
 * supportIndex must be within that range.
 */
namespace BeamEC2.Core.Domain.Geometry;

public static class SupportMomentRedistribution
{
    public static bool CanRedistribute(IReadOnlyList<Span> spans, int supportIndex)
    {
        var supports = Supports(spans);
        var support = supports[supportIndex];
        var isEndSupport = supportIndex == 0 || supportIndex == supports.Count - 1;
        var neighbours = new[] { supportIndex - 1, supportIndex + 1 }
            .Where(i => i >= 0 && i < supports.Count)
            .Select(i => supports[i]);
        // Support i joins span i-1 at that span's right end and span i at its left end. An end
        // support has only one of the two, and the missing one is null.
        double?[] connectedEndRigidities =
        [
            supportIndex > 0 ? spans[supportIndex - 1].RightEndConnectionRigidityRatio : null,
            supportIndex < spans.Count ? spans[supportIndex].LeftEndConnectionRigidityRatio : null
        ];
        var connectedRigidities = connectedEndRigidities.OfType<double>().ToList();
        // A support that restrains rotation needs at least one connection with a ratio above zero.
        // Any other support needs every connection to be above zero.
        var hasFullyRigidConnections = support.RestrainsRotation
            ? connectedRigidities.Any(rigidity => rigidity > 0)
            : connectedRigidities.All(rigidity => rigidity > 0);

        // The support and each neighbouring support must carry a vertical reaction, and an end
        // support must also restrain rotation.
        return support.CarriesVerticalReaction &&
            neighbours.All(neighbour => neighbour.CarriesVerticalReaction) &&
            (!isEndSupport || support.RestrainsRotation) &&
            hasFullyRigidConnections;
    }

    public static IReadOnlyList<double> EffectiveFactors(IReadOnlyList<Span> spans)
        => Supports(spans)
            .Select((support, index) => CanRedistribute(spans, index)
                ? support.MomentRedistributionFactor
                : 1.0)
            .ToList();

    public static bool IsRedistributed(IReadOnlyList<Span> spans)
        => EffectiveFactors(spans).Any(factor => factor != 1.0);

    /// <summary>
    /// An empty list of spans gives no supports, so EffectiveFactors is empty and IsRedistributed
    /// returns false.
    /// </summary>
    private static IReadOnlyList<Support> Supports(IReadOnlyList<Span> spans)
        => spans.Count == 0
            ? new List<Support>()
            : spans.Select(span => span.LeftSupport).Append(spans[^1].RightSupport).ToList();
}
