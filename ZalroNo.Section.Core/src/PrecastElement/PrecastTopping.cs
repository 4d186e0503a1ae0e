using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The topping of a prefabricated floor element, as its design reads it.
/// </summary>
public sealed record PrecastTopping
{
    /// <summary>
    /// The backing fields let the init accessors check a value before storing it, while the
    /// properties stay required and init-only.
    /// </summary>
    private readonly double thickness_mm;
    private readonly ConcreteGrade grade;
    private readonly InterfaceRoughness? roughness;
    private readonly ToppingMeshState mesh;
    private readonly bool linksCrossTheInterface;
    private readonly double? movedFinalShortFrom_days;

    /// <summary>The topping built from the seed section state.</summary>
    public static PrecastTopping Seed { get; } = From(StructuralToppingState.Seed(ConcreteState.SeedGrade));

    /// <summary>The default number of days before the topping acts with the slab.</summary>
    public const double DefaultDaysBeforeItActsWithTheSlab = 3;

    /// <summary>The topping thickness, in millimetres.</summary>
    public required double Thickness_mm
    {
        get => thickness_mm;
        init
        {
            // NaN fails both comparisons against zero, so the IsFinite check is what rejects it,
            // along with the infinities. Zero and negative thicknesses are rejected too.
            if (value <= 0 || !double.IsFinite(value))
                throw new ArgumentOutOfRangeException(nameof(Thickness_mm), value, "A topping thickness above 0 mm.");

            thickness_mm = value;
        }
    }

    /// <summary>The concrete grade the topping is designed by.</summary>
    public required ConcreteGrade Grade { get => grade; init => grade = value; }

    /// <summary>
    /// The interface's roughness, or <see langword="null"/> where none is given.
    /// Paired with <see cref="LinksCrossTheInterface"/>.
    /// </summary>
    public InterfaceRoughness? Roughness { get => roughness; init => roughness = value; }

    /// <summary>The mesh in the topping, or <see langword="null"/> where there is none.</summary>
    public ToppingMeshState? Mesh { get => mesh; init => mesh = value; }

    /// <summary>
    /// Whether the transverse links continue across the interface into the topping.
    /// </summary>
    public bool LinksCrossTheInterface { get => linksCrossTheInterface; init => linksCrossTheInterface = value; }

    /// <summary>
    /// The day, past the pour, the final-short stage was moved from, or <see langword="null"/> where
    /// nothing was changed.
    /// </summary>
    public double? MovedFinalShortFrom_days
    {
        get => movedFinalShortFrom_days;
        init => movedFinalShortFrom_days = value;
    }

    /// <summary>The section-state topping this one is built from.</summary>
    public static PrecastTopping From(StructuralToppingState section) => new()
    {
        Thickness_mm = section.Thickness_mm,
        Grade = section.Grade,
        Roughness = section.Roughness,
        Mesh = section.Mesh,
    };

    /// <summary>Why <see cref="Mesh"/> does not fit the topping, or <see langword="null"/> where it does.</summary>
    public string? MeshFault(double slabWidth_mm)
        => Mesh is { } mesh ? ToppingMeshFit.FaultOf(mesh, Thickness_mm, slabWidth_mm) : null;

    /// <summary>
    /// This carries the same four values that From reads. The links flag and the moved final-short
    /// day stay only on this record.
    /// </summary>
    internal StructuralToppingState ToSectionState() => new()
    {
        Thickness_mm = Thickness_mm,
        Grade = Grade,
        Roughness = Roughness,
        Mesh = Mesh,
    };

    /// <summary>
    /// The member takes the thickness in metres, so 60 mm becomes 0.06. The mesh is copied field by
    /// field, and no mesh stays null.
    /// </summary>
    internal MemberTopping.Cast ToMemberTopping() => new(Thickness_mm / 1000, Grade)
    {
        Roughness = Roughness,
        Mesh = Mesh is { } mesh ? new MemberToppingMesh(mesh.Diameter_mm, mesh.Spacing_mm, mesh.Cover_mm) : null,
        LinksCrossTheInterface = LinksCrossTheInterface,
    };
}
