using System.Collections.Immutable;

using ZalroNo.DesignCodes.Reinforcement;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The values a genome's link genes mean.</summary>
public static class LinkGeneScale
{
    /// <summary>The gene of a section with no links at all.</summary>
    public const int NoLinks = 0;

    /// <summary>The highest leg gene.</summary>
    public const int LastLegGene = 2;

    /// <summary>The densest spacing: 75 mm.</summary>
    public const double MinSpacing_mm = 75;

    /// <summary>The coarsest spacing the search considers: 300 mm.</summary>
    public const double MaxSpacing_mm = 300;

    /// <summary>The step between spacing values: 25 mm.</summary>
    public const double SpacingStep_mm = 25;

    /// <summary>The link diameters of the stirrup catalog, in millimetres.</summary>
    public static ImmutableArray<double> Links_mm { get; } =
    [
        .. ReinforcementBarCatalog.StirrupDiametersMm.Select(static d => (double)d)
    ];

    /// <summary>The highest link gene — the largest diameter.</summary>
    public static int LastLinkGene => Links_mm.Length;

    /// <summary>The diameter a gene names, or <see langword="null"/> for the gene that runs none.</summary>
    public static double? Diameter_mm(int gene) =>
        gene == NoLinks ? null : Links_mm[gene - 1];

    /// <summary>The smallest link diameter.</summary>
    public static double SmallestLink_mm => Links_mm[0];

    /// <summary>The gene whose link is nearest <paramref name="diameter_mm"/>.</summary>
    public static int NearestLink(double diameter_mm) => 1 + Nearest(Links_mm, diameter_mm);

    /// <summary>The spacing values that can be provisioned, ascending: 75, 100, …, 300 mm.</summary>
    public static ImmutableArray<double> Spacings_mm { get; } =
        [.. EnumerateSpacings()];

    /// <summary>
    /// Runs once, when the static property is first built, so the list is fixed for the process.
    /// </summary>
    private static IEnumerable<double> EnumerateSpacings()
    {
        // The 1e-9 slack keeps the last value, 300, if repeated addition drifts just above it.
        // From 75 in 25 mm steps this yields ten values: 75, 100, …, 300.
        for (double spacing = MinSpacing_mm; spacing <= MaxSpacing_mm + 1e-9; spacing += SpacingStep_mm)
            yield return spacing;
    }

    /// <summary>The index of the value nearest <paramref name="value"/>; the first wins a tie.</summary>
    public static int Nearest(ImmutableArray<double> scale, double value) => ScaleIndex.Nearest(scale, value);
}
