using System;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.State;

/// <summary>The structural topping of a precast plank: the in-situ concrete cast over it. <see cref="Roughness"/>
/// describes the plank-to-topping interface (EN 1992-1-1 §6.2.5), <see cref="CastingAge_days"/> the age of the
/// topping concrete, and <see cref="Mesh"/> the reinforcement laid in it, if any.</summary>
public sealed record StructuralToppingState
{
    /// <summary>The topping a fresh switch starts with: 50 mm of the given grade, with no interface roughness,
    /// casting age or mesh set.</summary>
    public static StructuralToppingState Seed(ConcreteGrade grade) =>
        new()
        {
            Thickness_mm = 50.0,
            Grade = grade,
        };

    public required double Thickness_mm { get; init; }                                  // Overall thickness of cast concrete topping
    public required ConcreteGrade Grade { get; init; }                                  // Grade of the topping concrete
    /// <summary>
    /// Null means no interface roughness has been chosen; Seed leaves it null.
    /// </summary>
    public InterfaceRoughness? Roughness { get; init; }                                 // Roughness of the plank-to-topping interface
    public double? CastingAge_days { get; init; }                                       // Age of the topping concrete (days)
    public ToppingMeshState? Mesh { get; init; }                                        // Reinforcing mesh in the topping, if any

    /// <summary>
    /// HasValue flags are hashed beside the values so an unset roughness or age hashes apart from a
    /// set value whose own hash is zero; equality stays the record's member-wise comparison.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Thickness_mm, Grade, Roughness.HasValue, Roughness, CastingAge_days.HasValue, CastingAge_days, Mesh);
}
