/*
 * Defines the abstract base record for every section geometry kind, saved as polymorphic JSON
 * whose "sectionType" discriminator selects one of eight derived records. Each derived record
 * supplies its shape, overall sizes, area, web width, four side perimeters and centroid. The base
 * adds the side perimeters into the total that the exposure interface reads, and builds the
 * default concrete-area expression. Callers branch over kinds through Match, which each derived
 * record answers by invoking its own delegate, or through Switch, which wraps Match for side
 * effects.
 */
using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// These discriminator strings are what saved JSON carries, so changing one stops JSON written with
/// the old string from mapping to its type.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "sectionType")]
[JsonDerivedType(typeof(RectangularGeometryState), "Rectangular")]
[JsonDerivedType(typeof(CircularGeometryState), "Circular")]
[JsonDerivedType(typeof(TSectionGeometryState), "T-Section")]
[JsonDerivedType(typeof(InvertedTGeometryState), "Inverted T")]
[JsonDerivedType(typeof(SlabStripGeometryState), "Slab Strip")]
[JsonDerivedType(typeof(IGirderGeometryState), "I-Girder")]
[JsonDerivedType(typeof(HollowCoreGeometryState), "Hollow Core")]
[JsonDerivedType(typeof(CustomOutlineGeometryState), "Custom Outline")]
public abstract record GeometryState : IPerimeterByExposedSide
{
    /// <summary>
    /// Derived values are marked JsonIgnore so they are neither written to nor read from the JSON;
    /// only each kind's own inputs are saved.
    /// </summary>
    [JsonIgnore]
    public abstract SectionShape Shape { get; }

    [JsonIgnore]
    public string SectionType => SectionShapes.DisplayName(Shape);

    [JsonIgnore]
    public abstract double OverallWidth { get; }

    [JsonIgnore]
    public abstract double OverallHeight { get; }

    [JsonIgnore]
    public abstract double Area_mm2 { get; }

    [JsonIgnore]
    public abstract double WebWidth_mm { get; }

    [JsonIgnore]
    public abstract double TopPerimeter_mm { get; }

    [JsonIgnore]
    public abstract double BottomPerimeter_mm { get; }

    [JsonIgnore]
    public abstract double LeftPerimeter_mm { get; }

    [JsonIgnore]
    public abstract double RightPerimeter_mm { get; }

    /// <summary>
    /// The explicit interface member below forwards to this sum, so both surfaces report the same
    /// total.
    /// </summary>
    [JsonIgnore]
    public double Perimeter_mm => TopPerimeter_mm + BottomPerimeter_mm + LeftPerimeter_mm + RightPerimeter_mm;

    [JsonIgnore]
    double IPerimeterByExposedSide.TotalPerimeter_mm => Perimeter_mm;

    [JsonIgnore]
    public abstract double CentroidX_mm { get; }

    [JsonIgnore]
    public abstract double CentroidY_mm { get; }

    /// <summary>
    /// Virtual so a derived kind can substitute its own area expression; the default is a single
    /// variable A_c holding Area_mm2.
    /// </summary>
    [JsonIgnore]
    public virtual Expr AreaExpr =>
        Expr.Var("A_c", Area_mm2, "mm²") with { Label = "concrete area" };

    public void Switch(
        Action<RectangularGeometryState> rectangular,
        Action<CircularGeometryState> circular,
        Action<TSectionGeometryState> tSection,
        Action<InvertedTGeometryState> invertedT,
        Action<SlabStripGeometryState> slabStrip,
        Action<IGirderGeometryState> iGirder,
        Action<HollowCoreGeometryState> hollowCore,
        Action<CustomOutlineGeometryState> customOutline)
    {
        // Each action is wrapped as a function returning a throwaway bool, so Switch reuses
        // Match's dispatch and the result is discarded.
        Match(
            rectangular: r => { rectangular(r); return true; },
            circular: c => { circular(c); return true; },
            tSection: t => { tSection(t); return true; },
            invertedT: i => { invertedT(i); return true; },
            slabStrip: s => { slabStrip(s); return true; },
            iGirder: g => { iGirder(g); return true; },
            hollowCore: v => { hollowCore(v); return true; },
            customOutline: o => { customOutline(o); return true; });
    }

    /// <summary>
    /// All eight handlers are required, so adding a geometry kind means adding a parameter here,
    /// and every caller then fails to compile until it handles the new kind.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline);

    /// <summary>
    /// The switch has no discard arm, so a shape value outside the listed ones throws
    /// SwitchExpressionException. Custom outlines throw ArgumentOutOfRangeException on purpose
    /// instead.
    /// </summary>
    public static GeometryState CreateDefault(SectionShape shape) => shape switch
    {
        SectionShape.Rectangular => RectangularGeometryState.Create(300.0, 500.0),
        SectionShape.Circular => CircularGeometryState.Create(400.0),
        SectionShape.TSection => TSectionGeometryState.Create(600.0, 150.0, 300.0, 350.0),
        SectionShape.InvertedT => InvertedTGeometryState.Create(600.0, 150.0, 300.0, 350.0),
        SectionShape.SlabStrip => SlabStripGeometryState.Create(1000.0, 200.0),
        SectionShape.IGirder => IGirderGeometryState.Create(3),
        SectionShape.HollowCore => HollowCoreGeometryState.CreateDefault(),
        // A custom outline has no canonical default dimensions to preset - its
        // boundary is the exact drawing an import brought in, whatever that
        // drawing happened to be, so "the default" has no meaning here. The
        // shape is produced by importing a CAD drawing, never by a preset.
        SectionShape.CustomOutline => throw new ArgumentOutOfRangeException(
            nameof(shape),
            shape,
            "A custom outline has no default shape - it is the boundary of a drawing that was imported. Import one instead of asking for a default."),
    };
}
