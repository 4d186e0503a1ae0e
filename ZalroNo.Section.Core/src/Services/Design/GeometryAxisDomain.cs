using System.Collections.Immutable;

using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The values one geometry axis can be — the section dimension a shape gene indexes, in millimetres.</summary>
public sealed record GeometryAxisDomain
{
    private GeometryAxisDomain(string axis, ImmutableArray<double> values)
    {
        // Rejecting an empty list keeps Upper at 0 or more, so Value and Nearest always have an
        // entry to return.
        if (values.IsEmpty)
            throw new ArgumentException($"No {axis} is possible inside the run's bounds.", nameof(values));

        Axis = axis;
        Values_mm = values;
    }

    /// <summary>The axis's name, for exhaustion messages — "Width", "FlangeThickness", and so on.</summary>
    public string Axis { get; }

    /// <summary>The values, in millimetres.</summary>
    public ImmutableArray<double> Values_mm { get; }

    /// <summary>The largest gene the axis can be.</summary>
    public int Upper => Values_mm.Length - 1;

    /// <summary>The value at <paramref name="gene"/>; gene 0 is the first.</summary>
    public double Value(int gene)
    {
        // Checked here, so an index from another domain fails with the axis name instead of a bare
        // index error.
        if (gene < 0 || gene > Upper)
            throw new ArgumentOutOfRangeException(nameof(gene), gene, $"The {Axis} gene runs 0..{Upper}.");
        return Values_mm[gene];
    }

    /// <summary>The gene of the value nearest <paramref name="mm"/>; where two values are equally near, the first.</summary>
    public int Nearest(double mm) => ScaleIndex.Nearest(Values_mm, mm);

    /// <summary>A domain over <paramref name="values"/>, in the order given.</summary>
    public static GeometryAxisDomain Of(string axis, IEnumerable<double> values) =>
        new(axis, [.. values]);

    /// <summary>The domain a restriction allows — the current value alone for a pin, the grid for a searched span.</summary>
    /// <remarks>The grid is 50 mm from the restriction's minimum.</remarks>
    public static GeometryAxisDomain From(string axis, GeometryAxisRestriction restriction, double current_mm) =>
        restriction.Match(
            () => new GeometryAxisDomain(axis, [current_mm]),
            (GeometryAxisRestriction.Searched searched) => new GeometryAxisDomain(axis, [.. Grid(searched)]));

    /// <summary>Every value shifted by the same amount, under a new axis name.</summary>
    public GeometryAxisDomain Shifted(string axis, double delta_mm) =>
        new(axis, [.. Values_mm.Select(v => v + delta_mm)]);

    /// <summary>The values a predicate keeps, in order.</summary>
    public GeometryAxisDomain Where(Func<double, bool> keep) =>
        new(Axis, [.. Values_mm.Where(keep)]);

    /// <summary>The searched span, in 50 mm steps.</summary>
    private static IEnumerable<double> Grid(GeometryAxisRestriction.Searched searched)
    {
        // Values step 50 mm up from Min_mm, so Max_mm is reached only if it lies on the grid. For
        // example, 200..420 gives 200, 250, 300, 350 and 400. If Min_mm is above Max_mm, nothing
        // is yielded and the constructor throws.
        for (double v = searched.Min_mm; v <= searched.Max_mm + 1e-9; v += 50)
            yield return v;
    }
}
