using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One section of a member reading as a cell of the elevation and the strips.</summary>
internal static class SectionCellProjection
{
    /// <summary>
    /// The cell at the drawn stage: the worst activated check's bar and band where the section
    /// solved, its cracked face, and whether the section stopped solving at or before the stage.
    /// The fill is left out where the utilisation is not shown. The cell spans its own station;
    /// <see cref="SectionCells.Of"/> widens it to its neighbours.
    /// </summary>
    public static SectionCell CellFor(SectionReading section, int index, Stage drawn, bool showsUtilisation)
    {
        var solved = section.Stages[drawn] as SectionAt.Solved;
        var worst = solved is null ? null : MemberRowReach.Leading(solved.Checks.Where(check => check.IsActivated));
        double? fill = worst is null || !showsUtilisation ? null : worst.Utilization.BarFill;
        var band = worst is null
            ? UtilizationBand.Neutral
            : UtilizationBands.Classify(worst.Status, worst.Utilization, worst.Standing, worst.IsActivated, worst.FlaggedUtilization, UtilizationBands.DefaultWarning);
        return new SectionCell(section.X_m, section.X_m, section.X_m, fill, band, solved?.Crack?.Face,
            SectionCells.NotSolvedFrom(section, drawn) is not null);
    }
}
