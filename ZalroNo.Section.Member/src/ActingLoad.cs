using System;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Member;

/// <summary>
///     A load action on a member over a stage window. OnSlab acts
///     until the topping has cured; from then on CuredTopping acts
///     in its place, when given.
/// </summary>
internal sealed record ActingLoad(Guid Id, LoadAction Action,
    StageWindow Window, SlabLoad OnSlab)
{
    public SlabLoad? CuredTopping { get; init; }

    public (SlabLoad AtBearingWall, SlabLoad AtNonBearingWall)? OnEachLedge
    {
        get;
        init;
    }

    /// <summary>
    /// Relies on Stage order: every stage at or after the composite stage counts as cured, not only
    /// that stage itself.
    /// </summary>
    public SlabLoad In(Stage stage) =>
        stage >= MemberTopping.Cast.CompositeStage && CuredTopping is not null
            ? CuredTopping
            : OnSlab;
}
