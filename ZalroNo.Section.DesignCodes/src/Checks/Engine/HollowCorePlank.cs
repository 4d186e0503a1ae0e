using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// A modelled hollow-core plank section. Whether the cut opens a core is decided by the modeller; the application only surfaces its verdict via <see cref="CutOpensACore"/>.
/// </summary>
public sealed record HollowCorePlank(
    ConcreteBody Body,
    double OverallHeight_mm,
    double OverallWidth_mm,
    Expr AreaExpr,
    ImmutableArray<PlacedTendon> Placements,
    ImmutableArray<NamedTendon> Levels,
    Pressure StrandFpk,
    Pressure StrandFp01k,
    bool CutOpensACore)
{
    /// <summary>
    /// Defaults to an empty array, not a default one, so a plank built without fire bars can still
    /// be enumerated; enumerating a default ImmutableArray throws.
    /// </summary>
    public ImmutableArray<FireBar> Bars { get; init; } = ImmutableArray<FireBar>.Empty;
}
