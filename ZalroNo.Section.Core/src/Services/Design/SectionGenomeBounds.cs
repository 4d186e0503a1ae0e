using System.Collections.Immutable;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>A section genome's gene bounds — the shape, its axes, its cover floors and the range of each gene.</summary>
public sealed record SectionGenomeBounds
{
    /// <summary>
    /// Offsets into the reinforcement block, which starts at Axes.Length. The order must match the
    /// appends in Read and the cases in WithReinforcement.
    /// </summary>
    private const int BottomRungOrdinal = 0;
    private const int TopRungOrdinal = 1;
    private const int SideRungOrdinal = 2;
    private const int BiasOrdinal = 3;
    private const int LinkDiameterOrdinal = 4;
    private const int LinkLegsOrdinal = 5;
    private const int LinkSpacingOrdinal = 6;
    private const int CoverOrdinal = 7;

    internal SectionGenomeBounds(
        SectionShape shape,
        ImmutableArray<GeometryAxisDomain> axes,
        ImmutableArray<double> coverFloors_mm,
        ImmutableArray<GeneBound> genes)
    {
        Shape = shape;
        Axes = axes;
        CoverFloors_mm = coverFloors_mm;
        Genes = genes;
    }

    /// <summary>The shape the genome describes. The arities of the geometry genes follow from it.</summary>
    public SectionShape Shape { get; }

    /// <summary>The dimensions the shape has, in the order the genes read.</summary>
    public ImmutableArray<GeometryAxisDomain> Axes { get; }

    /// <summary>The cover floors, in millimetres, indexed by the genome's cover gene.</summary>
    public ImmutableArray<double> CoverFloors_mm { get; }

    /// <summary>The required basic cover with a genome's cover gene applied — the larger of it and the floor the gene selects.</summary>
    public double BarCover_mm(SectionGenome genome, double required_mm) =>
        Math.Max(required_mm, CoverFloors_mm[genome.Cover]);

    /// <summary>The genes, in read order: the geometry genes, then the eight reinforcement genes.</summary>
    public ImmutableArray<GeneBound> Genes { get; }

    /// <summary>The bottom rung gene.</summary>
    public GeneBound BottomRung => Reinforcement(BottomRungOrdinal);

    /// <summary>The link diameter gene.</summary>
    public GeneBound LinkDiameter => Reinforcement(LinkDiameterOrdinal);

    /// <summary>The link spacing gene.</summary>
    public GeneBound LinkSpacing => Reinforcement(LinkSpacingOrdinal);

    /// <summary>
    /// For a rectangle, Axes.Length is 2, so the link spacing gene is Genes[8].
    /// </summary>
    private GeneBound Reinforcement(int ordinal) => Genes[Axes.Length + ordinal];

    /// <summary>The number of genes — the length of the genome's gene array.</summary>
    public int Length => Genes.Length;

    /// <summary>The number of geometries the axes describe — every axis's value count, multiplied out.</summary>
    public int SectionCount => Axes.Aggregate(1, static (count, axis) => count * axis.Values_mm.Length);

    /// <summary>The genome read in flat order — one gene per <see cref="Genes"/> entry.</summary>
    public ImmutableArray<int> Read(SectionGenome genome)
    {
        Check(genome.Geometry);
        // The capacity is Length, and MoveToImmutable throws unless exactly that many genes were
        // added. So the shape's axis count plus the eight reinforcement genes must equal
        // Genes.Length.
        ImmutableArray<int>.Builder gene = ImmutableArray.CreateBuilder<int>(Length);
        // Each shape's genes must be listed in the same order as Axes, Geometry and WithDimension
        // use, or gene indices would name the wrong dimension.
        gene.AddRange(genome.Geometry.Match(
            static (GeometryGenes.Rectangle r) => new[] { r.Width, r.Height },
            static (GeometryGenes.Circle c) => new[] { c.Diameter },
            static (GeometryGenes.SlabStrip s) => new[] { s.Thickness },
            static (GeometryGenes.TSection t) => new[] { t.FlangeWidth, t.FlangeThickness, t.WebWidth, t.WebDepth },
            static (GeometryGenes.InvertedT t) => new[] { t.FlangeWidth, t.FlangeThickness, t.WebWidth, t.WebDepth },
            static (GeometryGenes.IGirder g) => new[] { g.Type }));
        gene.Add(genome.BottomRungAboveTheFloor);
        gene.Add(genome.TopRungAboveTheFloor);
        gene.Add(genome.SideRung);
        gene.Add(genome.Bias);
        gene.Add(genome.LinkDiameter);
        gene.Add(genome.LinkLegs);
        gene.Add(genome.LinkSpacing);
        gene.Add(genome.Cover);
        return gene.MoveToImmutable();
    }

    /// <summary>The genome with one gene set; the value's range is checked.</summary>
    public SectionGenome With(SectionGenome genome, int gene, int value)
    {
        if (gene < 0 || gene >= Length)
            throw new ArgumentOutOfRangeException(nameof(gene), gene, $"The genome has {Length} genes.");
        GeneBound bound = Genes[gene];
        // The value is checked against the bound recorded for this gene. Geometry values are
        // checked again by GeometryAxisDomain.Value when the geometry is built.
        if (value < bound.Lower || value > bound.Upper)
            throw new ArgumentOutOfRangeException(
                nameof(value), value, $"Gene '{bound.Name}' runs {bound.Lower}..{bound.Upper}.");

        // A shape mismatch is reported only after the index and value checks pass.
        Check(genome.Geometry);
        // Indices below Axes.Length are dimensions. The rest are shifted down to a reinforcement
        // ordinal from 0 to 7.
        return gene < Axes.Length
            ? genome with { Geometry = WithDimension(genome.Geometry, gene, value) }
            : WithReinforcement(genome, gene - Axes.Length, value);
    }

    /// <summary>The geometry the genome selects — each dimension's admitted value, in millimetres.</summary>
    public GeometryState Geometry(GeometryGenes genes)
    {
        Check(genes);
        return Geometry(Axes, genes);
    }

    /// <summary>
    /// The geometry the <paramref name="genes"/> select on <paramref name="axes"/>. An I-girder
    /// reads the type its gene's value names.
    /// </summary>
    public static GeometryState Geometry(ImmutableArray<GeometryAxisDomain> axes, GeometryGenes genes) =>
        genes.Match<GeometryState>(
            (GeometryGenes.Rectangle r) => RectangularGeometryState.Create(axes[0].Value(r.Width), axes[1].Value(r.Height)),
            (GeometryGenes.Circle c) => CircularGeometryState.Create(axes[0].Value(c.Diameter)),
            (GeometryGenes.SlabStrip s) => SlabStripGeometryState.Create(
                1000, axes[0].Value(s.Thickness)),
            (GeometryGenes.TSection t) => TSectionGeometryState.Create(
                axes[0].Value(t.FlangeWidth), axes[1].Value(t.FlangeThickness),
                axes[2].Value(t.WebWidth), axes[3].Value(t.WebDepth)),
            (GeometryGenes.InvertedT t) => InvertedTGeometryState.Create(
                axes[0].Value(t.FlangeWidth), axes[1].Value(t.FlangeThickness),
                axes[2].Value(t.WebWidth), axes[3].Value(t.WebDepth)),
            (GeometryGenes.IGirder g) => IGirderGeometryState.Create((int)Math.Round(axes[0].Value(g.Type))));

    private void Check(GeometryGenes genes)
    {
        // Only the shape is compared. The gene values are checked when read or set.
        if (genes.Shape != Shape)
            throw new ArgumentException(
                $"These bounds describe a {Shape}; the genome is a {genes.Shape}.", nameof(genes));
    }

    /// <summary>Sets the link leg and spacing genes to their lower bounds.</summary>
    public SectionGenome WithLinksParked(SectionGenome genome)
    {
        // Setting legs and then spacing is two separate With calls. A lower bound is always within
        // its own range, so neither throws.
        int legs = Axes.Length + LinkLegsOrdinal;
        int spacing = Axes.Length + LinkSpacingOrdinal;
        return With(With(genome, legs, Genes[legs].Lower), spacing, Genes[spacing].Lower);
    }

    /// <summary>
    /// The genome with its rungs and leg count at their ceilings and its spacing at its least —
    /// once for each end of the bias range and of the link diameter range.
    /// </summary>
    public IEnumerable<SectionGenome> HeaviestLayouts(SectionGenome genome)
    {
        // Rungs and legs go to their ceilings and spacing to its least, the densest links, before
        // bias and link diameter are varied.
        SectionGenome heaviest = genome;
        foreach (int ordinal in new[] { BottomRungOrdinal, TopRungOrdinal, SideRungOrdinal, LinkLegsOrdinal })
            heaviest = With(heaviest, Axes.Length + ordinal, Reinforcement(ordinal).Upper);
        heaviest = With(heaviest, Axes.Length + LinkSpacingOrdinal, LinkSpacing.Lower);
        GeneBound bias = Reinforcement(BiasOrdinal);
        // Distinct collapses a pinned range to one value. This gives up to four layouts: two if
        // one of bias or diameter is pinned, one if both are.
        return new[] { bias.Lower, bias.Upper }.Distinct().SelectMany(
            biasValue => new[] { LinkDiameter.Lower, LinkDiameter.Upper }.Distinct(),
            (biasValue, linkValue) => With(
                With(heaviest, Axes.Length + BiasOrdinal, biasValue), Axes.Length + LinkDiameterOrdinal, linkValue));
    }

    /// <summary>
    /// The layouts with equal bottom and top rungs, for every rung both admit — each with the side
    /// rung at its floor or at that rung, and every bias. None where either rung is pinned.
    /// </summary>
    public IEnumerable<SectionGenome> MirroredLayouts(SectionGenome genome)
    {
        GeneBound bottom = Reinforcement(BottomRungOrdinal);
        GeneBound top = Reinforcement(TopRungOrdinal);
        // A pinned rung yields nothing, even when both pins hold the same value.
        if (bottom.IsPinned)
            yield break;
        if (top.IsPinned)
            yield break;
        GeneBound side = Reinforcement(SideRungOrdinal);
        GeneBound bias = Reinforcement(BiasOrdinal);
        // Walks only the overlap of the two rung ranges. For example, bottom 0..4 and top 2..6
        // give rungs 2, 3 and 4, and disjoint ranges give none.
        for (int rung = Math.Max(bottom.Lower, top.Lower); rung <= Math.Min(bottom.Upper, top.Upper); rung++)
        {
            SectionGenome faces = With(With(genome, Axes.Length + BottomRungOrdinal, rung), Axes.Length + TopRungOrdinal, rung);
            // A rung outside the side range is dropped as a side value. Distinct removes the
            // repeat when the rung equals the side floor.
            foreach (int sideRung in new[] { side.Lower, rung }.Where(s => s >= side.Lower && s <= side.Upper).Distinct())
                for (int biasValue = bias.Lower; biasValue <= bias.Upper; biasValue++)
                    yield return With(With(faces, Axes.Length + SideRungOrdinal, sideRung), Axes.Length + BiasOrdinal, biasValue);
        }
    }

    /// <summary>
    /// The default case is reached only by an ordinal of 8 or more, which With rules out.
    /// </summary>
    private static SectionGenome WithReinforcement(SectionGenome genome, int ordinal, int value) => ordinal switch
    {
        BottomRungOrdinal => genome with { BottomRungAboveTheFloor = value },
        TopRungOrdinal => genome with { TopRungAboveTheFloor = value },
        SideRungOrdinal => genome with { SideRung = value },
        BiasOrdinal => genome with { Bias = value },
        LinkDiameterOrdinal => genome with { LinkDiameter = value },
        LinkLegsOrdinal => genome with { LinkLegs = value },
        LinkSpacingOrdinal => genome with { LinkSpacing = value },
        CoverOrdinal => genome with { Cover = value },
        _ => throw new ArgumentOutOfRangeException(nameof(ordinal), ordinal, "Not a reinforcement gene."),
    };

    /// <summary>
    /// Relies on With having checked that gene is below Axes.Length. A rectangle treats any gene
    /// other than 0 as Height, and one-axis shapes ignore the index.
    /// </summary>
    private static GeometryGenes WithDimension(GeometryGenes genes, int gene, int value) => genes.Match(
        (GeometryGenes.Rectangle r) => gene == 0 ? r with { Width = value } : r with { Height = value },
        (GeometryGenes.Circle c) => c with { Diameter = value },
        (GeometryGenes.SlabStrip s) => s with { Thickness = value },
        (GeometryGenes.TSection t) => Flanged(gene, value, t.FlangeWidth, t.FlangeThickness, t.WebWidth, t.WebDepth,
            static (f, h, w, d) => new GeometryGenes.TSection(f, h, w, d)),
        (GeometryGenes.InvertedT t) => Flanged(gene, value, t.FlangeWidth, t.FlangeThickness, t.WebWidth, t.WebDepth,
            static (f, h, w, d) => new GeometryGenes.InvertedT(f, h, w, d)),
        (GeometryGenes.IGirder g) => g with { Type = value });

    /// <summary>
    /// Gene order is flange width, flange thickness, web width, web depth, matching Read and
    /// Geometry.
    /// </summary>
    private static GeometryGenes Flanged(
        int gene,
        int value,
        int flangeWidth,
        int flangeThickness,
        int webWidth,
        int webDepth,
        Func<int, int, int, int, GeometryGenes> build) => gene switch
        {
            0 => build(value, flangeThickness, webWidth, webDepth),
            1 => build(flangeWidth, value, webWidth, webDepth),
            2 => build(flangeWidth, flangeThickness, value, webDepth),
            3 => build(flangeWidth, flangeThickness, webWidth, value),
            _ => throw new ArgumentOutOfRangeException(nameof(gene), gene, "A flanged shape has four axes."),
        };
}
