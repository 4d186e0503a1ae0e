/*
 * Maps restraint-condition records to and from the string keys and labels shown in combo boxes,
 * and produces edited copies for each editable cell. Every edit works on immutable records through
 * `with` expressions. An edit that does not apply to the current kind or factor type, or that
 * would not change the value, returns the same instance it was given. Edge and end factors come in
 * EN and CIRIA forms. Switching methodology swaps the live factors with a stashed set, so each
 * form's edits survive a round trip. Aggregate choices exist only on CIRIA factors and on the
 * internal mechanism.
 */
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Categorical restraint kind for the bound ComboBox, plus the paired factor and temperature
/// cell edits. Per-mechanism factors are stashed on a methodology switch so switching never discards
/// them. <c>None</c> / <c>Internal</c> have no methodology to switch.</summary>
public static class RestraintConditionProjection
{
    /// <summary>
    /// FromKey, KeyOf and Options all rely on these exact strings, so a key renamed in one place
    /// must be renamed in all three.
    /// </summary>
    public const string NoneKey = "none";
    public const string EdgeKey = "edge";
    public const string EndKey = "end";
    public const string EdgeAndEndKey = "edgeAndEnd";
    public const string InternalKey = "internal";
    public const string EnMethodologyKey = "en";
    public const string CiriaMethodologyKey = "ciria";

    /// <summary>
    /// The list order is the order shown in the combo box. Each key here needs a matching arm in
    /// FromKey, or selecting it throws.
    /// </summary>
    public static IReadOnlyList<Option> Options { get; } =
    [
        new(NoneKey, "None"),
        new(EdgeKey, "Edge"),
        new(EndKey, "End"),
        new(EdgeAndEndKey, "Edge + end"),
        new(InternalKey, "Internal"),
    ];

    /// <summary>
    /// The switch has no discard arm, so a condition subtype not listed here throws
    /// SwitchExpressionException rather than returning null.
    /// </summary>
    public static string KeyOf(RestraintCondition condition) => condition switch
    {
        null => null,
        RestraintCondition.None => NoneKey,
        RestraintCondition.EdgeRestrained => EdgeKey,
        RestraintCondition.EndRestrained => EndKey,
        RestraintCondition.EdgeAndEndRestrained => EdgeAndEndKey,
        RestraintCondition.InternallyRestrained => InternalKey,
    };

    /// <summary>
    /// If current is already the requested kind it is returned as is, so reselecting the same kind
    /// keeps its authored factors. Otherwise a new record is built, keeping the early-age cracking
    /// age. When current is an edge mechanism, its edge factors, T1, T2 and edge stash also carry
    /// over. The None key always builds a fresh record. An unknown key throws
    /// NotSupportedException.
    /// </summary>
    public static RestraintCondition FromKey(RestraintCondition current, string key)
    {
        // A condition that is not Restrained, such as None or null, has no age to keep, so the
        // default set by a freshly built EndRestrained is used.
        double t = (current as RestraintCondition.Restrained)?.EarlyAgeCrackingAge_days
            ?? new RestraintCondition.EndRestrained().EarlyAgeCrackingAge_days;
        // mech is null unless current is an edge mechanism, so the `?.` and `??` below fall back
        // to default factors and null temperatures.
        var mech = current as RestraintCondition.EdgeMechanism;
        // This is true only when current reports the CIRIA methodology. From None, null or an EN
        // record, the new default factors are therefore EN ones.
        bool ciria = MethodologyKeyOf(current) == CiriaMethodologyKey;
        return key switch
        {
            NoneKey => new RestraintCondition.None(),
            EdgeKey => current is RestraintCondition.EdgeRestrained er
                ? er
                : new RestraintCondition.EdgeRestrained
                {
                    EarlyAgeCrackingAge_days = t,
                    Edge = mech?.Edge ?? DefaultEdge(ciria),
                    T1_degC = mech?.T1_degC,
                    T2_degC = mech?.T2_degC,
                    StashedEdge = mech?.StashedEdge,
                },
            EndKey => current is RestraintCondition.EndRestrained en
                ? en
                : new RestraintCondition.EndRestrained
                {
                    EarlyAgeCrackingAge_days = t,
                    End = DefaultEnd(ciria),
                },
            EdgeAndEndKey => current is RestraintCondition.EdgeAndEndRestrained er2
                ? er2
                : new RestraintCondition.EdgeAndEndRestrained
                {
                    EarlyAgeCrackingAge_days = t,
                    Edge = mech?.Edge ?? DefaultEdge(ciria),
                    T1_degC = mech?.T1_degC,
                    T2_degC = mech?.T2_degC,
                    StashedEdge = mech?.StashedEdge,
                },
            InternalKey => current is RestraintCondition.InternallyRestrained ir
                ? ir
                : new RestraintCondition.InternallyRestrained
                {
                    EarlyAgeCrackingAge_days = t,
                    Internal = new CiriaInternal { DeltaT_degC = null, Aggregate = AggregateOf(current) },
                },
            _ => throw new NotSupportedException($"Unknown restraint kind key '{key}'."),
        };
    }

    /// <summary>
    /// Builds fresh factor records with whatever defaults their types set. FromKey uses these for
    /// new kinds and RestoredEdge uses them when no matching stash exists.
    /// </summary>
    private static EdgeFactors DefaultEdge(bool ciria) =>
        ciria ? new EdgeFactors.CiriaEdge() : new EdgeFactors.EnEdge();

    /// <summary>
    /// This is the end-factor counterpart of DefaultEdge, chosen by the same flag.
    /// </summary>
    private static EndFactors DefaultEnd(bool ciria) =>
        ciria ? new EndFactors.CiriaEnd() : new EndFactors.EnEnd();

    /// <summary>
    /// This applies only when the edge factors are EN. For CIRIA edges, end-only, internal or None
    /// conditions, current is returned. The != check also returns current when the value is
    /// unchanged.
    /// </summary>
    public static RestraintCondition WithRAx(RestraintCondition current, double rAx) =>
        current is RestraintCondition.EdgeMechanism m && m.Edge is EdgeFactors.EnEdge en && en.R_ax != rAx
            ? m with { Edge = en with { R_ax = rAx } }
            : current;

    /// <summary>Per-factor CIRIA edit (null clears).</summary>
    public static RestraintCondition WithR1(RestraintCondition current, double? r1) =>
        current is RestraintCondition.EdgeMechanism m && m.Edge is EdgeFactors.CiriaEdge ce && ce.R1 != r1
            ? m with { Edge = ce with { R1 = r1 } }
            : current;

    /// <summary>
    /// This follows the same pattern as WithR1: it applies only to CIRIA edge factors, and null
    /// clears the value.
    /// </summary>
    public static RestraintCondition WithR2(RestraintCondition current, double? r2) =>
        current is RestraintCondition.EdgeMechanism m && m.Edge is EdgeFactors.CiriaEdge ce && ce.R2 != r2
            ? m with { Edge = ce with { R2 = r2 } }
            : current;

    /// <summary>
    /// This follows the same pattern as WithR1 and WithR2, for the third CIRIA edge factor.
    /// </summary>
    public static RestraintCondition WithR3(RestraintCondition current, double? r3) =>
        current is RestraintCondition.EdgeMechanism m && m.Edge is EdgeFactors.CiriaEdge ce && ce.R3 != r3
            ? m with { Edge = ce with { R3 = r3 } }
            : current;

    /// <summary>T1 edit: <c>null</c> = unknown, reachable so the user can clear an authored value.</summary>
    public static RestraintCondition WithT1(RestraintCondition current, double? t1) =>
        current is RestraintCondition.Restrained r && r.T1_degC != t1
            ? r with { T1_degC = t1 }
            : current;

    /// <summary>
    /// Unlike WithT1, which accepts any Restrained record, T2 is stored only on edge mechanisms, so
    /// end-only and internal conditions are returned unchanged.
    /// </summary>
    public static RestraintCondition WithT2(RestraintCondition current, double? t2) =>
        current is RestraintCondition.EdgeMechanism m && m.T2_degC != t2
            ? m with { T2_degC = t2 }
            : current;

    /// <summary>Internal-mechanism mean temperature rise: <c>null</c> when unset or not internally
    /// restrained.</summary>
    public static double? DeltaTOf(RestraintCondition condition) => (condition as RestraintCondition.InternallyRestrained)?.Internal.DeltaT_degC;

    /// <summary>
    /// The delta-T value lives on the nested Internal record, so the edit is two nested `with`
    /// copies. Any other kind is returned unchanged.
    /// </summary>
    public static RestraintCondition WithDeltaT(RestraintCondition current, double? deltaT) =>
        current is RestraintCondition.InternallyRestrained ir && ir.Internal.DeltaT_degC != deltaT
            ? ir with { Internal = ir.Internal with { DeltaT_degC = deltaT } }
            : current;

    /// <summary>
    /// The early age is held on every Restrained record. None and null are returned unchanged.
    /// </summary>
    public static RestraintCondition WithEarlyAge(RestraintCondition current, double t_days) =>
        current is RestraintCondition.Restrained r && r.EarlyAgeCrackingAge_days != t_days
            ? r with { EarlyAgeCrackingAge_days = t_days }
            : current;

    /// <summary>The row's restraint annotation; null when unrestrained.</summary>
    public static string RowAnnotation(RestraintCondition condition) => condition switch
    {
        null or RestraintCondition.None => null,
        RestraintCondition.EdgeAndEndRestrained ee => RestraintConditionCopy.EdgeAndEndRestrainedRow(
            EdgeFactorsAnnotation(ee.Edge)),
        RestraintCondition.EdgeRestrained e => RestraintConditionCopy.EdgeRestrainedRow(
            EdgeFactorsAnnotation(e.Edge)),
        RestraintCondition.EndRestrained e => e.End switch
        {
            EndFactors.CiriaEnd => "Restrained: end (CIRIA C766)",
            EndFactors.EnEnd => "Restrained: end",
        },
        RestraintCondition.InternallyRestrained => "Restrained: internal (CIRIA C766)",
    };

    /// <summary>
    /// The doubled braces produce literal braces, so an EN R_ax of 0.456 reads "$R_{ax}$ = 0.46",
    /// because 0.## keeps at most two decimals. The number is formatted with the current culture,
    /// unlike RockLabel.
    /// </summary>
    private static string EdgeFactorsAnnotation(EdgeFactors edge) => edge switch
    {
        EdgeFactors.EnEdge en => $"$R_{{ax}}$ = {en.R_ax:0.##}",
        EdgeFactors.CiriaEdge => "CIRIA C766",
    };

    /// <summary>
    /// These keys are the strings that MethodologyKeyOf returns and that WithMethodology accepts.
    /// </summary>
    public static IReadOnlyList<Option> MethodologyOptions { get; } =
    [
        new(EnMethodologyKey, "EN 1992-3"),
        new(CiriaMethodologyKey, "CIRIA C766"),
    ];

    /// <summary>
    /// None and null yield null, which FromKey treats as "not CIRIA". A condition that is neither
    /// None nor Restrained throws SwitchExpressionException.
    /// </summary>
    public static string MethodologyKeyOf(RestraintCondition condition) => condition switch
    {
        null => null,
        RestraintCondition.None => null,
        RestraintCondition.Restrained r => r.Methodology switch
        {
            RestraintMethodology.En1992_3 => EnMethodologyKey,
            RestraintMethodology.CiriaC766 => CiriaMethodologyKey,
        },
    };

    /// <summary>The authored CIRIA $R_{end}$; null when unknown or not applicable.</summary>
    public static double? REndOf(RestraintCondition condition) =>
        condition is RestraintCondition.Restrained { EndMechanismFactors: EndFactors.CiriaEnd { Restraint: EndRestraintFactor.Known k } }
            ? k.R_end
            : null;

    /// <summary>
    /// Only an end-only condition with CIRIA end factors is edited. An edge-and-end condition is
    /// returned unchanged even if its end part is CIRIA. A null rEnd maps to the Unknown factor.
    /// </summary>
    public static RestraintCondition WithREnd(RestraintCondition current, double? rEnd)
    {
        if (current is not RestraintCondition.EndRestrained { End: EndFactors.CiriaEnd end } endRestrained)
            return current;

        var updated = rEnd is { } value ? new EndRestraintFactor.Known { R_end = value } : (EndRestraintFactor)new EndRestraintFactor.Unknown();

        // Records compare by value, so re-entering the same R_end, for example Known 0.5 over
        // Known 0.5, returns current rather than a new copy.
        return updated == end.Restraint ? current : endRestrained with { End = end with { Restraint = updated } };
    }

    /// <summary>
    /// Enum ToString gives the member name, which is the same key AggregateRockOptions uses. The
    /// selected item therefore matches an option, and WithAggregateRock can parse it back.
    /// </summary>
    public static string AggregateRockKeyOf(RestraintCondition condition)
        => AggregateOf(condition) is { } a ? a.Rock.ToString() : null;

    /// <summary>
    /// The sand keys come from nameof, which gives the same member names that ToString produces
    /// here.
    /// </summary>
    public static string AggregateSandKeyOf(RestraintCondition condition)
        => AggregateOf(condition) is { } a ? a.Sand.ToString() : null;

    /// <summary>The record's aggregate, carried by the CIRIA factors only; null otherwise.</summary>
    private static AggregateSelection AggregateOf(RestraintCondition condition) => condition switch
    {
        RestraintCondition.EdgeMechanism m => m.Edge switch
        {
            EdgeFactors.EnEdge => null,
            EdgeFactors.CiriaEdge c => c.Aggregate,
        },
        RestraintCondition.EndRestrained e => e.End switch
        {
            EndFactors.EnEnd => null,
            EndFactors.CiriaEnd c => c.Aggregate,
        },
        RestraintCondition.InternallyRestrained i => i.Internal.Aggregate,
        RestraintCondition.None or null => null,
    };

    /// <summary>
    /// Rock types missing from this table fall back to their enum name in RockLabel.
    /// </summary>
    private static readonly Dictionary<AggregateType, string> DisplayNames = new()
    {
        [AggregateType.ChertOrFlint] = "Chert or flint",
        [AggregateType.SiliceousLimestone] = "Siliceous limestone",
        [AggregateType.GlacialGravel] = "Glacial gravel",
        [AggregateType.Lytag] = "Lytag (coarse and fine)",
        [AggregateType.LytagWithNaturalFines] = "Lytag (coarse, natural fines)",
    };

    /// <summary>
    /// There is one option per AggregateType value, ordered as Enum.GetValues returns them. The key
    /// is the enum name and the label comes from RockLabel.
    /// </summary>
    public static IReadOnlyList<Option> AggregateRockOptions { get; } =
    [
        .. Enum.GetValues<AggregateType>().Select(rock => new Option(rock.ToString(), RockLabel(rock))),
    ];

    /// <summary>
    /// The keys use nameof, so Enum.TryParse in WithAggregateSand maps them back to the enum
    /// members.
    /// </summary>
    public static IReadOnlyList<Option> AggregateSandOptions { get; } =
    [
        new(nameof(AggregateSand.SandFromSameRock), "Sand from same rock"),
        new(nameof(AggregateSand.SiliceousSand), "Siliceous sand"),
    ];

    /// <summary>
    /// The label shows the thermal expansion with same-rock sand first and with siliceous sand
    /// second. As a worked case, coefficients of 10 and 11.95 would give "Name (10 / 12)". When
    /// both values are equal, only one number is shown. The invariant culture keeps a '.' decimal
    /// point.
    /// </summary>
    private static string RockLabel(AggregateType rock)
    {
        var enLead = new AggregateSelection(rock, AggregateSand.SandFromSameRock).ThermalExpansion_microstrainPerDegC;
        var ciriaLead = new AggregateSelection(rock, AggregateSand.SiliceousSand).ThermalExpansion_microstrainPerDegC;
        string name = DisplayNames.GetValueOrDefault(rock, rock.ToString());
        return enLead == ciriaLead
            ? FormattableString.Invariant($"{name} ({enLead:0.#})")
            : FormattableString.Invariant($"{name} ({enLead:0.#} / {ciriaLead:0.#})");
    }

    /// <summary>
    /// A key that does not parse leaves current unchanged. When no aggregate exists yet, choosing a
    /// rock creates one paired with siliceous sand.
    /// </summary>
    public static RestraintCondition WithAggregateRock(RestraintCondition current, string key)
        => !Enum.TryParse(key, out AggregateType rock) ? current : WithAggregate(current,
            a => a is { } ? a with { Rock = rock } : new AggregateSelection(rock, AggregateSand.SiliceousSand));

    /// <summary>
    /// When no aggregate exists, the edit returns null, which equals the null input, so current is
    /// returned. Sand can only be set after a rock has been chosen.
    /// </summary>
    public static RestraintCondition WithAggregateSand(RestraintCondition current, string key)
        => !Enum.TryParse(key, out AggregateSand sand) ? current : WithAggregate(current,
            a => a is { } ? a with { Sand = sand } : null);

    /// <summary>Single owner of the aggregate-mutation rebuild; an edit that leaves the aggregate
    /// unchanged returns the condition as it is.</summary>
    private static RestraintCondition WithAggregate(
        RestraintCondition current,
        Func<AggregateSelection, AggregateSelection> edit)
    {
        // This local function captures edit and current. Records compare by value, so an edit that
        // reproduces the same aggregate rebuilds nothing.
        RestraintCondition ReplaceAggregate(AggregateSelection aggregate, Func<AggregateSelection, RestraintCondition> withAggregate)
        {
            var updated = edit(aggregate);
            return updated != aggregate ? withAggregate(updated) : current;
        }

        // EN factors carry no aggregate, so aggregate edits on them, and on None or null, return
        // current.
        return current switch
        {
            RestraintCondition.EdgeMechanism m => m.Edge switch
            {
                EdgeFactors.CiriaEdge e =>
                    ReplaceAggregate(e.Aggregate, updated => m with { Edge = e with { Aggregate = updated } }),
                EdgeFactors.EnEdge => current,
            },
            RestraintCondition.EndRestrained e => e.End switch
            {
                EndFactors.CiriaEnd end =>
                    ReplaceAggregate(end.Aggregate, updated => e with { End = end with { Aggregate = updated } }),
                EndFactors.EnEnd => current,
            },
            RestraintCondition.InternallyRestrained i =>
                ReplaceAggregate(i.Internal.Aggregate, updated => i with { Internal = i.Internal with { Aggregate = updated } }),
            RestraintCondition.None or null => current,
        };
    }

    /// <summary>Switching methodology stashes the live factors and restores the target's stashed
    /// factors when they belong to that methodology, else its content-free default.</summary>
    public static RestraintCondition WithMethodology(RestraintCondition current, string key)
    {
        // This also catches None and null, whose methodology key is null, when the incoming key is
        // null as well.
        if (MethodologyKeyOf(current) == key)
            return current;

        // Any key other than the two methodology keys leaves current unchanged.
        bool? toCiria = key switch
        {
            EnMethodologyKey => false,
            CiriaMethodologyKey => true,
            _ => null,
        };

        if (toCiria is not { } ciria)
            return current;

        // The live factors move into the stash, and the previous stash comes back when it matches
        // the target. As an example, take an EN edge with R_ax 0.6 and no stash. Switching to
        // CIRIA gives a default CIRIA edge and stashes EN 0.6. Switching back restores EN 0.6 and
        // stashes the CIRIA edge. For edge-and-end conditions, only the edge factors are swapped.
        return current switch
        {
            RestraintCondition.EdgeRestrained e => e with
            {
                Edge = RestoredEdge(e.StashedEdge, ciria),
                StashedEdge = e.Edge,
            },
            RestraintCondition.EndRestrained e => e with
            {
                End = RestoredEnd(e.StashedEnd, ciria),
                StashedEnd = e.End,
            },
            RestraintCondition.EdgeAndEndRestrained e => e with
            {
                Edge = RestoredEdge(e.StashedEdge, ciria),
                StashedEdge = e.Edge,
            },
            RestraintCondition.None or RestraintCondition.InternallyRestrained or null => current,
        };
    }

    /// <summary>
    /// The `is` operator binds tighter than !=, so the stash is reused only when its type matches
    /// the target methodology. Otherwise a fresh default is used.
    /// </summary>
    private static EdgeFactors RestoredEdge(EdgeFactors stashed, bool toCiria) =>
        stashed is null || stashed is EdgeFactors.CiriaEdge != toCiria ? DefaultEdge(toCiria) : stashed;

    /// <summary>
    /// This is the end-factor counterpart of RestoredEdge, reusing the stash only when its
    /// CIRIA-ness matches the target.
    /// </summary>
    private static EndFactors RestoredEnd(EndFactors stashed, bool toCiria) =>
        stashed is null || stashed is EndFactors.CiriaEnd != toCiria ? DefaultEnd(toCiria) : stashed;

    /// <summary>
    /// Record equality compares both Key and Label.
    /// </summary>
    public sealed record Option(string Key, string Label)
    {
        /// <summary>The accessible name is the label itself.</summary>
        public string AccessibleName => Label;
    }
}
