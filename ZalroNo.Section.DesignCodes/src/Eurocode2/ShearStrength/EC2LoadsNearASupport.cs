using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// EC2 6.2.2(6): the share of the design shear force from a point load close to a support
/// is reduced by the factor β = a_v / 2d. The reduced force and its factor are carried as
/// calculation steps, so the check can report the force actually taken.
/// </summary>
internal static class EC2LoadsNearASupport
{
    /// <summary>
    /// The utilisation with the loads close to a support reduced by their factors, beside the
    /// reduced design shear force it is worked from.
    /// </summary>
    internal sealed record Reduction(NamedExpr Eta, StepExpr V_EdReduced);

    /// <summary>
    /// The reduction a load close to a support makes to a shear check, EC2 6.2.2(6). Null
    /// where no load sits close to a support, where the check does not allow it, and for a
    /// check without a tension chord.
    /// </summary>
    internal static Reduction? Of(
        CalcValue<Force> V_Ed,
        ShearCapacityResult capacity,
        LoadsNearASupport near,
        PerMetreUnits units) =>
        capacity switch
        {
            ShearCapacityResult.ConcreteOnly withoutLinks => Of(V_Ed, withoutLinks, near, units),
            ShearCapacityResult.Truss withLinks => Of(V_Ed, withLinks, near, units),

            // A check without a tension chord takes no reduction.
            ShearCapacityResult.NoTensionChord => null,
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(capacity),
        };

    /// <summary>
    /// The reduction against a member without shear links: the reduced design shear force is
    /// checked against the cracked capacity and, where an upper limit is set, the full shear
    /// force against that limit, the higher of the two governing.
    /// </summary>
    private static Reduction? Of(
        CalcValue<Force> V_Ed,
        ShearCapacityResult.ConcreteOnly capacity,
        LoadsNearASupport near,
        PerMetreUnits units)
    {
        // An uncracked section, a capacity without d, or no load within 2d gives no reduction.
        if (capacity is not { Regime.IsCracked: true, D: { } d }
            || Reduced(V_Ed, d, near, units) is not (var reduced, _))
        {
            return null;
        }

        // The reduced design shear force over the cracked capacity, taken against the
        // full shear force over the upper limit when that is set.
        Expr eta = capacity.UpperLimit is { } upper
            ? Expr.Max(reduced / capacity.V_Rdc.Expr, V_Ed.Expr / upper.Expr)
            : reduced / capacity.V_Rdc.Expr;

        return new(eta.Utilization() with { Display = RatioDisplay.Percent }, reduced);
    }

    /// <summary>
    /// The reduction against a truss model: the stirrups are checked on the reduced design
    /// shear force, while the strut limit is checked on the full shear force, EC2 6.2.3(8).
    /// </summary>
    private static Reduction? Of(
        CalcValue<Force> V_Ed,
        ShearCapacityResult.Truss capacity,
        LoadsNearASupport near,
        PerMetreUnits units)
    {
        // Where the concrete alone carries the demand, the truss check takes no reduction.
        if (capacity is not { D: { } d, DemandBranch: not ShearBranch.ConcreteCarries }
            || Reduced(V_Ed, d, near, units) is not (var reduced, _))
        {
            return null;
        }

        StepExpr forBearing = reduced with
        {
            Annotation = "The links take the reduced V_Ed,red; the strut limit V_Rd,max takes the full V_Ed, EC2 6.2.3(8).",
        };

        // The links take the reduced force and the strut takes the full one. The higher ratio
        // governs.
        return new(
            Expr.Max(forBearing / capacity.V_Rds.Expr, V_Ed.Expr / capacity.V_Rdmax.Expr).Utilization()
                with { Display = RatioDisplay.Percent },
            forBearing);
    }

    /// <summary>
    /// Whether the concrete carries the shear: the utilisation with the loads close to a
    /// support reduced where that applies, otherwise the check's own utilisation, is no more
    /// than 1.
    /// </summary>
    internal static bool TheConcreteCarries(
        ShearDesignResult withoutLinks,
        LoadsNearASupport near,
        PerMetreUnits units) =>
        (Of(withoutLinks.V_Ed, withoutLinks.Capacity, near, units) is { } reduction
            ? ((Expr)reduction.Eta).Evaluate()
            : withoutLinks.UtilizationRatio) <= 1;

    /// <summary>
    /// The check of the links within the central 0.75a_v of a support against the reduced
    /// shear force of the loads close to it, EC2 6.2.3(8).
    /// </summary>
    /// <param name="linksInTheCentralZone">The links within the central 0.75a_v of the support for a given load.</param>
    /// <param name="designStrength">The design strength of those links, from their characteristic yield strength.</param>
    /// <param name="ordinaryResistance">
    /// The resistance the full V_Ed is checked against by Expression 6.8, or null where only
    /// the check of the links applies.
    /// </param>
    /// <param name="linkGrade">The characteristic yield strength taken where no link lies in the zone.</param>
    internal static LinksNearASupportResult? AgainstTheLinks(
        CalcValue<Force> V_Ed,
        Expr d,
        CalcValue<Force>? ordinaryResistance,
        LoadsNearASupport near,
        Func<LoadNearASupport, ImmutableArray<ProvidedShearReinforcement>> linksInTheCentralZone,
        Func<Pressure, CalcValue<Pressure>> designStrength,
        Pressure linkGrade,
        PerMetreUnits units)
    {
        if (Reduced(V_Ed, d, near, units) is not ({ } reduced, var loads))
        {
            return null;
        }

        // The links checked are those within the central 0.75a_v of the reduced load whose
        // links give the least capacity. Their area is summed, and their design strength is
        // taken from the weakest of them.
        (LoadNearASupport closest, ImmutableArray<ProvidedShearReinforcement> links) = loads
            .Select(load => (load, linksInTheCentralZone(load)))
            .MinBy(pair => pair.Item2.Sum(link => link.A_sw.SquareMillimeters * link.F_ywk.Megapascals));

        // The zone width is 0.75·a_v in millimetres, taken from metres by 750. An a_v of 0.4 m
        // gives 300 mm.
        Expr A_sw = Expr.Var(
            SymbolDef.Natural("A_sw"),
            links.Sum(link => link.A_sw.SquareMillimeters),
            "mm²") with
        {
            Label = ShearCheckCopy.LinksInTheCentralZone(links.Length, 750 * closest.A_v_m, closest.X_m),
        };

        // Min would throw on an empty set, so linkGrade stands in when no link lies in the zone.
        CalcValue<Pressure> forBearing = designStrength(
            links.IsEmpty ? linkGrade : links.Min(link => link.F_ywk));

        // A_sw in mm² times a strength in MPa gives newtons, converted here to kN.
        StepExpr V_Rds = Expr.Step(
                "V_Rd,s",
                A_sw * forBearing.Expr,
                "Resistance of the links across the direct strut",
                UnitConversion.Newtons_to_kN)
            with
            {
                EurocodeRef = "EC2 6.2.3(8)",
            };

        Expr forLinks = reduced / V_Rds;

        // With no ordinary resistance, only the route through the links is open.
        if (ordinaryResistance is not { } ordinary)
        {
            return new(
                forLinks.Utilization() with { Display = RatioDisplay.Percent },
                reduced,
                V_Rds,
                "Judged by Expression 6.19 on the reduced V_Ed,red over the links within the "
                + "central 0.75 a_v, the more favourable route, EC2 6.2.3(8).");
        }

        // The full V_Ed against the ordinary resistance and the reduced V_Ed,red against the
        // links; the more favourable of the two routes governs.
        Expr forConcrete = V_Ed.Expr / ordinary.Expr;

        // The lower ratio governs. On a tie the note names Expression 6.8.
        return new(
            Expr.Min(forConcrete, forLinks).Utilization() with { Display = RatioDisplay.Percent },
            reduced,
            V_Rds,
            (forConcrete.Evaluate() <= forLinks.Evaluate())
                ? "Judged by Expression 6.8 on the full V_Ed, the more favourable route, so the reduction by β is not relied on, EC2 6.2.3(8)."
                : "Judged by Expression 6.19 on the reduced V_Ed,red over the links within the central 0.75 a_v, the more favourable route, EC2 6.2.3(8).");
    }

    /// <summary>
    /// The design shear force once every load close to a support is reduced by its factor,
    /// EC2 6.2.2(6), with the loads that were reduced. Absent where no load sits within 2d of
    /// a support.
    /// </summary>
    private static (StepExpr V_EdReduced, ImmutableArray<LoadNearASupport> Loads)? Reduced(
        CalcValue<Force> V_Ed,
        Expr d,
        LoadsNearASupport near,
        PerMetreUnits units)
    {
        // Only loads within 2d of the support are reduced; a_v is taken as no less than 0.5d.
        double d_mm = d.Evaluate();
        // A_v_m is in metres and d in millimetres, hence the factor 1000. Loads at or beyond 2d
        // are left out, as is any load that is not positive.
        ImmutableArray<LoadNearASupport> withIt = [.. near.Loads
            .Where(load => load.V_kN > 0 && load.A_v_m * 1000 < 2 * d_mm)];

        // No load within 2d yields null, and every caller then returns null or falls back on the
        // unreduced check.
        if (withIt.IsEmpty)
        {
            return null;
        }

        Expr? shareReduced = null;
        for (int index = 0; index < withIt.Length; index++)
        {
            LoadNearASupport load = withIt[index];
            // Symbols carry an index only when more than one load is reduced, so a single load
            // reads a_v, β and V_Ed,P.
            int? number = withIt.Length > 1 ? index + 1 : null;

            Var a_v = Expr.Var(
                    SymbolDef.Natural("a_v").Indexed(number), load.A_v_m * 1000, "mm")
                with
                {
                    Label = ShearCheckCopy.DistanceToTheBearingCentre(load.X_m),
                };

            // 2d is the C# double literal 2, so β = max(a_v, 0.5d) / (2·d). With d = 500 mm and
            // a_v = 400 mm, β = 400 / 1000 = 0.4; with a_v = 200 mm the floor of 0.5d governs and
            // β = 250 / 1000 = 0.25.
            StepExpr betaStep = Expr.Step(
                    SymbolDef.Natural("β").Indexed(number),
                    Expr.Max(a_v, 0.5 * d) / ((2d) * d),
                    "Reduction factor for a load close to a support",
                    UnitConversion.Dimensionless)
                with
                {
                    EurocodeRef = "EC2 6.2.2(6)",
                };

            Var shareOfLoad = Expr.Var(
                    SymbolDef.Natural("V_Ed,P").Indexed(number), load.V_kN, units.ForceLabel)
                with
                {
                    Label = ShearCheckCopy.ShareOfThePointLoad(load.X_m),
                };

            // Only the part a load loses, (1 − β)·V_Ed,P, is summed. With β = 0.4, a 100 kN share
            // removes 60 kN.
            Expr shareRemoved = (1 - betaStep) * shareOfLoad;
            shareReduced = shareReduced is null ? shareRemoved : shareReduced + shareRemoved;
        }

        // V_Ed less the summed removals. For example, V_Ed = 300 kN with removals of 60 and 30 kN
        // gives 210 kN. The null-forgiving operator holds because withIt is not empty, so the loop
        // ran at least once.
        StepExpr V_EdReduced = Expr.Step(
                "V_Ed,red",
                V_Ed.Expr - shareReduced!,
                "Design shear force with each load close to a support reduced by its factor",
                units.ForceKn)
            with
            {
                EurocodeRef = "EC2 6.2.2(6)",
            };

        return (V_EdReduced, withIt);
    }
}
