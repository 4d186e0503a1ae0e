using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The takeoff for one design: what it weighs, what it is made of, and how deep it is.
/// </summary>
public sealed record QuantityTakeoff
{
    /// <summary>Steel mass per metre of section.</summary>
    public required CalcExpr SteelMassPerMetre { get; init; }

    /// <summary>Concrete volume per metre of section.</summary>
    public required CalcExpr ConcreteVolumePerMetre { get; init; }

    /// <summary>The height of the section.</summary>
    public required CalcExpr SectionHeight { get; init; }
}
