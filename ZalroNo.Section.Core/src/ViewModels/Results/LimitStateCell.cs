using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// One limit state's cell in the <see cref="LimitStateStrip"/>: its title, the governing combination, the
/// figure and its bar, the status mark, and the check it names. <see cref="Governing"/> is the row a click
/// opens; it is unset when nothing was measured, and the click then opens the category.
/// </summary>
public sealed record LimitStateCell(
    DesignCheckCategory Category,
    string Title,
    string? Combination,
    string Value,
    bool ValueSetInMonospace,
    bool Failed,
    StatusMark Mark,
    double BarFill,
    UtilizationBand Band,
    string Check,
    string Tooltip)
{
    /// <summary>A short note under the figure, where the cell has one.</summary>
    public string? Note { get; init; }

    /// <summary>The row the cell reads from.</summary>
    public DesignCheckRowViewModel? Governing { get; init; }

    /// <summary>Whether the figure is a measured utilisation of the cell's checks.</summary>
    public bool IsMeasured { get; init; }
}
