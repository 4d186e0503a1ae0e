using System.Globalization;

using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// One strip cut out of the slab, typed in along the slab while seeing it from above:
/// along it from x = 0 to x = L, across it from edge to edge.
/// </summary>
/// <remarks>
/// The faces are checked where it is made — finite, and ordered — so only what is
/// actually a cut can be one.
/// </remarks>
public sealed record PrecastCutBlock
{
    /// <param name="fromX_m">Where it starts along the length, in the longitudinal direction, L=0</param>
    /// <param name="toX_m">Where it stops along the length, in the longitudinal direction, L</param>
    /// <param name="fromLeftEdge_mm">Its left-hand face, in <b>left-hand-edge</b> coordinates: 0 the left edge of
    /// the slab, the slab's width the right</param>
    /// <param name="toLeftEdge_mm">Its right-hand face, in <b>left-hand-edge</b> coordinates: 0 the left edge of
    /// the slab, the slab's width the right</param>
    public PrecastCutBlock(
        double fromX_m,
        double toX_m,
        double fromLeftEdge_mm,
        double toLeftEdge_mm)
    {
        // The faces are checked for being finite first: an infinite one would pass the
        // orderings below.
        if (!new[] { fromX_m, toX_m, fromLeftEdge_mm, toLeftEdge_mm }.All(double.IsFinite))
        {
            // The invariant culture keeps the decimal point in the message whatever the user's
            // culture is.
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture,
                $"A cut block needs finite faces; got x {fromX_m} to {toX_m} m and y {fromLeftEdge_mm} to {toLeftEdge_mm} mm."));
        }

        // A cut of zero length is refused because the end must be strictly larger. No upper bound
        // is checked against the slab length here, so a cut may run past it.
        if (fromX_m < 0 || toX_m <= fromX_m)
        {
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture,
                $"A cut block runs along the slab from x ≥ 0 to a larger x; got {fromX_m} to {toX_m} m."));
        }

        // The slab width is not known here, so the right-hand face is not bounded by it.
        // ReachesAnEdgeOf later treats anything at or past the width as reaching the edge.
        if (fromLeftEdge_mm < 0 || toLeftEdge_mm <= fromLeftEdge_mm)
        {
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture,
                $"A cut block runs across the slab from y ≥ 0 to a larger y; got {fromLeftEdge_mm} to {toLeftEdge_mm} mm."));
        }

        FromX_m = fromX_m;
        ToX_m = toX_m;
        FromLeftEdge_mm = fromLeftEdge_mm;
        ToLeftEdge_mm = toLeftEdge_mm;
    }

    public double FromX_m { get; }

    public double ToX_m { get; }

    public double FromLeftEdge_mm { get; }

    public double ToLeftEdge_mm { get; }

    /// <summary>
    /// The cut as a member's cut block: along the length in metres, across in metres from
    /// the slab's centre line.
    /// </summary>
    public CutBlock ToCutBlockAcross(double slabWidth_mm)
    {
        // Only the across faces move to the centre line and become metres; x is already in metres.
        // For a 1200 mm slab, faces at 100 and 300 mm become -0.5 and -0.3 m.
        return new CutBlock(FromX_m, ToX_m,
            (FromLeftEdge_mm - slabWidth_mm / 2d) / 1000d,
            (ToLeftEdge_mm - slabWidth_mm / 2d) / 1000d);
    }

    /// <summary>
    /// Does the cut reach one of the slab's edges?
    /// </summary>
    public bool ReachesAnEdgeOf(double slabWidth_mm) =>
        FromLeftEdge_mm <= 0 || ToLeftEdge_mm >= slabWidth_mm;

    /// <summary>
    /// Does the cut run the whole length of the slab?
    /// </summary>
    public bool RunsTheLengthOf(double length_m) =>
        FromX_m <= 0 && ToX_m >= length_m;

    /// <summary>
    /// Does the cut take anything out of a strand whose trace is at
    /// <paramref name="fromLeftEdge_mm"/>, at this <paramref name="footprint_mm"/>?
    /// </summary>
    public bool Cuts(double fromLeftEdge_mm, double footprint_mm) =>
        fromLeftEdge_mm - footprint_mm / 2d < ToLeftEdge_mm
        && fromLeftEdge_mm + footprint_mm / 2d > FromLeftEdge_mm;
}
