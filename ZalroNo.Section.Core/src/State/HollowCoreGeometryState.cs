using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A prestressed hollow-core unit's cross-section: one outer closed outline with any number of
/// voids cut out of it.
/// </summary>
public sealed record HollowCoreGeometryState : VoidedOutlineGeometryState
{
    [JsonIgnore] public override SectionShape Shape => SectionShape.HollowCore;

    /// <summary>The structural topping cast against this unit.</summary>
    public StructuralToppingState Topping { get; init; }

    /// <summary>
    /// Names the void area A_core in the derived expressions.
    /// </summary>
    [JsonIgnore]
    protected override SymbolDef ExplicitVoidSymbol => SymbolDef.Natural("A_core");

    public override TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline)
        => hollowCore(this);

    /// <summary>
    /// Constructs a voided section over an outer closed <paramref name="outline"/> and resolves
    /// the properties derived from it.
    /// </summary>
    public static HollowCoreGeometryState Create(SectionOutline outline, IEnumerable<VoidShape> voids)
    {
        ArgumentNullException.ThrowIfNull(outline);
        ArgumentNullException.ThrowIfNull(voids);
        // The spread copies the voids once, so a lazily built sequence such as the default's is
        // enumerated here and not again.
        var state = new HollowCoreGeometryState
        {
            Outline = outline,
            Voids = [.. voids]
        };
        // Must run after Outline and Voids are set, since the derived properties are resolved from
        // them.
        state.Resolve();
        return state;
    }

    /// <summary>
    /// Constructs a rectangular unit of the given width and height with the given
    /// <paramref name="voids"/>.
    /// </summary>
    public static HollowCoreGeometryState Create(double width, double height, IEnumerable<VoidShape> voids)
        => Create(new SectionOutline.Rectangle { Width_mm = width, Height_mm = height }, voids);

    public static HollowCoreGeometryState CreateDefault()
    {
        // A 1200 x 200 mm unit with six 130 mm cores at a 200 mm pitch,
        // centred on the slab's mid-height.
        var pitch = 200.0;
        // Centres fall at 100, 300 … 1100 mm, leaving 100 mm from each edge to a core centre and
        // 70 mm of web between adjacent cores.
        var defaultVoids = Enumerable.Range(0, 6)
            .Select(i => (VoidShape)new VoidShape.Circular
            {
                // A 130 mm core centred at 100 mm spans 35 to 165 mm, leaving 35 mm of concrete
                // above and below.
                Diameter_mm = 130.0,
                CenterX_mm = pitch * (i + 0.5),
                CenterY_mm = 100.0
            });

        return Create(
            width: 1200.0,
            height: 200.0,
            voids: defaultVoids);
    }
}
