using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
///     One subdivision of the compression block along the assumed-NA line — the strip studied in Figure 3.2.
///     The band sits at its tension face normally, at its middle face when a tendon crosses it
///     (CL 3.1.7(4)), and the cut locus is the band's continuous depth.
/// </summary>
public readonly record struct TensionBand(Angle Theta, TensionFace Face, Length Depth)
{
    /// <summary>1 µm — well below any engineering depth, well above floating-point dust.</summary>
    public static readonly Length EdgeTolerance = Length.FromMicrometers(1);

    /// <summary>50 percent</summary>
    public const double MidDepthShare = 0.5d;

    /// <summary>
    /// The centroid is rotated into the band's frame by Theta first; only its local Y decides
    /// whether the band holds it.
    /// </summary>
    public bool Holds(Point centroid) => HoldsAtLocalY(centroid.ToLocal(Theta).Y);

    public bool HoldsAtLocalY(Length localY) => Holds(DepthFromFaceAtLocalY(localY), Depth);

    public Length DepthFromFace(Point centroid) => DepthFromFaceAtLocalY(centroid.ToLocal(Theta).Y);

    /// <summary>
    /// Depth grows into the band from its face: downward for a top fibre, upward otherwise.
    /// Example: a top face at local Y 200 mm and a centroid at 150 mm gives a depth of 50 mm.
    /// </summary>
    private Length DepthFromFaceAtLocalY(Length localY) =>
        Face.IsTopLocalFibre
            ? Face.LocalY - localY
            : localY - Face.LocalY;

    /// <summary>A continuous depth is a band, its two edges a 1 µm grace either side.</summary>
    public static bool Holds(Length depthFromFace, Length bandDepth) =>
        depthFromFace >= -EdgeTolerance && depthFromFace <= bandDepth + EdgeTolerance;
}
