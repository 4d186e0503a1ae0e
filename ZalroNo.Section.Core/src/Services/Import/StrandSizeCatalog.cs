using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>The published strand sizes, and what a measured diameter within 10 % of one is printed as.</summary>
public static class StrandSizeCatalog
{
    /// <summary>10 %: a measured diameter further than this share of itself from the nearest published one is not printed as it.</summary>
    public const double Tolerance = 0.1;

    /// <summary>Two distances within this of each other count as equally near.</summary>
    public const double EquallyNear_mm = 0.05;

    /// <summary>The published size a measured diameter is printed as, or null when it is too far off or lies between two.</summary>
    public static (double Diameter_mm, double A_p_mm2)? Nearest(double measured_mm) =>
        Match(measured_mm) is StrandSizeMatch.Sized { Diameter_mm: var d, A_p_mm2: var a } ? (d, a) : null;

    /// <summary>The rule in full: <paramref name="measured_mm"/> is printed as the nearest <c>Strands</c> diameter while it is at most <see cref="Tolerance"/> away, and a shoulder with two is <see cref="StrandSizeMatch.Between"/>.</summary>
    public static StrandSizeMatch Match(double measured_mm)
    {
        // NaN, infinities, zero and negatives give NoSize before any ranking, so only a positive
        // length is compared.
        if (!double.IsFinite(measured_mm) || measured_mm <= 0) return new StrandSizeMatch.NoSize();
        // Needs at least two entries, since ranked[1] is read; equal distances keep the array's
        // order.
        var ranked = Strands.OrderBy(s => Math.Abs(s.Diameter_mm - measured_mm)).ToList();
        var (diameter, a_p) = ranked[0];
        var second = ranked[1];
        // The allowance scales with the measurement: 29 allows 2.9, and the nearest, 15.7, is 13.3
        // off, so NoSize.
        if (Math.Abs(diameter - measured_mm) > Tolerance * measured_mm) return new StrandSizeMatch.NoSize();
        // Reached only once the nearest is within tolerance: 12.7 is 0.2 from both 12.5 and 12.9,
        // so Between(12.5, 12.9); 14.0 is 1.1 from 12.9 and 1.2 from 15.2, so Sized(12.9, 100).
        return Math.Abs(Math.Abs(second.Diameter_mm - measured_mm) - Math.Abs(diameter - measured_mm)) <= EquallyNear_mm
            ? new StrandSizeMatch.Between(Math.Min(diameter, second.Diameter_mm), Math.Max(diameter, second.Diameter_mm))
            : new StrandSizeMatch.Sized(diameter, a_p);
    }

    /// <summary><paramref name="diameter_mm"/>'s published area, matched within <see cref="EquallyNear_mm"/>, or null when none is published.</summary>
    public static double? AreaOf(double diameter_mm)
    {
        // Neighbouring entries sit more than two EquallyNear_mm apart, so at most one of them can lie within it.
        foreach (var (d, a) in Strands)
            if (Math.Abs(d - diameter_mm) < StrandSizeCatalog.EquallyNear_mm) return a;
        // The match is strictly under EquallyNear_mm, so 13.0, which is 0.1 from 12.9, gets null.
        return null;
    }

    public static ImmutableArray<(double Diameter_mm, double A_p_mm2)> Strands { get; } =
    [
        (9.3, 52.0), (11.0, 70.0), (12.5, 93.0), (12.9, 100.0), (15.2, 140.0), (15.7, 150.0),
    ];
}

/// <summary>What <see cref="StrandSizeCatalog.Match"/> says about a measured diameter - sized, shouldered between two, or too far from either to print.</summary>
public abstract record StrandSizeMatch
{
    /// <summary>
    /// The private constructor keeps the three nested records the only cases a switch must cover.
    /// </summary>
    private StrandSizeMatch() { }

    public sealed record Sized(double Diameter_mm, double A_p_mm2) : StrandSizeMatch;
    public sealed record Between(double Smaller_mm, double Larger_mm) : StrandSizeMatch;
    public sealed record NoSize : StrandSizeMatch;
}
