using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using static ZalroNo.Section.NumericExtensions.UnitsNetExtensions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The torsion section properties of one rectangular subsection of the concrete section.
/// </summary>
/// <param name="Rectangle">The subsection these values belong to.</param>
/// <param name="J_t">The torsional stiffness of the rectangle.</param>
/// <param name="A_k">The area enclosed by the shear flow.</param>
/// <param name="t_ef">The effective wall thickness of the rectangle.</param>
/// <param name="u_k">The centreline perimeter of the shear flow.</param>
/// <param name="C">The torsion coefficient of the rectangle.</param>
public sealed record TorsionSubSectionGeometry(
  TorsionSubSection Rectangle,
  CalcValue<Volume> J_t,
  CalcValue<Area> A_k,
  CalcValue<Length> t_ef,
  CalcValue<Length> u_k,
  CalcValue<AreaMomentOfInertia> C);

/// <summary>
/// The rectangular subsections of an axis-aligned concrete section. The exterior ring is scanned into horizontal
/// bands between its distinct corner heights, and vertically adjacent bands of the same horizontal extent are merged
/// into strips. When a link cage wraps a column that every band at the cage's height spans, that column becomes a
/// single strip and the parts of those bands outside it remain separate subsections.
/// </summary>
public static class TorsionSubSections
{
  /// <summary>
  /// Coordinate tolerance, in metres. Two coordinates within 1e-9 m of each other are treated as equal.
  /// </summary>
  internal const double ToleranceM = 1e-9;

  /// <summary>
  /// Decomposes the concrete section into its rectangular subsections, ordered by their lower edge and then their
  /// left edge when a wrapped column is found. Returns null when the section forms more than one silhouette loop,
  /// has fewer than four exterior points, has an edge that runs along neither axis, or cannot be cut into bands.
  /// </summary>
  public static ImmutableArray<TorsionSubSection>? Of(
    CPGeom concrete,
    IReadOnlyList<Point> reinforcementCentroids,
    LinkCageOutline? cage)
  {
    if (concrete.SilhouetteLoops(reinforcementCentroids).Count > 1)
      return null;

    List<Point> ring = concrete.ExteriorPoints;
    // Four points is the fewest that can enclose a rectangle.
    if (ring.Count < 4 || !IsAxisAligned(ring))
      return null;

    List<TorsionSubSection>? bands = Bands(ring);
    if (bands is null)
      return null;

    // The wrapped column already covers every level, so it is added after merging and is not
    // merged itself.
    if (cage is LinkCageOutline outline && WrappedColumn(bands, outline) is var (wrapped, rest))
      return [.. MergeVertically(rest).Append(wrapped).OrderBy(r => r.MinY.Meters).ThenBy(r => r.MinX.Meters)];

    return MergeVertically(bands);
  }

  /// <summary>
  /// The column inside the link cage as one strip, together with the remaining bands: those not crossing the cage
  /// unchanged, and the parts of the crossing bands to the left and right of the column. Returns null when no band
  /// spans the cage's width or when some band height at the cage's level is not spanned.
  /// </summary>
  private static (TorsionSubSection Wrapped, List<TorsionSubSection> Remaining)? WrappedColumn(List<TorsionSubSection> bands, LinkCageOutline cage)
  {
    // The cage is given in millimetres, and the bands are in metres.
    double left = cage.Left_mm / 1000d;
    double right = cage.Right_mm / 1000d;
    double bottom = cage.Bottom_mm / 1000d;
    double top = cage.Top_mm / 1000d;

    // The overlap must exceed the tolerance, so bands that only touch the cage's top or bottom are
    // not counted.
    List<TorsionSubSection> crossing = [.. bands.Where(b => b.MinY.Meters < top - ToleranceM && b.MaxY.Meters > bottom + ToleranceM)];
    List<TorsionSubSection> holding = [.. crossing.Where(b => b.MinX.Meters <= left + ToleranceM && b.MaxX.Meters >= right - ToleranceM)];
    // Every band height crossing the cage must have a band spanning the cage's width, or no single
    // column exists.
    int levels = crossing.Select(b => b.MinY.Meters).Distinct().Count();
    if (holding.Count == 0 || holding.Count != levels)
      return null;

    // The column takes the narrowest x-extent and the full height of the holding bands, e.g. bands
    // 0–0.6 m and 0.1–0.5 m give a column from 0.1 to 0.5 m.
    double minX = holding.Max(b => b.MinX.Meters);
    double maxX = holding.Min(b => b.MaxX.Meters);
    double minY = holding.Min(b => b.MinY.Meters);
    double maxY = holding.Max(b => b.MaxY.Meters);
    var wrapped = new TorsionSubSection(
      (maxX - minX).Meters(),
      (maxY - minY).Meters(),
      minX.Meters(),
      minY.Meters());

    List<TorsionSubSection> rest = [.. bands.Where(b => !holding.Contains(b))];
    foreach (TorsionSubSection band in holding)
    {
      // Leftovers narrower than the tolerance are dropped. In the example, each band leaves 0.1 m
      // at the left and 0.1 m at the right, with the right part starting at 0.5 m.
      if (minX - band.MinX.Meters > ToleranceM)
        rest.Add(band with { Width = (minX - band.MinX.Meters).Meters() });
      if (band.MaxX.Meters - maxX > ToleranceM)
        rest.Add(band with { Width = (band.MaxX.Meters - maxX).Meters(), MinX = maxX.Meters() });
    }

    return (wrapped, rest);
  }

  /// <summary>
  /// Whether every edge runs along x or y.
  /// </summary>
  private static bool IsAxisAligned(List<Point> ring)
  {
    for (int j = 0; j < ring.Count; j++)
    {
      Point a = ring[j];
      // The modulo closes the ring with the last-to-first edge.
      Point b = ring[(j + 1) % ring.Count];
      if (Math.Abs(a.X.Meters - b.X.Meters) > ToleranceM && Math.Abs(a.Y.Meters - b.Y.Meters) > ToleranceM)
        return false;
    }

    return true;
  }

  /// <summary>
  /// One band per solid run between each distinct corner height of the ring and the next one up, read at the
  /// midheight of that interval. Returns null when a midheight cannot be read or no band results.
  /// </summary>
  private static List<TorsionSubSection>? Bands(List<Point> ring)
  {
    List<double> ys = [.. ring.Select(p => p.Y.Meters).OrderBy(y => y)];
    var bands = new List<TorsionSubSection>();
    for (int j = 0; j < ys.Count - 1; j++)
    {
      double lower = ys[j], upper = ys[j + 1];
      // Repeated corner heights give empty intervals.
      if (upper - lower <= ToleranceM)
        continue;

      // Sampling at midheight keeps the scan line off every corner height, so only vertical edges
      // that span the whole interval are cut.
      List<(double Left, double Right)>? runs = SolidRunsAt(ring, (lower + upper) / 2);
      if (runs is null)
        return null;

      bands.AddRange(runs.Select(run => new TorsionSubSection((run.Right - run.Left).Meters(), (upper - lower).Meters(), run.Left.Meters(), lower.Meters())));
    }

    return bands.Count is 0 ? null : bands;
  }

  /// <summary>
  /// The concrete runs at the given height, as left and right extents left to right.
  /// </summary>
  private static List<(double Left, double Right)>? SolidRunsAt(List<Point> ring, double y)
  {
    var crossings = new List<double>();
    for (int j = 0; j < ring.Count; j++)
    {
      Point from = ring[j], to = ring[(j + 1) % ring.Count];
      if (y <= Math.Min(from.Y.Meters, to.Y.Meters) || y >= Math.Max(from.Y.Meters, to.Y.Meters))
        continue;

      // Only vertical edges reach this point, so the start X is the edge's X.
      crossings.Add(from.X.Meters);
    }

    // An odd count means the scan line does not enter and leave the ring in pairs.
    if (crossings.Count is 0 || crossings.Count % 2 is not 0)
      return null;

    // After sorting, crossings pair up as enter and exit, left to right.
    crossings.Sort();
    List<(double Left, double Right)> runs = [];
    for (int j = 0; j + 1 < crossings.Count; j += 2)
      if (crossings[j + 1] - crossings[j] > ToleranceM)
        runs.Add((crossings[j], crossings[j + 1]));

    return runs.Count is 0 ? null : runs;
  }

  /// <summary>
  /// Joins vertical neighbours with the same left edge and width into single strips.
  /// </summary>
  private static ImmutableArray<TorsionSubSection> MergeVertically(List<TorsionSubSection> bands)
  {
    var strips = new List<TorsionSubSection>();
    // Sorting by lower edge means the strip below is already built when a band arrives. For
    // example, a 0.3 m band at y 0 and a 0.2 m band at y 0.3 with the same extent become one 0.5 m
    // strip.
    foreach (TorsionSubSection band in bands.OrderBy(b => b.MinY.Meters).ThenBy(b => b.MinX.Meters))
    {
      int above = strips.FindIndex(m =>
        Math.Abs(m.MinX.Meters - band.MinX.Meters) <= ToleranceM &&
        Math.Abs(m.Width.Meters - band.Width.Meters) <= ToleranceM &&
        Math.Abs(m.MaxY.Meters - band.MinY.Meters) <= ToleranceM);
      if (above >= 0)
        strips[above] = strips[above] with { Height = strips[above].Height + band.Height };
      else
        strips.Add(band);
    }

    return [.. strips];
  }
}
