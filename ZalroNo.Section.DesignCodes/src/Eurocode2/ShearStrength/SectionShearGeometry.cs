using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Section;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The width <c>b_w</c> of one scan band — the strip of the cross section a potential web
/// line cuts, from its axis to the top or bottom fibre — together with the side the
/// compression zone lies on.
/// </summary>
/// <param name="Chord">The <c>b_w</c> of the band.</param>
/// <param name="CompressionAtMaxFibre">The compression zone is the one the maximum fibre
/// stress at the scan axis lies in.</param>
public readonly record struct ShearWebScanBand(Length Chord, bool CompressionAtMaxFibre)
{
    /// <summary>
    /// The widths the scan takes at a web offset, least first. Where the compression zone
    /// lies at the maximum fibre the band runs from <paramref name="min"/> to its chord,
    /// otherwise from its chord to <paramref name="max"/>; where the first exceeds the
    /// second, both are the second.
    /// </summary>
    /// <param name="min">The distance in metres taken where the compression zone lies at the
    /// maximum fibre.</param>
    /// <param name="max">The distance in metres taken where it does not.</param>
    public (Length Least, Length Widest) Over(double min, double max)
    {
        (Length least, Length widest) = CompressionAtMaxFibre
            ? (Length.FromMeters(min), Chord)
            : (Chord, Length.FromMeters(max));

        // Where the bound taken on the far side exceeds the chord, the band collapses to the
        // narrower width, so the pair is always ordered least first. Example: with compression at
        // the maximum fibre, min = 0,30 m and a chord of 0,25 m give (0,25 m, 0,25 m). With
        // compression on the other side, a chord of 0,20 m and max = 0,35 m give (0,20 m, 0,35 m).
        return widest < least ? (widest, widest) : (least, widest);
    }
}

/// <summary>
/// The plan geometry and mobilized lever arm of the cross section at one position along a
/// beam: the web breadth of its weakest scan band, its gross area and second moment of
/// area, and the lever arm of the tensile tendons read from the cross-section model —
/// everything the code derives from the section itself, independent of the tendon force
/// and the bond length in use.
/// </summary>
/// <param name="b_w">The web breadth of the weakest scan band.</param>
/// <param name="Partition">The cracked-section lever arm, its breakdown.</param>
/// <param name="A_c">The gross concrete area.</param>
/// <param name="I">The second moment of the gross area.</param>
/// <param name="S">The first moment of the gross area about the elastic centroid, as used in
/// <c>τ = V·S / (I·b_w)</c>.</param>
/// <param name="SumDuctDiameter">The summed diameter of the ducts.</param>
/// <param name="DuctConfig">The configuration of those ducts.</param>
/// <param name="GoverningWebLevel">The section's bottom fibre at the axis of its narrowest
/// scan band — the web level the <c>b_w</c> above models.</param>
/// <param name="Band">The scan band the <c>b_w</c> above models — its width and, with
/// it, the compression side.</param>
/// <param name="Axis">The cut the scan swept.</param>
/// <param name="Levels">The chords the scan tracked.</param>
public record SectionShearGeometry(
    Length b_w,
    ShearTensilePartition Partition,
    Area A_c,
    AreaMomentOfInertia I,
    Volume S,
    Length SumDuctDiameter,
    DuctConfig DuctConfig,
    Length GoverningWebLevel,
    ShearWebScanBand Band,
    ShearAxis Axis,
    ShearLevelProfile Levels)
{
    /// <summary>The effective depth <c>d</c> of the cracked-section partition.</summary>
    public Length d => Partition.D;

    /// <summary>The internal lever arm <c>z</c> of the cracked-section partition.</summary>
    public Length z => Partition.Z;

    /// <summary>The tensile reinforcement area of the partition — the area that mobilises
    /// <see cref="z"/>.</summary>
    public Area A_sl => Partition.A_sl;

    /// <summary>
    /// Re-scans the web of <paramref name="section"/> for the given partition.
    /// </summary>
    public SectionShearGeometry WithPartition(ConcreteSection section, ShearTensilePartition partition)
        => SectionShearPropertyExtractor.RescanWeb(this, section, partition);
}
