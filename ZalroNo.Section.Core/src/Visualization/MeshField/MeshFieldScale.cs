using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Visualization.MeshField;

// A ladder is twelve bands shared out among the value ranges a panel actually occupies.
//
// Spans closer together than a twelfth of the panel range are merged into one occupied
// range, and at most three such ranges are kept by merging across the smallest gaps.
// A range that straddles zero is split there, so the two polarities never share a band.
// Each piece gets one band, and the rest go one at a time to whichever piece is widest
// per band, until a piece is no wider than the flat threshold.
//
// Bands is what a ladder asks.
public sealed record MeshFieldScale
{
    // The ladder's twelve rungs, independent of which regimes produce them.
    public const int BandCount = 12;

    // Below this fraction of the largest magnitude the field counts as uniform.
    private const double UniformFieldTolerance = 1e-9;

    // A range is split at zero only when both of its ends lie beyond this fraction of
    // the panel range on either side.
    private const double ZeroCrossingNoiseFraction = 1e-6;

    /// <summary>
    /// Only one of three disjoint ascending ranges can straddle zero, so there are at most four
    /// pieces and each always gets its own band within the twelve.
    /// </summary>
    private const int MaxOccupiedRanges = 3;

    // Bands in ascending order. Owners are the caller's concern; this stays a pure
    // range-to-boundaries computation.
    public IReadOnlyList<MeshFieldInterval> Bands { get; }

    // The ramp's saturation distance, equal for both polarities so that black and
    // white mean the value and nothing beyond it.
    public double RampReach { get; }

    public double Minimum => Bands[0].Lower;
    public double Maximum => Bands[^1].Upper;

    // Whether `index` is the last band of its run of mutually contiguous bands.
    public bool EndsRange(int index) =>
        index == Bands.Count - 1 || Bands[index + 1].Lower > Bands[index].Upper;

    private MeshFieldScale(IReadOnlyList<MeshFieldInterval> bands, double rampReach)
    {
        Bands = bands;
        RampReach = rampReach;
    }

    // Builds the ladder from the value range of every drawn element; a uniform panel
    // gets a single band.
    public static MeshFieldScale For(IEnumerable<(double A, double B)> elementRanges)
    {
        // Reversed element ranges are flipped and sorted by lower end, because OccupiedRanges
        // merges by walking lower ends in ascending order.
        var ordered = elementRanges
            .Select(r => r.A <= r.B ? (A: r.A, B: r.B) : (A: r.B, B: r.A))
            .OrderBy(r => r.A)
            .ToList();
        if (ordered.Count == 0)
            throw new ArgumentException("A ladder needs at least one drawn element.", nameof(elementRanges));

        var panelMinimum = ordered[0].A;
        // Taken over all elements, since sorting by lower end says nothing about which element has
        // the highest upper end.
        var panelMaximum = ordered.Max(r => r.B);
        var scale = Math.Max(Math.Abs(panelMinimum), Math.Abs(panelMaximum));
        var panelRange = panelMaximum - panelMinimum;

        // For example, values from 100 to 100 + 5e-8 give a range of 5e-8, which is within 1e-9 ×
        // 100, so the panel gets one band.
        if (panelRange <= UniformFieldTolerance * Math.Max(scale, 1e-30))
            return new MeshFieldScale([new MeshFieldInterval(panelMinimum, panelMaximum)], scale);

        // With a panel range of 100 the noise is 1e-4, so a range reaching only to -1e-7 stays
        // whole instead of producing a sliver band below zero.
        var zeroCrossingNoise = ZeroCrossingNoiseFraction * panelRange;

        var pieces = new List<(double Lower, double Upper)>();
        // For a panel from -60 to 60 the merge gap is 10.
        foreach (var (a, b) in OccupiedRanges(ordered, mergeGap: panelRange / BandCount))
        {
            if (a < -zeroCrossingNoise && b > zeroCrossingNoise)
            {
                pieces.Add((a, 0));
                pieces.Add((0, b));
            }
            else
            {
                pieces.Add((a, b));
            }
        }

        // Pieces that are flat on this scale, such as a single repeated value, get no bands beyond
        // their first.
        var counts = ShareOut(pieces, flat: UniformFieldTolerance * scale);

        // Can end up with fewer than twelve bands when ShareOut stops early.
        var boundaries = new List<MeshFieldInterval>(BandCount);
        for (var i = 0; i < pieces.Count; i++)
        {
            var points = Uniform(pieces[i].Lower, pieces[i].Upper, counts[i]);
            for (var j = 0; j < counts[i]; j++)
                boundaries.Add(new MeshFieldInterval(points[j], points[j + 1]));
        }

        return new MeshFieldScale(boundaries, scale);
    }

    // Position on the colour ramp, from 0 to 1, with zero at the middle.
    public double RampPositionOf(double value) =>
        RampReach > 0 ? Math.Clamp(0.5 + 0.5 * value / RampReach, 0, 1) : 0.5;

    // Where a band's legend swatch sits: by its rank among the bands of its own sign,
    // measured out from zero, so that a mirrored pair reads as one intermediate in
    // both hues.
    public double RampPositionOfBand(int index)
    {
        var midpoint = (Bands[index].Lower + Bands[index].Upper) / 2;
        // A band centred on zero sits at the ramp's middle.
        if (midpoint == 0) return RampPositionOf(0);

        // Bands are ascending, so the bands of one sign form one run that includes `index`, and
        // the list is never empty.
        var sideBands = Enumerable.Range(0, Bands.Count)
            .Where(i => Math.Sign(Bands[i].Lower + Bands[i].Upper) == Math.Sign(midpoint))
            .ToList();
        var nearness = midpoint < 0 ? sideBands[^1] - index : index - sideBands[0];
        var end = midpoint < 0 ? -Minimum : Maximum;
        // For example, three positive bands with Maximum 30 put the band nearest zero at value 30
        // × 0.5 / 3 = 5.
        return RampPositionOf(Math.Sign(midpoint) * end * (nearness + 0.5) / sideBands.Count);
    }

    // Ranges in ascending order, with spans closer than the merge gap joined. More than
    // three merges along the cheapest gap.
    private static List<(double A, double B)> OccupiedRanges(
        List<(double A, double B)> sortedSpans, double mergeGap)
    {
        var ranges = new List<(double A, double B)> { sortedSpans[0] };
        foreach (var (a, b) in sortedSpans.Skip(1))
        {
            var last = ranges[^1];
            // A negative difference means the spans overlap, and they are merged as well.
            if (a - last.B < mergeGap)
                ranges[^1] = (last.A, Math.Max(last.B, b));
            else
                ranges.Add((a, b));
        }

        while (ranges.Count > MaxOccupiedRanges)
        {
            // On equal gaps the lower one is merged first.
            var merged = Enumerable.Range(0, ranges.Count - 1)
                .MinBy(i => ranges[i + 1].A - ranges[i].B);
            ranges[merged] = (ranges[merged].A, ranges[merged + 1].B);
            ranges.RemoveAt(merged + 1);
        }
        return ranges;
    }

    // One band each, then extra bands to whichever range is widest per band. Sharing
    // stops once that range is no wider than the flat threshold.
    private static int[] ShareOut(List<(double Lower, double Upper)> pieces, double flat)
    {
        var counts = new int[pieces.Count];
        Array.Fill(counts, 1);
        var widths = pieces.Select(p => p.Upper - p.Lower).ToArray();

        for (var band = BandCount - pieces.Count; band > 0; band--)
        {
            // Ties go to the lower piece. For example, pieces (-40, 0) and (0, 20) end with 8 and
            // 4 bands, all 5 wide.
            var widest = Enumerable.Range(0, pieces.Count).MaxBy(i => widths[i] / counts[i]);
            // Once the chosen piece is flat in total, no more bands are handed out.
            if (widths[widest] <= flat) break;
            counts[widest]++;
        }
        return counts;
    }

    private static List<double> Uniform(double from, double to, int steps)
    {
        var points = new List<double>(steps + 1);
        for (var i = 0; i <= steps; i++)
            points.Add(from + (to - from) * i / steps);
        // Both ends are set exactly, so pieces split at zero meet at exactly 0 and EndsRange sees
        // them as contiguous.
        points[0] = from; // exact bounds, independent of float error
        points[^1] = to;
        return points;
    }
}
