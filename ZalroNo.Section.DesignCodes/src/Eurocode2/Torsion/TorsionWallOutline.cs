namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using UnitsNet.Units;

/// <summary>Yields the outer dimensions, wall area, wall perimeter and applied cover of a sub-section.</summary>
internal sealed record TorsionWallOutline(Expr b, Expr h, Expr A, Expr u, Expr? CoverRemoved);
