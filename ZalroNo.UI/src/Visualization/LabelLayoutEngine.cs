/*
 * Places labels so they do not overlap one another or obstacle rectangles, while keeping each one
 * near its desired anchor and inside the canvas. Solve runs a fixed number of relaxation rounds:
 * pairwise pushes, obstacle pushes, then spring-back, drift cap and canvas clamp. It then slides
 * MovableAnchor labels along their axis while they still collide, and finally moves Anchored and
 * Mobile labels that still sit on an obstacle to the nearest free spot. All passes change one set
 * of position arrays in place, so each pass sees the results of the passes before it.
 */
using System.Windows;

namespace ZalroNo.UI.Visualization;

/// <summary>
/// Bounds.TopLeft is the starting position, and DesiredAnchor is compared with that top-left
/// corner. A MaxDriftPx of zero or less turns off the drift cap. A zero AnchorAxisDirection stops a
/// MovableAnchor label from shifting. A higher Priority halves that label's share of a pairwise
/// push.
/// </summary>
public sealed record LabelBox(
    string Id,
    Rect Bounds,
    Point DesiredAnchor,
    LabelMobility Mobility,
    double MaxDriftPx = 16.0,
    Vector AnchorAxisDirection = default,
    double MaxAnchorShiftPx = 40.0,
    int Priority = 0);

/// <summary>
/// With MaxIterations of zero or less, the relaxation loop never runs. A negative MinSeparationPx
/// is treated as 0, and StepSize is clamped to [0.05, 1].
/// </summary>
public sealed record LabelLayoutInput(
    IReadOnlyList<LabelBox> Labels,
    IReadOnlyList<Rect> Obstacles,
    Rect Canvas,
    int MaxIterations = 24,
    double MinSeparationPx = 2.0,
    double StepSize = 0.5);

public static class LabelLayoutEngine
{
    /// <summary>
    /// Each escalation step slides the anchor this far. With the default 40 px limit, the loop runs
    /// at shifted = 0, 8, 16, 24 and 32, so at most five steps, or 40 px in total.
    /// </summary>
    private const double AnchorShiftStepPx = 8.0;

    private const int EscalationRelaxIterations = 4;

    /// <summary>
    /// Slack used when checking the drift cap, canvas bounds and clearance, so that positions
    /// computed exactly at a boundary still count as valid.
    /// </summary>
    private const double SettleTolerancePx = 1e-6;

    public static IReadOnlyList<LabelPlacement> Solve(LabelLayoutInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        // Sorting by Id with ordinal comparison makes the pair order, and so the result,
        // independent of input order. The returned placements follow this sorted order.
        LabelBox[] sorted = input.Labels.OrderBy(l => l.Id, StringComparer.Ordinal).ToArray();
        int n = sorted.Length;
        if (n == 0)
        {
            return Array.Empty<LabelPlacement>();
        }

        Point[] pos = new Point[n];
        Size[] size = new Size[n];
        Point[] anchor = new Point[n];
        Vector[] anchorShift = new Vector[n];

        for (int i = 0; i < n; i++)
        {
            pos[i] = sorted[i].Bounds.TopLeft;
            size[i] = sorted[i].Bounds.Size;
            anchor[i] = sorted[i].DesiredAnchor;
            anchorShift[i] = default;
        }

        double minSep = Math.Max(0.0, input.MinSeparationPx);
        // The step scales every push and spring pull, so each round removes only part of an
        // overlap. For example, a step of 0.5 applies half of it.
        double step = Math.Clamp(input.StepSize, 0.05, 1.0);
        var moved = new bool[n];

        for (int iteration = 0; iteration < input.MaxIterations; iteration++)
        {
            for (int i = 0; i < n; i++)
            {
                moved[i] = false;
            }

            bool madeChange = false;

            // Positions are updated in place, so later pairs in the same round already see earlier
            // moves.
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    if (!TrySolvePair(
                            sorted[i], pos[i], size[i],
                            sorted[j], pos[j], size[j],
                            minSep, step,
                            out Vector moveI, out Vector moveJ))
                    {
                        continue;
                    }

                    pos[i] = pos[i] + moveI;
                    pos[j] = pos[j] + moveJ;
                    moved[i] = true;
                    moved[j] = true;
                    madeChange = true;
                }
            }

            // Only labels with stiffness below 1 (Anchored, Mobile) are pushed off obstacles. Each
            // obstacle's MTV is computed from the position left by the previous obstacle.
            for (int i = 0; i < n; i++)
            {
                if (Stiffness(sorted[i].Mobility) >= 1.0)
                {
                    continue;
                }

                foreach (Rect obstacle in input.Obstacles)
                {
                    var selfRect = new Rect(pos[i], size[i]);
                    if (!TryComputeMTV(selfRect, obstacle, minSep, out Vector obstacleMtv))
                    {
                        continue;
                    }

                    pos[i] = pos[i] + (obstacleMtv * step);
                    moved[i] = true;
                    madeChange = true;
                }
            }

            for (int i = 0; i < n; i++)
            {
                // The spring is skipped for labels pushed this round, so it does not pull them
                // straight back into the overlap just resolved. The drift cap and canvas clamp
                // always apply.
                ApplySpringAndClamp(sorted[i], anchor[i], size[i], input.Canvas, step, applySpring: !moved[i], ref pos[i]);
            }

            // The loop stops early once a round finds no pair or obstacle overlap at all.
            if (!madeChange)
            {
                break;
            }
        }

        EscalatePinnedConflicts(input, sorted, pos, size, anchor, anchorShift, minSep, step);
        SettleOffObstacles(input, sorted, pos, size, anchor, minSep);

        var placements = new LabelPlacement[n];
        for (int i = 0; i < n; i++)
        {
            // This is measured against the original DesiredAnchor, not the shifted anchor. A
            // distance over 0.5 px (squared over 0.25) counts as drifted.
            bool driftedFromAnchor = (pos[i] - sorted[i].DesiredAnchor).LengthSquared > 0.25;
            placements[i] = new LabelPlacement(sorted[i].Id, pos[i], anchorShift[i], driftedFromAnchor);
        }

        return placements;
    }

    private static bool TrySolvePair(
        LabelBox a,
        Point aPos,
        Size aSize,
        LabelBox b,
        Point bPos,
        Size bSize,
        double minSep,
        double step,
        out Vector moveA,
        out Vector moveB)
    {
        moveA = default;
        moveB = default;

        if (!TryComputeMTV(new Rect(aPos, aSize), new Rect(bPos, bSize), minSep, out Vector mtv))
        {
            return false;
        }

        // Weight is 1 minus stiffness. For Anchored (0.4) against Mobile (0.8), the sum is 1.2, so
        // A takes 1/3 of the push and B takes 2/3. If both are immovable, the sum is 0 and nothing
        // moves.
        double stiffA = Stiffness(a.Mobility);
        double stiffB = Stiffness(b.Mobility);
        double weightA = 1.0 - stiffA;
        double weightB = 1.0 - stiffB;
        double sum = weightA + weightB;
        if (sum <= 0.0)
        {
            return false;
        }

        // With unequal priorities, the higher-priority label's weight is halved before
        // renormalising. If A in the example above has the higher priority, weightA becomes 0.2,
        // the sum becomes 1.0, and the shares are 0.2 and 0.8.
        if (a.Priority != b.Priority)
        {
            if (a.Priority > b.Priority)
            {
                weightA *= 0.5;
            }
            else
            {
                weightB *= 0.5;
            }

            sum = weightA + weightB;
        }

        moveA = mtv * (weightA / sum) * step;
        // The two moves point in opposite directions along the MTV, pushing the boxes apart.
        moveB = -mtv * (weightB / sum) * step;
        return true;
    }

    private static bool TryComputeMTV(Rect a, Rect b, double minSep, out Vector mtv)
    {
        mtv = default;
        // The penetration depth includes minSep. For x spans [0,10] and [8,20] with minSep 2,
        // overlapX = 10 − 8 + 2 = 4. Rects that only touch give 0 when minSep is 0 and are not
        // reported. A negative sep lets rects that touch within that tolerance pass.
        double overlapX = Math.Min(a.Right, b.Right) - Math.Max(a.Left, b.Left) + minSep;
        double overlapY = Math.Min(a.Bottom, b.Bottom) - Math.Max(a.Top, b.Top) + minSep;
        if (overlapX <= 0.0 || overlapY <= 0.0)
        {
            return false;
        }

        double centerAX = a.Left + a.Width / 2.0;
        double centerAY = a.Top + a.Height / 2.0;
        double centerBX = b.Left + b.Width / 2.0;
        double centerBY = b.Top + b.Height / 2.0;

        // The push runs along the axis of smaller penetration, with ties going to X. The sign
        // moves a away from b's center. Equal centers push a in the positive direction.
        if (overlapX <= overlapY)
        {
            mtv = new Vector(centerAX < centerBX ? -overlapX : overlapX, 0.0);
        }
        else
        {
            mtv = new Vector(0.0, centerAY < centerBY ? -overlapY : overlapY);
        }

        return true;
    }

    private static void ApplySpringAndClamp(
        LabelBox label,
        Point anchor,
        Size size,
        Rect canvas,
        double step,
        bool applySpring,
        ref Point pos)
    {
        double spring = SpringStrength(label.Mobility);
        if (applySpring && spring > 0.0)
        {
            // The pull covers spring × step of the gap to the anchor per call. For Anchored with
            // step 0.5, that is 25%. Pinned and MovableAnchor have spring 0.
            Vector restore = anchor - pos;
            pos = pos + (restore * spring * step);
        }

        if (label.MaxDriftPx > 0.0 && label.Mobility != LabelMobility.Pinned)
        {
            // The offset is projected back onto a circle of radius MaxDriftPx around the anchor.
            // For example, an offset of (30,40), length 50, with a cap of 16 is scaled by 0.32 to
            // (9.6,12.8).
            Vector drift = pos - anchor;
            double length = drift.Length;
            if (length > label.MaxDriftPx)
            {
                drift *= label.MaxDriftPx / length;
                pos = anchor + drift;
            }
        }

        if (canvas.Width > 0.0 && canvas.Height > 0.0)
        {
            // The canvas clamp runs after the drift cap, so staying on the canvas wins over the
            // cap. A label wider or taller than the canvas is pinned to its left or top edge by
            // the Math.Max.
            double x = Math.Clamp(pos.X, canvas.Left, Math.Max(canvas.Left, canvas.Right - size.Width));
            double y = Math.Clamp(pos.Y, canvas.Top, Math.Max(canvas.Top, canvas.Bottom - size.Height));
            pos = new Point(x, y);
        }
    }

    private static void EscalatePinnedConflicts(
        LabelLayoutInput input,
        LabelBox[] sorted,
        Point[] pos,
        Size[] size,
        Point[] anchor,
        Vector[] anchorShift,
        double minSep,
        double step)
    {
        for (int i = 0; i < sorted.Length; i++)
        {
            // Only MovableAnchor labels escalate. Conflicts are checked against other labels only,
            // not obstacles.
            if (sorted[i].Mobility != LabelMobility.MovableAnchor)
            {
                continue;
            }

            Vector axis = sorted[i].AnchorAxisDirection;
            if (axis.LengthSquared <= double.Epsilon)
            {
                continue;
            }

            double axisLength = axis.Length;
            var axisUnit = new Vector(axis.X / axisLength, axis.Y / axisLength);

            for (double shifted = 0.0; shifted < sorted[i].MaxAnchorShiftPx; shifted += AnchorShiftStepPx)
            {
                if (!HasResidualConflict(i, sorted, pos, size, minSep))
                {
                    break;
                }

                // The anchor moves along the axis together with the label; the accumulated shift is reported.
                Vector shiftStep = axisUnit * AnchorShiftStepPx;
                anchor[i] = anchor[i] + shiftStep;
                pos[i] = pos[i] + shiftStep;
                anchorShift[i] += shiftStep;
            }
        }

        // After the anchor shifts, a few extra pair-resolution rounds with drift cap and clamp,
        // but no spring, let the other labels adjust. MovableAnchor labels, having stiffness 1,
        // stay put here and are capped around their shifted anchor.
        for (int relax = 0; relax < EscalationRelaxIterations; relax++)
        {
            for (int i = 0; i < sorted.Length; i++)
            {
                for (int j = i + 1; j < sorted.Length; j++)
                {
                    if (TrySolvePair(sorted[i], pos[i], size[i], sorted[j], pos[j], size[j], minSep, step, out Vector moveI, out Vector moveJ))
                    {
                        pos[i] += moveI;
                        pos[j] += moveJ;
                    }
                }
            }

            for (int i = 0; i < sorted.Length; i++)
            {
                ApplySpringAndClamp(sorted[i], anchor[i], size[i], input.Canvas, step, applySpring: false, ref pos[i]);
            }
        }
    }

    private static void SettleOffObstacles(
        LabelLayoutInput input,
        LabelBox[] sorted,
        Point[] pos,
        Size[] size,
        Point[] anchor,
        double minSep)
    {
        if (input.Obstacles.Count == 0)
        {
            return;
        }

        // Without a positive-size canvas, neither canvas-edge candidates nor bounds checks are
        // used.
        bool bounded = input.Canvas.Width > 0.0 && input.Canvas.Height > 0.0;

        for (int i = 0; i < sorted.Length; i++)
        {
            // Pinned and MovableAnchor labels (stiffness 1.0) are not relocated here. Only
            // Anchored/Mobile labels are candidates for settling.
            if (Stiffness(sorted[i].Mobility) >= 1.0)
            {
                continue;
            }

            // The overlap check uses zero separation and ignores labels, so only actual obstacle
            // overlap triggers relocation.
            if (IsClear(i, pos[i], input.Obstacles, pos, anchor, size, 0.0, treatLabelsAsObstacles: false))
            {
                continue;
            }

            // Every rect this label must not touch: the obstacles plus the other labels' own rooms.
            Rect[] rooms = input.Obstacles.Concat(Enumerable.Range(0, sorted.Length).Where(k => k != i).Select(k => Room(k, pos, anchor, size))).ToArray();

            // Candidate coordinates per axis: the anchor itself plus, for each room, the two stops that just
            // miss it on each side. The cross product covers the pocket corners.
            var xs = new List<double> { anchor[i].X };
            var ys = new List<double> { anchor[i].Y };
            foreach (Rect rect in rooms)
            {
                xs.Add(rect.Left - size[i].Width - minSep);
                xs.Add(rect.Right + minSep);
                ys.Add(rect.Top - size[i].Height - minSep);
                ys.Add(rect.Bottom + minSep);
            }

            if (bounded)
            {
                xs.Add(input.Canvas.Left);
                xs.Add(input.Canvas.Right - size[i].Width);
                ys.Add(input.Canvas.Top);
                ys.Add(input.Canvas.Bottom - size[i].Height);
            }

            // A MaxDriftPx of zero or less means candidates at any distance are allowed.
            double cap = sorted[i].MaxDriftPx > 0.0 ? sorted[i].MaxDriftPx : double.PositiveInfinity;

            Point? best = null;
            double bestDrift = double.PositiveInfinity;
            foreach (double cx in xs)
            {
                foreach (double cy in ys)
                {
                    var candidate = new Point(cx, cy);
                    double drift = (candidate - anchor[i]).Length;
                    // Strict comparison with bestDrift keeps the first equally close candidate, in
                    // xs-outer, ys-inner order.
                    if (drift > cap + SettleTolerancePx || drift >= bestDrift)
                    {
                        continue;
                    }

                    if (bounded && !InsideCanvas(candidate, size[i], input.Canvas))
                    {
                        continue;
                    }

                    // Candidates must keep minSep from obstacles and from other labels' rooms.
                    // Those rooms use current positions, so labels settled earlier in this loop
                    // are respected.
                    if (IsClear(i, candidate, input.Obstacles, pos, anchor, size, minSep, treatLabelsAsObstacles: true))
                    {
                        best = candidate;
                        bestDrift = drift;
                    }
                }
            }

            // None found within the drift cap: keep the current position.
            if (best is { } target)
            {
                pos[i] = target;
            }
        }
    }

    private static bool InsideCanvas(Point p, Size size, Rect canvas) =>
        p.X >= canvas.Left - SettleTolerancePx && p.Y >= canvas.Top - SettleTolerancePx
        && p.X + size.Width <= canvas.Right + SettleTolerancePx
        && p.Y + size.Height <= canvas.Bottom + SettleTolerancePx;

    /// The screen room a label keeps clear of its anchor: union of its box and its anchor marker.
    private static Rect Room(int k, Point[] pos, Point[] anchor, Size[] size) =>
        Rect.Union(new Rect(pos[k], size[k]), new Rect(anchor[k], size[k]));

    /// Whether a label at a candidate position keeps minSep clearance, not just MTV-zero, from the rooms and the obstacles.
    private static bool IsClear(int idx, Point at, IReadOnlyList<Rect> obstacles, Point[] pos, Point[] anchor, Size[] size, double minSep, bool treatLabelsAsObstacles)
    {
        // The tolerance is subtracted from the separation, so a candidate sitting exactly minSep
        // away is accepted.
        var candidate = new Rect(at, size[idx]);
        double sep = minSep - SettleTolerancePx;

        foreach (Rect obstacle in obstacles)
        {
            if (TryComputeMTV(candidate, obstacle, sep, out _))
            {
                return false;
            }
        }

        if (!treatLabelsAsObstacles)
        {
            return true;
        }

        for (int k = 0; k < pos.Length; k++)
        {
            if (k != idx && TryComputeMTV(candidate, Room(k, pos, anchor, size), sep, out _))
            {
                return false;
            }
        }

        return true;
    }

    private static bool HasResidualConflict(int idx, LabelBox[] sorted, Point[] pos, Size[] size, double minSep)
    {
        // Returns true as soon as any other label lies within minSep of the label at idx.
        var rectI = new Rect(pos[idx], size[idx]);
        for (int j = 0; j < sorted.Length; j++)
        {
            if (j == idx)
            {
                continue;
            }

            var rectJ = new Rect(pos[j], size[j]);
            if (TryComputeMTV(rectI, rectJ, minSep, out _))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unknown mobility values fall back to 1.0 and are treated as immovable.
    /// </summary>
    private static double Stiffness(LabelMobility m) => m switch
    {
        LabelMobility.Pinned => 1.0,
        LabelMobility.MovableAnchor => 1.0,
        LabelMobility.Anchored => 0.6,
        LabelMobility.Mobile => 0.2,
        _ => 1.0,
    };

    private static double SpringStrength(LabelMobility m) => m switch
    {
        LabelMobility.Anchored => 0.5,
        LabelMobility.Mobile => 0.2,
        _ => 0.0,
    };
}
