using System.Globalization;

using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Pure math for auto-fit of the workspace: finds the largest zoom (within bounds) at which the required objects
/// fit into the viewport once obstacle windows are reserved, and the point of the feasible
/// placement area closest to the viewport center. Unit-agnostic: callers supply positions and rectangles in a
/// common quantity space and convert the result to view coordinates/zoom at the boundary.
/// </summary>
public static partial class SectionFitMath {
  /// <summary>
  /// 60 halvings shrink the bracket to (max − min) / 2^60.
  /// </summary>
  private const int BisectionIterations = 60;

  /// <summary>
  /// Solves the fit for <paramref name="items"/>; falls back to ignoring the obstacles, and if that also fails,
  /// centers the content at Zoom = <paramref name="minZoom"/>.
  /// </summary>
  public static FitResult Solve(
      IReadOnlyList<GatedFitItem> items, IReadOnlyList<Rect2D> obstacles,
      double viewportWidth, double viewportHeight, double canvasWidth, double canvasHeight,
      double breathingPx, double minZoom, double maxZoom) {
    if (items.Count == 0) {
      // With no items there is nothing to fit, so zoom 1 is clamped into the bounds and there is
      // no pan.
      return new FitResult(Math.Clamp(1d, minZoom, maxZoom), 0d, 0d);
    }

    var full = TrySolve(items, obstacles, viewportWidth, viewportHeight, canvasWidth, canvasHeight, breathingPx, minZoom, maxZoom);
    if (full is not null) {
      return full.Value;
    }

    if (obstacles.Count > 0) {
      // Without obstacles, overlays may cover the content, but it still fits the viewport.
      var relaxed = TrySolve(items, [], viewportWidth, viewportHeight, canvasWidth, canvasHeight, breathingPx, minZoom, maxZoom);
      if (relaxed is not null) {
        return relaxed.Value;
      }
    }

    return CenterOverflowing(items, viewportWidth, viewportHeight, canvasWidth, canvasHeight, minZoom);
  }

  private static FitResult? TrySolve(
      IReadOnlyList<GatedFitItem> items, IReadOnlyList<Rect2D> obstacles,
      double vw, double vh, double cw, double ch, double breathing, double minZoom, double maxZoom) {
    if (!IsFeasible(items, obstacles, minZoom, vw, vh, breathing)) {
      return null;
    }
    double zoom;
    if (IsFeasible(items, obstacles, maxZoom, vw, vh, breathing)) {
      zoom = maxZoom;
    } else {
      double low = minZoom;
      double high = maxZoom;
      // Invariant: low is always feasible and high is not. This assumes feasibility only ever
      // changes once as zoom rises.
      for (int i = 0; i < BisectionIterations; i++) {
        double mid = 0.5 * (low + high);
        if (IsFeasible(items, obstacles, mid, vw, vh, breathing)) {
          low = mid;
        } else {
          high = mid;
        }
      }
      // low is the last zoom that passed the check, so the result never exceeds a feasible zoom.
      zoom = low;
    }
    var spans = ComputeSpans(items, zoom);

    // Bail out cleanly if no placement is found at this zoom.
    var placement = ClosestPlacementToCenter(spans, obstacles, vw, vh, breathing);
    if (placement is null) {
      return null;
    }
    var (panContentX, panContentY) = placement.Value;
    return ToFitResult(zoom, spans, panContentX, panContentY, vw, vh, cw, ch);
  }

  /// <summary>
  /// Whether the items, spanned at <paramref name="zoom"/>, have a placement inside the viewport (less the
  /// breathing room) that clears every obstacle.
  /// </summary>
  private static bool IsFeasible(
      IReadOnlyList<GatedFitItem> items, IReadOnlyList<Rect2D> obstacles,
      double zoom, double vw, double vh, double breathing)
    => ClosestPlacementToCenter(ComputeSpans(items, zoom), obstacles, vw, vh, breathing) is not null;

  private static FitResult CenterOverflowing(
      IReadOnlyList<GatedFitItem> items, double vw, double vh, double cw, double ch, double minZoom) {
    var spans = ComputeSpans(items, minZoom);
    // No breathing room or domain applies here, so content wider than the viewport gets a negative
    // pan and overflows on both sides.
    return ToFitResult(minZoom, spans, (vw - spans.Width) / 2d, (vh - spans.Height) / 2d, vw, vh, cw, ch);
  }

  public static string FormatZoomPercentage(double zoom) {
    var percentage = zoom * 100d;
    // The negated comparison sends NaN to the whole-number branch.
    var formatted = !(percentage < 1d)
      ? DisplayFormat.AsDecimals(percentage, 0, 0, CultureInfo.InvariantCulture)
      : DisplayFormat.AsDecimals(percentage, 1, 0, CultureInfo.InvariantCulture);
    // U+202F is a narrow no-break space, which keeps the number and the sign together.
    return formatted + "\u202F%";
  }

  /// <summary>Content-coordinate spans of the items included at <paramref name="zoom"/>.</summary>
  private static Spans ComputeSpans(IReadOnlyList<GatedFitItem> items, double zoom) {
    bool any = false;
    double minX = 0, maxX = 0, minY = 0, maxY = 0;

    void Include(double left, double right, double bottom, double top) {
      if (!any) {
        (minX, maxX, minY, maxY) = (left, right, bottom, top);
        any = true;
        return;
      }

      minX = Math.Min(minX, left);
      maxX = Math.Max(maxX, right);
      minY = Math.Min(minY, bottom);
      maxY = Math.Max(maxY, top);
    }

    foreach (var gated in items) {
      if (!gated.IsIncludedAt(zoom)) {
        continue;
      }

      var item = gated.Item;
      // Anchor positions scale with zoom, but the Left/Right/Bottom/Top extents are added
      // unscaled.
      var sx = item.X * zoom;
      var sy = item.Y * zoom;
      Include(sx - item.Left, sx + item.Right, sy - item.Bottom, sy + item.Top);
    }

    // Using only the anchors keeps the spans from staying all zero when gating excludes every
    // item.
    if (!any) {
      // No item is included at this zoom: fall back to the anchor points of all items.
      foreach (var gated in items) {
        var sx = gated.Item.X * zoom;
        var sy = gated.Item.Y * zoom;
        Include(sx, sx, sy, sy);
      }
    }

    return new Spans(minX, maxX, minY, maxY);
  }

  /// <summary>Inclusive feasible PanContent domain: pan such that [min, max] ⊂ [b, V − b] per axis.</summary>
  private static (double MinX, double MinY, double MaxX, double MaxY) ComputeDomain(
      in Spans spans, double vw, double vh, double breathing)
    => (breathing, breathing, vw - breathing - spans.Width, vh - breathing - spans.Height);

  /// <summary>Per-axis forbidden pan-content windows from obstacles, dilated by the breathing room.</summary>
  private static List<Forbidden> BuildForbidden(in Spans spans, IReadOnlyList<Rect2D> obstacles, double breathing) {
    var result = new List<Forbidden>(obstacles.Count);
    foreach (var obstacle in obstacles) {
      if (obstacle.IsEmpty) {
        continue;
      }

      // A pan p is forbidden when the content [p, p + W] overlaps the obstacle widened by the
      // breathing room, so p lies in (X − b − W, X + Width + b). With X = 100, Width = 50, b = 10
      // and W = 200, that is (−110, 160).
      result.Add(new(
        obstacle.X - breathing - spans.Width,
        obstacle.Y - breathing - spans.Height,
        obstacle.X + obstacle.Width + breathing,
        obstacle.Y + obstacle.Height + breathing));
    }
    return result;
  }

  /// <summary>Closest PanContent to the viewport center that lies in the feasible domain outside every forbidden region; <c>null</c> if none.</summary>
  private static (double PanX, double PanY)? ClosestPlacementToCenter(
      in Spans spans, IReadOnlyList<Rect2D> obstacles, double vw, double vh, double breathing) {
    var domain = ComputeDomain(spans, vw, vh, breathing);
    // The domain is empty when the span plus twice the breathing room exceeds the viewport.
    if (domain.MaxX < domain.MinX || domain.MaxY < domain.MinY) {
      return null;
    }

    double desiredX = (vw - spans.Width) / 2d;
    double desiredY = (vh - spans.Height) / 2d;

    if (obstacles.Count == 0) {
      // Math.Clamp throws when min exceeds max, and the Max keeps the upper bound valid.
      return (Math.Clamp(desiredX, domain.MinX, Math.Max(domain.MinX, domain.MaxX)), Math.Clamp(desiredY, domain.MinY, Math.Max(domain.MinY, domain.MaxY)));
    }

    var rects = BuildForbidden(spans, obstacles, breathing);

    // Candidate X strip boundaries: domain edges plus obstacle left/right within it.
    var cuts = new List<double>(2 + 2 * rects.Count) { domain.MinX, Math.Max(domain.MinX, domain.MaxX) };
    foreach (var r in rects) {
      if (r.Left > domain.MinX && r.Left < domain.MaxX) {
        cuts.Add(r.Left);
      }

      if (r.Right > domain.MinX && r.Right < domain.MaxX) {
        cuts.Add(r.Right);
      }
    }
    cuts.Sort();

    (double PanX, double PanY)? best = null;
    double bestDistSq = double.PositiveInfinity;

    void Consider(double x1, double x2, double y1, double y2) {
      double candX = Math.Clamp(desiredX, x1, x2);
      double candY = Math.Clamp(desiredY, y1, y2);
      double dx = candX - desiredX;
      double dy = candY - desiredY;
      double dist = dx * dx + dy * dy;
      // The strict comparison keeps the first of any equally close candidates, scanning strips
      // left to right and gaps bottom to top.
      if (dist < bestDistSq) {
        bestDistSq = dist;
        best = (candX, candY);
      }
    }

    // Every forbidden edge inside the domain is a cut, so a region that overlaps a strip covers
    // all of it. The free Y gaps stay the same across the whole strip, and clamping the centre
    // into each gap finds the nearest point.
    for (int b = 0; b + 1 < cuts.Count; b++) {
      double sx1 = cuts[b];
      double sx2 = cuts[b + 1];

      // Forbidden intervals that fully span this X strip — they carve the Y axis into ≤ N+1 free subranges.
      var blocked = new List<(double Top, double Bottom)>();
      foreach (var r in rects) {
        // The regions are open, so their edges are allowed placements and a region with no height
        // blocks nothing.
        if (r.Left < sx2 && r.Right > sx1 && r.Bottom > r.Top) {
          blocked.Add((r.Top, r.Bottom));
        }
      }
      // Tuples sort by Top, which the sweep needs so each gap starts at or after the previous
      // interval.
      blocked.Sort();

      double freeStart = domain.MinY;
      double yMax = Math.Max(domain.MinY, domain.MaxY);
      foreach (var (blockedTop, blockedBottom) in blocked) {
        if (blockedTop >= freeStart) {
          Consider(sx1, sx2, freeStart, Math.Min(Math.Max(blockedTop, freeStart), yMax));
        }

        // Max merges overlapping intervals, so a nested interval with a smaller Bottom cannot move
        // the free start back.
        freeStart = Math.Max(freeStart, blockedBottom);
        if (freeStart > yMax) {
          break;
        }
      }

      if (freeStart <= yMax) {
        Consider(sx1, sx2, freeStart, yMax);
      }
    }

    return best;
  }

  /// <summary>Converts a zoom + content padding box into the public fit result, aligning the padding box's content-coordinate center with the viewport center.</summary>
  /// <remarks>The vertical term anchors on <c>spans.MaxY</c> (not <c>MinY</c>): content Y is up-positive while screen Y is down-positive, so the top edge of the span maps to the padding box's upper edge.</remarks>
  private static FitResult ToFitResult(
      double zoom, in Spans spans, double panContentX, double panContentY, double vw, double vh, double cw, double ch) {
    var paddedMinX = panContentX - vw / 2d;
    var paddedMaxY = panContentY - vh / 2d + spans.MaxY;
    // Centred content gives paddedMinX = −W/2. Content spanning −50..50 at zoom 1 then gives panX
    // = cw/2.
    var panX = paddedMinX - spans.MinX + zoom * cw / 2d;
    var panY = paddedMaxY - zoom * ch / 2d;
    return new(zoom, panX, panY);
  }

  /// <summary>Result of <see cref="ComputeSpans"/>.</summary>
  /// <param name="MinX">Minimum x of the content span in content coordinates.</param>
  /// <param name="MaxX">Maximum x of the content span in content coordinates.</param>
  /// <param name="MinY">Minimum y of the content span in content coordinates.</param>
  /// <param name="MaxY">Maximum y of the content span in content coordinates.</param>
  private readonly record struct Spans(double MinX, double MaxX, double MinY, double MaxY) {
    public double Width => MaxX - MinX;
    public double Height => MaxY - MinY;
  }

  /// <summary>Forbidden PanContent region for one obstacle: PanContent ∉ (Left, Right) × (Top, Bottom).</summary>
  private readonly record struct Forbidden(double Left, double Top, double Right, double Bottom);
}
