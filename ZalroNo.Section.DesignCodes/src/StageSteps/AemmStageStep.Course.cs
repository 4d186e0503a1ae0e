/*
 * Solves one construction stage of a layered prestressed section by the age-adjusted modulus
 * method, checking the stage input against the section and then working out the sudden
 * strain-plane change at the stage's start. Validate must pass first, because the later helpers
 * index the per-tendon, per-concrete and per-stage arrays without checking their lengths.
 * PresentIn sets which concretes take part in a stage, and the other helpers index concretes with
 * 0 for the section's own and k for later concrete k−1. Sudden equilibrates the external forces
 * against the stresses already on a chain, then adds the resulting increments to the chain's
 * plane, rebar and bonded tendons, and snapshots the start state. SolvedBeforeNewLoads runs the
 * same solve on a copy, without the new loads, to record the instant and cracks before those loads
 * act.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using Expr = ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// The age-adjusted modulus method (AEMM): elastic course, sudden changes at the starts of later hardenings, the
/// creep-adjusted elastic regime between them, a load change, and the losses.
/// </summary>
public sealed partial class AemmStageStep
{
    /// <summary>
    /// Rejects stage input whose array sizes or values do not fit the section, so the later steps
    /// can index the arrays directly.
    /// </summary>
    private void Validate(StageStepInput input)
    {
        if (input.RelaxationLosses.Length != Section.Tendons.Length)
            throw new ArgumentException(
                $"Stage {input.Stage} needs one relaxation loss per tendon layer ({Section.Tendons.Length}); "
                + $"got {input.RelaxationLosses.Length}.", nameof(input));

        // The Expr must reproduce the MPa value to a relative 1e-9, with a floor of 1 so small
        // values get an absolute 1e-9. For 120 MPa the allowed gap is 1.2e-7.
        foreach (var loss in input.RelaxationLosses)
        {
            var shown = loss.Expr.Evaluate();
            if (Math.Abs(shown - loss.Value.Megapascals) > 1e-9 * Math.Max(1, Math.Abs(shown)))
                throw new ArgumentException($"A relaxation loss's Expr must evaluate in MPa; {loss.Symbol} evaluates to {shown} "
                                            + $"for {loss.Value.Megapascals} MPa.", nameof(input));
            if (loss.Value.Megapascals < 0)
                throw new ArgumentException("A relaxation loss is a loss: at least zero MPa.", nameof(input));
        }

        // Later concretes that have not yet started acting in this stage need no input, so only
        // present ones beyond the section's own are counted.
        var present = PresentIn(input.Stage);
        if (input.LaterConcretes.Length != present.Concretes - 1)
            throw new ArgumentException(
                $"Stage {input.Stage} needs the properties of each of the {present.Concretes - 1} later concretes acting in it; "
                + $"got {input.LaterConcretes.Length}.", nameof(input));
        for (var later = 0; later < input.LaterConcretes.Length; later++)
        {
            // A later concrete needs one φ per stage since it started acting. Acting from stage 1
            // and checked in stage 3, it needs 3 values, for the actions of stages 1, 2 and 3.
            var actionsSeen = input.Stage - Section.LaterConcretes[later].ActsFromStage + 1;
            if (input.LaterConcretes[later].CreepCoefficients.Length != actionsSeen)
                throw new ArgumentException(
                    $"Stage {input.Stage} needs the later concrete's φ for the actions applied in each of the {actionsSeen} stages "
                    + $"it has acted in; got {input.LaterConcretes[later].CreepCoefficients.Length}.", nameof(input));
        }

        // Against an inherited state, no φ may fall below the value it had already reached,
        // allowing only a 1e-12 rounding slack.
        if (input.Inherited is InheritedStageState.From from)
            foreach (var increment in from.State.Uncracked.Increments)
            {
                // The section's own φ array is indexed by the stage number in which the action was
                // applied.
                if (input.CreepCoefficients[increment.AppliedInStage].Value
                    < increment.CreepReached.Value - 1e-12)
                    throw new ArgumentException(
                        $"Stage {input.Stage}'s φ for the action applied in stage {increment.AppliedInStage} is "
                        + $"{input.CreepCoefficients[increment.AppliedInStage].Value:0.000}, below the "
                        + $"{increment.CreepReached.Value:0.000} it reached by stage {from.State.Stage}: creep only accumulates.",
                        nameof(input));
                for (var later = 0; later < input.LaterConcretes.Length; later++)
                {
                    var actsFrom = Section.LaterConcretes[later].ActsFromStage;
                    // An action applied before this later concrete started acting never loaded it,
                    // so there is no reached value to compare.
                    if (increment.AppliedInStage < actsFrom) continue;
                    // The later concrete's φ array starts at its own first stage, hence the
                    // offset. With acts-from 2, an action from stage 3 is at index 1.
                    if (input.LaterConcretes[later].CreepCoefficients[increment.AppliedInStage - actsFrom].Value
                        < increment.LaterCreepReached[later].Value - 1e-12)
                        throw new ArgumentException(
                            $"Stage {input.Stage}'s φ of the later concrete for the action applied in stage "
                            + $"{increment.AppliedInStage} is below the value it reached by stage {from.State.Stage}: "
                            + $"creep only accumulates.", nameof(input));
                }
            }
    }

    //The concretes acting in a stage: the section's own and every later one acting from that stage or before.
    private AemmStageStep.Present PresentIn(int stage)
    {
        // The count starts at 1 for the section's own concrete. With later concretes acting from
        // stages 1 and 3, stage 2 counts 2.
        var concretes = 1;
        foreach (var later in Section.LaterConcretes)
            if (later.ActsFromStage <= stage)
                concretes++;
        return new AemmStageStep.Present(concretes, _layout.RangeEnd(concretes - 1));
    }

    //The extreme top and bottom faces among the concretes present, each with the concrete it belongs to.
    private (Face Top, Face Bottom) Faces(AemmStageStep.Present present)
    {
        // Starts from the section's own faces. A later concrete replaces them only when strictly
        // higher or lower, so on a tie the earlier concrete keeps the face.
        var top = new Face(0, _layout.Top_mm);
        var bottom = new Face(0, _layout.Bottom_mm);
        for (var face = 1; face < present.Concretes; face++)
        {
            if (_layout.TopOf_mm(face) > top.Level_mm) top = new Face(face, _layout.TopOf_mm(face));
            if (_layout.BottomOf_mm(face) < bottom.Level_mm) bottom = new Face(face, _layout.BottomOf_mm(face));
        }
        return (top, bottom);
    }

    /// <summary>
    /// Face levels are in mm and the field takes metres, so 250 mm is read at 0.25. Later concretes
    /// are stored from index 0, hence concrete−1.
    /// </summary>
    private static double StressAt(StressField field, Face face)
        => face.Concrete == 0
            ? field.StressAt_MPa(face.Level_mm / 1000)
            : field.LaterStressAt_MPa(face.Concrete - 1, face.Level_mm / 1000);

    //A concrete's own modulus and tensile strength, from its own record: the section's own, or one of its later
    //hardenings'.
    private static CalcExpr ModulusOf(StageStepInput input, int concrete) => concrete == 0
        ? input.ConcreteModulus_MPa
        : input.LaterConcretes[concrete - 1].ConcreteModulus_MPa;

    /// <summary>
    /// Same indexing as ModulusOf: 0 is the section's own concrete, k is later concrete k−1.
    /// </summary>
    private static CalcExpr StrengthOf(StageStepInput input, int concrete) => concrete == 0
        ? input.EffectiveTensileStrength_MPa
        : input.LaterConcretes[concrete - 1].EffectiveTensileStrength_MPa;

    /// <summary>
    /// Unlike the modulus and strength, the creep reference modulus is read from the section, not
    /// from the stage input.
    /// </summary>
    private double ReferenceOf(int concrete) => concrete == 0
        ? Section.CreepReferenceModulus_MPa.Value
        : Section.LaterConcretes[concrete - 1].CreepReferenceModulus_MPa.Value;

    //No creep for any present concrete: one empty φ set per concrete.
    private static double[][] NoCreep(AemmStageStep.Present present)
    {
        // Every slot holds the same zero-length array, which has no elements that could be changed
        // through any one slot.
        var perConcrete = new double[present.Concretes][];
        Array.Fill(perConcrete, Array.Empty<double>());
        return perConcrete;
    }

    //Adds each present later concrete's rebar stress increment from the trial's strain plane.
    private void StrainLaterRebar(AemmStageStep.Chain chain, AemmStageStep.Present present, AemmStageStep.Trial trial)
    {
        // The increment is Es times the strain at the bar's level. The level goes from m to mm to
        // match the per-mm curvature. Es 200000, strain 1e-4, y 0.2 m and curvature 1e-7/mm give
        // 200000·(1e-4 − 2e-5) = 16 MPa, added to the bar's stress.
        for (var later = 0; later < present.Concretes - 1; later++)
        {
            var rebar = Section.LaterConcretes[later].Rebar;
            for (var index = 0; index < rebar.Length; index++)
                chain.LaterRebar[later][index] += rebar[index].Es_MPa
                                                  * (trial.StrainR - rebar[index].Y_m * 1000 * trial.Curvature_perMm);
        }
    }

    //The φ each later concrete has reached for an action applied in the given stage, where it already acted then;
    //otherwise the value reached before.
    private ImmutableArray<CalcExpr> LaterReached(StageStepInput input, int appliedInStage,
        ImmutableArray<CalcExpr> before)
    {
        // With no later concretes in the input, the values reached before carry over unchanged.
        if (input.LaterConcretes.IsEmpty) return before;
        // A slot whose concrete acted when the action was applied takes the current φ, offset by
        // its first stage. Acting from 2 with an action from stage 3 reads index 1. Other slots
        // keep the earlier value.
        return [..before.Select((reached, later) => later < input.LaterConcretes.Length
                                                    && appliedInStage >= Section.LaterConcretes[later].ActsFromStage
            ? input.LaterConcretes[later].CreepCoefficients[appliedInStage - Section.LaterConcretes[later].ActsFromStage]
            : reached)];
    }

    /// <summary>
    /// The starting chain before any stage: tendons carry their section stresses, while rebar
    /// stresses and crack openings all start at zero.
    /// </summary>
    private AemmStageStep.Chain AtTransfer() => new(AemmStageStep.ChainKind.Uncracked)
    {
        Tendons = [..Section.Tendons.Select(tendon => tendon.Stress)],
        Rebar = new double[Section.Rebar.Length],
        LaterRebar = [..Section.LaterConcretes.Select(later => new double[later.Rebar.Length])],
        OpeningValues = new double[_layout.Count],
        OpeningSlopes = new double[_layout.Count],
    };

    //The elastic course comes first, on its own chain, without the new loads: its start instant and the cracks it
    //opens are recorded before the new loads act.
    private bool SolvedBeforeNewLoads(AemmStageStep.Chain chain, StageStepInput input, AemmStageStep.Forces ext,
        AemmStageStep.LoadChange loads)
    {
        // Without a new load there is nothing to separate, so there is no separate elastic course
        // to record.
        if (loads.New_Nmm == 0) return true;

        // The elastic course runs on a copy, so the main chain's state is left for the solve with
        // the new loads.
        var elastic = chain.Copy(chain.Kind.BeforeNewLoads);
        // The new load's moment is taken out of the demand, and both new-load terms are zeroed for
        // the load curvatures.
        var elasticStart = Sudden(elastic, input, new AemmStageStep.Forces(ext.N, ext.M - loads.New_Nmm),
            loads with { New_Nmm = 0, NewTopping_Nmm = 0 });
        // A failed equilibrium on the copy is passed on as failure.
        if (elasticStart is null) return false;
        chain.BeforeNewLoads = elastic.StartInstant(input.Stage, _centroid_m);
        // Cracks are judged over all increments' stress fields plus the field of this elastic
        // start.
        chain.CracksBeforeNewLoads = OverTensileStrength(input, [..elastic.Increments.Select(i => i.Field),
            elasticStart.Field]);
        return true;
    }

    private AemmStageStep.SuddenOutcome? Sudden(AemmStageStep.Chain chain, StageStepInput input, AemmStageStep.Forces ext,
        AemmStageStep.LoadChange loads)
    {
        var stage = input.Stage;
        var present = PresentIn(stage);
        // Index 0 is the section's own modulus, then the later concretes in input order, matching
        // the concrete numbering used by the helpers.
        double[] modulii = [input.ConcreteModulus_MPa.Value, ..input.LaterConcretes.Select(later => later.ConcreteModulus_MPa.Value)];
        //This stage's own force set, with no φ anywhere.
        var creep = NoCreep(present);
        // All-zero creep per concrete: the sudden change is a purely elastic response.
        var laterCreep = new double[present.Concretes];
        var transfer = stage == 0;
        // At transfer (stage 0) only pretensioned tendons are bonded and take strain. From stage 1
        // on, every tendon does.
        var bonds = Section.Tendons.Select(tendon => !transfer || tendon.Bond is TendonBond.Pretensioned).ToArray();

        // The stresses already on the chain give internal forces, and only the unbalanced part of
        // the external forces is equilibrated.
        var (height, area) = CurrentStresses(chain, present);
        var present_ = InternalForces(chain, present, height, area);

        //Equilibrium of the external forces less the internal forces of the current stresses.
        var trial = Equilibrate(chain, present, modulii, bonds,
            ext + -1 * present_, creep, laterCreep, default, height, area);
        // No equilibrium was found for this chain, and the caller gets null.
        if (trial is null) return null;
        var kind = chain.Kind.Tag;
        // A chain without a tag uses an empty suffix in the symbol names.
        var ea = RigidityVars(trial.Rigidity, kind ?? "", stage, false);
        LoadCurvatures(chain, ea, loads, kind, stage);

        var demandN = Expr.Var(new SymbolDef("N", "Ed", true).Indexed(stage), ext.N, "N")
            with { Label = "design axial force" };
        // The axial force driving the change: the demand less the current stresses' resultant,
        // plus what cracks release.
        var curvatureN = Expr.Named(new SymbolDef("f", "N,el" + kind, true).Indexed(stage),
            demandN
            - (Expr.Var(new SymbolDef("N", "int" + kind, true).Indexed(stage), present_.N, "N")
                with { Label = "axial resultant of current stresses" })
            + (Expr.Var(new SymbolDef("N", "crack" + kind, true).Indexed(stage), trial.Crack.N, "N")
                with { Label = "axial force released by cracks" }));

        var demandM = Expr.Var(new SymbolDef("M", "Ed", true).Indexed(stage), ext.M, "N·mm")
            with { Label = "design bending moment" };
        var curvatureM = Expr.Named(new SymbolDef("f", "M,el" + kind, true).Indexed(stage),
            demandM
            - (Expr.Var(new SymbolDef("M", "int" + kind, true).Indexed(stage), present_.M, "N·mm")
                with { Label = "moment of current stresses" })
            + (Expr.Var(new SymbolDef("M", "crack" + kind, true).Indexed(stage), trial.Crack.M, "N·mm")
                with { Label = "moment released by cracks" }));

        // Turns the rigidity and the two force expressions into the strain and curvature increment
        // of the plane.
        var (strainR, curvature) = PlaneIncrement(ea, curvatureN, curvatureM, "el" + kind, stage,
            "Sudden strain-plane change at the stage's start");
        // The increment accumulates into the plane's elastic part. A chain with no plane yet gets
        // one holding only that part.
        chain.Plane = chain.Plane is { } plane
            ? plane with { Elastic = Accumulate(plane.Elastic, strainR, curvature, "el" + kind, stage) }
            : new AemmStageStep.PlaneParts(Accumulate(null, strainR, curvature, "el" + kind, stage), null, null, null);

        // Numeric rebar stress increments use the trial's plane, in the same way as
        // StrainLaterRebar.
        for (var layer = 0; layer < Section.Rebar.Length; layer++)
            chain.Rebar[layer] += Section.Rebar[layer].Es_MPa
                                  * (trial.StrainR - Section.Rebar[layer].Y_m * 1000 * trial.Curvature_perMm);
        StrainLaterRebar(chain, present, trial);

        for (var index = 0; index < Section.Tendons.Length; index++)
        {
            // An unbonded tendon takes no strain from the plane, so its stress stays as it was.
            if (!bonds[index]) continue;
            var tendon = Section.Tendons[index];
            // The tendon's new stress expression is its old stress plus Ep times the plane strain
            // at the tendon's level.
            var stress = chain.Tendons[index].Expr
                         + (Expr.Var(new SymbolDef("E", $"p{index + 1}", true), tendon.Ep_MPa, "MPa")
                             with { Label = "tendon elastic modulus" })
                         * (strainR
                            - (Expr.Var(new SymbolDef("y", $"p{index + 1}", true), tendon.Y_m, "m")
                                with { Label = "tendon level" })
                            * curvature);
            chain.Tendons[index] = Expr.Step(new SymbolDef("\\sigma", $"p{index + 1}{kind}", true).Indexed(stage), stress,
                "Tendon stress after the stage's sudden change", UnitConversion.Megapascals).AsCalcValue<Pressure>();
        }

        // Snapshots of the state just after the sudden change. The copies keep these snapshots
        // from changing when the chain's arrays are updated afterwards.
        chain.TendonsAtStart = (CalcValue<Pressure>[])chain.Tendons.Clone();
        chain.RebarAtStart = [..chain.Rebar];
        chain.LaterRebarAtStart = [..chain.LaterRebar.Select(layers => layers.ToImmutableArray())];
        chain.AtStart = chain.Plane;
        // The section acts as a composite whenever at least one later concrete is present.
        chain.HasComposite = present.Concretes > 1;
        var differential = ProjectDifferential(chain, input, present, trial, modulii, creep, ea, false);
        // Read after the projection, so it holds the curvatures the chain carries once the
        // projection has run.
        chain.DifferentialAtStart = chain.Differential?.Curvatures;
        // Applies the trial to the chain and gives the stress field used for the outcome and for
        // crack checks.
        var field = Apply(chain, present, trial, modulii, height, area, creep, laterCreep);
        return new AemmStageStep.SuddenOutcome(stage, input.StartAge_days, modulii[0], trial, strainR, curvature, field,
            _noLaterCreep, differential);
    }
}
