using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
    /// <summary>
    /// The non-linear creep factor of the stage's increment (EC2 Eq. 3.7), with the stress-strength ratio at its loading.
    /// </summary>
    private (CalcExpr NonLinear, CalcExpr CreepStressStrengthRatio) NonLinearCreepFactor(Chain chain, StageStepInput input, SuddenOutcome sudden)
    {
        // Where to measure the stress the sudden increment starts from
        // (EC2 3.1.4(4) - the stress on constructing the section).
        // A section prestressed here is taken at its tendon centroid,
        // otherwise at the face most compressed in this very increment.

        double StressBefore(double level_m) => chain.Increments.Sum(increment => increment.Field.StressAt_MPa(level_m));

        int k = input.Stage;

        double position_m;
        string surface;
        if (Section.Tendons.Length > 0)
        {
            // Area-weighted level. 100 mm² at 0.1 m and 300 mm² at 0.3 m give (10 + 90)/400 = 0.25
            // m.
            position_m = Section.Tendons.Sum(tendon => tendon.Area_m2 * tendon.Y_m) / Section.Tendons.Sum(tendon => tendon.Area_m2);
            surface = "cp";
        }
        else
        {
            // Each face's stress before the stage plus the increment's
            // Et(ε − y·κ): the face with the lower total is the most compressed.
            double modulus_MPa = input.ConcreteModulus_MPa.Value;
            // StressBefore takes metres, while the increment's strain plane takes millimetres with
            // curvature per mm.
            double topStress_MPa = StressBefore(_layout.Top_mm / 1000) + modulus_MPa * (sudden.Trial.StrainR - _layout.Top_mm * sudden.Trial.Curvature_perMm);
            double bottomStress_MPa = StressBefore(_layout.Bottom_mm / 1000) + modulus_MPa * (sudden.Trial.StrainR - _layout.Bottom_mm * sudden.Trial.Curvature_perMm);
            // Equal totals go to the top face.
            bool topMostCompressed = topStress_MPa <= bottomStress_MPa;

            position_m = (topMostCompressed ? _layout.Top_mm : _layout.Bottom_mm) / 1000;
            surface = "c,max";
        }

        SymbolDef incrementStress = new SymbolDef(@"\Delta\sigma", surface).Indexed(k);
        Expr increment = Expr.Step(incrementStress, input.ConcreteModulus_MPa.Expr * (sudden.Strain - Expr.Var(new SymbolDef("y", surface), position_m, "m") with { Label = surface == "cp" ? "tendon centroid level" : "most compressed face level" } * sudden.Curvature), "Concrete stress of the stage's sudden increment", UnitConversion.Megapascals);
        Expr stressAtLoading = increment;
        // With no earlier increments, the stress at loading is the sudden increment alone.
        if (chain.Increments.Count > 0)
        {
            SymbolDef stress = new SymbolDef(@"\sigma", surface).Indexed(k);
            // The carried stress is that of the earlier increments at the same level as the
            // increment.
            Expr carried = Expr.Var(new SymbolDef(@"\sigma", $"{surface},0").Indexed(k), StressBefore(position_m), "MPa") with { Label = "concrete stress before the stage's loads" } + increment;
            stressAtLoading = Expr.Step(stress, carried, "Concrete stress at the stage's loading", UnitConversion.Megapascals);
        }

        const double exponent = 1.5;
        const double threshold = 0.45;

        // Compression is negative here, as the lower face total above marks the most compressed
        // face. The sign flip makes kσ positive under compression.
        Expr stressStrengthRatioKToP = Expr.Step(new SymbolDef("k", @"\sigma").Indexed(k), -stressAtLoading / input.StrengthAtLoading_MPa.Expr, "Stress-strength ratio at loading", mandatoryDecimals: 3) with
        {
            EurocodeRef = "EC2 3.1.4(4)"
        };

        // γ = max(1, exp(1.5·(kσ − 0.45))). kσ = 0.6 gives exp(0.225) ≈ 1.252, and any kσ ≤ 0.45
        // gives exactly 1.
        CalcExpr nonLinearCreepFactor = new(Expr.Step(
            new SymbolDef(@"\gamma", "nl").Indexed(k),
            Expr.Max(1, Expr.Exp(exponent * (stressStrengthRatioKToP - threshold))),
            $"Non-linear creep factor of the increment"
            , mandatoryDecimals: 3) with
        { EurocodeRef = "EC2 Eq. (3.7)" });

        return (nonLinearCreepFactor, new CalcExpr(stressStrengthRatioKToP, 1));
    }

    /// <summary>
    /// The crack record of the step: a single check's own ratio, or the least
    /// ratio of the checks that cracked the section together. A section already
    /// cracked keeps the stage and face it cracked at, its carried ratio joined
    /// by the ratios of any new checks.
    /// </summary>
    private static CrackRecord Record(int k, CrackState inherited, IReadOnlyList<Cracking> found) => inherited switch
    {
        CrackState.Uncracked => found switch
        {
            [] =>
                null!,

            [var single] =>
                new CrackRecord(k, single.Face, single.Ratio),

            [_, _, ..] =>
                new CrackRecord(k, found[0].Face, Least(k, found.Select(cracking => cracking.Ratio.Expr).ToList()))
        },

        CrackState.Cracked cracked => found switch
        {
            [] =>
                new CrackRecord(cracked.SetInStage, cracked.Face, cracked.CarriedRatio),

            _ =>
                new CrackRecord(cracked.SetInStage, cracked.Face, Least(k,
                    new List<Expr> { cracked.CarriedRatio.Expr }
                    .Concat(found.Select(cracking => cracking.Ratio.Expr))
                    .ToList()))
        }
    };

    /// <summary>
    /// Needs at least one ratio, because ratios[0] throws on an empty list. Both callers pass at
    /// least two. 0.4, 0.7 and 0.2 fold to 0.2.
    /// </summary>
    private static CalcExpr Least(int k, IReadOnlyList<Expr> ratios) => new(Expr.Step(
        new SymbolDef("r", "cr,min").Indexed(k),
        ratios.Skip(1).Aggregate(ratios[0], Expr.Min),
        $"Least cracking ratio of the checks that cracked the section"
        ,mandatoryDecimals: 3));

    /// <summary>
    /// Whether the most tensile present face, its stress summed over the given
    /// fields, exceeds its concrete's tensile strength.
    /// </summary>
    private bool OverTensileStrength(StageStepInput input, IReadOnlyList<StressField> fields)
    {
        (double Stress_MPa, Face Point) mostTension = MostTensile(
            PresentIn(input.Stage),
            point => fields.Sum(field => StressAt(field, point)),
            concrete => StrengthOf(input, concrete).Value);

        // A stress equal to the strength does not count as over it.
        return mostTension.Stress_MPa > StrengthOf(input, mostTension.Point.Concrete).Value;
    }

    /// <summary>
    /// The present face whose stress exceeds its concrete's tensile strength
    /// by the largest margin — the face a cracking check is worded for. The
    /// judgement is by the margin, never the stress: concretes are not alike.
    /// </summary>
    private (double Stress_MPa, Face Point) MostTensile(Present present, Func<Face, double> stress, Func<int, double> strength)
    {
        (Face top, Face bottom) = Faces(present);
        double topStress_MPa = stress(top);
        double bottomStress_MPa = stress(bottom);
        double topMargin = topStress_MPa - strength(top.Concrete);
        double bottomMargin = bottomStress_MPa - strength(bottom.Concrete);

        // Judged by margin, not stress. Top 2.5 MPa against 2.9 gives −0.4, and bottom 3.0 against
        // 3.5 gives −0.5, so the top wins though the bottom carries more tension. Ties go to the
        // top.
        return topMargin >= bottomMargin
            ? (topStress_MPa, top)
            : (bottomStress_MPa, bottom);
    }

    /// <summary>
    /// Each face is tested on its own, so both concretes may be yielded. Where top and bottom share
    /// a concrete, that index comes twice.
    /// </summary>
    private IEnumerable<int> CrackedConcretes(StageStepInput input, Chain uncracked)
    {
        (Face top, Face bottom) = Faces(PresentIn(input.Stage));
        if (uncracked.Increments.Sum(increment => StressAt(increment.Field, top)) > StrengthOf(input, top.Concrete).Value)
        {
            yield return top.Concrete;
        }
        if (uncracked.Increments.Sum(increment => StressAt(increment.Field, bottom)) > StrengthOf(input, bottom.Concrete).Value)
        {
            yield return bottom.Concrete;
        }
    }

    /// <summary>
    /// One cracking check at the most tensile present face; null where that
    /// face does not exceed its concrete's tensile strength.
    /// </summary>
    private Cracking CrackCheck(Chain uncracked, StageStepInput input, SuddenOutcome sudden, CrackCheckPoint point)
    {
        int k = input.Stage;
        (double tension_MPa, Face point) mostTension = MostTensile(
            PresentIn(k),
            face => uncracked.Increments.Sum(increment => StressAt(increment.Field, face)),
            concrete => StrengthOf(input, concrete).Value);

        int tensionConcrete = mostTension.point.Concrete;
        double level_mm = mostTension.point.Level_mm;

        // Same strict test as elsewhere. A face exactly at its strength does not crack.
        if (mostTension.tension_MPa <= StrengthOf(input, tensionConcrete).Value)
        {
            return null!;
        }

        // The face is top only where its level equals its concrete's top exactly. Any other level
        // is recorded as bottom.
        CrackedFace face = level_mm == _layout.TopOf_mm(tensionConcrete)
            ? new CrackedFace.Top(tensionConcrete)
            : new CrackedFace.Bottom(tensionConcrete);

        // The face's stress from the stage's moment alone, by the trial state's rigidity.
        var rigidity = sudden.Trial.Rigidity;
        double moment_Nmm = input.M_kNm * 1e6;
        // Solves the 2×2 rigidity system for a pure moment with zero axial force. 150 kNm enters
        // as 1.5e8 Nmm.
        double strain = rigidity.RB * moment_Nmm / rigidity.Determinant;
        double curvature_perMm = rigidity.RA * moment_Nmm / rigidity.Determinant;
        // Same E(ε − y·κ) convention as the increment stress, with the level in mm.
        double σ_M_MPa = ModulusOf(input, tensionConcrete).Value * (strain - level_mm * curvature_perMm);

        SymbolDef r = new SymbolDef(@"r", "cr" + point.Tag).Indexed(k);
        // The negated test also catches NaN, such as from a zero determinant, so such a strain or
        // curvature gives a zero ratio instead of a NaN ratio.
        if (!(σ_M_MPa > 0d))
        {
            // Where the moment puts no tension on the face, its ratio is zero.
            return new Cracking(face, new CalcExpr(Expr.Named(r, new Const(0, null))));
        }

        // Ratio = max(0, 1 − (σ − f)/σ_M), kept as a formula with its evaluation.
        Var σ = Expr.Var(new SymbolDef(@"\sigma", "ct" + point.Tag).Indexed(k), mostTension.tension_MPa, "MPa") with { Label = "tension face stress" };
        Var σ_M_var = Expr.Var(new SymbolDef(@"\sigma", "ct,M").Indexed(k), σ_M_MPa, "MPa") with { Label = "face stress from the moment" };

        // For σ = 3.5, f = 2.9 and σ_M = 2.0: 1 − 0.6/2.0 = 0.7. An excess at least as large as
        // σ_M clamps to 0.
        return new Cracking(face, new CalcExpr(
            Expr.Step(r, Expr.Max(0d, 1d - (σ - StrengthOf(input, tensionConcrete).Expr) / σ_M_var), point.Description, mandatoryDecimals: 3)));
    }

    /// <summary>
    /// The reported state of the step: the uncracked chain's plane and tendons
    /// with ζ = 0 for an uncracked section, or for a cracked one the ζ-weighted
    /// distribution of the uncracked and cracked states (EC2 Eq. 7.19).
    /// </summary>
    private static ReportedState Reported(StageStepInput input, ChainState uncracked, CrackState crack, CrackExisted existed) => crack switch
    {
        CrackState.Uncracked =>
            new ReportedState(uncracked.Plane, uncracked.Tendons, new CalcExpr(Expr.Named(SymbolDef.Greek("zeta").Indexed(input.Stage), new Const(0, null))), uncracked.Deformation),

        CrackState.Cracked cracked =>
            Distributed(input, uncracked, cracked, existed)
    };

    private static ReportedState Distributed(StageStepInput input, ChainState uncracked, CrackState.Cracked cracked, CrackExisted existed)
    {
        int k = input.Stage;

        Expr ratio = cracked.CarriedRatio.Expr;
        // ζ = max(0, 1 − β·r²). For β = 0.5 and r = 0.6: 1 − 0.18 = 0.82.
        Expr zetaFactor = Expr.Max(0, 1 - Expr.Var(SymbolDef.Greek("beta").Indexed(k), input.Duration.Beta, 1) with
        {
            Label = "load duration coefficient"
        } *
        ratio * ratio);
        StepExpr zeta = Expr.Step(SymbolDef.Greek("zeta").Indexed(k), zetaFactor, "Distribution coefficient of the cracked state", mandatoryDecimals: 3) with
        {
            EurocodeRef = "EC2 Eq. (7.19)"
        };

        var crackedChain = cracked.Chain;

        StrainPlaneByPart plane = new(
            uncracked.Plane.Elastic.Distributed(crackedChain.Plane.Elastic, zeta, k, "el"),
            uncracked.Plane.Creep.Distributed(crackedChain.Plane.Creep, zeta, k, "cr"),
            uncracked.Plane.Shrinkage.Distributed(crackedChain.Plane.Shrinkage, zeta, k, "cs"),
            uncracked.Plane.Relaxation.Distributed(crackedChain.Plane.Relaxation, zeta, k, "r"));

        // Tendons are paired by index, so the cracked chain must list at least as many tendons, in
        // the same order.
        ImmutableArray<TendonLayerState> tendons = uncracked.Tendons.Select((tendon, index) =>
            tendon.Distributed(crackedChain.Tendons[index], zeta, k)).ToImmutableArray();

        StageDeformation deformation = DistributedDeformation(zeta, plane, uncracked.Deformation, crackedChain.Deformation, existed);

        return new ReportedState(plane, tendons, new CalcExpr(zeta), deformation);
    }

    /// <summary>
    /// The stage's deformation distributed between the uncracked and cracked
    /// states by <paramref name="zeta"/> (EC2 Eq. 7.19). The self-weight,
    /// added-load and topping curvatures at the end stand at the start too; at
    /// the end, creep and shrinkage are taken from the reported plane where no
    /// differential shrinkage is recorded. A state that did not exist cracked at
    /// the stage's start or before its new loads is reported uncracked there.
    /// </summary>
    private static StageDeformation DistributedDeformation(
        StepExpr zeta,
        StrainPlaneByPart plane,
        StageDeformation uncracked,
        StageDeformation cracked,
        CrackExisted existed)
    {
        // The curvatures blend with the ζ expression. The section overlays take its evaluated
        // number.
        double share = zeta.Evaluate();
        StepState state = new() { zeta = zeta, share = share };

        // One curvature distributed between its uncracked and cracked values by ζ.
        CalcValue<UnitsNet.ReciprocalLength> Blend(CalcValue<UnitsNet.ReciprocalLength> uncrackedValue, CalcValue<UnitsNet.ReciprocalLength> crackedValue) =>
            AverageCurvature(uncrackedValue, crackedValue, ref state);

        // The topping's curvature, where both states record a differential shrinkage.
        CalcValue<UnitsNet.ReciprocalLength>? BlendedTopping(CurvatureByCause uncrackedCurvature, CurvatureByCause crackedCurvature) =>
            uncrackedCurvature.DifferentialShrinkage is not null && crackedCurvature.DifferentialShrinkage is not null
            && uncrackedCurvature.Topping is { } ut && crackedCurvature.Topping is { } ct
                ? Blend(ut, ct)
                : null;

        // A section's deformation with the distributed curvature.
        SectionDeformation Overlaid(CurvatureByCause curvature, SectionDeformation uncrackedSection, SectionDeformation crackedSection) =>
            AverageDeformation(curvature, uncrackedSection, crackedSection, ref state);

        CalcValue<UnitsNet.ReciprocalLength> selfWeight = Blend(uncracked.AtEnd.Curvature.SelfWeight, cracked.AtEnd.Curvature.SelfWeight);
        CalcValue<UnitsNet.ReciprocalLength> addedLoads = Blend(uncracked.AtEnd.Curvature.AddedLoads, cracked.AtEnd.Curvature.AddedLoads);
        CalcValue<UnitsNet.ReciprocalLength>? topping = BlendedTopping(uncracked.AtEnd.Curvature, cracked.AtEnd.Curvature);

        // The start reuses the end's self-weight, added-load and topping curvatures. Only
        // prestress, creep and shrinkage are blended from the start values.
        CurvatureByCause atStart = new(
            Blend(uncracked.AtStart.Curvature.Prestress, cracked.AtStart.Curvature.Prestress),
            selfWeight,
            addedLoads,
            Blend(uncracked.AtStart.Curvature.Creep, cracked.AtStart.Curvature.Creep),
            Blend(uncracked.AtStart.Curvature.Shrinkage, cracked.AtStart.Curvature.Shrinkage))
        { Topping = topping };

        CurvatureByCause atEnd = new(
            Blend(uncracked.AtEnd.Curvature.Prestress, cracked.AtEnd.Curvature.Prestress),
            selfWeight,
            addedLoads,
            uncracked.AtEnd.Curvature.DifferentialShrinkage is null ? plane.Creep.Curvature : Blend(uncracked.AtEnd.Curvature.Creep, cracked.AtEnd.Curvature.Creep),
            uncracked.AtEnd.Curvature.DifferentialShrinkage is null ? plane.Shrinkage.Curvature : Blend(uncracked.AtEnd.Curvature.Shrinkage, cracked.AtEnd.Curvature.Shrinkage))
        { Topping = topping };

        // The start is overlaid only if the cracked state existed then. Otherwise it stays
        // uncracked.
        SectionDeformation start = existed.AtStart ? Overlaid(atStart, uncracked.AtStart, cracked.AtStart) : uncracked.AtStart;

        CurvatureByCause before = uncracked.BeforeNewLoads.Curvature;
        CurvatureByCause crackedBefore = cracked.BeforeNewLoads.Curvature;
        // Where the uncracked state's before-new-loads deformation is the same object as its
        // start, the start's overlay is reused so both report one result. It is blended afresh
        // only when it is a separate object.
        SectionDeformation beforeNewLoads = !existed.BeforeNewLoads
            ? uncracked.BeforeNewLoads
            : ReferenceEquals(uncracked.BeforeNewLoads, uncracked.AtStart)
                ? start
                : Overlaid(
                    new CurvatureByCause(
                        Blend(before.Prestress, crackedBefore.Prestress),
                        Blend(before.SelfWeight, crackedBefore.SelfWeight),
                        Blend(before.AddedLoads, crackedBefore.AddedLoads),
                        Blend(before.Creep, crackedBefore.Creep),
                        Blend(before.Shrinkage, crackedBefore.Shrinkage))
                    { Topping = BlendedTopping(before, crackedBefore) },
                    uncracked.BeforeNewLoads,
                    cracked.BeforeNewLoads);

        return new StageDeformation(start, beforeNewLoads, Overlaid(atEnd, uncracked.AtEnd, cracked.AtEnd));
    }

    /// <summary>
    /// The concrete stress values and slopes at each fibre, summed over the
    /// chain's increments across the fibres present and covered.
    /// </summary>
    private (double[] Values, double[] Slopes) CurrentStresses(Chain chain, Present present)
    {
        // Arrays span the whole layout, so fibres not yet present read zero.
        double[] values = new double[_layout.Count];
        double[] slopes = new double[_layout.Count];

        foreach (ConcreteStressIncrement increment in chain.Increments)
        {
            // Fibres are read from index 0 up. A fibre past either the present count or the
            // increment's cover takes nothing from that increment and stays zero.
            int limit = Math.Min(present.Fibres, increment.Field.FibresCovered(_layout));
            for (int i = 0; i < limit; i++)
            {
                values[i] += increment.Field.ValueAt(_layout, i);
                slopes[i] += increment.Field.SlopeAt(_layout, i);
            }
        }

        return (values, slopes);
    }

    /// <summary>
    /// The section's internal forces: the resultant of the present fibres'
    /// concrete stresses, the rebar, the tendons' restraint and the rebar of
    /// each later concrete present.
    /// </summary>
    private Forces InternalForces(Chain chain, Present present, double[] stressValues, double[] stressSlopes)
    {
        Forces forces = Resultant(stressValues, stressSlopes, _ => true, 0, present.Fibres);

        for (int i = 0; i < Section.Rebar.Length; i++)
        {
            // chain.Rebar runs parallel to Section.Rebar by index.
            forces += SteelForce(Section.Rebar[i].Area_m2, Section.Rebar[i].Y_m, chain.Rebar[i]);
        }

        for (int i = 0; i < Section.Tendons.Length; i++)
        {
            forces += Restraint(new TendonAction(Section.Tendons[i].Strand, chain.Tendons[i].Value));
        }

        // Concrete 0 is the base section, whose rebar was summed above, so LaterConcretes[0]
        // belongs to the second concrete. With a single concrete present this loop does not run.
        for (int concrete = 0; concrete < present.Concretes - 1; concrete++)
        {
            ImmutableArray<RebarLayer> rebar = Section.LaterConcretes[concrete].Rebar;
            for (int i = 0; i < rebar.Length; i++)
            {
                forces += SteelForce(rebar[i].Area_m2, rebar[i].Y_m, chain.LaterRebar[concrete][i]);
            }
        }

        return forces;
    }

    /// <summary>
    /// One steel layer's axial force and its moment at the layer's own level.
    /// </summary>
    private static Forces SteelForce(double area_m2, double y_m, double stress_MPa)
    {
        // m² to mm² is ×1e6. 0.0005 m² at 400 MPa is 500 × 400 = 200000 N. The moment, in N·mm,
        // uses y in metres ×1000 and has the sign used in Resultant.
        double axial_N = area_m2 * 1e6 * stress_MPa;
        return new Forces(axial_N, -axial_N * y_m * 1000);
    }

    /// <summary>
    /// A tendon's restraint: the negated axial force and moment it puts on the
    /// section, the moment taken about the reference axis.
    /// </summary>
    private static Forces Restraint(TendonAction action) => new(
        -action.AxialOnTheSection.Newtons,
        -action.MomentOnTheSectionAbout(ReferenceAxis).NewtonMillimeters);

    /// <summary>
    /// A tendon's eccentricity about the reference axis: the moment over the
    /// axial force of its restraint at a unit stress.
    /// </summary>
    private static double Eccentricity_mm(TendonLayer tendon)
    {
        Forces ofOne = Restraint(new TendonAction(tendon.Strand, UnitsNet.Pressure.FromMegapascals(1)));
        return ofOne.M / ofOne.N;
    }

    /// <summary>
    /// The axial force and moment of the included fibres from start to end,
    /// each fibre's slope adding over its own second moment of area.
    /// </summary>
    private Forces Resultant(double[] values, double[] slopes, Func<int, bool> included, int start, int end)
    {
        double N = 0, M = 0;

        for (int i = start; i < end; i++)
        {
            if (!included(i))
            {
                continue;
            }

            double fibreArea_mm2 = _layout.Area_mm2[i];
            N += values[i] * fibreArea_mm2;
            // A fibre's moment is its mean stress times area times level, plus its own linear
            // stress slope times its own second moment. Both are subtracted, so tension above the
            // axis gives a negative moment.
            M -= values[i] * _layout.Y_mm[i] * fibreArea_mm2 + slopes[i] * _layout.OwnI_mm4[i];
        }

        return new Forces(N, M);
    }
}
