using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// How the Proposals tab's design run is asked to search, and what it is asked to move towards.
/// Four restrictions span the search space: two geometry axes and two count axes.
///
/// <para>
/// This is a <em>UI interaction state that is also a domain vocabulary</em>, so it sits beside
/// <see cref="DesignObjective"/> in Core rather than in the App.
/// </para>
/// </summary>
public sealed record DesignCriteriaPreferences
{
    public const int RunRoundSize = 20;
    public const int RunSeed = 4_242;

    public required DesignObjective RankBy { get; init; }

    public required AxisRestriction LongitudinalBars { get; init; }

    public required AxisRestriction Stirrups { get; init; }

    public required GeometryAxisRestriction SectionWidth { get; init; }

    public required GeometryAxisRestriction SectionHeight { get; init; }

    /// <summary>The embodied-CO₂ standard the steel-side CO₂ of every option is priced at.</summary>
    public required SteelCo2Source SteelCo2Source { get; init; }

    /// <summary>The steel-market price source.</summary>
    public required SteelCostSource SteelCostSource { get; init; }

    public required bool CostSeedNoteDismissed { get; init; }

    /// <summary>
    /// Carries only the four axis restrictions. The objective, both price sources and
    /// CostSeedNoteDismissed stay out, so changing any of those leaves the restrictions as they
    /// are.
    /// </summary>
    public DesignRestrictions ToRestrictions() =>
        new()
        {
            LongitudinalBars = LongitudinalBars,
            Stirrups = Stirrups,
            SectionWidth = SectionWidth,
            SectionHeight = SectionHeight,
        };

    /// <summary>
    /// Ranks by least steel, which prices from the takeoff alone and never returns null. A default
    /// run therefore ranks without any resolved CO₂ or cost rate. Bars and stirrups start free;
    /// width and height start fixed.
    /// </summary>
    public static DesignCriteriaPreferences Default { get; } =
        new()
        {
            RankBy = DesignObjective.MinimumSteelMass,
            LongitudinalBars = new AxisRestriction.Free(),
            Stirrups = new AxisRestriction.Free(),
            SectionWidth = new GeometryAxisRestriction.Fixed(),
            SectionHeight = new GeometryAxisRestriction.Fixed(),
            SteelCo2Source = SteelCo2Source.SwedishDefault,
            SteelCostSource = SteelCostSource.Default,
            CostSeedNoteDismissed = false,
        };
}
