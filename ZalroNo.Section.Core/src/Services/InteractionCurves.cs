using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using NetTopologySuite.Geometries;
using System.Collections.Generic;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Aggregate result of an <strong>M<sub>x</sub>–M<sub>y</sub>–N</strong> interaction surface
/// generation.
/// </summary>
/// <param name="MxN">
/// The points of the <c>Mx–N</c> interaction curve.
/// </param>
/// <param name="MyN">
/// The points of the <c>My–N</c> interaction curve.
/// </param>
/// <param name="MxMy">
/// One <c>IReadOnlyList&lt;BiaxialPoint&gt;</c> per <c>Mx–My</c> curve.
/// </param>
/// <param name="StrainProfiles">
/// Reader over the strain profiles belonging to the curves, or <c>null</c>.
/// </param>
/// <param name="SquashTip">
/// Typed pure-squash tip of the interaction surface.
/// </param>
/// <param name="TensionTip">
/// Typed pure-tension tip of the interaction surface.
/// </param>
/// <param name="SliceN_kN">
/// The <c>N</c> value the <c>Mx/My</c> curves were evaluated at.
/// </param>
/// <param name="MxMyAxialCapacityMessage">
/// Message describing why no valid <c>{Mx, My}</c> point exists at the given axial load;
/// <c>null</c> in the healthy case.
/// </param>
public sealed record InteractionCurves(
    IReadOnlyList<InteractionPoint> MxN,
    IReadOnlyList<InteractionPoint> MyN,
    IReadOnlyList<IReadOnlyList<BiaxialPoint>> MxMy,
    EnvelopeStrainProfileReader? StrainProfiles,
    PureAxialTip SquashTip,
    PureAxialTip TensionTip,
    double SliceN_kN,
    string? MxMyAxialCapacityMessage)
{
    /// <summary>
    /// The once-cracked counterpart of these curves, or <c>null</c> when none was produced.
    /// </summary>
    public CrackedOutline? OnceCracked { get; init; }
}

/// <summary>
/// Once-cracked interaction curves: one inner list of points per curve for
/// <see cref="MxN"/>, <see cref="MyN"/> and <see cref="MxMy"/>.
/// </summary>
public sealed record CrackedOutline(
    IReadOnlyList<IReadOnlyList<InteractionPoint>> MxN,
    IReadOnlyList<IReadOnlyList<InteractionPoint>> MyN,
    IReadOnlyList<IReadOnlyList<BiaxialPoint>> MxMy);
