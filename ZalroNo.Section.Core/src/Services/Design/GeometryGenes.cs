namespace ZalroNo.Section.Core.Services.Design;

using ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// The phenotype of a solution, integer optimisation variables that describe geometry.
/// </summary>
public abstract record GeometryGenes
{
    /// <summary>
    /// Only derived types in this assembly can reach this constructor, so the six nested records
    /// are the cases that callers of Match handle. Each case is sealed and answers Match by
    /// invoking only the delegate for its own shape, so the other five are never called. Adding a
    /// shape therefore needs three changes: a new SectionShape value, a new Match parameter, and an
    /// override in every existing case that passes the extra delegate through. Without those
    /// changes, a new case would have no handler. The parameters are plain integers in the smallest
    /// unit, for example Width in micrometres for Rectangle. IGirder holds a Type number instead of
    /// dimensions. These records do not check the values, so zero or negative dimensions are
    /// accepted.
    /// </summary>
    private protected GeometryGenes()
    {
    }

    /// <summary>
    /// Gets the shape of the section.
    /// </summary>
    public abstract SectionShape Shape { get; }

    /// <summary>
    /// Matches the current genetic geometry to its corresponding logic handler.
    /// </summary>
    /// <typeparam name="TResult">The return type</typeparam>
    /// <returns>The result of the matching function</returns>
    public abstract TResult Match<TResult>(
        Func<GeometryGenes.Rectangle, TResult> rectangle,
        Func<GeometryGenes.Circle, TResult> circle,
        Func<GeometryGenes.SlabStrip, TResult> slabStrip,
        Func<GeometryGenes.TSection, TResult> tSection,
        Func<GeometryGenes.InvertedT, TResult> invertedT,
        Func<GeometryGenes.IGirder, TResult> iGirder );

    /// <summary>
    /// Represents a rectangular section.
    /// </summary>
    /// <param name="Width">Width in micrometres</param>
    public sealed record Rectangle( int Width, int Height ) : GeometryGenes
    {
        /// <inheritdoc />
        public override SectionShape Shape => SectionShape.Rectangular;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<Rectangle, TResult> rectangle,
            Func<Circle, TResult> circle,
            Func<SlabStrip, TResult> slabStrip,
            Func<TSection, TResult> tSection,
            Func<InvertedT, TResult> invertedT,
            Func<IGirder, TResult> iGirder ) => rectangle( this );
    }

    /// <summary>
    /// Represents a circular section.
    /// </summary>
    public sealed record Circle( int Diameter ) : GeometryGenes
    {
        /// <inheritdoc />
        public override SectionShape Shape => SectionShape.Circular;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<Rectangle, TResult> rectangle,
            Func<Circle, TResult> circle,
            Func<SlabStrip, TResult> slabStrip,
            Func<TSection, TResult> tSection,
            Func<InvertedT, TResult> invertedT,
            Func<IGirder, TResult> iGirder ) => circle( this );
    }

    /// <summary>
    /// Represents a slab strip section.
    /// </summary>
    public sealed record SlabStrip( int Thickness ) : GeometryGenes
    {
        /// <inheritdoc />
        public override SectionShape Shape => SectionShape.SlabStrip;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<Rectangle, TResult> rectangle,
            Func<Circle, TResult> circle,
            Func<SlabStrip, TResult> slabStrip,
            Func<TSection, TResult> tSection,
            Func<InvertedT, TResult> invertedT,
            Func<IGirder, TResult> iGirder ) => slabStrip( this );
    }

    /// <summary>
    /// Represents a T-shaped section.
    /// </summary>
    public sealed record TSection( int FlangeWidth, int FlangeThickness, int WebWidth, int WebDepth ) : GeometryGenes
    {
        /// <inheritdoc />
        public override SectionShape Shape => SectionShape.TSection;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<Rectangle, TResult> rectangle,
            Func<Circle, TResult> circle,
            Func<SlabStrip, TResult> slabStrip,
            Func<TSection, TResult> tSection,
            Func<InvertedT, TResult> invertedT,
            Func<IGirder, TResult> iGirder ) => tSection( this );
    }

    /// <summary>
    /// Represents an inverted T-shaped section.
    /// </summary>
    public sealed record InvertedT( int FlangeWidth, int FlangeThickness, int WebWidth, int WebDepth ) : GeometryGenes
    {
        /// <inheritdoc />
        public override SectionShape Shape => SectionShape.InvertedT;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<Rectangle, TResult> rectangle,
            Func<Circle, TResult> circle,
            Func<SlabStrip, TResult> slabStrip,
            Func<TSection, TResult> tSection,
            Func<InvertedT, TResult> invertedT,
            Func<IGirder, TResult> iGirder ) => invertedT( this );
    }

    /// <summary>
    /// Represents a prestressed I-girder section.
    /// </summary>
    public sealed record IGirder( int Type ) : GeometryGenes
    {
        /// <inheritdoc />
        public override SectionShape Shape => SectionShape.IGirder;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<Rectangle, TResult> rectangle,
            Func<Circle, TResult> circle,
            Func<SlabStrip, TResult> slabStrip,
            Func<TSection, TResult> tSection,
            Func<InvertedT, TResult> invertedT,
            Func<IGirder, TResult> iGirder ) => iGirder( this );
    }
}
