using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>A cell in the two-stage grid. Each carries its <see cref="Stage"/>.</summary>
public abstract partial class StageGridCellViewModel : StageGridItemViewModel
{
    /// <summary>The stage this cell renders.</summary>
    public Stage Stage { get; }

    /// <summary>
    /// Stage is get-only, so a cell keeps the stage it was built with.
    /// </summary>
    private protected StageGridCellViewModel(Stage stage, StageGridViewModel grid)
        : base(grid) => Stage = stage;
}
