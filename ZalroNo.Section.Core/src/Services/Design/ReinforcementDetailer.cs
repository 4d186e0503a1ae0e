using System.Collections.Immutable;

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DomainObjects.Section;

using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Stateless: each call lists the fitting bar sets afresh, picks one for the rung and bias, and
/// lays it out.
/// </summary>
public static class ReinforcementDetailer
{
    /// <summary>
    /// Must stay at least two, because PickByBias divides by one less than this. With two levels,
    /// bias zero takes the first near-tied set and bias one the last.
    /// </summary>
    public const int BiasLevels = 2;

    private const int MinBarsInARow = 2;

    /// <summary>
    /// The bars laid along <paramref name="run"/> for a rung of the steel-area ladder, using every
    /// longitudinal diameter in the catalogue. No bars are laid for rung zero or when no diameter fits.
    /// <para>
    /// The bias picks between sets whose areas nearly tie: zero takes the first such set, the highest
    /// bias the last.
    /// </para>
    /// </summary>
    public static EdgeSteel Detail(BarRun run, int rung, int bias)
        => Detail(run, rung, bias, ReinforcementBarCatalog.LongitudinalDiametersMm.Min());

    /// <summary>
    /// The same realisation, using only catalogue diameters of at least <paramref name="smallestBar_mm"/>.
    /// </summary>
    public static EdgeSteel Detail(BarRun run, int rung, int bias, double smallestBar_mm)
    {
        if (bias is < 0 or >= BiasLevels)
            throw new ArgumentOutOfRangeException(nameof(bias), bias, $"The bias gene runs 0..{BiasLevels - 1}.");

        if (rung == 0)
            return new() { RequestedRung = rung, BuiltRung = 0, Bars = [] };

        var sets = Enumerate(run, smallestBar_mm);
        if (sets.Count == 0)
            return new() { RequestedRung = rung, BuiltRung = 0, Bars = [] };

        var chosen = Choose(sets, rung, bias);

        return new()
        {
            RequestedRung = rung,
            BuiltRung = SteelAreaLadder.RungSatisfiedBy(Area(chosen)),
            Bars = Place(run, chosen),
        };
    }

    /// <summary>
    /// Every (diameter, row shape) that fits the run, largest diameter first.
    /// </summary>
    private static List<BarSet> Enumerate(BarRun run, double smallestBar_mm)
    {
        var sets = new List<BarSet>();

        // Largest diameter first, so within a near-tie a lower bias favours larger bars.
        foreach (var diameter_mm in ReinforcementBarCatalog.LongitudinalDiametersMm.Where(d => d >= smallestBar_mm).OrderDescending())
        {
            double phi = diameter_mm;
            sets.AddRange(run.Match(
                row => EnumerateRows(row, phi),
                faces => EnumerateFaces(faces, phi),
                ring => EnumerateRing(ring, phi)));
        }

        return sets;
    }

    /// <summary>
    /// Every bar count of <paramref name="diameter"/> that fits the row, split into a first row and,
    /// when the row's depth admits one, a second row.
    /// </summary>
    private static IEnumerable<BarSet> EnumerateRows(BarRun.Row row, double diameter)
    {
        int maxInARow = BarsAcross(row, diameter);
        if (maxInARow < MinBarsInARow)
            yield break;

        // A second row fits when one bar plus one centre spacing fits in the depth. PlaceRows sets
        // the second row exactly one spacing inward.
        bool twoRows = diameter + ReinforcementLayoutGenerator.MinCentreSpacing(diameter) <= row.Depth_mm;
        // The second row never holds more bars than the first, so the total is at most twice a
        // full row.
        int ceiling = twoRows ? 2 * maxInARow : maxInARow;

        for (int total = MinBarsInARow; total <= ceiling; total++)
        {
            // Totals with no valid split are skipped, so the offered counts can have gaps.
            if (SplitIntoRows(total, maxInARow) is not { } split)
                continue;

            yield return new(diameter, split.Primary, split.Secondary, total);
        }
    }

    private static IEnumerable<BarSet> EnumerateFaces(BarRun.Faces faces, double diameter)
    {
        double pitch = ReinforcementLayoutGenerator.MinCentreSpacing(diameter);

        if (faces.RightFaceX_mm - faces.LeftFaceX_mm - diameter < pitch)
            yield break;

        double window = faces.UpperBarCentreY_mm - faces.LowerBarCentreY_mm;
        // Bars sit strictly between the two end centres: a 300 mm window at a 50 mm pitch gives 6
        // - 1 = 5 bars per side.
        int maxPerSide = (int)Math.Floor(window / pitch) - 1;
        for (int n = 1; n <= maxPerSide; n++)
            yield return new(diameter, n, 0, 2 * n);
    }

    private static IEnumerable<BarSet> EnumerateRing(BarRun.Ring ring, double diameter)
    {
        // Bar centres lie half a bar inside the cover radius.
        double circle = ring.CoverRadius_mm - diameter / 2d;
        if (circle <= 0d)
            yield break;

        double pitch = ReinforcementLayoutGenerator.MinCentreSpacing(diameter);
        // The arc length over the pitch, truncated: a 200 mm circle at a 50 mm pitch gives 25
        // bars.
        int maxCount = (int)(2d * Math.PI * circle / pitch);

        for (int n = 2; n <= maxCount; n++)
            yield return new(diameter, n, 0, n);
    }

    private static (int Primary, int Secondary)? SplitIntoRows(int total, int maxInARow)
    {
        if (total <= maxInARow)
            return (total, 0);

        // Tries the fullest first row first, which keeps the second row as small as it can be.
        for (int primary = maxInARow; primary >= MinBarsInARow; primary--)
        {
            int secondary = total - primary;
            // Below this point the secondary only grows, so once it outnumbers the primary no
            // split remains.
            if (secondary > primary)
                break;
            // An odd second row needs an odd first row so its middle bar lands on the first row's
            // centre slot. With 4 across, 7 bars has no split.
            if (secondary < MinBarsInARow || secondary % 2 != 0 && primary % 2 != 1)
                continue;

            return (primary, secondary);
        }

        return null;
    }

    private static BarSet Choose(List<BarSet> sets, int rung, int bias)
    {
        double floor_mm2 = SteelAreaLadder.MatchFloor_mm2(rung);

        // The smallest area that clears the rung; when no set clears it, the largest area on offer.
        var clearing = sets.Where(s => Area(s) >= floor_mm2).ToList();
        // With a 1000 mm² minimum, sets from about 990 to 1010 mm² count as tied.
        return clearing.Count > 0
            ? PickByBias(NearTie(clearing, clearing.Min(Area)), bias)
            : PickByBias(NearTie(sets, sets.Max(Area)), bias);
    }

    /// <summary>
    /// Every set whose area lies within one part in a hundred of <paramref name="area_mm2"/>.
    /// </summary>
    private static List<BarSet> NearTie(List<BarSet> sets, double area_mm2)
        => sets.Where(s => Area(s) <= area_mm2 * 1.01 && Area(s) >= area_mm2 / 1.01).ToList();

    /// <summary>
    /// The index is round(bias / (levels - 1) × (count - 1)), so with five ties, bias 1 picks index
    /// 4.
    /// </summary>
    private static BarSet PickByBias(List<BarSet> tied, int bias)
        => tied[(int)Math.Round(bias / (double)(BiasLevels - 1) * (tied.Count - 1))];

    private static double Area(BarSet set) => set.TotalCount * ReinforcementBarCatalog.BarAreaMm2(set.Diameter_mm);

    private static int BarsAcross(BarRun.Row row, double diameter)
    {
        // This is the distance between the outer bar centres, each half a bar in from its face.
        double span = row.RightFaceX_mm - row.LeftFaceX_mm - diameter;
        return ReinforcementLayoutGenerator.MaxBarsOnRun(span, diameter, 0);
    }

    /// <summary>
    /// Lays the bars of <paramref name="set"/> along the run's shape.
    /// </summary>
    private static ImmutableArray<BarDisplayData> Place(BarRun run, BarSet set) => run.Match(
        row => PlaceRows(row, set),
        faces => PlaceFaces(faces, set),
        ring => PlaceRing(ring, set));

    private static ImmutableArray<BarDisplayData> PlaceRows(BarRun.Row row, BarSet set)
    {
        double radius = set.Diameter_mm / 2d;
        double firstX_mm = row.LeftFaceX_mm + radius;
        // Rows always hold at least two bars, so this divisor is never zero.
        double stepX_mm = (row.RightFaceX_mm - radius - firstX_mm) / (set.PrimaryCount - 1);

        double primaryY_mm = row.FaceY_mm + row.InwardSign * radius;

        var bars = ImmutableArray.CreateBuilder<BarDisplayData>(set.TotalCount);
        for (int s = 0; s < set.PrimaryCount; s++)
            bars.Add(new(firstX_mm + s * stepX_mm, primaryY_mm, set.Diameter_mm));

        if (set.SecondaryCount > 0)
        {
            double order_mm = primaryY_mm + row.InwardSign * ReinforcementLayoutGenerator.MinCentreSpacing(set.Diameter_mm);
            // Second-row bars share x with the chosen first-row slots.
            foreach (int slot in SymmetricSlots(set.PrimaryCount, set.SecondaryCount))
                bars.Add(new(firstX_mm + slot * stepX_mm, order_mm, set.Diameter_mm));
        }

        // MoveToImmutable needs the builder filled exactly to capacity, so the capacity is the
        // set's total count.
        return bars.MoveToImmutable();
    }

    /// <summary>
    /// The <paramref name="count"/> slots out of <paramref name="slots"/> a second row takes:
    /// pairs from both ends inward, then the middle one when the count is odd.
    /// </summary>
    private static IEnumerable<int> SymmetricSlots(int slots, int count)
    {
        // Each pair takes a slot and its mirror. Since the second row never outnumbers the first,
        // no slot repeats.
        for (int pair = 0; pair < count / 2; pair++)
        {
            yield return pair;
            yield return slots - 1 - pair;
        }

        if (count % 2 == 1)
            yield return (slots - 1) / 2;
    }

    private static ImmutableArray<BarDisplayData> PlaceRing(BarRun.Ring ring, BarSet set)
    {
        double circle = ring.CoverRadius_mm - set.Diameter_mm / 2d;

        var bars = ImmutableArray.CreateBuilder<BarDisplayData>(set.TotalCount);
        for (int s = 0; s < set.TotalCount; s++)
        {
            // Starting a quarter turn back puts the first bar straight below the centre on y.
            double angle = 2d * Math.PI * s / set.TotalCount - Math.PI / 2d;

            double x_mm = ring.CentreX_mm + circle * Math.Cos(angle);
            double y_mm = ring.CentreY_mm + circle * Math.Sin(angle);

            bars.Add(new(x_mm, y_mm, set.Diameter_mm));
        }

        return bars.MoveToImmutable();
    }

    private static ImmutableArray<BarDisplayData> PlaceFaces(BarRun.Faces faces, BarSet set)
    {
        double radius = set.Diameter_mm / 2d;
        // n bars split the window into n + 1 equal gaps, so no bar lands on either end centre.
        double pitch_mm = (faces.UpperBarCentreY_mm - faces.LowerBarCentreY_mm) / (set.PrimaryCount + 1);

        var bars = ImmutableArray.CreateBuilder<BarDisplayData>(set.TotalCount);
        for (int stack = 1; stack <= set.PrimaryCount; stack++)
        {
            double y_mm = faces.LowerBarCentreY_mm + stack * pitch_mm;
            bars.Add(new(faces.LeftFaceX_mm + radius, y_mm, set.Diameter_mm));
            bars.Add(new(faces.RightFaceX_mm - radius, y_mm, set.Diameter_mm));
        }

        return bars.MoveToImmutable();
    }

    /// <summary>
    /// A bar diameter with its bar count in the first row, in the second row, and in total.
    /// </summary>
    private readonly record struct BarSet(double Diameter_mm, int PrimaryCount, int SecondaryCount, int TotalCount);
}
