using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
namespace ZalroNo.Section.DesignCodes.Checks;
/// <summary>
/// The calculator-extended full result: the bishop <see cref="CheckResult"/> TOGETHER
/// WITH the per-heading check-classes' own <c>CheckResult</c> typings
/// — the extensions and the rename, OVER the status quo's
/// fingerprint (no converted ULS check emits a <c>RatioCheck</c> yet,
/// so the certificate fingerprint is unchanged).
/// <para>
/// Composition only: <c>CheckResult</c> is unchanged and unextended to cracking /
/// steel-fatigue / buckling — the base table stays the unified
/// table with the Four-box Cracking branch revoked.
/// <c>CrackWidthCases</c> is the single crack-width WitnessedCaseTable the calculator holds —
/// contiguous <c>Bar</c>-tagged re-keys of the base governing rows.
/// Immutable: <c>with</c> rebuilds, never mutates; <c>Empty</c> is the
/// all-witness-absent bail value — its defaults (<c>PerCaseRankingUtilization</c> empty,
/// <c>PseudoCases</c>/<c>CrackWidthCases</c> empty) make "nothing was computed" the
/// scaffold discard in the callers.
/// </para>
/// </summary>
public sealed record RichResults(
    CrackingCheckResult Cracking,
    MinReinforcementCheckResult MinReinforcement,
    ImmutableDictionary<(DesignCheckType CheckType, Guid CaseId), double> PerCaseRankingUtilization,
    ShearAxis? GoverningShearAxis,
    GoverningShearLever GoverningShearLever,
    ImmutableList<PseudoCaseUtilization> PseudoCases,
    BiaxialShearInteraction BiaxialShear,
    ImmutableList<CrackWidthCaseOutcome> CrackWidthCases)
{
    /// <summary>The empty result (the all-witness-absent bail value — principle 1):
    /// <c>Cracking</c>, <c>MinReinforcement</c>, <c>GoverningShearLever</c> and
    /// <c>BiaxialShear</c> are null, the <c>GoverningShearAxis</c> is null, and
    /// <c>PerCaseRankingUtilization</c>, <c>PseudoCases</c>, <c>CrackWidthCases</c>,
    /// <c>CrackedAtTheAnchorage</c> and <c>BendingFloorSenses</c> are empty ("none
    /// identified"); <c>BeyondMidDepthCrackingDecides</c> is false (the
    /// plate-written fields default to the "nothing moved" reading).</summary>
    public static RichResults Empty { get; } = new(
        Cracking: null!,
        MinReinforcement: null!,
        PerCaseRankingUtilization: ImmutableDictionary<(DesignCheckType CheckType, Guid CaseId), double>.Empty,
        GoverningShearAxis: null,
        GoverningShearLever: null!,
        PseudoCases: ImmutableList<PseudoCaseUtilization>.Empty,
        BiaxialShear: null!,
        CrackWidthCases: ImmutableList<CrackWidthCaseOutcome>.Empty);

    /// <summary>The §7.3 CRACKING result; null when not
    /// computed.</summary>
    public CrackingCheckResult Cracking { get; init; } = Cracking;

    /// <summary>The §9.2.1.1 minimum-reinforcement result — null when the cracking check is
    /// null (its gate).</summary>
    public MinReinforcementCheckResult MinReinforcement { get; init; } = MinReinforcement;

    /// <summary>Per (check type, case) ranking-utilization share (the
    /// calculator's general ranking basis: the share of the WHOLE per-arm maximum its
    /// check's governing ratio contributes; 1.0 on the maximising check). Keyed by
    /// <see cref="DesignCheckType"/> with MinReinforcement absent. The
    /// score-max convention (zero-utilisation cases presented, not excluded) is
    /// non-negotiable — the ranking is a weakness SELECTOR.
    /// </summary>
    public ImmutableDictionary<(DesignCheckType CheckType, Guid CaseId), double> PerCaseRankingUtilization { get; init; } = PerCaseRankingUtilization;

    /// <summary>The worst-case combined axis for RC shear — a <c>ShearAxis?</c>, NULL when no
    /// shear governing chain is set (the never-computed state).</summary>
    public ShearAxis? GoverningShearAxis { get; init; } = GoverningShearAxis;

    /// <summary>The governing bend-and-shear LEVER over the computing cases — the heading's
    /// own CHAIN-valued output carried whole: the chain-mode <c>RawShear</c> → injection →
    /// <c>Required</c> chain when the §6.2.3 bending term governs, the action-form
    /// <c>RawShear</c> head + pinned #11 → Asw/s chain when the truss governs.
    /// Null when no case computed.
    /// </summary>
    public GoverningShearLever GoverningShearLever { get; init; } = GoverningShearLever;

    /// <summary>
    /// The trailing enumerated pseudo-case units (TYPED, never a second wire-hash
    /// layer and never bare tuples) — the cater-conditional bending code arms wire their
    /// wanter HERE and NOWHERE else. Read by the ranking loop with <c>kind:"derived"</c> and
    /// by the skeleton's pseudo-arm table as UTILIZATION UNITS
    /// (<c>Utilization = Eta.Value</c>).
    /// </summary>
    public ImmutableList<PseudoCaseUtilization> PseudoCases { get; init; } = PseudoCases;

    /// <summary>The cat-(b) post-governing biaxial shear interaction — the
    /// interaction-bound certificate's witness content; null when the consumer recorded
    /// none.
    /// </summary>
    public BiaxialShearInteraction BiaxialShear { get; init; } = BiaxialShear;

    /// <summary>Per case id, the ULS design actions of the cases cracked at the anchorage;
    /// empty by default.</summary>
    public ImmutableDictionary<Guid, UlsDesignActions> CrackedAtTheAnchorage { get; init; } = ImmutableDictionary<Guid, UlsDesignActions>.Empty;

    /// <summary>Per case id, the minimum-moment sense of the bending floor; empty by
    /// default.</summary>
    public ImmutableDictionary<Guid, MinimumMomentSense> BendingFloorSenses { get; init; } = ImmutableDictionary<Guid, MinimumMomentSense>.Empty;

    /// <summary>Whether cracking beyond mid-depth decides the result; false by
    /// default.</summary>
    public bool BeyondMidDepthCrackingDecides { get; init; }

    /// <summary>The minimum bar clear-spacing result; null when not computed.</summary>
    public MinimumBarSpacingResult BarClearSpacing { get; init; }

    /// <summary>The tensile partition detail: the
    /// governing case's <see cref="ShearTensilePartition"/> behind the governing
    /// truss link, or null when the governing lever is not a truss lever / none
    /// computed. Derived from the governing LEVER — never host-remembered.</summary>
    public ShearTensilePartition? GoverningShearPartition
    {
        // This is computed on every read with no backing field, so a `with` that replaces
        // GoverningShearLever cannot leave a stale partition behind. Record equality compares the
        // lever, not this property.
        get
        {
            // The `as` cast gives null both for any lever that is not a Truss and for the null
            // lever held by Empty. That is why this getter never throws on an empty result.
            return (GoverningShearLever as GoverningShearLever.Truss)?.Partition;
        }
    }
}
