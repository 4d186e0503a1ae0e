using System.Collections.Generic;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// A stage's step under AEMM. Each step's curvature change comes from the loads applied in that step: its own
/// self-weight, its topping's weight, the axial force, and the step's applied load split at the moment the stage's
/// loads are first applied. The change is added onto the previous step's curvature.
/// </summary>
public sealed partial class AemmStageStep
{
    private static void LoadCurvatures(
        Chain chain, (Var E, Var S, Var I) rigidity, LoadChange loads, string tag, int k)
    {
        // A quantity of this step minus the same one in the previous step, as a difference of its substituted values.
        Expr Change(SymbolDef now, double nowValue, SymbolDef before, double beforeValue, string unit, string label)
        {
            Var @new = Expr.Var(now.Indexed(k), nowValue, unit) with { Label = label };

            // Returns the new value alone when the previous one is zero, and the negated previous
            // one when the new one is zero, so the report never shows a zero term. Callers only
            // call this when the two values differ, so both are never zero.
            return beforeValue == 0
                ? @new
                : nowValue == 0
                    ? -(Expr.Var(before.Indexed(k - 1), beforeValue, unit) with { Label = label })
                    : @new - Expr.Var(before.Indexed(k - 1), beforeValue, unit) with { Label = label };
        }

        var (E, S, I) = rigidity;
        // This shared denominator divides every curvature change below. For example, E = 200, I =
        // 50 and S = 60 give 10000 − 3600 = 6400.
        var rigidityAtRebars = E * I - S * S;

        // the layer's self-weight's curvature change
        if (loads.SelfWeight_Nmm != loads.PreviousSelfWeight_Nmm)
            chain.SelfWeight = Accumulated(
                chain.SelfWeight,
                Expr.Step(
                    new SymbolDef("\\Delta\\kappa", "sw" + tag, true).Indexed(k),
                    E * Change(new SymbolDef("M", "sw", true), loads.SelfWeight_Nmm, new SymbolDef("M", "sw", true), loads.PreviousSelfWeight_Nmm, "N·mm",
                        "self-weight moment") / rigidityAtRebars,
                    "Curvature change from the self-weight's moment",
                    UnitConversion.PerMillimetre_to_PerMetre),
                new SymbolDef("\\kappa", "sw" + tag, true).Indexed(k),
                "Curvature from the self-weight");

        // the layer's topping's weight's curvature change
        var topping = loads.EarlierTopping_Nmm + loads.NewTopping_Nmm;

        // This compares the whole topping, earlier plus new, against the previous step's total
        // topping.
        if (topping != loads.PreviousTopping_Nmm)
            chain.Topping = Accumulated(
                chain.Topping,
                Expr.Step(
                    new SymbolDef("\\Delta\\kappa", "top" + tag, true).Indexed(k),
                    E * Change(new SymbolDef("M", "top", true), topping, new SymbolDef("M", "top", true), loads.PreviousTopping_Nmm, "N·mm",
                        "moment of the topping's weight") / rigidityAtRebars,
                    "Curvature change from the topping's weight",
                    UnitConversion.PerMillimetre_to_PerMetre),
                new SymbolDef("\\kappa", "top" + tag, true).Indexed(k),
                "Curvature from the topping's weight");

        // the axial force's, and the earlier added loads's, curvature change — one deformation drives both
        var earlierAdded = loads.Earlier_Nmm - loads.EarlierTopping_Nmm;
        // The topping is subtracted from the added-load moments because its weight already has its
        // own curvature chain.
        var previousAddedLoads = loads.PreviousAdded_Nmm - loads.PreviousTopping_Nmm;
        var newAdded = loads.New_Nmm - loads.NewTopping_Nmm;
        var before = new List<Expr>();

        // The axial force is weighted by S and the moments by E, and both share the same
        // denominator.
        if (loads.N_N != loads.PreviousN_N)
            before.Add(S * Change(new SymbolDef("N", "Ed", true), loads.N_N, new SymbolDef("N", "Ed", true), loads.PreviousN_N, "N", "design axial force"));

        if (earlierAdded != previousAddedLoads)
            before.Add(E * Change(new SymbolDef("M", "add,e", true), earlierAdded, new SymbolDef("M", "add", true), previousAddedLoads, "N·mm",
                "moment of earlier added loads"));

        var addedLoadsBefore = before.Count == 0
            ? null
            : Expr.Step(new SymbolDef("\\Delta\\kappa", "add,e" + tag, true).Indexed(k), Sum(before) / rigidityAtRebars,
                "Curvature change from the axial force and the loads applied in earlier stages",
                UnitConversion.PerMillimetre_to_PerMetre);

        // With no new loads, only the earlier-stage change is added, and if nothing changed the
        // chain keeps its previous value.
        if (newAdded == 0)
        {
            // no loads added in this stage's steps: its curvature is the one from earlier stages'
            if (addedLoadsBefore is not null)
                chain.AddedLoads = Accumulated(chain.AddedLoads, addedLoadsBefore, new SymbolDef("\\kappa", "add" + tag, true).Indexed(k),
                    "Curvature from the axial force and the added loads");

            return;
        }

        // the loads added during this stage: this step's curvature change alone, added onto the previous one's, while
        // the previous step's curvature already holds the earlier stages' loads
        var addedLoadsNow = Expr.Step(
            new SymbolDef("\\Delta\\kappa", "add,n" + tag, true).Indexed(k),
            E * Expr.Var(new SymbolDef("M", "add,n", true).Indexed(k), newAdded, "N·mm") with { Label = "moment of the stage's new loads" }
                / rigidityAtRebars,
            "Curvature change from the loads first applied in the stage",
            UnitConversion.PerMillimetre_to_PerMetre);

        // With both kinds of change, the earlier-stage change is accumulated first into an
        // intermediate curvature, and the new loads' change is added onto that.
        chain.AddedLoads = Accumulated(addedLoadsBefore is null ? chain.AddedLoads : Accumulated(chain.AddedLoads, addedLoadsBefore,
            new SymbolDef("\\kappa", "add,e" + tag, true).Indexed(k), "Curvature from the axial force and the added loads, before the loads first applied in the stage"),
            addedLoadsNow, new SymbolDef("\\kappa", "add" + tag, true).Indexed(k), "Curvature from the axial force and the added loads");
    }

    /// <summary>
    /// With no previous curvature (the first step), the result is the change alone.
    /// </summary>
    private static CalcValue<ReciprocalLength> Accumulated(
        CalcValue<ReciprocalLength>? before, StepExpr change, SymbolDef symbol, string description) =>
        Expr.Step(
            symbol, before is { } curvature ? curvature.Expr + change : change, description,
            UnitConversion.PerMetre).AsCalcValue<ReciprocalLength>();

    /// <summary>
    /// Only a bare named zero constant counts as zero. A computed step holding zero does not.
    /// </summary>
    private static bool IsZero(CalcValue<ReciprocalLength> curvature) =>
        curvature.Expr is NamedExpr { Inner: Const { Value: 0 } } and not StepExpr;

    /// <summary>The curvature, or nothing when it is constantly zero — for the step's accumulation chain.</summary>
    private static CalcValue<ReciprocalLength>? NonZero(CalcValue<ReciprocalLength> curvature) =>
        IsZero(curvature) ? null : curvature;

    /// <summary>The section's centroid, from its fibre centres, converted to metres.</summary>
    private static double CentroidOf(FibreLayout layout)
    {
        double area = 0, moment = 0;

        // Only the first FirstCount fibres count. A zero total area gives NaN or infinity.
        for (var i = 0; i < layout.FirstCount; i++)
        {
            area += layout.Area_mm2[i];
            moment += layout.Area_mm2[i] * layout.Y_mm[i];
        }

        // Areas of 100 and 300 mm² at y = 0 and 400 mm give 120000 / 400 = 300 mm, returned as 0.3
        // m.
        return moment / area / 1000;
    }
}
