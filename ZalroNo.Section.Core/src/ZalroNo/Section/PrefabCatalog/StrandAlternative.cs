namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The strand a unit is prestressed with, and the four-strand layout the
/// published capacity tables are characterised for.
///
/// <para>
/// <b>Evvera's published capacity tables (§7.11) and its prestressing reference
/// (§7.6.1) are both dimensioned in Y1860 9.3mm (AY1860 103.344), and neither
/// names it on the page.</b> §7.6.1 lists the catalogue but desites none of the
/// four alternatives - each qualifier (&quot;beständig mot spänningskorrosion&quot;,
/// &quot;utmattningsresistent&quot;, &quot;sättningsarm&quot;), so the strand is
/// inferable but unstated.
/// </para>
///
/// <para>
/// <b>The drawing does state it:</b> every camouflaging detail reads
/// &quot;6 x 9.3 mm Y1860S7 (Fp 1758kN)&quot; (IntegrationSzener.pdf C111/C123),
/// confirming both the strand and that a tables-only extraction would have
/// mislabelled it (the view images read Y1860 S7, the HTML dump Y1860).
/// </para>
///
/// <para>
/// The three alternatives this library is also parameterised for keep the
/// symbols Evvera prints in §7.6.1: AY1860 horten / hällfri / hällfri F. Their
/// diameter and area below are the §7.6.1 values; none of their tables are
/// printed, and none is fitted to.
/// </para>
/// </summary>
public sealed record StrandAlternative
{
    public required string Name { get; init; }

    /// <summary>The symbol Evvera prints throughout §7.6.1 and §7.11.</summary>
    public required string Symbol { get; init; }

    public required double Diameter_mm { get; init; }
    /// <summary>
    /// TotalAreaFrom multiplies by this and InitialStressFrom divides by it, so it must be
    /// positive. Zero gives an infinite or NaN stress in double arithmetic rather than an
    /// exception.
    /// </summary>
    public required double AreaPerStrand_mm2 { get; init; }

    public required string Standard { get; init; }

    /// <summary>
    /// The characteristic value each diameter is quoted at (Fpk,1860 for the
    /// standard strands). One value each because Evvera prints one for
    /// AY1860, not because <b>the derived strand Fp equals it</b>:
    /// 1371 × 111.506 = 152886 N = 152.9 kN, 2.6 kN (1.7%) above the printed
    /// 150.3, on every camouflaging sheet. The deficit is all strand - the
    /// other five reinforcements close to the last newton - so the stress is
    /// almost certainly not «1371» and the table carries none.
    /// </summary>
    public required string PublishedGrade { get; init; }

    /// <summary>
    /// <c>true</c> only for the alternative the drawing itself spells out, so
    /// the §7.6.1 values for it are read off a drawing of Evvera's, not
    /// extrapolated.
    /// </summary>
    public required bool TheDrawingSpellsOutTheStrand { get; init; }

    /// <summary>
    /// Every prestressing layout printed for this strand. Empty for the
    /// alternatives Evvera prints no table for.
    /// </summary>
    public required System.Collections.Immutable.ImmutableArray<StrandPattern> Patterns { get; init; }

    /// <summary>
    /// Exact, case-sensitive match on the label. Returns the first pattern when names repeat, and
    /// null when none matches, which is always the case for an alternative whose Patterns is empty.
    /// </summary>
    public StrandPattern? Pattern(string name) =>
        Patterns.FirstOrDefault(p => p.Name == name);
}
