using System;

using ZalroNo.Section.Core.PrecastElement;

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A pair of values, one per end of one stage, represented as two cells side by side within
/// that stage's column: the pair as two columns that only ever appear together.
/// </summary>
/// <remarks>
/// <see cref="Apply"/> and <see cref="Cleared"/> own "write one end into the pair" and "clear one end",
/// and each subclass defines <i>how</i> to read and write its own end.
/// </remarks>
public abstract class SupportPairCellViewModel : StageGridCellViewModel
{
    private double? _left, _right;

    private protected SupportPairCellViewModel(Member.Stage stage, StageGridViewModel grid,
                                               Func<Member.Stage, BearingEnd, string> name)
        : base(stage, grid)
    {
        // Each end's automation name is worked out once, when the cell is built.
        LeftAutomationName = name(stage, BearingEnd.Left);
        RightAutomationName = name(stage, BearingEnd.Right);
    }

    public string LeftAutomationName { get; }
    public string RightAutomationName { get; }

    public double? Left
    {
        get => _left;
        // An unchanged value returns before EditSupport, so the grid only hears of real edits to
        // this end.
        set { if (value == _left) { return; } this.RaiseAndSetIfChanged(ref _left, value); Grid.EditSupport(this, BearingEnd.Left, value); }
    }

    public double? Right
    {
        get => _right;
        set { if (value == _right) { return; } this.RaiseAndSetIfChanged(ref _right, value); Grid.EditSupport(this, BearingEnd.Right, value); }
    }

    /// <summary>
    /// This is the grid's refresh path. It writes the backing fields directly, so Left and Right
    /// raise change notifications without calling EditSupport and echoing the values back. While
    /// IsRefused holds, both ends are left as they are.
    /// </summary>
    internal void Show(double? left, double? right)
    {
        if (IsRefused)
        {
            return;
        }
        this.RaiseAndSetIfChanged(ref _left, left, nameof(Left));
        this.RaiseAndSetIfChanged(ref _right, right, nameof(Right));
    }

    /// <summary>The edit for <paramref name="memberName"/>: what it is, and how it completes the pair.</summary>
    internal abstract State.EditDescriptor Descriptor(string memberName);

    /// <summary>The chain with <paramref name="end"/> of <see cref="Stage"/> now <paramref name="typed"/>.</summary>
    internal abstract PrecastStageChain Apply(PrecastStageChain stages, BearingEnd end, double typed);

    /// <summary>The chain with <paramref name="end"/> of <see cref="Stage"/> cleared, or <c>null</c> where it cannot be.</summary>
    internal abstract PrecastStageChain? Cleared(PrecastStageChain stages, BearingEnd end);
}
