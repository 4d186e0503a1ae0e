using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The loads that act on the member at one stage.
/// </summary>
public sealed record StageLoads(Stage Stage, ImmutableArray<ElevationLoad> Acting, string Head)
{
    /// <summary>
    /// What acts on the member at this stage: the scheduled loads in force at it and, once the
    /// member has been read, its own weight, plus its joint grout and its topping from the stages
    /// they start in.
    /// </summary>
    public static StageLoads Of(PrecastMember member, Stage stage, MemberReading reading)
    {
        // Only the member is checked; a null reading is allowed and means the member has not been
        // read yet.
        ArgumentNullException.ThrowIfNull(member);
        // The array is wrapped without a copy; nothing else holds it, so the loads cannot change
        // afterwards.
        ImmutableArray<ElevationLoad> scheduled =
            ImmutableCollectionsMarshal.AsImmutableArray(
                member.Loads
                    .Where(load => load.Window.Covers(stage))
                    .Select(load => ElevationLoad.Of(load, member.Length_m))
                    .ToArray());
        // Self weight applies at every stage once read, grout from InitiateServiceDesign on, and
        // topping from DemouldingDesign on. The topping's flag is true only before
        // InitiateServiceDesign.
        ImmutableArray<ElevationLoad> fresh =
            reading is null
                ? ImmutableArray<ElevationLoad>.Empty
                : [ElevationLoad.SelfWeight(member.Length_m, reading.SelfWeight),
                   .. reading.JointGrout is { } grout
                   && StageWindow.StartingIn(Stage.FinalShort).Covers(stage)
                       ? ImmutableArray.Create(ElevationLoad.JointGrout(member.Length_m, grout))
                       : [],
                   .. reading.Topping is { } topping
                   && StageWindow.StartingIn(Stage.Erection).Covers(stage)
                       ? ImmutableArray.Create(ElevationLoad.Topping(member.Length_m, topping, stage < Stage.FinalShort))
                       : []];
        // Own-weight loads go before scheduled ones, and the heading counts both; an unread member
        // gets a separate heading counting scheduled loads only.
        return reading is null
            ? new StageLoads(stage, scheduled, MemberDrawingCopy.LoadsBeforeRun(scheduled.Length, stage))
            : new StageLoads(stage, [.. fresh, .. scheduled],
                  MemberDrawingCopy.LoadsIn(scheduled.Length + fresh.Length, stage));
    }

    /// <summary>
    /// Whether anything acts on the member at this stage.
    /// </summary>
    public bool AnyActs => !Acting.IsEmpty;

    /// <summary>
    /// What kinds act here, once each, for the drawing's legend.
    /// </summary>
    public ImmutableArray<LoadLegendEntry> Kinds =>
        ImmutableCollectionsMarshal.AsImmutableArray(
            Acting
                .Select(load => load.Category)
                .DistinctBy(category => category.GetType())
                .Select(category => new LoadLegendEntry(MemberDrawingCopy.LoadTag(category), MemberDrawingCopy.LoadLegend(category)))
                .ToArray());
}

/// <summary>
/// One entry of the drawing's legend: a load kind's tag and name.
/// </summary>
public sealed record LoadLegendEntry(string Tag, string Name);
