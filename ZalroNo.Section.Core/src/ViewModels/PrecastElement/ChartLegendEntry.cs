using System.Windows.Media;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One key of a member drawing's legend: the ink a mark is drawn in and what the mark stands for.</summary>
public sealed class ChartLegendEntry
{
    public string Label { get; set; } = string.Empty;

    public Brush? Brush { get; set; }
}
