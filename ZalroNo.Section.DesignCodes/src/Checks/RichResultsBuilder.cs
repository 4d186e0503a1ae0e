/*
 * Gathers the extra result details of design checks into mutable fields, merges child builders
 * back into a parent, and freezes the outcome as a RichResults record. Builders made by the public
 * constructor track per-case data, ForMemberChecks makes one that does not, and Child copies the
 * setting. MergeFrom lets the other builder's non-null single values win and appends its lists.
 * Per-case maps are folded in only when this builder tracks per-case data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
#pragma warning disable VSTHRD101

namespace ZalroNo.Section.DesignCodes.Checks;

internal sealed class RichResultsBuilder
{
    /// <summary>
    /// Member-check builders ignore per-case ranking utilization, and their merges skip the
    /// anchorage and floor-sense maps.
    /// </summary>
    internal static RichResultsBuilder ForMemberChecks() => new(false);

    /// <summary>
    /// The child inherits the tracking flag, so anything merged back from it follows the parent's
    /// per-case policy.
    /// </summary>
    internal RichResultsBuilder Child() => new(TracksPerCase);

    internal bool TracksPerCase { get; }

    public CrackingCheckResult? Cracking;

    public MinReinforcementCheckResult? MinReinforcement;

    /// <summary>
    /// Created lazily on the first write, so a builder that never records utilization keeps null
    /// here and exposes Empty.
    /// </summary>
    private ImmutableDictionary<(DesignCheckType Check, Guid LoadCaseId), double>.Builder? _perCaseRankingUtilization;

    public ShearAxis? GoverningShearAxis;

    public GoverningShearLever? GoverningShearLever;

    public IReadOnlyDictionary<(DesignCheckType Check, Guid LoadCaseId), double> PerCaseRankingUtilization =>
        _perCaseRankingUtilization ?? (IReadOnlyDictionary<(DesignCheckType, Guid), double>)ImmutableDictionary<(DesignCheckType Check, Guid LoadCaseId), double>.Empty;

    public void AddCrackWidthCase(CrackWidthCaseOutcome outcome) =>
        CrackWidthCases = CrackWidthCases.Add(outcome);

    public void SetRankingUtilization(DesignCheckType check, System.Guid loadCaseId, double utilization)
    {
        // Calls are silently dropped when tracking is off, and a repeated (check, case) key
        // overwrites the earlier value.
        if (!TracksPerCase)
            return;
        (_perCaseRankingUtilization ??= ImmutableDictionary.CreateBuilder<(DesignCheckType, Guid), double>())[(check, loadCaseId)] = utilization;
    }

    public BiaxialShearInteraction? BiaxialShear;
    public void AddPseudoCase(DesignCheckType check, System.Guid id, string name, IPopupDesignResult derivation)
    {
        PseudoCases = PseudoCases.Add(new PseudoCaseUtilization(check, id, name, derivation));
    }

    public ImmutableList<PseudoCaseUtilization> PseudoCases = ImmutableList<PseudoCaseUtilization>.Empty;

    public ImmutableList<CrackWidthCaseOutcome> CrackWidthCases = ImmutableList<CrackWidthCaseOutcome>.Empty;

    public double? FireColumnBarAxisDistance_mm;

    public ImmutableDictionary<Guid, UlsDesignActions> CrackedAtTheAnchorage = ImmutableDictionary<Guid, UlsDesignActions>.Empty;

    public bool BeyondMidDepthCrackingDecides;

    public MinimumBarSpacingResult? BarClearSpacing;

    public ImmutableDictionary<Guid, MinimumMomentSense> BendingFloorSenses = ImmutableDictionary<Guid, MinimumMomentSense>.Empty;

    private RichResultsBuilder(bool tracksPerCase)
    {
        TracksPerCase = tracksPerCase;
    }

    public RichResultsBuilder() : this(true)
    {
    }

    /// <summary>
    /// For each nullable single value, a non-null value in other replaces this one, while a null
    /// leaves it as is. If this holds Cracking A and other holds null, A stays; if other holds B, B
    /// wins.
    /// </summary>
    public void MergeFrom(RichResultsBuilder other)
    {
        Cracking = other.Cracking ?? Cracking;
        MinReinforcement = other.MinReinforcement ?? MinReinforcement;
        // Entries are copied only when this builder tracks per-case data and other has some, and
        // other's values overwrite matching keys.
        if (TracksPerCase && other._perCaseRankingUtilization is { Count: > 0 } perCaseRankingUtilization)
        {
            var builder = _perCaseRankingUtilization ??= ImmutableDictionary.CreateBuilder<(DesignCheckType, Guid), double>();
            foreach (var (key, value) in perCaseRankingUtilization)
                builder[key] = value;
        }
        GoverningShearAxis = other.GoverningShearAxis ?? GoverningShearAxis;
        GoverningShearLever = other.GoverningShearLever ?? GoverningShearLever;
        // Lists append in merge order, and duplicates are kept.
        PseudoCases = PseudoCases.AddRange(other.PseudoCases);
        BiaxialShear = other.BiaxialShear ?? BiaxialShear;
        CrackWidthCases = CrackWidthCases.AddRange(other.CrackWidthCases);
        FireColumnBarAxisDistance_mm = other.FireColumnBarAxisDistance_mm ?? FireColumnBarAxisDistance_mm;
        if (TracksPerCase)
        {
            // SetItems lets other's entries replace those with the same load-case Guid.
            if (!other.CrackedAtTheAnchorage.IsEmpty)
                CrackedAtTheAnchorage = CrackedAtTheAnchorage.SetItems(other.CrackedAtTheAnchorage);
            if (!other.BendingFloorSenses.IsEmpty)
                BendingFloorSenses = BendingFloorSenses.SetItems(other.BendingFloorSenses);
        }
        // The flag is sticky: once any merged builder sets it, it stays true.
        BeyondMidDepthCrackingDecides |= other.BeyondMidDepthCrackingDecides;
        BarClearSpacing = other.BarClearSpacing ?? BarClearSpacing;
    }

    /// <summary>
    /// The lazy utilization builder is frozen here, and Empty is passed when it was never created.
    /// </summary>
    public RichResults ToImmutable() => new(
        Cracking,
        MinReinforcement,
        _perCaseRankingUtilization?.ToImmutable() ?? ImmutableDictionary<(DesignCheckType Check, Guid LoadCaseId), double>.Empty,
        GoverningShearAxis,
        GoverningShearLever,
        PseudoCases,
        BiaxialShear,
        CrackWidthCases)
    {
        CrackedAtTheAnchorage = CrackedAtTheAnchorage,
        BendingFloorSenses = BendingFloorSenses,
        BeyondMidDepthCrackingDecides = BeyondMidDepthCrackingDecides,
        BarClearSpacing = BarClearSpacing,
    };
}
