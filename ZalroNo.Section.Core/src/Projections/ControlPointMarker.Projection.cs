using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Projections;

/// <summary>The three envelope axes that will be drawn, in the orientation they will be plotted in (a contract
/// between this projection and the view that renders it). The constant one is a bending moment in both
/// curves: Mxn keeps Mx, and the My shape views M1 as M2 (MyNAnalysis copies M1 into M2), so the shape
/// engine and the bending test see the same number.</summary>
/// <remarks>The bending axes carry just the unit, never a label: the axis itself already names the plane
/// ("Mx"/"My") and which moment is drawn on it, so a second caption in the logbook's words ("Bending (with
/// compression)") would state the same thing a third time. What the verdict reasons add is the figure passing
/// through this point, which the bare plane letter cannot say ("Mx = 420.000 kNm, N = 0.000 kN").</remarks>
public sealed record InteractionChartAxes(
    EnvelopeChartAxis MomentH,
    EnvelopeChartAxis MomentV,
    EnvelopeChartAxis Axial);

/// <summary>
/// The markers an interaction chart plots, from the curves and the two directions in question. Pure;
/// the chart view draws them and owns nothing about what they mean.
/// </summary>
public static class ControlPointMarkerProjection {
    /// <summary>A tip's moments are the test's own residual that clears its tolerance (0.1 kNm), so a tip short
    /// of <i>this</i> share of the curve's own moment scale carries no moment worth quoting beside the force
    /// — and reading them would be the test's tolerance restated as a claim the point fails to support.</summary>
    private const double ConcentricMomentFraction = 1.0e-6;

    /// <summary>
    /// The Mxn chart's markers. Plots Mx (the curve's own axis); the companion Mx_t, Mx_c are not interaction
    /// distances and the chart has no field for them.
    /// </summary>
    public static IReadOnlyList<ControlPointMarker> ForMxN(InteractionCurves curves, InteractionChartAxes axes) =>
        ForMomentAxial(curves, curves.MxN, tip => tip.Mx_kNm, axes.MomentH, axes);

    /// <summary>The Mxn chart's markers on the Myn shape's axes: M2 as a moment.</summary>
    public static IReadOnlyList<ControlPointMarker> ForMyN(InteractionCurves curves, InteractionChartAxes axes) =>
        ForMomentAxial(curves, curves.MyN, tip => tip.My_kNm, axes.MomentV, axes);

    /// <summary>The biaxial panel's markers: every vertex is a state's own point (the perimeter carries the
    /// states), so a marker placed on a vertex is a point the chart's states can be hovered at.</summary>
    public static IReadOnlyList<ControlPointMarker> ForMxMy(InteractionCurves curves) => Array.Empty<ControlPointMarker>();

    /// <summary>
    /// The Mxn slice's marker over the detail view's three CDCs: Mx against N, with My held at the slice's
    /// own depth. That moment is the only moment the slice holds, so the verdict-state reasons here are its
    /// own thresholds (axial tip and balanced at My = 0) rather than the full surface's — the two markers
    /// naming "the axial tip" are two different points on two applied-load lines, and the chart stubs the
    /// surface's own on purpose because the slice has no Mx there to plot.
    /// </summary>
    public static IReadOnlyList<ControlPointMarker> ForMxN(LoadCaseSlice slice, InteractionChartAxes axes) =>
        ForSlice(slice.MxNControlPoints, p => p.M_kNm, p => p.N_kN, p => p.State, (p, state) =>
            EnvelopeHoverCardProjection.Rows(axes.MomentH, p.M_kNm, axes.Axial, p.N_kN, state),
            held: axes.MomentV, slice.SliceMy_kNm);

    /// <summary>The Myn slice's marker over its two CDCs, along Mx (nothing in Myn bends about the Y axis).</summary>
    public static IReadOnlyList<ControlPointMarker> ForMyN(LoadCaseSlice slice, InteractionChartAxes axes) =>
        ForSlice(slice.MyNControlPoints, p => p.M_kNm, p => p.N_kN, p => p.State, (p, state) =>
            EnvelopeHoverCardProjection.Rows(axes.MomentV, p.M_kNm, axes.Axial, p.N_kN, state),
            held: axes.MomentH, slice.SliceMx_kNm);

    /// <summary>The Mxmy slice's marker over its single CDC. The held value is the slice's axial load (Mx over
    /// My at a held N), and the tips and the balanced state carry N-specific reasons the panel's classifier
    /// would contradict, hence the plane's own.</summary>
    public static IReadOnlyList<ControlPointMarker> ForMxMy(LoadCaseSlice slice, InteractionChartAxes axes) =>
        ForSlice(slice.MxMyControlPoints, p => p.Mx_kNm, p => p.My_kNm, p => p.State, (p, state) =>
            EnvelopeHoverCardProjection.Rows(axes.MomentH, p.Mx_kNm, axes.MomentV, p.My_kNm, state),
            held: axes.Axial, slice.SliceN_kN);

    /// <summary>
    /// Shared by the three slice charts. Points come out in input order, and only points whose
    /// state names a marker kind produce a marker.
    /// </summary>
    private static IReadOnlyList<ControlPointMarker> ForSlice<TPoint>(
        IReadOnlyList<TPoint> controlPoints,
        Func<TPoint, double> x, Func<TPoint, double> y,
        Func<TPoint, EnvelopePointState> state, Func<TPoint, EnvelopePointState, IReadOnlyList<EnvelopeHoverRow>> rows,
        EnvelopeChartAxis held, double heldValue)
    {
        var markers = new List<ControlPointMarker>(controlPoints.Count);
        foreach (TPoint point in controlPoints)
        {
            // The same state object feeds both the kind test and the hover rows, so the card and
            // the marker always agree.
            EnvelopePointState pointState = state(point);
            // A point with no verdict state is an unannotated interior point and is skipped.
            if (pointState is null) continue;
            if (MarkerKindOf(pointState.ControlPoint) is not { } kind) continue;
            string explanation = ControlPointCopy.Explanation(kind);
            // A truncation limit on a slice depends on the held value. Its explanation therefore
            // names the held axis and that value, in the form label, design value, unit.
            if (kind == EnvelopeControlPointKind.TruncationExtreme)
                explanation += " " + ControlPointCopy.SliceLimitNote(
                    held.Label, DisplayFormat.AsDesignValue(heldValue) + " " + held.Unit);
            markers.Add(new ControlPointMarker(
                kind, x(point), y(point), ControlPointCopy.Name(kind),
                rows(point, pointState), explanation, pointState.ReplayKey));
        }

        return markers;
    }

    /// <summary>
    /// Markers come out in a fixed order: compression tip first, then the curve's annotated points
    /// in curve order, then the tension tip.
    /// </summary>
    private static IReadOnlyList<ControlPointMarker> ForMomentAxial(
        InteractionCurves curves,
        IReadOnlyList<InteractionPoint> curve,
        Func<PureAxialTip, double> plotted,
        EnvelopeChartAxis momentAxis,
        InteractionChartAxes axes)
    {
        // The largest absolute moment on the curve is the scale for the concentric test. An empty
        // curve gives 0, so any nonzero tip moment is then quoted. For example, a curve peak of
        // 420 kNm gives a threshold of 4.2e-4 kNm, so a tip moment of 0.0003 kNm is dropped and
        // 0.001 kNm is quoted.
        double scale = curve.Count == 0 ? 0.0 : curve.Max(p => Math.Abs(p.M_kNm));

        var markers = new List<ControlPointMarker>(8);
        PureAxialTip? squashTip = curves.SquashTip;
        // The squash tip is the only compression-tip marker, because MarkerKindOf maps
        // PureCompression to null. A curve point with that state therefore never duplicates it.
        if (squashTip is not null) markers.Add(TipMarker(EnvelopeControlPointKind.CompressionTip, squashTip, plotted(squashTip), momentAxis, axes, scale));

        foreach (InteractionPoint point in curve)
        {
            EnvelopePointState? state = point.State;
            if (state is null) continue;
            // Points whose state has no marker kind, such as PureCompression or no control point,
            // are skipped.
            if (MarkerKindOf(state.ControlPoint) is not { } kind) continue;
            markers.Add(new ControlPointMarker(
                kind, point.M_kNm, point.N_kN, ControlPointCopy.Name(kind),
                EnvelopeHoverCardProjection.Rows(momentAxis, point.M_kNm, axes.Axial, point.N_kN, state),
                ControlPointCopy.Explanation(kind), state.ReplayKey));
        }

        PureAxialTip? tensionTip = curves.TensionTip;
        if (tensionTip is not null) markers.Add(TipMarker(EnvelopeControlPointKind.TensionTip, tensionTip, plotted(tensionTip), momentAxis, axes, scale));

        return markers;
    }

    /// <summary>The marker kind a curve point's verdict state names, or null for an interior point with nothing
    /// to annotate.</summary>
    private static EnvelopeControlPointKind? MarkerKindOf(EnvelopeControlPoint state) => state switch
    {
        EnvelopeControlPoint.Balanced               => EnvelopeControlPointKind.Balanced,
        EnvelopeControlPoint.PureBending            => EnvelopeControlPointKind.PureBending,
        EnvelopeControlPoint.TendonDecompression    => EnvelopeControlPointKind.TendonDecompression,
        EnvelopeControlPoint.TruncationExtreme      => EnvelopeControlPointKind.TruncationExtreme,
        EnvelopeControlPoint.PureCompression        => null,
        null                                        => null,
    };

    /// <summary>A tip is a point the saw pass stopped on, not a section: its state names no combination, so the
    /// markers the sections are hovered at do not contain it and the card names it by what it is.</summary>
    private static ControlPointMarker TipMarker(
        EnvelopeControlPointKind kind,
        PureAxialTip tip,
        double moment_kNm,
        EnvelopeChartAxis momentAxis,
        InteractionChartAxes axes,
        double momentScale)
    {
        // Both moments are tested, not just the plotted one. A tip on the Mxn chart can still
        // quote a residual My, and the reverse.
        var accompanying = new List<string>(2);
        if (Math.Abs(tip.Mx_kNm) > ConcentricMomentFraction * momentScale)
            accompanying.Add(Quoted(axes.MomentH, tip.Mx_kNm));
        if (Math.Abs(tip.My_kNm) > ConcentricMomentFraction * momentScale)
            accompanying.Add(Quoted(axes.MomentV, tip.My_kNm));

        // Empty parts are filtered out, so a tip without a fully plastic force adds no stray
        // separator. The same holds for any copy call that returns an empty string.
        string explanation = string.Join(" ", new[]
        {
            ControlPointCopy.Explanation(kind),
            accompanying.Count == 0
                ? "Moments are measured about the elastic centroid, and this force acts through it, so it carries no moment at all."
                : ControlPointCopy.AccompanyingMomentNote(accompanying),
            tip.FullyPlasticN_kN is { } fullyPlastic
                ? ControlPointCopy.AxialTipDisclosure(tip.N_kN, fullyPlastic, axes.Axial.Unit)
                : "",
        }.Where(part => part.Length > 0));

        // The plotted moment comes from the caller's selector, Mx for Mxn and My for Myn. The
        // tip's other moment appears only in the explanation.
        return new ControlPointMarker(
            kind, moment_kNm, tip.N_kN, ControlPointCopy.Name(kind),
            EnvelopeHoverCardProjection.Rows(momentAxis, moment_kNm, axes.Axial, tip.N_kN, tip.State),
            explanation, tip.Replay);
    }

    private static string Quoted(EnvelopeChartAxis axis, double value) =>
        $"{axis.Label} = {DisplayFormat.AsDesignValue(value)} {axis.Unit}";
}
