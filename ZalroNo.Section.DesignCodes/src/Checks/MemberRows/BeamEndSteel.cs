namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>One straight bar run, reduced to its bond-relevant size: the total steel area it
/// holds, the yield strength of that steel, and how the bars sit and are anchored.</summary>
/// <param name="Area">Total area of the bars in this run.</param>
/// <param name="F_yk">Characteristic yield strength of the bars.</param>
/// <param name="Development">Whether the bars end straight, in a loop, or in a weld.</param>
public sealed record BeamBarSet(UnitsNet.Area Area, UnitsNet.Pressure F_yk, BarDevelopment Development);

/// <summary>How the bars of a cross-section could be anchored over the beam end (EC 3-1-1
/// 8.8.2(2)): 8.4 is used for bars that end straight, and are either profiled (a good bond over
/// their whole length) or plain (a good bond only in the second half of it); 8.5 for bars that
/// end in a loop or a welded cross-bar.</summary>
public abstract record BarDevelopment
{
    /// <summary>
    /// Being private, this constructor cannot be called by a plain derived record outside this
    /// type, so the nested Straight, LoopOrWelded and Stated records are the cases that code
    /// matching on a development has to handle. A new kind of end anchorage belongs here as another
    /// nested record, and every switch over BarDevelopment then needs a matching arm.
    /// </summary>
    private BarDevelopment()
    {
    }

    /// <summary>Straight bars, with 8.4's flat-end allowance if the bars are profiled.</summary>
    public sealed record Straight(UnitsNet.Length Diameter, StraightBarBond Bond) : BarDevelopment;

    /// <summary>Bars ending in a 90°/180° bend or a welded cross-bar of at least the main
    /// diameter's size — EC 3-1-1 8.5, the contribution the 90°/180° loop row of EC 8.3 names.</summary>
    public sealed record LoopOrWelded : BarDevelopment;

    /// <summary>A mechanism already worked out — a mesh weld's or a ferrule's anchorage.</summary>
    public sealed record Stated(ZalroNo.Section.DomainObjects.StressStrainProfiles.BarAnchorageAtSection Anchorage) : BarDevelopment;
}

/// <summary>One beam's parts at a beam end: every bar of its member steel, and the bars that
/// reach its end — by the cut it is checked at.</summary>
/// <param name="MemberBars">All the member's bars, in any order: it is the whole bundle's diameter
/// the story is measured against.</param>
/// <param name="EndBars">The bars that actually reach this end — the whole run from the top of a
/// cut that ends in the tension part, or the lower runs of a cut that starts in it.</param>
/// <param name="EndF_yk">The yield strength of the end bars metal share, weighted by area.</param>
/// <param name="FromBeamEnd">Distance to the cut.</param>
/// <param name="F_ctd">Concrete tension strength assumed at the cut.</param>
public sealed record BeamEndSteel(
    System.Collections.Immutable.ImmutableArray<BeamBarSet> MemberBars,
    System.Collections.Immutable.ImmutableArray<BeamBarSet> EndBars,
    UnitsNet.Pressure EndF_yk,
    UnitsNet.Length FromBeamEnd,
    ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Pressure> F_ctd);
