using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using static ZalroNo.Section.DesignCodes.Checks.Engine.StrandAnchorage;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// What sits on top of the beams. Under <see cref="None"/> the composite <b>is</b> the bare slab; under
/// <see cref="Cast"/> it is the slab together with pieces cast in situ over it. Both are used through the same members.
/// </summary>
public abstract record SectionTopping
{
    /// <summary>
    /// The private constructor limits subclasses to the nested None and Cast, so a switch over a
    /// topping has only these two cases.
    /// </summary>
    private SectionTopping() { }

    /// <summary>The composite the pieces form above this beam — the bare slab when nothing tops it.</summary>
    public abstract PrestressedSection Over(PrestressedSection slab);

    /// <summary>The capped interaction surface for this beam, built once per section and cached.</summary>
    public abstract Interaction3DSurface SurfaceOver(Capped capped);

    /// <summary>The shrinkage stress at a tendon caused by this topping.</summary>
    public abstract ToppingShrinkageStress ShrinkageAtTendon(Point location, Pressure E_p);

    /// <summary>No topping — the precast section carried alone.</summary>
    public sealed record None : SectionTopping
    {
        public static None Instance { get; } = new();
        public override PrestressedSection Over(PrestressedSection slab) => slab;

        /// <summary>
        /// Static, so every None shares one cache. Entries are keyed on the section instance and
        /// are dropped when that section is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<PrestressedSection, Lazy<Interaction3DSurface>> CappedSurfaces = new();

        public override ToppingShrinkageStress ShrinkageAtTendon(Point location, Pressure E_p) =>
            ToppingShrinkageStress.NoTopping.Instance;

        /// <summary>
        /// Keyed on the capped section alone. The build runs without a cancellation token because
        /// the Lazy is shared by every caller, and a Lazy whose build throws rethrows that same
        /// exception on every later read.
        /// </summary>
        public override Interaction3DSurface SurfaceOver(Capped capped) =>
            CappedSurfaces.GetValue(capped.Section, s => new Lazy<Interaction3DSurface>(() =>
                InteractionSurfaceBuilder.Build(s, CancellationToken.None))).Value;
    }

    /// <summary>A topping cast in situ over the section's top face. The composite it forms with the precast beam is
    /// built once per slab; every query reads that one composite.</summary>
    public sealed record Cast(
        ImmutableArray<CPGeom> Pieces,
        StructuralToppingState State,
        ToppingShrinkage Shrinkage) : SectionTopping, IToppedSlab
    {
        /// <summary>
        /// These caches belong to this topping instance. A slab gets its composite and surface per
        /// topping, matched by reference, not by value.
        /// </summary>
        private readonly ConditionalWeakTable<PrestressedSection, ToppedSection> _sections = new();
        private readonly ConditionalWeakTable<PrestressedSection, Lazy<Interaction3DSurface>> _surfaces = new();

        private Cast(Cast original) : base(original)
        {
            Pieces = original.Pieces;
            State = original.State;
            Shrinkage = original.Shrinkage;
            LinksCrossTheInterface = original.LinksCrossTheInterface;
        }

        /// <summary>The concrete grade of this topping.</summary>
        public ConcreteGrade Grade => State.Grade;

        /// <summary>The interface roughness — <see langword="null"/> when it has not been set.</summary>
        public InterfaceRoughness? Roughness => State.Roughness;

        /// <summary>The thickness of the topping, built from <see cref="StructuralToppingState"/>'s millimetre field.</summary>
        public Length Thickness => Length.FromMillimeters(State.Thickness_mm);

        /// <summary>Whether link reinforcement crosses the interface.</summary>
        public bool LinksCrossTheInterface { get; init; }

        /// <summary>
        /// The composite is cast once per slab instance, and later calls return that same
        /// ToppedSection.
        /// </summary>
        public ToppedSection On(PrestressedSection slab) =>
            _sections.GetValue(slab, s => ToppedSection.Cast(s, Pieces));

        public override PrestressedSection Over(PrestressedSection slab) => On(slab).Composite;

        /// <summary>
        /// Any other ToppingShrinkage subtype throws rather than being read as no shrinkage.
        /// </summary>
        public override ToppingShrinkageStress ShrinkageAtTendon(Point location, Pressure E_p) =>
            Shrinkage switch
            {
                ToppingShrinkage.Released r => new ToppingShrinkageStress.Released(r.Release.TendonAt(location, E_p)),
                ToppingShrinkage.NotComputable n => new ToppingShrinkageStress.NotComputable(n.Reason.Caveat),
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Shrinkage),
            };

        /// <summary>
        /// The surface is built on the composite, but it is cached under the bare slab.
        /// </summary>
        public override Interaction3DSurface SurfaceOver(Capped capped) =>
            _surfaces.GetValue(capped.Section, s => new Lazy<Interaction3DSurface>(() =>
                InteractionSurfaceBuilder.Build(Over(s), CancellationToken.None))).Value;
    }
}
