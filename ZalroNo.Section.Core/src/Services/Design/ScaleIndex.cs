using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The index of the scale value nearest to <paramref name="value"/>; the first wins a tie.</summary>
internal static class ScaleIndex
{
    public static int Nearest(ImmutableArray<double> values, double value)
    {
        // An empty scale also yields 0. The strict comparison keeps the earlier index when two
        // values are equally near.
        int best = 0;
        for (int i = 1; i < values.Length; i++)
            if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value))
                best = i;
        return best;
    }
}
