using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Projections;

/// <summary>One point on a capacity envelope curve, with the design state behind it, its
/// envelope branch when it has one, and the arc it belongs to.</summary>
public sealed record EnvelopeCurvePoint(
    double X,
    double Y,
    EnvelopePointState State,
    EnvelopeBranch? Branch = null,
    int Arc = 0);

/// <summary>A hover snap result: the snapped point and its index on its curve.</summary>
public sealed record EnvelopeHoverHit(int Index, EnvelopeCurvePoint Point);

/// <summary>
/// The capacity chart's three curves as hover-snap points, together with the reader for the
/// strain profiles of their points.
/// </summary>
public sealed record EnvelopeHoverCurves(
    IReadOnlyList<EnvelopeCurvePoint> MxN,
    IReadOnlyList<EnvelopeCurvePoint> MyN,
    IReadOnlyList<EnvelopeCurvePoint> MxMy,
    EnvelopeStrainProfileReader? Profiles = null)
{
    /// <summary>
    /// These are three empty curves with Profiles left null, so hover never snaps to a point. One
    /// instance is shared, since its empty arrays cannot change.
    /// </summary>
    public static readonly EnvelopeHoverCurves None = new(
        Array.Empty<EnvelopeCurvePoint>(), Array.Empty<EnvelopeCurvePoint>(),
        Array.Empty<EnvelopeCurvePoint>());

    /// <summary>The interaction diagram's curves as hover-snap points.</summary>
    public static EnvelopeHoverCurves From(InteractionCurves curves) => new(
        EnvelopeHoverSnap.Curve(curves.MxN),
        EnvelopeHoverSnap.Curve(curves.MyN),
        EnvelopeHoverSnap.Curve(curves.MxMy),
        curves.StrainProfiles);

    /// <summary>
    /// This has the same shape as the interaction-diagram overload. Each curve goes through
    /// EnvelopeHoverSnap.Curve, and the slice's own profile reader comes along.
    /// </summary>
    public static EnvelopeHoverCurves From(LoadCaseSlice slice) => new(
        EnvelopeHoverSnap.Curve(slice.MxN),
        EnvelopeHoverSnap.Curve(slice.MyN),
        EnvelopeHoverSnap.Curve(slice.MxMy),
        slice.Profiles);
}
