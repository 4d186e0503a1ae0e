/*
 * Immutable per-axis options; every parameter has a default, so callers set only what differs.
 */
namespace BeamEC2.WPF.Helpers;

public readonly record struct AxisInput(
    string Name = "",
    bool ShowLabels = true,
    Func<double, string>? Labeler = null,
    bool IsInverted = false);
