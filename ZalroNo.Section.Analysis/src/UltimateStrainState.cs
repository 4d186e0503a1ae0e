using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The strain state at which an ultimate flexure analysis converged: the neutral axis orientation
/// <see cref="Theta"/>, its depth <see cref="DepthNA"/>, the concrete's ultimate strain
/// <see cref="ConcreteUltimateStrain"/>, the governing <see cref="Pivot"/>, and the per-bar
/// <see cref="Reinforcement">reinforcement strain states</see>.
/// </summary>
public sealed record UltimateStrainState(
    Angle Theta,
    Length DepthNA,
    double ConcreteUltimateStrain,
    UltimatePivot Pivot,
    Length EffectiveDepthToExtremeTensionReinforcement,
    IReadOnlyList<ReinforcementStrainState> Reinforcement)
{
    /// <summary>
    /// The converged extreme-fibre strain — the pivot plane's, whatever the pivot:
    /// <see cref="ConcreteUltimateStrain"/> at concrete crushing, otherwise the pivot's own
    /// extreme-fibre strain.
    /// </summary>
    public double ExtremeFibreStrain => Pivot switch
    {
        UltimatePivot.ConcreteCrushing => ConcreteUltimateStrain,
        UltimatePivot.FullyCompressed fullyCompressed => fullyCompressed.ExtremeFibreStrain,
        UltimatePivot.ReinforcementStrainLimit strainLimit => strainLimit.ExtremeFibreStrain,
    };
}

/// <summary>
/// One bar's state at the converged strain plane.
/// </summary>
/// <param name="Centroid">The bar's centroid in global section coordinates.</param>
/// <param name="ReinforcementArea">The bar's cross-sectional area.</param>
/// <param name="Strain">The bar's strain — negative in tension.</param>
/// <param name="YieldStrain">The bar's yield strain.</param>
/// <param name="Element">The reinforcement element the bar belongs to.</param>
public readonly record struct ReinforcementStrainState(Point Centroid, Area ReinforcementArea, double Strain,
                                                       double YieldStrain, ReinforcementElement Element)
{
    /// <summary>
    /// The capping strain magnitude of the bar, if any; the bar is at its cap when
    /// <c>Strain ≤ -AnchorageCapStrain</c>.
    /// </summary>
    public double? AnchorageCapStrain { get; init; }

    /// <summary><c>true</c> when the bar's tensile strain has reached <see cref="AnchorageCapStrain"/>.</summary>
    public bool AtAnchorageCap => AnchorageCapStrain is double anchorageCapStrain
        && Strain <= -anchorageCapStrain;

    /// <summary>
    /// The bar's limiting tensile strain magnitude, if any.
    /// </summary>
    public required double? StrainLimit { get; init; }

    /// <summary><c>true</c> when the bar's tensile strain has reached <see cref="StrainLimit"/>,
    /// within a small relative tolerance.</summary>
    public bool AtStrainLimit => StrainLimit is double strainLimit
        && -Strain >= strainLimit * (1.0 - StrainLimitTolerance);

    /// <summary>
    /// The relative tolerance with which a bar's strain is compared with its limit.
    /// </summary>
    private const double StrainLimitTolerance = 1.0e-9;
}

/// <summary>
/// A tension face of the section: a reference line at the section's extreme local fibre, either the top or
/// the bottom one.
/// </summary>
public readonly record struct TensionFace(Length LocalY, bool IsTopLocalFibre)
{
    /// <summary>The face line translated by <paramref name="depth"/> toward the neutral axis.</summary>
    public Length At(Length depth) => IsTopLocalFibre ? LocalY - depth : LocalY + depth;

    /// <summary>
    /// The perpendicular distance from a point to the tension-face line.
    /// </summary>
    public Length DepthOf(Point point, Angle theta) =>
        Length.FromMillimeters(Math.Abs(point.ToLocal(theta).Y.Millimeters - LocalY.Millimeters));

    /// <summary>The extreme-tension face at the bottom local fibre.</summary>
    public static TensionFace Bottom(ConcreteSection section) => Vertical(section, isTop: false);

    /// <summary>The extreme-tension face at the top local fibre.</summary>
    public static TensionFace Top(ConcreteSection section) => Vertical(section, isTop: true);

    // Extreme fibre in local coordinates at θ = 0: the top face is the extreme fibre's Y, the
    // bottom face lies the returned offset below it.
    private static TensionFace Vertical(ConcreteSection section, bool isTop)
    {
        (Point extremeFibre, Length polarOffset) =
            ConcreteSection.CalculateExtremeFibre_Local(section.Points, Angle.Zero);
        // The top face moves toward the neutral axis by subtracting a depth and the bottom face by
        // adding one. For example, an extreme Y of 300 mm with an offset of 500 mm puts the bottom
        // face at −200 mm, and At(50 mm) then gives −150 mm.
        return isTop ? new TensionFace(extremeFibre.Y, true) : new TensionFace(extremeFibre.Y - polarOffset, false);
    }
}
