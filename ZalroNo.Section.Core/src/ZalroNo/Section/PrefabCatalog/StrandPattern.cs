using System.Collections.Immutable;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// One strand's position in a pattern, in mm.
/// </summary>
public readonly record struct StrandPosition(double X_mm, double Y_mm);

/// <summary>
/// One prestressing layout Evvera prints for a strand, without its capacities.
///
/// <para>
/// The coordinates are carried verbatim from Evvera Prefab Handbok
/// §7.11&apos;s tables and are NEVER mirrored, reordered, or snapped to the
/// rebar grid - four of them (F2 at C40/50, C50/60 and C60/75, and the whole of
/// F3) print non-symmetric coordinate sets in the handbook itself, so those
/// rows are concrete evidence the published pattern is not nicely symmetric.
/// Snapping to the rebar grid is purely a fallback for where these are ever fed
/// to <c>ProgrammableSectionDefinition</c>, which has no custom-reinforcement
/// path - the 4-strand library fallback and the 8-strand override sit at the
/// same x-positions as their published counterparts, so no row's FP input
/// depends on the snap.
/// </para>
///
/// <para>
/// <b>Positions are topmost first, y-up, in declaration order</b> - the order
/// <see cref="StrandPattern.Positions"/> iterates them. Grouped per layout:
/// F1 and F3 are two-wide pairs; F2 is centred at x = 0, −1 … +2.
/// </para>
/// </summary>
public sealed record StrandPattern
{
    /// <summary>
    /// The layout label exactly as Evvera prints it: <c>HD-F20</c> /
    /// <c>MHD-F23</c> hollow units use <c>F1</c>/<c>F2</c>/<c>F3</c>; solid
    /// <c>HD-F20</c>-B / <c>HD-F23</c> ... <c>HD-F38</c> units use
    /// <c>A1</c>/<c>A2</c>/<c>A3</c>.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The initial stress Evvera states beside each layout, in kN. This is a
    /// PRE-loss per-strand force (§7.6.1 prints Fpm0-equivalent directly next
    /// to each indrivninsävbelastning value), so it is seeded into
    /// <c>ConcreteMember.InitialConditions.z2_ForcePerStrand_kN</c> as-is and
    /// <c>EffectivePrestrain_kN</c>'s sign-flip contract needs no reinterpretation.
    /// </summary>
    public required double? ForcePerStrand_kN { get; init; }

    /// <summary>
    /// Topmost first, y-up, alternating (x₁, y₁, x₂, y₂, …); declaration order
    /// preserved. Use <see cref="Positions_mm"/> for the raw flattened pairs and
    /// <see cref="Positions"/> for the same pairs as named per-strand objects.
    /// </summary>
    public required ImmutableArray<double> Positions_mm { get; init; }

    /// <summary>
    /// How far <c>ProgrammableSectionDefinition</c> translates this pattern
    /// in x, in mm.
    /// </summary>
    public double CentringShift_mm { get; init; }

    /// <summary>
    /// Lazy: the pairs are rebuilt on every enumeration. Strand i reads indices 2i and 2i+1, so
    /// [x₁, y₁, x₂, y₂] gives (x₁, y₁) then (x₂, y₂), in declaration order. The range is bounded by
    /// StrandCount, so a trailing unpaired value is never read and cannot index past the end.
    /// </summary>
    public IEnumerable<StrandPosition> Positions =>
        from i in System.Linq.Enumerable.Range(0, StrandCount)
        select new StrandPosition(Positions_mm[2 * i], Positions_mm[2 * i + 1]);

    /// <summary>
    /// Evvera's N × A_s per layout where the page prints one - the same
    /// all-magnitude frame <see cref="ForcePerStrand_kN"/> and
    /// <see cref="InitialStressFrom"/> share. The two combinations that fail
    /// exactly are the strand figures worth keeping rather than recomputing:
    /// 279.3 kN against AY1860&apos;s own 419.4, and 180.0 kN against 224.2 -
    /// Evvera prints those two ratios as 66.59% and 80.303%, and 150.3/279.3
    /// and 180.0/224.2 round to exactly them. <c>null</c> where the page
    /// prints no total.
    /// </summary>
    public required double? PublishedTotalArea_mm2 { get; init; }

    /// <summary>
    /// Integer division: 14 values give 7 strands, 15 values also give 7 with the last one ignored,
    /// and an empty array gives 0. Positions and TotalAreaFrom both scale with this. For example, 7
    /// strands of 100 mm² give a total area of 700 mm².
    /// </summary>
    public int StrandCount => Positions_mm.Length / 2;

    /// <summary>
    /// N × A_s for the strand this pattern was dimensioned with, in mm².
    /// Dimensioned and not snapped: F2 at C40/50/C50/C60/D50/D60 is 34.287mm
    /// (27.22% off the 37.286mm eight-strand override), and the 8511/8581
    /// accuracy methods scale their target moment by the ratio of this and the
    /// 8-strand total rather than floor-rounding it.
    /// </summary>
    public double TotalAreaFrom(StrandAlternative alternative) =>
        StrandCount * alternative.AreaPerStrand_mm2;

    /// <summary>
    /// The per-strand stress to seed as prestrain: Evvera's own
    /// <c>ForcePerStrand_kN</c> divided by the strand area.
    ///
    /// <para>
    /// <c>EffectivePrestrain_kN</c> took «kN» straight as the stress for a
    /// century, so a figure in force legitimately arrived in kN/mm² - which it
    /// still is, on three of the four readers' surfaces. Asked of an alternative
    /// with a different strand area, the same force is a different stress; the
    /// handbook reference makes the conversion once rather than every surface
    /// guessing.
    /// </para>
    /// </summary>
    public double? InitialStressFrom(StrandAlternative alternative) =>
        // N/mm² = kN * 1000 / mm², and the strand areas are kept in the CASTOR
        // drawings' own mm² (103.344 for the standard datum), so a magnitude
        // stress lands in MPa.
        ForcePerStrand_kN is { } force
            ? 1000 * force / alternative.AreaPerStrand_mm2
            : null;
}
