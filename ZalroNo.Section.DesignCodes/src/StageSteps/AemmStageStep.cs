/*
 * Solves one stage of a section's staged creep analysis and works out the extra curvature a load
 * combination's surplus moment adds on top of a solved stage. Step builds an uncracked chain from
 * the inherited state, or from transfer. It solves the state before the new loads, a sudden step
 * and a gradual step, and checks for cracking after each step. If the section is or becomes
 * cracked, it repeats the same steps on a cracked chain. Surplus equilibrates the surplus moment
 * on the stored uncracked and cracked histories and blends their curvatures with a distribution
 * coefficient ζ. The layout, centroid and zero-creep array are fixed in the constructor and shared
 * by every call.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// One construction stage of a section's staged analysis. From a stage's incoming state and its
/// actions, <see cref="Step"/> finds the uncracked state the section is left in and, where it has
/// cracked, the cracked one; <see cref="Surplus"/> adds the curvature of a combination's surplus
/// moment over the sustained loads.
/// </summary>
public sealed partial class AemmStageStep
{
    const int MaxActiveSetIterations = 200;

    const string PrestressCurvature = "Curvature from the prestress after relaxation; in a cracked section, also from the stresses the crack releases";

    readonly FibreLayout _layout;
    readonly double _centroid_m;
    /// <summary>
    /// One zero-valued expression per later concrete, so the array's length always matches
    /// Section.LaterConcretes.
    /// </summary>
    readonly ImmutableArray<CalcExpr> _noLaterCreep;

    public AemmStageStep(StageSection section)
        : this(section, FibreLayout.Of(section))
    {
    }

    /// <summary>
    /// Takes the layout as an argument so Retensioned can reuse the existing one; the centroid is
    /// recomputed from that same layout, so it does not change.
    /// </summary>
    AemmStageStep(StageSection section, FibreLayout layout)
    {
        Section = section;
        _layout = layout;
        _centroid_m = CentroidOf(layout);
        _noLaterCreep = section.LaterConcretes
            .Select(_ => CalcExpr.FromValue(0)).ToArray()
            .ToImmutableArray();
    }

    /// <summary>
    /// The same step over a section whose tendons are replaced by <paramref name="tendons"/>. Every
    /// tendon layer keeps its level and area, and its kind of bond unless both the old and the new
    /// layer are pretensioned.
    /// </summary>
    public AemmStageStep Retensioned(ImmutableArray<TendonLayer> tendons)
    {
        // Throws on a different layer count, on any change of level or area (compared exactly), or
        // on a change of bond. The bond test is skipped when both layers are pretensioned. For
        // example, a pretensioned layer replaced by a layer with another bond kind throws, but two
        // pretensioned layers with different bond values pass.
        if (tendons.Length != Section.Tendons.Length
            || tendons.Zip(Section.Tendons).Any(pair =>
                pair.First.Y_m != pair.Second.Y_m || pair.First.Area_m2 != pair.Second.Area_m2
                || (pair.First.Bond is not TendonBond.Pretensioned || pair.Second.Bond is not TendonBond.Pretensioned) && pair.First.Bond != pair.Second.Bond))
            throw new ArgumentException("A retensioned stage step keeps every tendon layer's level, area and kind of bond.", nameof(tendons));

        // The layout is the same — the tendons are the section's only fibres that move.
        return new AemmStageStep(
            new StageSection(Section.Concrete, Section.Rebar, tendons,
                Section.CreepReferenceModulus_MPa, Section.Strips, Section.LaterConcretes),
            _layout);
    }

    /// <summary>The section the step analyses.</summary>
    public StageSection Section { get; }

    /// <summary>
    /// The layout is held in millimetres, so 450 mm becomes 0.45 m here.
    /// </summary>
    public double Top_m => _layout.Top_mm / 1000;

    public double Bottom_m => _layout.Bottom_mm / 1000;

    /// <summary>
    /// Solves a stage from its loads and the members' inherited state: the sudden and the gradual
    /// step on the uncracked chain, the crack checks after each, and the same steps on the cracked
    /// chain where the section has cracked.
    /// </summary>
    public StageStepResult Step(StageStepInput input)
    {
        var stage = input.Stage;
        Validate(input);
        // A stage without inherited state starts at transfer and uncracked. Otherwise the
        // inherited uncracked chain and crack state carry on. These switch expressions have no
        // default arm, so any other subtype throws at run time.
        var fromUncracked = input.Inherited switch
        {
            InheritedStageState.NoneAtTransfer => AtTransfer(),
            InheritedStageState.From from => Chain.From(from.State.Uncracked, ChainKind.Uncracked)
        };
        CrackState cracking = input.Inherited switch
        {
            InheritedStageState.NoneAtTransfer => new CrackState.Uncracked(),
            InheritedStageState.From from => from.State.Crack
        };
        // A cracked chain exists here only if an earlier stage left the section cracked.
        Chain? fromCracked = cracking switch
        {
            CrackState.Uncracked => null,
            CrackState.Cracked crackedState => Chain.From(crackedState.Chain, ChainKind.Cracked)
        };

        // Copied before this stage's increments are added, so a section that first cracks in this
        // stage starts its cracked chain from the same history the uncracked chain had.
        var cracked = fromUncracked.Copy(ChainKind.Cracked);
        // Converts to N and N·mm; for example, 250 kNm becomes 2.5e8 N·mm.
        var forces = new Forces(input.N_kN * 1_000, input.M_kNm * 1_000_000);
        var change = LoadChange.Of(input);

        // On any failure the partly updated chains are dropped and only the message is returned.
        if (!SolvedBeforeNewLoads(fromUncracked, input, forces, change))
        {
            return new StageStepResult.Failed($"Stage {stage}: the uncracked section has no stiffness to carry the stage's actions before its new loads.");
        }

        var sudden = Sudden(fromUncracked, input, forces, change);
        if (sudden is null)
        {
            return new StageStepResult.Failed($"Stage {stage}: the uncracked section has no stiffness to carry the stage's actions.");
        }
        // The creep factor comes from the uncracked sudden step and is reused for the cracked
        // chain's sudden increment further down, so both chains creep alike.
        var phi = NonLinearCreepFactor(fromUncracked, input, sudden);
        fromUncracked.Increments.Add(sudden.Increment(phi));
        var crackedAfterSudden = CrackCheck(fromUncracked, input, sudden, CrackCheckPoint.AfterSuddenStep);
        // Captured before the gradual step, so concretes that crack under the sudden load are kept
        // even if the gradual step changes the chain.
        var alreadyCracked = CrackedConcretes(input, fromUncracked).ToArray();
        // Computed once and shared by the gradual steps of both chains.
        var (effectiveModulus_MPa, aemmRatioStep) = EffectiveModulus(input);

        var failure = Gradual(
            fromUncracked, input, effectiveModulus_MPa, aemmRatioStep);
        if (failure is not null)
        {
            return new StageStepResult.Failed(failure);
        }
        // The stage-end check still receives the sudden step's result.
        var crackedAfterGradual = CrackCheck(fromUncracked, input, sudden, CrackCheckPoint.AtStageEnd);
        // OfType drops the checks that found no crack. Record is also given the inherited crack
        // state, and a non-null result is what marks the section as cracked.
        var crack = Record(stage, cracking,
            [.. new[] { crackedAfterSudden, crackedAfterGradual }.OfType<Cracking>()]);

        if (crack is not null)
        {
            // An inherited cracked chain is kept; otherwise the pre-stage copy starts the cracked
            // chain.
            fromCracked ??= cracked;
        }

        // With no new load, the section counts as cracked now only if the sudden check cracked it.
        // Otherwise the chain's own flag for cracking before the new loads decides.
        var crackedNow = change.New_Nmm == 0
            ? crackedAfterSudden is not null
            : fromUncracked.CracksBeforeNewLoads;
        // A section cracked earlier reports both flags true. An uncracked one reports the first
        // flag if either the sudden check or crackedNow found a crack.
        var crackStateExisted = cracking switch
        {
            CrackState.Cracked => new CrackExisted(true, true),
            CrackState.Uncracked => new CrackExisted(crackedAfterSudden is not null || crackedNow, crackedNow)
        };

        if (fromCracked is not null)
        {
            // Adds the concretes found cracked after the sudden step and after the gradual step to
            // those the chain already held.
            fromCracked.CrackedConcretes = fromCracked.CrackedConcretes.Union(alreadyCracked).Union(CrackedConcretes(input, fromUncracked));

            if (!SolvedBeforeNewLoads(fromCracked, input, forces, change))
            {
                return new StageStepResult.Failed($"Stage {stage}: no compression zone of the cracked section carries the stage's actions before its new loads.");
            }

            var suddenOnChain = Sudden(fromCracked, input, forces, change);
            if (suddenOnChain is null)
            {
                return new StageStepResult.Failed($"Stage {stage}: no compression zone of the cracked section carries the stage's actions.");
            }

            fromCracked.Increments.Add(suddenOnChain.Increment(phi));

            var failureOnChain = Gradual(
                fromCracked, input, effectiveModulus_MPa, aemmRatioStep);
            if (failureOnChain is not null)
            {
                return new StageStepResult.Failed(failureOnChain);
            }
        }

        var outChain = fromUncracked.ToState(Section, stage, _centroid_m);
        // A cracked state is produced only when a crack was recorded and a cracked chain was
        // solved; otherwise the stage leaves the section uncracked.
        CrackState outCracked = crack is not null && fromCracked is not null
            ? new CrackState.Cracked(crack.SetInStage, crack.Face, crack.Ratio, fromCracked.ToState(Section, stage, _centroid_m))
            : new CrackState.Uncracked();
        var reported = Reported(input, outChain, outCracked, crackStateExisted);
        // The stored loads are the input's kN values, not the converted forces.
        return new StageStepResult.Solved(new StageState(stage, input.N_kN, input.Moment, outChain, outCracked, reported));
    }

    /// <summary>The curvature a combination's surplus moment over the sustained loads adds at a solved stage.</summary>
    /// <param name="solved">The stage's solved state — the sustained loads' history.</param>
    /// <param name="input">The surplus to mix in — the combination's own name, subscript and surplus over the sustained loads.</param>
    public SurplusCurvature Surplus(StageState solved, SurplusInput input)
    {
        var k = solved.Stage;
        var c = input.Combination.Subscript;
        var name = input.Combination.Name;
        var present = PresentIn(k);
        // The main concrete is counted in present.Concretes, so a stage with three concretes needs
        // two later entries.
        if (input.LaterConcretes.Length != present.Concretes - 1)
            throw new ArgumentException(
                $"Stage {k}'s surplus needs the modulus and tensile strength of each of the {present.Concretes - 1} later " +
                $"concretes acting in it; got {input.LaterConcretes.Length}.", nameof(input));
        // Index 0 is the main concrete and later concretes follow in order, so a face's Concrete
        // number indexes both arrays directly.
        var moduli = new[] { input.ConcreteModulus_MPa.Value }.Concat(input.LaterConcretes.Select(later => later.ConcreteModulus_MPa.Value)).ToArray();
        var strengths = new[] { input.EffectiveTensileStrength_MPa }.Concat(input.LaterConcretes.Select(later => later.EffectiveTensileStrength_MPa)).ToArray();
        var noCreep = NoCreep(present);
        var noCreepLaterConcretes = new double[present.Concretes];

        // The surplus enters over the sustained loads as an increment of the moment alone.
        var surplus_Nmm = input.SurplusMoment_kNm * 1e6;
        // The surplus changes the moment only; its axial force is zero.
        var surplusForces = new Forces(0, surplus_Nmm);
        var surplusMoment = Expr.Var(new SymbolDef(@"\Delta M", c, true).Indexed(k), surplus_Nmm, "N·mm") with { Label = $"{name} surplus moment" };
        // True for each pretensioned tendon layer, in the section's layer order.
        var stressedTendons = Section.Tendons.Select(l => l.Bond is TendonBond.Pretensioned).ToArray();

        var uncracked = Chain.From(solved.Uncracked, ChainKind.Uncracked);
        var (uncrackedFibres, uncrackedTendons) = CurrentStresses(uncracked, present);
        // Equilibrates the surplus with creep switched off, starting from the stresses the
        // uncracked history already holds. A null result means no stiffness.
        var trial = Equilibrate(uncracked, present, moduli, stressedTendons, surplusForces, noCreep, noCreepLaterConcretes, default, uncrackedFibres, uncrackedTendons);
        if (trial is null)
            return new SurplusCurvature.Failed($"Stage {k}: the uncracked section has no stiffness to carry the {name}'s surplus.");
        var (ra, rb, ri) = RigidityVars(trial.Rigidity, $",{c}", k, false);
        // The face stress is the history's stress at that face plus the surplus's strain times the
        // face concrete's modulus; it is then compared with that concrete's strength.
        var (faceStress, face) = MostTensile(present, candidate => FaceStress(uncracked, trial, moduli, candidate), concrete => strengths[concrete].Value);
        var crackedAfterSurplus = faceStress > strengths[face.Concrete].Value;

        // Only an uncracked history whose surplus stays below strength gets the plain uncracked
        // curvature, without any blending.
        if (solved.Crack is not CrackState.Cracked && !crackedAfterSurplus)
            return new SurplusCurvature.Computed(UncrackedSurplusCurvature(new SymbolDef(@"\Delta\kappa", c, true).Indexed(k)).AsCalcValue<ReciprocalLength>());

        // An uncracked history that the surplus cracks starts its cracked analysis from the
        // uncracked chain.
        var crackedHistory = solved.Crack switch
        {
            CrackState.Cracked crackedState => crackedState.Chain,
            CrackState.Uncracked => solved.Uncracked
        };
        var crackHistory = Chain.From(crackedHistory, ChainKind.Cracked);
        var (faceUnderCompression, faceUnderTension) = Faces(present);
        // Each face whose stress under the surplus exceeds its concrete's strength adds that
        // concrete to the cracked set before the cracked equilibrium.
        if (FaceStress(uncracked, trial, moduli, faceUnderCompression) > strengths[faceUnderCompression.Concrete].Value)
            crackHistory.CrackedConcretes = crackHistory.CrackedConcretes.Add(faceUnderCompression.Concrete);
        if (FaceStress(uncracked, trial, moduli, faceUnderTension) > strengths[faceUnderTension.Concrete].Value)
            crackHistory.CrackedConcretes = crackHistory.CrackedConcretes.Add(faceUnderTension.Concrete);

        var (crackedFibres, crackedTendons) = CurrentStresses(crackHistory, present);
        var crackedTrial = Equilibrate(crackHistory, present, moduli, stressedTendons, surplusForces, noCreep, noCreepLaterConcretes, default, crackedFibres, crackedTendons);
        if (crackedTrial is null)
            return new SurplusCurvature.Failed($"Stage {k}: no compression zone of the cracked section carries the {name}'s surplus.");
        var (raII, rbII, riII) = RigidityVars(crackedTrial.Rigidity, $",{c},II", k, false);

        // Uses the same form as the uncracked formula, with the forces the cracks release added: κ
        // = (RB·f_N + RA·f_M)/(RA·RI − RB²), where f_N is the released axial force and f_M is the
        // surplus plus the released moment.
        var crackAxial = Expr.Named(
            new SymbolDef("f", $"N,{c},II", true).Indexed(k),
            Expr.Var(new SymbolDef("N", $"crack,{c}", true).Indexed(k), crackedTrial.Crack.N, "N") with { Label = "axial force released by cracks" });
        var crackMoment = Expr.Named(
            new SymbolDef("f", $"M,{c},II", true).Indexed(k),
            surplusMoment + (Expr.Var(new SymbolDef("M", $"crack,{c}", true).Indexed(k), crackedTrial.Crack.M, "N·mm") with { Label = "moment released by cracks" }));
        var crackedCurvature = Expr.Step(
            new SymbolDef(@"\Delta\kappa", $"{c},II", true).Indexed(k),
            (rbII * crackAxial + raII * crackMoment) / (raII * riII - rbII * rbII),
            $"Curvature from the {name}'s surplus over the sustained loads, on the cracked section",
            UnitConversion.PerMillimetre_to_PerMetre);

        // If both the history and the surplus are cracked, the smaller ratio governs. If only the
        // history is cracked, its carried ratio stands. If the history is uncracked, this code is
        // reached only when the surplus cracks it, so the surplus's own ratio applies.
        var ratio = solved.Crack switch
        {
            CrackState.Cracked crackedState when crackedAfterSurplus => new CalcExpr(Expr.Step(
                new SymbolDef("r", $"cr,min,{c}", true).Indexed(k),
                Expr.Min(crackedState.CarriedRatio.Expr, SurplusCrackingRatio()),
                $"Least cracking ratio of the section's history and the {name}",
                UnitConversion.Dimensionless,
                3), 1),
            CrackState.Cracked crackedState => crackedState.CarriedRatio,
            CrackState.Uncracked => new CalcExpr(SurplusCrackingRatio(), 1)
        };

        var duration = input.Combination.Duration;
        // ζ = max(0, 1 − β·r²). For example, β = 0.5 and r = 0.8 give 1 − 0.32 = 0.68. The Max
        // keeps ζ from going negative when β·r² exceeds 1.
        var zeta = Expr.Step(
            new SymbolDef(@"\zeta", c, true).Indexed(k),
            Expr.Max((Expr)0, (Expr)1 - (Expr.Var(new SymbolDef(@"\beta", c, true).Indexed(k), duration.Beta, 1) with { Label = "load duration coefficient" }) * ratio.Expr * ratio.Expr),
            $"Distribution coefficient of the {name}, {input.Combination.DurationName}",
            UnitConversion.Dimensionless,
            3) with { EurocodeRef = "EC2 Eq. (7.19)" };

        // The difference is the extra sagging curvature the cracked history carries over the
        // uncracked one under the sustained loads. An uncracked history always blends the whole
        // state.
        var mix = solved.Crack switch
        {
            CrackState.Cracked crackedState => MixOf(crackedState.Face, surplus_Nmm,
                crackedHistory.Deformation.AtEnd.Curvature.SaggingTotal_perM - solved.Uncracked.Deformation.AtEnd.Curvature.SaggingTotal_perM),
            CrackState.Uncracked => new SurplusMix.OpensTheFirstCrack()
        };
        StepExpr curvature = mix switch
        {
            SurplusMix.Alone alone => SurplusAloneCurvature() with { Annotation = alone.Note },
            SurplusMix.WholeState whole => WholeStateCurvature() with { Annotation = whole.Note },
            SurplusMix.OpensTheFirstCrack => WholeStateCurvature()
        };
        // The local functions below read trial, face, faceStress, zeta and crackedCurvature. Each
        // is evaluated where it is called, after those values are set.
        return new SurplusCurvature.Computed(curvature.AsCalcValue<ReciprocalLength>());

        // κ = RA·M/(RA·RI − RB²) on the uncracked section, converted from per millimetre to per metre.
        StepExpr UncrackedSurplusCurvature(SymbolDef symbol) => Expr.Step(
            symbol,
            ra * surplusMoment / (ra * ri - rb * rb),
            $"Curvature from the {name}'s surplus over the sustained loads, on the uncracked section",
            UnitConversion.PerMillimetre_to_PerMetre);

        // The share of the surplus at which the most tensile face cracks.
        Expr SurplusCrackingRatio() =>
            SurplusRatio(k, input.Combination, moduli[face.Concrete], strengths[face.Concrete], trial.Rigidity, surplus_Nmm, faceStress, face.Level_mm);

        // The surplus alone, between its uncracked and cracked curvatures by its own ζ.
        StepExpr SurplusAloneCurvature() => Expr.Step(
            new SymbolDef(@"\Delta\kappa", $"{c},m", true).Indexed(k),
            zeta * crackedCurvature + (1.0 - zeta) * UncrackedSurplusCurvature(new SymbolDef(@"\Delta\kappa", $"{c},I", true).Indexed(k)),
            $"Curvature from the {name}'s surplus, between the uncracked and cracked sections",
            UnitConversion.PerMetre) with { EurocodeRef = "EC2 Eq. (7.18)" };

        // The whole state, the sustained loads' and the surplus's together, between the uncracked and cracked histories
        // by the surplus's ζ, less the curvature the stage reports under the sustained loads.
        StepExpr WholeStateCurvature() => Expr.Step(
            new SymbolDef(@"\Delta\kappa", $"{c},m", true).Indexed(k),
            zeta * (crackedHistory.Deformation.AtEnd.Curvature.SaggingTotal + crackedCurvature)
            + (1.0 - zeta) * (solved.Uncracked.Deformation.AtEnd.Curvature.SaggingTotal
                              + UncrackedSurplusCurvature(new SymbolDef(@"\Delta\kappa", $"{c},I", true).Indexed(k)))
            - solved.Reported.Deformation.AtEnd.Curvature.SaggingTotal,
            $"Curvature from the {name}'s surplus: the whole state between the uncracked and cracked histories, less the sustained loads' reported curvature",
            UnitConversion.PerMetre) with { EurocodeRef = "EC2 Eq. (7.18)" };
    }

    static SurplusMix MixOf(CrackedFace face, double surplus_Nmm, double crackedLessUncracked_perM)
    {
        // Closing the crack is tested first and overrides the curvature test.
        if (Closes(face, surplus_Nmm))
            return new SurplusMix.Alone("The surplus closes the crack at the " + FaceName(face) + " face, so it mixes alone; the sustained loads keep the stage's own $\\zeta$.");
        // A negative product means the surplus and the cracked-minus-uncracked curvature point
        // opposite ways. For example, a surplus of −1e8 N·mm with a difference of +0.002 /m gives
        // −0.002, so the surplus mixes alone. A zero surplus gives zero, which neither closes a
        // crack nor passes this test, so it falls through to the whole-state mix.
        if (Math.Sign(surplus_Nmm) * crackedLessUncracked_perM < 0)
            return new SurplusMix.Alone("Under the sustained loads the cracked section curves less the surplus's way than the uncracked one, so the surplus mixes alone.");
        return new SurplusMix.WholeState("The surplus acts with the moment that opened the crack at the " + FaceName(face) + " face, and the cracked section curves no less its way, so the whole state mixes.");
    }

    /// <summary>
    /// A positive (sagging) surplus closes a top crack, and a negative one closes a bottom crack.
    /// </summary>
    static bool Closes(CrackedFace face, double surplus_Nmm) => face switch
    {
        CrackedFace.Top => surplus_Nmm > 0,
        CrackedFace.Bottom => surplus_Nmm < 0
    };

    static string FaceName(CrackedFace face) => face switch
    {
        CrackedFace.Top => "top",
        CrackedFace.Bottom => "bottom"
    };

    /// <summary>
    /// Sums the stress each past increment leaves at the face, then adds the trial's strain at the
    /// face level, StrainR − y·κ, times that concrete's modulus.
    /// </summary>
    static double FaceStress(Chain uncracked, Trial trial, double[] moduli, Face face) =>
        uncracked.Increments.Sum(increment => StressAt(increment.Field, face))
        + moduli[face.Concrete] * (trial.StrainR - face.Level_mm * trial.Curvature_perMm);

    static Expr SurplusRatio(int k, SurplusCombination combination, double modulus, CalcExpr strength, Rigidity rigidity, double moment_Nmm, double faceStress, double level_mm)
    {
        // The stress the moment alone produces at the face level. Strain and curvature come from
        // the rigidity terms: RB·M/D and RA·M/D, where D is the determinant.
        var momentStress = modulus * (rigidity.RB * moment_Nmm / rigidity.Determinant - level_mm * rigidity.RA * moment_Nmm / rigidity.Determinant);
        var subscript = combination.Subscript;
        var symbol = new SymbolDef("r", "cr," + subscript, true).Indexed(k);
        // A moment stress that is zero, compressive or NaN fails this test and gives a cracking
        // ratio of zero.
        if (!(momentStress > 0))
            return Expr.Named(symbol, new Const(0, null), 3, 0);
        var excess = (Expr.Var(new SymbolDef(@"\sigma", "ct," + subscript, true).Indexed(k), faceStress, "MPa") with { Label = "tension face stress" }) - strength.Expr;
        // share = max(0, 1 − (σ − f)/σ_M). For example, a face stress of 4 MPa, a strength of 3
        // MPa and a moment stress of 5 MPa give 1 − 0.2 = 0.8 of the moment applied when the face
        // cracks.
        var share = Expr.Max((Expr)0, (Expr)1 - excess / (Expr.Var(new SymbolDef(@"\sigma", "ct,M," + subscript, true).Indexed(k), momentStress, "MPa") with { Label = "face stress from the moment" }));
        return Expr.Step(symbol, share, "Share of the " + combination.Name + "'s moment at which the face cracks", UnitConversion.Dimensionless, 3);
    }
}
