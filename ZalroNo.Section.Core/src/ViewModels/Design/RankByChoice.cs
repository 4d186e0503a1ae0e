/*
 * Wraps a design objective as a rank-by row, exposing its key and display label.
 */
using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// One rank-by choice row.
/// </summary>
public sealed record RankByChoice(DesignObjective Objective)
{
    public string Key => Objective.Key;

    public string Label => DesignObjectiveCopy.For(Objective);

    /// <summary>
    /// Returns the label text, so it always matches the label.
    /// </summary>
    public string? AccessibleName => Label;
}
