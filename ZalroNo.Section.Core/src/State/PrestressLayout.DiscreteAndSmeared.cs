using System.Collections.Immutable;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// One tendon level of a prestress layout, expressed in chart coordinates: X is the
/// horizontal position and Y the vertical position. <see cref="Area_mm2"/> is the steel
/// area at this level, <see cref="InitialStress_MPa"/> the initial stress of the steel and
/// <see cref="StrandDiameter_mm"/> the strand diameter used to draw the tendon symbol.
/// </summary>
public readonly record struct TendonLevel(
    Guid Id,
    string Name,
    double X_mm,
    double Y_mm,
    double Area_mm2,
    double InitialStress_MPa,
    double StrandDiameter_mm);

/// <summary>
/// Discrete tendons. Each <see cref="StrandState"/> is a tendon at a fixed (X, Y)
/// position made of one or more strands, each carrying
/// <see cref="StrandState.A_p_strand_mm2"/>.
/// </summary>
public sealed record DiscreteStrands : PrestressLayout
{
    /// <summary>
    /// Default area of one strand (mm²), used when no other value has been set.
    /// </summary>
    public const double DefaultStrandArea_mm2 = 150.0;

    /// <summary>
    /// Default strand diameter (mm), used when the layout doesn't carry an explicit value.
    /// </summary>
    public const double DefaultStrandDiameter_mm = 15.7;

    /// <summary>Tendon positions and per-strand characteristics, in insertion order.</summary>
    public ImmutableList<StrandState> Strands { get; init; } = ImmutableList<StrandState>.Empty;

    /// <summary>
    /// Per-strand area (mm²) for tendons added to this layout. Defaults to
    /// <see cref="DefaultStrandArea_mm2"/>.
    /// </summary>
    public double DefaultIndividualStrandArea_mm2 { get; init; } = DefaultStrandArea_mm2;

    /// <summary>
    /// Strand diameter (mm) carried onto every <see cref="TendonLevel"/> emitted from this
    /// layout. Defaults to <see cref="DefaultStrandDiameter_mm"/>.
    /// </summary>
    public double IndividualStrandDiameter_mm { get; init; } = DefaultStrandDiameter_mm;

    /// <inheritdoc/>
    public override int StrandCount => Strands.Count;

    /// <inheritdoc/>
    public override double TotalStrandArea_mm2 => Strands.Sum(s => s.StrandCount * s.A_p_strand_mm2);

    /// <inheritdoc/>
    public override double InitialPrestressForce_N => Strands.Sum(s => s.StrandCount * s.A_p_strand_mm2 * s.InitialStress_MPa);

    /// <inheritdoc/>
    [System.Text.Json.Serialization.JsonIgnore]
    public override IReadOnlyList<double> InitialStresses_MPa
    {
        get
        {
            // There is one entry per tendon, in Strands order, regardless of how many strands each
            // tendon holds.
            return [.. Strands.Select(s => s.InitialStress_MPa)];
        }
    }

    /// <inheritdoc/>
    public override bool IsEmpty => Strands.IsEmpty;

    /// <summary>
    /// Per-tendon placements — one tuple per tendon at its own X and Y, with the area of
    /// all its strands and the tendon's <see cref="StrandState.Id"/>.
    /// Callers should hold the result if iterating multiple times.
    /// </summary>
    public override IEnumerable<(double X, double Y, double Area_mm2, Guid StrandId)> ResolvePlacements(double stripWidth_mm) =>
        Strands.Select(s => (s.X, s.Y, s.StrandCount * s.A_p_strand_mm2, s.Id));

    /// <summary>
    /// One level per tendon, named by position order ("Tendon 1" … ). X and Y are the
    /// tendon's chart coordinates; <see cref="TendonLevel.StrandDiameter_mm"/> is taken
    /// from this layout's <see cref="IndividualStrandDiameter_mm"/>.
    /// </summary>
    public override IReadOnlyList<TendonLevel> TendonLevels(double stripWidth_mm)
    {
        // Names come from list position, so removing a tendon renumbers every tendon after it.
        // Only Id stays stable across edits.
        return
        [
            .. Strands.Select((s, i) => new TendonLevel(
                s.Id,
                PrestressTendonStrings.Tendon(i + 1),
                s.X,
                s.Y,
                s.StrandCount * s.A_p_strand_mm2,
                s.InitialStress_MPa,
                IndividualStrandDiameter_mm)),
        ];
    }

    /// <inheritdoc/>
    public override int ComputeHash()
    {
        // HashCode.Add is order-sensitive, so reordering tendons changes the hash even when the
        // totals are the same. Any StrandState field that affects results must be added here too,
        // or edits to it go unnoticed by the hash.
        var layout = new HashCode();
        foreach (var strand in Strands)
        {
            // The Id is hashed so that swapping one tendon for another with identical values still
            // changes the hash.
            layout.Add(strand.Id);
            layout.Add(strand.X);
            layout.Add(strand.Y);
            layout.Add(strand.StrandCount);
            layout.Add(strand.A_p_strand_mm2);
            layout.Add(strand.InitialStress_MPa);
        }
        // The layout-level defaults are hashed after the strands. Changing them changes the hash
        // even though no existing tendon's area or force changes.
        layout.Add(DefaultIndividualStrandArea_mm2);
        layout.Add(IndividualStrandDiameter_mm);
        return layout.ToHashCode();
    }

    /// <summary>
    /// Factory for "all tendons same area/stress" configurations.
    /// </summary>
    /// <param name="strands">Tendon positions to replicate.</param>
    /// <param name="area_mm2">Per-strand area (mm²). Default is <see cref="DefaultStrandArea_mm2"/>.</param>
    /// <param name="initialStress_MPa">Initial stress applied to every tendon (MPa).</param>
    /// <param name="diameter_mm">Strand diameter (mm) used for every tendon level. Default is <see cref="DefaultStrandDiameter_mm"/>.</param>
    public static DiscreteStrands Uniform(
        IEnumerable<StrandState> strands,
        double area_mm2 = DefaultStrandArea_mm2,
        double initialStress_MPa = 1395.0,
        double diameter_mm = DefaultStrandDiameter_mm) =>
        new()
        {
            Strands = ImmutableList.Create([.. strands.Select(s =>
                s with { A_p_strand_mm2 = area_mm2, InitialStress_MPa = initialStress_MPa })]),
            DefaultIndividualStrandArea_mm2 = area_mm2,
            IndividualStrandDiameter_mm = diameter_mm,
        };

    /// <inheritdoc/>
    public override TResult Match<TResult>(
        Func<DiscreteStrands, TResult> discrete,
        Func<SmearedSlabStrands, TResult> smeared) => discrete(this);
}

/// <summary>
/// Smeared slab prestress. One or more <see cref="SlabPrestressLayer"/> rows, each with a
/// strand diameter, a depth and a spacing along the strip.
/// </summary>
public sealed record SmearedSlabStrands : PrestressLayout
{
    /// <summary>Per-layer strand schedule. Default empty.</summary>
    public ImmutableList<SlabPrestressLayer> Layers { get; init; } = ImmutableList<SlabPrestressLayer>.Empty;

    /// <summary>
    /// Factory for "all layers same stress" configurations.
    /// </summary>
    /// <param name="layers">Layer rows to replicate.</param>
    /// <param name="initialStress_MPa">Initial stress applied to every layer (MPa).</param>
    public static SmearedSlabStrands Uniform(
        IEnumerable<SlabPrestressLayer> layers,
        double initialStress_MPa = 1395.0) =>
        new()
        {
            // Tag every layer with the same stress.
            Layers = ImmutableList.Create([.. layers.Select(l => l with { InitialStress_MPa = initialStress_MPa })]),
        };

    /// <inheritdoc/>
    public override int StrandCount => Layers
        .Where(l => l.ApPerMetre_mm2 > 0)
        .Sum(l => SlabRepresentativeBars.CountFor(l.Spacing_mm, 1000.0) ?? 0);

    /// <inheritdoc/>
    public override double TotalStrandArea_mm2 => Layers.Sum(l => l.ApPerMetre_mm2);

    /// <inheritdoc/>
    public override double InitialPrestressForce_N => Layers.Sum(l => l.ApPerMetre_mm2 * l.InitialStress_MPa);

    /// <inheritdoc/>
    [System.Text.Json.Serialization.JsonIgnore]
    public override IReadOnlyList<double> InitialStresses_MPa
    {
        get
        {
            // There is one entry per layer, including zero-area layers. This list can therefore be
            // longer than TendonLevels or the set of layers that produce placements.
            return [.. Layers.Select(l => l.InitialStress_MPa)];
        }
    }

    /// <inheritdoc/>
    public override bool IsEmpty => Layers.IsEmpty;

    /// <summary>
    /// One placement per representative strand (rather than one per layer). Each layer
    /// fans out into its representative strands via <see cref="RepresentativeStrands"/>,
    /// tagged with the layer's Id. Layers with no area per metre are skipped.
    /// </summary>
    public override IEnumerable<(double X, double Y, double Area_mm2, Guid StrandId)> ResolvePlacements(double stripWidth_mm) =>
        Layers.Where(l => l.ApPerMetre_mm2 > 0)
            .SelectMany(l => RepresentativeStrands(l, stripWidth_mm)
                .Select(p => (p.X, p.Y, p.Area_mm2, l.Id)));

    /// <summary>
    /// One level per layer, named by position order ("Layer 1" … ), placed at the middle
    /// of the strip at the layer's depth. The area is the layer's area per metre scaled
    /// to the strip width. Layers with no area per metre are skipped.
    /// </summary>
    public override IReadOnlyList<TendonLevel> TendonLevels(double stripWidth_mm)
    {
        return
        [
            .. Layers
                .Select((l, i) => (Layer: l, Index: i))
                .Where(x => x.Layer.ApPerMetre_mm2 > 0)
                .Select(x => new TendonLevel(
                    x.Layer.Id,
                    PrestressTendonStrings.Layer(x.Index + 1),
                    stripWidth_mm / 2.0,
                    x.Layer.Depth_Y_mm,
                    x.Layer.ApPerMetre_mm2 * stripWidth_mm / 1000.0,
                    x.Layer.InitialStress_MPa,
                    x.Layer.Diameter_mm)),
        ];
    }

    /// <summary>
    /// Representative-strand placements for one layer over the strip — at
    /// <see cref="SlabRepresentativeBars.CentredPositions"/>, each carrying
    /// <c>ApPerMetre × stripWidth / 1000</c> / N so the strip-total area is preserved.
    /// Yields nothing if there are no positions.
    /// </summary>
    public static IEnumerable<(double X, double Y, double Area_mm2)> RepresentativeStrands(
        SlabPrestressLayer layer,
        double stripWidth_mm)
    {
        IReadOnlyList<double> positions = SlabRepresentativeBars.CentredPositions(layer.Spacing_mm, stripWidth_mm);
        // With no positions the layer contributes nothing. Returning here also keeps the division
        // below from using a zero count.
        if (positions.Count == 0)
        {
            yield break;
        }

        // Area per strand is the layer's area per metre scaled to the strip width, then split
        // evenly so the strip total is preserved. For example, 1000 mm²/m over a 1200 mm strip
        // gives 1200 mm², and 4 positions carry 300 mm² each.
        double areaPerStrand = layer.ApPerMetre_mm2 * stripWidth_mm / 1000.0 / positions.Count;
        // Every representative strand of a layer sits at the layer's depth and differs only in X.
        foreach (double x in positions)
        {
            yield return (x, layer.Depth_Y_mm, areaPerStrand);
        }
    }

    /// <inheritdoc/>
    public override int ComputeHash()
    {
        // Layers are hashed in list order, with the same order-sensitivity as the discrete layout.
        var layout = new HashCode();
        foreach (var layer in Layers)
        {
            layout.Add(layer.Id);
            layout.Add(layer.A_p_strand_mm2);
            layout.Add(layer.Diameter_mm);
            layout.Add(layer.Spacing_mm);
            layout.Add(layer.Depth_Y_mm);
            layout.Add(layer.InitialStress_MPa);
        }
        return layout.ToHashCode();
    }

    /// <inheritdoc/>
    public override TResult Match<TResult>(
        Func<DiscreteStrands, TResult> discrete,
        Func<SmearedSlabStrands, TResult> smeared) => smeared(this);
}
