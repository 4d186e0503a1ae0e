/*
 * Labels points on an envelope curve as compression- or tension-controlled. Runs first splits the
 * curve into stretches with the same Arc value. Within each arc, the points whose control point is
 * Balanced cut the stretch into segments. Each segment takes the majority side, judged by
 * comparing each point's neutral-axis depth with the balanced depth at the segment's ends.
 * Classify then copies the curve and sets the branch only on the points that agree with their
 * segment's majority.
 */
namespace ZalroNo.Section.Core.Projections
{
    using ZalroNo.Section.Analysis;

    public static class EnvelopeBranchProjection
    {
        public static IReadOnlyList<EnvelopeCurvePoint> Classify(IReadOnlyList<EnvelopeCurvePoint> curve)
        {
            IReadOnlyList<EnvelopeBranchRun> runs = Runs(curve);

            // With no runs, the input list itself is returned, not a copy.
            if (runs.Count == 0)
            {
                return curve;
            }

            // The caller's points are copied, never mutated; points left untagged keep whatever
            // Branch they already carried.
            EnvelopeCurvePoint[] classified = curve.ToArray();

            foreach (EnvelopeBranchRun run in runs)
            {
                // This gives the same balanced depth BranchOf used to pick this run's branch, so
                // it is never NaN here.
                double balancedDepth = BalancedDepth(curve, run.Start, run.End);

                for (int index = run.Start; index <= run.End; index++)
                {
                    if (IsBalanced(curve[index]))
                    {
                        continue;
                    }

                    EnvelopeBranch? side = SideOf(curve[index].State.DepthNA_mm, balancedDepth);

                    // Minority-side points, points exactly at balanced depth and NaN depths are
                    // left unchanged. A balanced point that is shared by two runs is skipped by
                    // both.
                    if (side == run.Branch)
                    {
                        classified[index] = curve[index] with { Branch = run.Branch };
                    }
                }
            }

            return classified;
        }

        public static IReadOnlyList<EnvelopeBranchRun> Runs(IReadOnlyList<EnvelopeCurvePoint> curve)
        {
            var runs = new List<EnvelopeBranchRun>();
            int arcStart = 0;

            // The loop goes one past the last index so the final arc is flushed; the short-circuit
            // on index >= Count avoids reading past the end. An empty curve gives no runs.
            for (int index = 1; index <= curve.Count; index++)
            {
                if (index >= curve.Count || curve[index].Arc != curve[index - 1].Arc)
                {
                    runs.AddRange(RunsWithinArc(curve, arcStart, index - 1));
                    arcStart = index;
                }
            }

            return runs;
        }

        private static List<EnvelopeBranchRun> RunsWithinArc(IReadOnlyList<EnvelopeCurvePoint> curve, int from, int to)
        {
            // Arcs of one or two points produce no runs.
            if (to - from + 1 < 3)
            {
                return new List<EnvelopeBranchRun>();
            }

            var balanced = new List<int>();

            for (int index = from; index <= to; index++)
            {
                if (IsBalanced(curve[index]))
                {
                    balanced.Add(index);
                }
            }

            if (balanced.Count == 0)
            {
                return new List<EnvelopeBranchRun>();
            }

            // For example, arc 0–9 with a balanced point at 4 gives bounds [0,4,9], which makes
            // segments 0–4 and 4–9 sharing point 4.
            var bounds = new List<int>(balanced.Count + 2) { from };
            bounds.AddRange(balanced);
            bounds.Add(to);

            var runs = new List<EnvelopeBranchRun>(bounds.Count);

            for (int pair = 0; pair + 1 < bounds.Count; pair++)
            {
                int start = bounds[pair];
                int end = bounds[pair + 1];

                // Skips the zero-length pair that arises when a balanced point sits on the arc's
                // first or last index.
                if (end - start < 1)
                {
                    continue;
                }

                // A segment whose ends are both unbalanced has no reference depth and yields no
                // run.
                EnvelopeBranch? branch = BranchOf(curve, start, end);

                if (branch is { } side)
                {
                    runs.Add(new EnvelopeBranchRun(side, start, end));
                }
            }

            return runs;
        }

        private static bool IsBalanced(EnvelopeCurvePoint point)
        {
            return point.State.ControlPoint is EnvelopeControlPoint.Balanced;
        }

        private static EnvelopeBranch? BranchOf(IReadOnlyList<EnvelopeCurvePoint> curve, int start, int end)
        {
            double balancedDepth = BalancedDepth(curve, start, end);

            if (double.IsNaN(balancedDepth))
            {
                return null;
            }

            int compressionControlled = 0;
            int tensionControlled = 0;

            for (int index = start; index <= end; index++)
            {
                if (IsBalanced(curve[index]))
                {
                    continue;
                }

                switch (SideOf(curve[index].State.DepthNA_mm, balancedDepth))
                {
                    case EnvelopeBranch.CompressionControlled:
                        compressionControlled++;
                        break;
                    case EnvelopeBranch.TensionControlled:
                        tensionControlled++;
                        break;
                }
            }

            // A tie, including zero to zero, leaves the segment without a branch.
            if (compressionControlled > tensionControlled)
            {
                return EnvelopeBranch.CompressionControlled;
            }

            if (tensionControlled > compressionControlled)
            {
                return EnvelopeBranch.TensionControlled;
            }

            return null;
        }

        /// <summary>
        /// Averages the depths of whichever segment ends are balanced, e.g. 120 and 130 mm give 125
        /// mm; no balanced end, or a non-finite average, gives NaN.
        /// </summary>
        private static double BalancedDepth(IReadOnlyList<EnvelopeCurvePoint> curve, int start, int end)
        {
            double depthSum = 0.0;
            int balancedCount = 0;

            foreach (int index in new[] { start, end })
            {
                if (IsBalanced(curve[index]))
                {
                    depthSum += curve[index].State.DepthNA_mm;
                    balancedCount++;
                }
            }

            if (balancedCount == 0)
            {
                return double.NaN;
            }

            double balancedDepth = depthSum / balancedCount;

            return double.IsFinite(balancedDepth) ? balancedDepth : double.NaN;
        }

        // The neutral axis is deeper than at the balanced point when compression-controlled,
        // and shallower when tension-controlled.
        private static EnvelopeBranch? SideOf(double depth_mm, double balancedDepth_mm)
        {
            // A NaN depth counts toward neither side.
            if (double.IsNaN(depth_mm))
            {
                return null;
            }

            if (depth_mm > balancedDepth_mm)
            {
                return EnvelopeBranch.CompressionControlled;
            }

            if (depth_mm < balancedDepth_mm)
            {
                return EnvelopeBranch.TensionControlled;
            }

            return null;
        }
    }
}
