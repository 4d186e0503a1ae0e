using System;
using System.Globalization;

using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;

using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The bearing lengths declared at one stage: how far each end of the beam is over its support, given
/// in millimetres and stored in metres.
/// </summary>
/// <remarks>
/// A blank end carries a length rather than stating one. <see cref="MustState"/> overrides this:
/// stage 0 is the casting, so a blank there is a blank.
/// </remarks>
public sealed partial class BearingLengthsCellViewModel : SupportPairCellViewModel
{
    [Reactive] private string _leftCarried = "";
    [Reactive] private string _rightCarried = "";

    internal BearingLengthsCellViewModel(Member.Stage stage, StageGridViewModel grid)
        : base(stage, grid, StageGridCopy.BearingLengthAt) { }

    public bool MustState => Stage == Member.Stage.Transfer;

    /// <remarks>
    /// <see cref="Show"/> is the row update, so the carried lengths are written here with it: a blank
    /// end names the length it currently carries, and a stated one is blank beside it.
    /// </remarks>
    internal void Show(PrecastStageChain stages)
    {
        // A stated end shows its millimetres and a carried end shows blank. The carried text below
        // is still written even when Show leaves the pair untouched.
        Show(StatedAt(stages, BearingEnd.Left), StatedAt(stages, BearingEnd.Right));
        LeftCarried = CarriedAt(stages, BearingEnd.Left);
        RightCarried = CarriedAt(stages, BearingEnd.Right);
    }

    private double? StatedAt(PrecastStageChain stages, BearingEnd end)
        => stages.BearingLengthAt(Stage, end) switch
        {
            PrecastBearingLength.Stated stated => InMillimetres(stated.Length_m),
            PrecastBearingLength.Carried => null,
        };

    private string CarriedAt(PrecastStageChain stages, BearingEnd end)
        => stages.BearingLengthAt(Stage, end) switch
        {
            // A stated end shows its own value, so nothing is carried beside it.
            PrecastBearingLength.Stated => "",
            // The length the beam currently carries, so the technician can see it unchanged.
            PrecastBearingLength.Carried => InMillimetres(stages.BearingLength_m(Stage, end))
                .ToString("0.#", CultureInfo.InvariantCulture),
        };

    /// <summary>Metres to millimetres, rounded, so the display shows 1500, not 1499.9999999999998.</summary>
    private static double InMillimetres(double length_m) => Math.Round(length_m * 1000.0, 6);

    /// <summary>
    /// At stage zero a blank cannot become carried, so null refuses the clear. At other stages the
    /// end switches to carrying its length.
    /// </summary>
    internal override PrecastStageChain? Cleared(PrecastStageChain stages, BearingEnd end)
        => MustState ? null : stages.WithBearingLengthCarried(Stage, end);

    /// <summary>
    /// Typed in millimetres and stored in metres: 1500 becomes 1.5.
    /// </summary>
    internal override PrecastStageChain Apply(PrecastStageChain stages, BearingEnd end, double typed)
        => stages.WithBearingLength(Stage, end, typed / 1000.0);

    internal override State.EditDescriptor Descriptor(string memberName)
        => State.EditDescriptors.SetPrecastMemberBearingLength(memberName, Member.Stages.Name(Stage));
}
