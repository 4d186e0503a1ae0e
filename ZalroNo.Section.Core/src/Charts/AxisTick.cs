namespace ZalroNo.Section.Core.Charts;

/// <summary>
/// Represents a single axis tick: a position along the axis plus display label.
/// </summary>
/// <param name="Value">The axis value (e.g., X or Y coordinate).</param>
/// <param name="Label">
/// Display text for the tick, such as "–0.0035", "fck", or "2fck/γc".
/// Pre-computed by the owning viewmodel so the renderer can display arbitrary strings.
/// </param>
public readonly record struct AxisTick(double Value, string Label);
