using System;
using ZalroNo.UI.Charts.Theming;
using LiveChartsCore.Drawing;

namespace ZalroNo.Section.WPF.Charts;

/// <summary>
/// Math axis label drawn against the shared <see cref="Plate"/> background.
/// </summary>
public sealed class ReadingLabelGeometry : MathLabelGeometry
{
    /// <summary>
    /// Read only in the constructor, so a change affects only labels created afterwards.
    /// </summary>
    internal static LvcColor Plate { get; set; }

    public ReadingLabelGeometry()
    {
        Background = Plate;
    }
}
