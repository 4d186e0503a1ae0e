/*
 * Describes the bars at a beam end and the data for bonding straight bars. Each bar's area comes
 * from a catalog lookup on its diameter in millimetres, and the group's area sums these.
 * StraightBarBond carries cover, optional clear spacing and bond condition.
 */
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public sealed record BeamBar(Point Centre, Length Diameter)
{
    public Area Area => Area.FromSquareMillimeters(ReinforcementBarCatalog.BarAreaMm2(Diameter.Millimeters));
}

public sealed record BeamEndBars(
    ImmutableArray<BeamBar> Bars,
    ReinforcementGrade Grade,
    EndBarAnchorage Anchorage
)
{
    /// <summary>
    /// An empty group, so its Area sums nothing and is zero.
    /// </summary>
    public static BeamEndBars None { get; } = new(
        ImmutableArray<BeamBar>.Empty,
        StandardMaterials.Reinforcement.Default,
        EndBarAnchorage.LoopOrWelded);

    public Area Area => Area.FromSquareMillimeters(
        Bars.Sum(bar => bar.Area.SquareMillimeters));
}

public sealed record StraightBarBond(
    Length Cover,
    Length? ClearSpacing,
    BarBondCondition Condition)
{
}
