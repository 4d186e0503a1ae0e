using System;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static ZalroNo.Section.Core.State.EditDescriptors;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One stage of one relative-humidity card: a percentage the engineer owns, or a value carried
/// in from the stage before, or a gap after the last stage the engineer gave (named, so the
/// missing value has a place).
/// </summary>
public sealed partial class HumidityCellViewModel : ReactiveObject
{
    private readonly PrecastProjectStore _store;

    public HumidityCellViewModel(Stage stage, PrecastProjectStore store)
    {
        Stage = stage;
        _store = store;
        StageName = ResultText.Stage(stage);
        AutomationName = PrecastElementCopy.HumidityAt(stage);
    }

    public Stage Stage { get; }
    public string StageName { get; }
    public string? AutomationName { get; }

    /// <summary>
    /// The percentage the engineer owns at this stage; empty while the value is carried in from
    /// the stage above. A value the engineer gave is a percentage, so it must be above zero and
    /// at most one hundred.
    /// </summary>
    public double? Percent
    {
        get => _percent;
        set
        {
            // Returning early means setting the same percent again raises no change and records no
            // edit.
            if (value == _percent)
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _percent, value);

            // Null skips the range check and reaches the store as a null fraction; 65 becomes
            // 0.65, while 0 or 101 throw.
            var fraction = value / 100;
            if (fraction is <= 0 or > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "A relative humidity is above 0 and at most 100 %.");
            }

            // Records an edit only when the fraction differs from the one the project holds.
            if (fraction != _store.Current.RelativeHumidity.At(Stage))
            {
                _store.Edit(SetPrecastHumidity(StageName), project => project.WithHumidity(Stage, fraction));
            }
        }
    }

    private double? _percent;

    /// <summary>The value carried in from the stage above, shown in the box — or empty.</summary>
    [Reactive]
    private string _carried = "";

    [Reactive]
    private string? _carriedNote;

    [Reactive]
    private string? _inheritedTag;

    /// <summary>A gap after the last stage the engineer gave, in a stage whose creep still
    /// needs one.</summary>
    [Reactive]
    private bool _isMissing;

    public void Show(PrecastProject project)
    {
        var humidity = project.RelativeHumidity;
        var own = humidity.At(Stage);
        // Writes the field, not Percent, so showing the project records no edit; rounding turns
        // 0.65 * 100 = 65.00000000000001 into 65.
        this.RaiseAndSetIfChanged(ref _percent, own.HasValue ? Math.Round(own.Value * 100, 6) : null, nameof(Percent));

        // What is carried in from the stage above is named here, or the box looks empty while
        // the stage it checks still shows a value — and what every box below is then shown with.
        var carried = own.HasValue ? null : humidity.CarriedInto(Stage);
        Carried = carried is { } value ? PrecastElementCopy.HumidityPercent(value) : "";
        CarriedNote = carried is null ? null : "Carried from the stage before";
        InheritedTag = carried is null ? null : "carried";

        // Flagged only when the stage has no own or carried value and some member still needs one.
        IsMissing = own is null && carried is null
            && project.Members.Any(member => NeedsProjectHumidity(member, humidity));
    }

    /// <summary>
    /// Only a member on a custom creep model whose own humidity yields nothing at this stage needs
    /// the project's.
    /// </summary>
    private bool NeedsProjectHumidity(PrecastMember member, StageHumidity project)
        => member.CreepShrinkage.Source is AgeingSource.FromInputs
            && member.CreepShrinkage.RelativeHumidity.InheritedAt(Stage, project) is null;
}
