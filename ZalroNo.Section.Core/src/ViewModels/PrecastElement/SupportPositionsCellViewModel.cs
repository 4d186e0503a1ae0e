/*
 * Edits the two support positions of one stage, one per end. Apply reads the stage's current
 * supports, replaces only the X_m of the edited end through record with-copies, and hands the
 * result to WithSupports. The other end is kept as it was. Cleared returns null, and Descriptor
 * names the edit as a support move for this member and stage.
 */
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;

using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A pair of supports: where the beam rests, one per end.
/// </summary>
public sealed partial class SupportPositionsCellViewModel : SupportPairCellViewModel
{
    [Reactive]
    private bool _isLeftOffTheSlab;

    [Reactive]
    private bool _isRightOffTheSlab;

    internal SupportPositionsCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid, StageGridCopy.SupportAt) { }

    internal override PrecastStageChain Apply(PrecastStageChain stages, BearingEnd end, double typed)
    {
        // The typed value is stored in X_m as typed, with no unit conversion.
        PrecastSupports supports = stages.SupportsAt(Stage);
        return stages.WithSupports(Stage, end switch
        {
            BearingEnd.Left => supports with { Left = supports.Left with { X_m = typed } },
            BearingEnd.Right => supports with { Right = supports.Right with { X_m = typed } },
        });
    }

    /// <summary>
    /// Null tells the caller that this end cannot be cleared, so neither support position can ever
    /// be blanked.
    /// </summary>
    internal override PrecastStageChain? Cleared(PrecastStageChain stages, BearingEnd end)
        => null;

    internal override State.EditDescriptor Descriptor(string memberName)
        => State.EditDescriptors.MovePrecastMemberSupport(memberName, Member.Stages.Name(Stage));
}
