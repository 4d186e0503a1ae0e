/*
 * Works out one stage of slow change in a section: creep, shrinkage and tendon relaxation, using
 * the age-adjusted effective modulus of the stage's own concrete and of each later concrete.
 * Gradual first builds plain numbers per concrete and solves them through Equilibrate. It then
 * builds matching symbolic Expr steps for the calculation report and checks that both give the
 * same modulus. Finally it updates the chain's strain planes, rebar and tendon stresses and stress
 * increments. EffectiveModulus supplies the numeric modulus and the creep-coefficient step that
 * Gradual takes as effectiveModulus and phiOwn.
 */
using System;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
  /// <summary>
  /// Returns an error message when the section cannot carry the load, otherwise null after mutating
  /// chain. Slot 0 of every per-concrete array is the chain's own concrete and slot k+1 is later
  /// concrete k, so the arrays have present.Concretes entries. The chain is only changed after
  /// Equilibrate succeeds, so a failed stage leaves it untouched.
  /// </summary>
  private string? Gradual(Chain chain, StageStepInput input, double effectiveModulus, StepExpr phiOwn)
  {
    string ownTag = chain.Kind.Tag;
    Present present = PresentIn(input.Stage);

    double[] moduliMPa = new double[present.Concretes];
    double[] shrinkagePermille = new double[present.Concretes];
    double[][] increments = new double[present.Concretes][];
    moduliMPa[0] = effectiveModulus;
    // Per mille becomes a strain, e.g. 0.25‰ gives 0.00025.
    shrinkagePermille[0] = input.ShrinkageIncrement_permille.Value / 1000;
    // Each increment creeps only by the part of its coefficient not yet reached in earlier stages.
    // With φ = 1.8, 1.2 already reached and a factor of 1.0, the weight is 0.6.
    increments[0] = chain.Increments
      .Select(increment =>
        (input.CreepCoefficients[increment.AppliedInStage].Value -
         increment.CreepReached.Value) * increment.NonLinearCreepFactor.Value)
      .ToArray();

    for (int index = 0; index < input.LaterConcretes.Length; index++)
    {
      LaterConcreteInput own = input.LaterConcretes[index];
      // A later concrete's creep coefficients are indexed by stages since it started acting, hence
      // the subtraction of actsFrom here and below.
      int actsFrom = Section.LaterConcretes[index].ActsFromStage;
      // Same age-adjusted formula as EffectiveModulus, but using this concrete's own values and
      // the reference modulus of its slot.
      moduliMPa[index + 1] =
        own.ConcreteModulus_MPa.Value /
        (1 + own.AgeingCoefficient.Value *
         own.CreepCoefficients[input.Stage - actsFrom].Value *
         own.ConcreteModulus_MPa.Value / ReferenceOf(index + 1));
      shrinkagePermille[index + 1] = own.ShrinkageIncrement_permille.Value / 1000;

      // An increment applied before this concrete was built never becomes its response;
      // it has no factor for it.
      increments[index + 1] = chain.Increments
        .Select(increment =>
          increment.AppliedInStage >= actsFrom
            ? own.CreepCoefficients[increment.AppliedInStage - actsFrom].Value -
              increment.LaterCreepReached[index].Value
            : 0)
        .ToArray();
    }

    // Relaxation losses of all tendons are turned into restraint forces and summed into one axial
    // force and moment.
    Forces tendons = Section.Tendons
      .Select((tendon, index) =>
        Restraint(new TendonAction(tendon.Strand, input.RelaxationLosses[index].Value)))
      .Aggregate(new Forces(0, 0), (sum, force) => sum + force);
    // Every tendon is flagged as taking part in the equilibrium.
    bool[] survives = Section.Tendons.Select(_ => true).ToArray();
    var (strainN, strainM) = CurrentStresses(chain, present);

    Trial? math = Equilibrate(chain, present, moduliMPa, survives, new Forces(0, 0),
      increments, shrinkagePermille, tendons, strainN, strainM);
    // A null trial means no stiffness was found to resist the imposed strains, so the stage is
    // reported rather than solved.
    if (math == null)
    {
      return $"Stage {input.Stage}: the {chain.Kind.Name} section has no stiffness to carry creep and shrinkage.";
    }

    var rigidityVars = RigidityVars(math.Rigidity, chain.Kind.Tag, input.Stage, true);

    SymbolDef effectiveModulusSymbol = new("E", "c,eff");
    StepExpr effectiveModulusInStage = Expr.Step(effectiveModulusSymbol.Indexed(input.Stage),
      input.ConcreteModulus_MPa.Expr /
      ((Expr)1.0 + input.AgeingCoefficient.Expr * phiOwn * input.ConcreteModulus_MPa.Expr /
       Section.CreepReferenceModulus_MPa.Expr),
      "Age-adjusted effective modulus of the stage", UnitConversion.Megapascals);

    // The report Expr must reproduce the numeric modulus within a relative 1e-9. Otherwise the
    // printed calculation would not match the solved one, so the method stops with an exception.
    if (Math.Abs(effectiveModulusInStage.Evaluate() - effectiveModulus) > 1e-9 * effectiveModulus)
    {
      throw new InvalidOperationException(
        "The age-adjusted modulus and its Expr disagree.");
    }

    var ownAxialTerms = new System.Collections.Generic.List<Expr>();
    var ownMomentTerms = new System.Collections.Generic.List<Expr>();
    for (int index = 0; index < chain.Increments.Count; index++)
    {
      ConcreteStressIncrement increment = chain.Increments[index];
      Expr phi = input.CreepCoefficients[increment.AppliedInStage].Expr;
      // A constant zero already-reached coefficient is left out so the printed term stays φ
      // instead of φ − 0.
      Expr remaining = increment.CreepReached.Expr is Const { Value: 0d }
        ? phi
        : phi - increment.CreepReached.Expr;
      Expr creepFactor = increment.Kind switch
      {
        IncrementKind.Sudden => remaining * increment.NonLinearCreepFactor.Expr,
        IncrementKind.Gradual => remaining
      };

      // Each increment's axial force and moment are weighted by its remaining creep, in the same
      // order as chain.Increments and math.IncrementResultants[0].
      ownAxialTerms.Add(creepFactor *
        (Expr.Var(new SymbolDef("N", $"c{index + 1}{ownTag}").Indexed(input.Stage),
          math.IncrementResultants[0][index].N, "N") with { Label = "axial force of a stress increment" }));
      ownMomentTerms.Add(creepFactor *
        (Expr.Var(new SymbolDef("M", $"c{index + 1}{ownTag}").Indexed(input.Stage),
          math.IncrementResultants[0][index].M, "N·mm") with { Label = "moment of a stress increment" }));
    }

    // The weighted sum is scaled by E_eff / E_ref of the own concrete. For example, 11538 / 30000
    // ≈ 0.385.
    Expr ownStiffnessFactor = effectiveModulusInStage / Section.CreepReferenceModulus_MPa.Expr;
    Var activeArea = Expr.Var(new SymbolDef("A", "c" + ownTag).Indexed(input.Stage),
      math.ActiveAreas[0].N, "mm²") with { Label = "active concrete area" };
    Var activeFirstMoment = Expr.Var(new SymbolDef("B", "c" + ownTag).Indexed(input.Stage),
      math.ActiveAreas[0].M, "mm³") with { Label = "first moment of active area" };
    Expr shrinkage = input.ShrinkageIncrement_permille.Expr / (Expr)1000.0;
    Expr gradualN = ownStiffnessFactor * Sum(ownAxialTerms);
    Expr gradualM = ownStiffnessFactor * Sum(ownMomentTerms);
    // Shrinkage acts on the active concrete: the axial term is E_eff·ε·A and the moment term is
    // −E_eff·ε·B, with B the first moment of that area.
    Expr shrinkingArea = effectiveModulusInStage * shrinkage * activeArea;
    Expr shrinkingFirstMoment = -effectiveModulusInStage * shrinkage * activeFirstMoment;

    for (int laterIndex = 0; laterIndex < input.LaterConcretes.Length; laterIndex++)
    {
      LaterConcreteInput own = input.LaterConcretes[laterIndex];
      // tracked is the slot of this later concrete in the per-concrete arrays. Symbol names use
      // tracked + 1 to number concretes from c2 upward.
      int tracked = laterIndex + 1;
      int actsFrom = Section.LaterConcretes[laterIndex].ActsFromStage;
      SymbolDef laterAgeingSymbol =
        new($"\\varphi", $"c{tracked + 1},kk");
      StepExpr phiLaterOwn = Expr.Step(laterAgeingSymbol.Indexed(input.Stage),
        own.CreepCoefficients[input.Stage - actsFrom].Expr,
        "Creep coefficient of the stage's own increments, in the concrete acting from " +
        $"stage {actsFrom}",
        UnitConversion.Dimensionless, 2);
      SymbolDef laterModulusSymbol =
        new("E", $"c{tracked + 1},eff");
      StepExpr effectiveModulusAfter = Expr.Step(laterModulusSymbol.Indexed(input.Stage),
        own.ConcreteModulus_MPa.Expr /
        ((Expr)1.0 + own.AgeingCoefficient.Expr * phiLaterOwn *
         own.ConcreteModulus_MPa.Expr /
         Section.LaterConcretes[laterIndex].CreepReferenceModulus_MPa.Expr),
        $"Age-adjusted effective modulus of the concrete acting from stage {actsFrom}",
        UnitConversion.Megapascals);

      // Same consistency check as for the own concrete, against the numeric modulus stored in slot
      // tracked.
      if (Math.Abs(effectiveModulusAfter.Evaluate() - moduliMPa[tracked]) >
          1e-9 * moduliMPa[tracked])
      {
        throw new InvalidOperationException(
          "A later concrete's age-adjusted modulus and its Expr disagree.");
      }

      var concreteAdd = new System.Collections.Generic.List<Expr>();
      var concreteAge = new System.Collections.Generic.List<Expr>();
      for (int index = 0; index < chain.Increments.Count; index++)
      {
        ConcreteStressIncrement increment = chain.Increments[index];
        // An increment from before this concrete acted contributes nothing, as in the numeric
        // array where its entry is 0.
        if (increment.AppliedInStage < actsFrom)
        {
          continue;
        }

        Expr phiLater = own.CreepCoefficients[increment.AppliedInStage - actsFrom].Expr;
        Expr own_ = increment.LaterCreepReached[laterIndex].Expr is Const { Value: 0d }
          ? phiLater
          : phiLater - increment.LaterCreepReached[laterIndex].Expr;
        concreteAdd.Add(own_ *
          (Expr.Var(new SymbolDef("N",
              $"c{tracked + 1},{index + 1}{ownTag}").Indexed(input.Stage),
            math.IncrementResultants[tracked][index].N, "N") with
            { Label = "axial force of a stress increment" }));

        concreteAge.Add(own_ *
          (Expr.Var(new SymbolDef("M",
              $"c{tracked + 1},{index + 1}{ownTag}").Indexed(input.Stage),
            math.IncrementResultants[tracked][index].M, "N·mm") with
            { Label = "moment of a stress increment" }));
      }

      // A concrete with no contributing increments adds no creep term, so the stiffness factor is
      // only built when there is something to scale.
      if (concreteAdd.Count > 0)
      {
        Expr stiffnessFactor = effectiveModulusAfter / Section.LaterConcretes[laterIndex].CreepReferenceModulus_MPa.Expr;
        gradualN += stiffnessFactor * Sum(concreteAdd);
        gradualM += stiffnessFactor * Sum(concreteAge);
      }

      Expr laterShrinkage = own.ShrinkageIncrement_permille.Expr / (Expr)1000.0;
      Expr laterShrinkingArea = effectiveModulusAfter * laterShrinkage *
        (Expr.Var(new SymbolDef("A", $"c{tracked + 1}" + ownTag).Indexed(input.Stage),
          math.ActiveAreas[tracked].N, "mm²") with { Label = "active concrete area" });
      Expr laterShrinkingFirstMoment = -effectiveModulusAfter * laterShrinkage *
        (Expr.Var(new SymbolDef("B", $"c{tracked + 1}" + ownTag).Indexed(input.Stage),
          math.ActiveAreas[tracked].M, "mm³") with { Label = "first moment of active area" });
      // Shrinkage of every later concrete is added, even when it has no creep terms.
      shrinkingArea = shrinkingArea + laterShrinkingArea;
      shrinkingFirstMoment = shrinkingFirstMoment + laterShrinkingFirstMoment;
    }

    // The creep resultant also carries the force and moment released by cracking in the solved
    // trial.
    NamedExpr axialResultant = Expr.Named(
      new SymbolDef("f", "N,cr" + ownTag).Indexed(input.Stage),
      gradualN + (Expr.Var(new SymbolDef("N", "crack" + ownTag).Indexed(input.Stage),
        math.Crack.N, "N") with { Label = "axial force released by cracks" }));
    NamedExpr momentResultant = Expr.Named(
      new SymbolDef("f", "M,cr" + ownTag).Indexed(input.Stage),
      gradualM + (Expr.Var(new SymbolDef("M", "crack" + ownTag).Indexed(input.Stage),
        math.Crack.M, "N·mm") with { Label = "moment released by cracks" }));
    NamedExpr shrinkingAxialResultant = Expr.Named(
      new SymbolDef("f", "N,cs" + ownTag).Indexed(input.Stage),
      shrinkingArea);
    NamedExpr shrinkingMomentResultant = Expr.Named(
      new SymbolDef("f", "M,cs" + ownTag).Indexed(input.Stage),
      shrinkingFirstMoment);
    // Tendon areas are stored in m² and shown in mm², so they are multiplied by 1e6. The moment
    // resultant adds each tendon's eccentricity as the lever arm.
    NamedExpr relaxationAxialResultant = Expr.Named(
      new SymbolDef("f", "N,r" + ownTag).Indexed(input.Stage),
      Sum(Section.Tendons.Select((tendon, index) =>
          (Expr.Var(new SymbolDef("A", $"p{index + 1}"), tendon.Area_m2 * 1e6, "mm²")
            with { Label = "tendon area" }) *
          input.RelaxationLosses[index].Expr)
        .ToList()));
    NamedExpr relaxationMomentResultant = Expr.Named(
      new SymbolDef("f", "M,r" + ownTag).Indexed(input.Stage),
      Sum(Section.Tendons.Select((tendon, index) =>
          ((Expr.Var(new SymbolDef("A", $"p{index + 1}"), tendon.Area_m2 * 1e6, "mm²")
            with { Label = "tendon area" }) *
          input.RelaxationLosses[index].Expr) *
          (Expr.Var(new SymbolDef("e", $"p{index + 1}"), Eccentricity_mm(tendon), "mm")
            with { Label = "tendon eccentricity" }))
        .ToList()));

    (StepExpr rate, StepExpr difference) gradual = PlaneIncrement(rigidityVars,
      axialResultant, momentResultant, "cr" + ownTag, input.Stage,
      "Strain-plane change from creep over the stage");
    (StepExpr rate, StepExpr difference) shrinking = PlaneIncrement(rigidityVars,
      shrinkingAxialResultant, shrinkingMomentResultant, "cs" + ownTag, input.Stage,
      "Strain-plane change from shrinkage over the stage");
    (StepExpr rate, StepExpr difference) relaxation = PlaneIncrement(rigidityVars,
      relaxationAxialResultant, relaxationMomentResultant, "r" + ownTag, input.Stage,
      "Strain-plane change from tendon relaxation over the stage");

    // The starting plane is captured first so each component accumulates from its value before
    // this stage.
    PlaneParts startingPlane = chain.Plane;
    chain.Plane = startingPlane with
      {
        Creep = Accumulate(startingPlane.Creep, gradual.rate, gradual.difference, "cr" + ownTag,
          input.Stage),
        Shrinkage = Accumulate(startingPlane.Shrinkage, shrinking.rate, shrinking.difference,
          "cs" + ownTag, input.Stage),
        Relaxation = Accumulate(startingPlane.Relaxation, relaxation.rate,
          relaxation.difference, "r" + ownTag, input.Stage)
      };

    for (int index = 0; index < chain.Rebar.Length; index++)
    {
      // Rebar stress grows by Es times the strain at the bar level. y is in metres, and ×1000
      // brings it to mm to match the curvature per mm.
      chain.Rebar[index] = chain.Rebar[index] +
        Section.Rebar[index].Es_MPa * (math.StrainR -
          Section.Rebar[index].Y_m * 1000 * math.Curvature_perMm);
    }

    StrainLaterRebar(chain, present, math);

    Expr strainAxial = gradual.rate + shrinking.rate + relaxation.rate;
    Expr strainCurvature = gradual.difference + shrinking.difference +
      relaxation.difference;

    for (int index = 0; index < Section.Tendons.Length; index++)
    {
      TendonLayer tendon = Section.Tendons[index];
      // Tendon stress is the previous stress plus Ep times the strain change at the tendon level,
      // minus this stage's relaxation loss.
      Expr tendonStress = chain.Tendons[index].Expr +
        (Expr.Var(new SymbolDef("E", $"p{index + 1}"), tendon.Ep_MPa, "MPa")
          with { Label = "tendon elastic modulus" }) *
        (strainAxial - (Expr.Var(new SymbolDef("y", $"p{index + 1}"), tendon.Y_m, "m")
          with { Label = "tendon level" }) * strainCurvature);
      chain.Tendons[index] = Expr.Step(
          new SymbolDef("\\sigma", $"p{index + 1},t{ownTag}").Indexed(input.Stage),
          tendonStress - input.RelaxationLosses[index].Expr,
          "Tendon stress at the stage's end", UnitConversion.Megapascals)
        .AsCalcValue<Pressure>();
    }

    // Both fields are built while increments still hold their old reached coefficients, which the
    // update loop below overwrites.
    StressField differentialField = ProjectDifferential(chain, input, present, math, moduliMPa, increments,
      rigidityVars, true);
    StressField concreteField = Apply(chain, present, math, moduliMPa, strainN, strainM, increments, shrinkagePermille);

    // Each existing increment now records the coefficient reached by this stage, so the next stage
    // only uses the remainder. The increment added below is not in this loop.
    for (int index = 0; index < chain.Increments.Count; index++)
    {
      chain.Increments[index] = chain.Increments[index] with
      {
        CreepReached = input.CreepCoefficients[chain.Increments[index].AppliedInStage],
        LaterCreepReached = LaterReached(input, chain.Increments[index].AppliedInStage,
          chain.Increments[index].LaterCreepReached)
      };
    }

    // This stage's own gradual increment is stored with a non-linear factor of 1 and a reached
    // coefficient equal to the stage's own φ. It starts creeping from the next stage on.
    chain.Increments.Add(new ConcreteStressIncrement(input.Stage, input.StartAge_days,
      new IncrementKind.Gradual(), effectiveModulus,
      input.CreepCoefficients[input.Stage], CalcExpr.FromValue(1.0),
      concreteField, LaterReached(input, input.Stage, _noLaterCreep)) { DifferentialField = differentialField });

    return null;
  }

  /// <summary>
  /// Returns the age-adjusted modulus E / (1 + χ·φ·E / E_ref) together with a step that shows φ for
  /// the report. For example, E = 30000, χ = 0.8, φ = 2 and E_ref = 30000 give 30000 / 2.6 ≈ 11538
  /// MPa. Gradual checks its own Expr of this formula against the number returned here.
  /// </summary>
  private (double modulus, StepExpr progression) EffectiveModulus(StageStepInput input)
  {
    StepExpr phiOwn = Expr.Step(new SymbolDef("\\varphi", "kk").Indexed(input.Stage),
      input.CreepCoefficients[input.Stage].Expr,
      "Creep coefficient of the stage's own increments",
      UnitConversion.Dimensionless, 2);

    double modulus = input.ConcreteModulus_MPa.Value /
      (1 + input.AgeingCoefficient.Value * input.CreepCoefficients[input.Stage].Value *
       input.ConcreteModulus_MPa.Value / Section.CreepReferenceModulus_MPa.Value);

    return (modulus, phiOwn);
  }
}
