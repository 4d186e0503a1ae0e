/*
 * Labels a chart data point with a formatter plus maximum and inversion flags; the string
 * overloads build that formatter from a unit.
 */
using BeamEC2.Utilities.Extensions;
using System;

namespace BeamEC2.WPF.Helpers;

public readonly struct DataPointLabel(bool isMax, Func<DataPoint, string> formatter, bool isInverted = false)
{
    /// <summary>
    /// A bare unit string converts to a label with IsMax true and IsInverted false.
    /// </summary>
    public static implicit operator DataPointLabel(string unit) =>
        new (unit);

    public DataPointLabel(string unit, bool isInverted = false) : this(true, unit, isInverted) { }

    public DataPointLabel(Func<DataPoint, string> formatter) : this(true, formatter) { }

    /// <summary>
    /// The formatter passes Y through RoundToDisplayString(0, 1), then appends a space and the
    /// unit.
    /// </summary>
    public DataPointLabel(bool isMax, string unit, bool isInverted = false) : this(
        isMax,
        pt => $"{pt.Y.RoundToDisplayString(0, 1)} {unit}",
        isInverted)
    { }

    public bool IsMax { get; } = isMax;
    public Func<DataPoint, string> Formatter { get; } = formatter;
    public bool IsInverted { get; } = isInverted;
}
