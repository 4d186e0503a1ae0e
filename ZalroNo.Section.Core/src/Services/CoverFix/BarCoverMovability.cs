/*
 * Turns a placement result into one of four closed cases, either Movable or a reason a bar cannot
 * reach a target cover. Callers get a case from From, read CanMove, or branch with Match.
 */
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Whether one bar may be relocated to enter a target cover at all — and when it may not, why.
/// </summary>
public abstract record BarCoverMovability
{
    /// <summary>
    /// Only the nested case records can derive from this, so the four cases are the whole set and
    /// Match needs no default arm.
    /// </summary>
    private BarCoverMovability() { }

    /// <summary>
    /// Of CoverPlacement's six branches, three become Movable and each of the other three names its
    /// own refusal.
    /// </summary>
    public static BarCoverMovability From(CoverPlacement placement) =>
        placement.Match<BarCoverMovability>(
            (_, _) => Movable,
            () => Movable,
            () => NoPositionInSection,
            () => NoPositionNearThisBar,
            () => Movable,
            () => CastAtSawnFace);

    /// <summary> Whether a target cover is reachable at all. </summary>
    public bool CanMove => this is MovableCase;

    /// <summary>
    /// The cases carry no data, so these shared instances stand for every value of their case.
    /// </summary>
    public static readonly BarCoverMovability Movable = new MovableCase();
    public static readonly BarCoverMovability NoPositionInSection = new NoPositionInSectionCase();
    public static readonly BarCoverMovability NoPositionNearThisBar = new NoPositionNearThisBarCase();
    public static readonly BarCoverMovability CastAtSawnFace = new CastAtSawnFaceCase();

    public T Match<T>(
        Func<T> movable,
        Func<T> noPositionInSection,
        Func<T> noPositionNearThisBar,
        Func<T> castAtSawnFace) =>
        this switch
        {
            MovableCase => movable(),
            NoPositionInSectionCase => noPositionInSection(),
            NoPositionNearThisBarCase => noPositionNearThisBar(),
            CastAtSawnFaceCase => castAtSawnFace(),
        };

    private sealed record MovableCase : BarCoverMovability;

    private sealed record NoPositionInSectionCase : BarCoverMovability;

    private sealed record NoPositionNearThisBarCase : BarCoverMovability;

    private sealed record CastAtSawnFaceCase : BarCoverMovability;
}
