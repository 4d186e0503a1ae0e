using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Member;

/// <summary>
/// The topping above a beam (<see cref="MemberRole.Beam"/>) or a concrete slab — the wet
/// concrete cast on site in a precast-concrete composite structure. Discriminated by kind:
/// <see cref="None"/> for a monolithic cast-in-place slab, <see cref="Cast"/> for a topping.
/// </summary>
/// <remarks>
/// The topping has its own thickness and concrete.
/// </remarks>
public abstract record MemberTopping
{
    /// <summary>
    /// Private so None and Cast are the only kinds a caller can meet.
    /// </summary>
    private MemberTopping() { }

    /// <summary>No topping: a monolithic cast-in-place slab.</summary>
    public sealed record None : MemberTopping;

    /// <summary>
    /// Cast in situ above the precast element, bonding across the interface.
    /// </summary>
    public sealed record Cast : MemberTopping
    {
        /// <summary>
        /// The topping is cast at the <see cref="CastingStage"/> load stage.
        /// </summary>
        public const Stage CastingStage = Stage.Erection;

        /// <summary>
        /// From the <see cref="CompositeStage"/> load stage the precast element and the
        /// topping act together.
        /// </summary>
        public const Stage CompositeStage = Stage.FinalShort;

        /// <summary>
        /// The topping thickness.
        /// </summary>
        public double Thickness_m { get; }

        /// <summary>
        /// The topping concrete.
        /// </summary>
        public ConcreteGrade Concrete { get; }

        /// <summary>
        /// The interface's roughness (EN 1992-1-1 §6.2.5); null when none is given.
        /// </summary>
        public InterfaceRoughness? Roughness { get; init; }

        /// <summary>The welded mesh the topping carries, if any (EN 1992-1-1 §6.2.5(5)).</summary>
        public MemberToppingMesh? Mesh { get; init; }

        /// <summary>
        /// Whether the links cross the interface between the precast element and the topping.
        /// </summary>
        public bool LinksCrossTheInterface { get; init; }

        /// <summary>
        /// Roughness, Mesh and the links flag are optional and stay null, null and false unless set
        /// by initializer.
        /// </summary>
        public Cast(double thickness_m, ConcreteGrade concrete)
        {
            // Written as a negated comparison so NaN fails too; infinity passes the comparison and
            // is caught by IsFinite. Zero and negative thickness are rejected.
            if (!(thickness_m > 0.0) || !double.IsFinite(thickness_m))
                throw new ArgumentOutOfRangeException(
                    nameof(thickness_m), "Topping thickness must be finite and positive.");
            Thickness_m = thickness_m;
            // Concrete is non-nullable by annotation only, so a null passed at runtime is rejected
            // here.
            Concrete = concrete ?? throw new ArgumentNullException(nameof(concrete));
        }
    }
}
