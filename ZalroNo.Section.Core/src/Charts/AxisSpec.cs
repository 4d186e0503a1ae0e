using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Charts;

/// <summary>
/// How a chart axis is drawn: its name and unit, optional limits, separators,
/// custom ticks, inversion and whether its labels are hidden.
/// </summary>
public record AxisSpec(
    string Name,
    string Unit,
    double? MinLimit = null,
    double? MaxLimit = null,
    bool ShowSeparators = false,
    ImmutableArray<AxisTick> CustomTicks = default,
    bool Inverted = false,
    bool HidesLabels = false)
{
    /// <summary>
    /// The custom ticks, or an empty array when none were given.
    /// </summary>
    public ImmutableArray<AxisTick> SafeCustomTicks => CustomTicks.IsDefault ? ImmutableArray<AxisTick>.Empty : CustomTicks;
}
