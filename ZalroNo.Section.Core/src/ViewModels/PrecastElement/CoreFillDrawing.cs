using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Which voided cores to fill, and the rings that fill them. Cores are ordered by position across;
/// the outermost fill first, alternating sides and working inward.
/// <see cref="VoidedOutlineGeometryState"/> keeps its cores in the user's order, so this orders
/// by position across. Cores past the count stay empty.
/// </summary>
public sealed record CoreFillDrawing(
    GeometryState Section,
    IReadOnlyList<SectionFigure> FilledCoreOutlines)
{
    public static CoreFillDrawing Of(GeometryState section, int cores)
    {
        if (section is not VoidedOutlineGeometryState voided || cores <= 0)
            return new CoreFillDrawing(section, []);

        var acrossFirst = Enumerable.Range(0, voided.Voids.Count)
            .OrderBy(i => voided.Voids[i].ResolveRing().Points.Average(p => p.X.Millimeters)).ToList();
        var filled = new HashSet<int>();
        // Index k alternates ends: even k takes the k/2-th from the left, odd k the k/2-th from
        // the right. With five cores and three filled, that is positions 0, 4, then 1. A count
        // above the void count fills every core.
        for (var k = 0; k < Math.Min(cores, acrossFirst.Count); k++) // outermost first, alternating sides inward
            filled.Add(k % 2 == 0 ? acrossFirst[k / 2] : acrossFirst[acrossFirst.Count - k / 2 - 1]);
        // Filled outlines take the outer outline's shift, not their own, so they keep their place
        // within the section.
        var (dx, dy) = voided.Outline.ResolveRing().Bounds.ShiftToOrigin;
        // The ring's last point repeats its first, so it is dropped for the path.
        var filledOutlines = filled.Select(i => new SectionFigure.Path(
            [.. voided.Voids[i].ResolveRing().Points.SkipLast(1)
                .Select(p => new Point2D((p.X + dx).Millimeters, (p.Y + dy).Millimeters))], IsClosed: true, IsFilled: false)).ToArray();
        return new CoreFillDrawing(
            // the filled cores leave the section's voids and are drawn as outlines of their own
            voided with { Voids = [.. voided.Voids.Where((_, i) => !filled.Contains(i))] },
            filledOutlines);
    }
}
