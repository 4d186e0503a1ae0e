using System.Globalization;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
    /// <summary>
    /// The stage a step's helpers index their symbols by, with the distribution coefficient ζ of the crack state they
    /// average under and its evaluated share.
    /// </summary>
    private struct StepState
    {
        public int k;
        public StepExpr zeta;
        public double share;
    }

    /// <summary>
    /// The strain-plane change that brings the section back into equilibrium: the external forces, the relaxation
    /// restraint, the restraint of each active fibre's free creep and shrinkage strain and the stresses that cracks
    /// release, carried by the active fibres and the bonded steel. In a chain that clips, a fibre of a cracked concrete
    /// carries no tension, so the active set is solved again until it no longer changes. Null where the active section
    /// has no stiffness or its active set does not settle.
    /// </summary>
    private Trial? Equilibrate(Chain chain, Present present, double[] moduli, bool[] bonded, Forces external,
        double[][] creep, double[] shrinkage, Forces relaxation, double[] values, double[] slopes)
    {
        var concreteOf = ConcreteOf(present);
        var (freeValues, freeSlopes) = FreeStresses(chain, present, concreteOf, moduli, creep, shrinkage);
        var openings = chain.OpeningValues;
        var openingSlopes = chain.OpeningSlopes;
        bool Clips(int fibre) => chain.Kind.Clips && chain.CrackedConcretes.Contains(concreteOf[fibre]);

        // The first guess is the chain's own state: a fibre of a cracked concrete that is open, or in tension, is out.
        var active = new bool[_layout.Count];
        for (var i = 0; i < present.Fibres; i++)
            active[i] = !(Clips(i) && values[i] + openings[i] > 0);

        for (var iteration = 0; iteration < MaxActiveSetIterations; iteration++)
        {
            var rigidity = RigidityOf(present, concreteOf, moduli, bonded, active);
            // The negated test also catches a NaN determinant and a section with no axial stiffness.
            if (!(rigidity.Determinant > 1e-12 * rigidity.RA * rigidity.RI))
                return null;

            // The stress of a fibre that drops out is released onto the others; an open fibre that closes takes its
            // opening back first.
            var crack = Resultant(values, slopes, i => !active[i], 0, present.Fibres)
                        + -1 * Resultant(openings, openingSlopes, i => active[i], 0, present.Fibres);
            var free = Resultant(freeValues, freeSlopes, i => active[i], 0, present.Fibres);
            var (strain, curvature_perMm) = rigidity.Solve(external + relaxation + free + crack);

            // Each fibre's stress as if it carried the change; for a fibre left out it becomes its opening.
            var trialValues = new double[_layout.Count];
            var trialSlopes = new double[_layout.Count];
            var changed = false;
            for (var i = 0; i < present.Fibres; i++)
            {
                var modulus = moduli[concreteOf[i]];
                trialValues[i] = values[i] + openings[i] + modulus * (strain - _layout.Y_mm[i] * curvature_perMm) - freeValues[i];
                trialSlopes[i] = slopes[i] + openingSlopes[i] - modulus * curvature_perMm - freeSlopes[i];
                var carries = !(Clips(i) && trialValues[i] > 0);
                changed |= carries != active[i];
                active[i] = carries;
            }

            if (!changed)
                return new Trial(active, rigidity, crack, IncrementResultants(chain, present, active), ActiveAreas(present, active),
                    strain, curvature_perMm, trialValues, trialSlopes);
        }

        return null;
    }

    /// <summary>
    /// The stress increment a trial leaves in the concrete: on an active fibre the plane's strain less the free strain,
    /// plus the opening it closes; on a fibre left out, the release of the stress it held. The chain's openings follow.
    /// Over a single concrete that nothing opens, with creep carried by plane increments only, the increment is a plane.
    /// </summary>
    private StressField Apply(Chain chain, Present present, Trial trial, double[] moduli, double[] values, double[] slopes,
        double[][] creep, double[] shrinkage)
    {
        var concreteOf = ConcreteOf(present);
        var (freeValues, freeSlopes) = FreeStresses(chain, present, concreteOf, moduli, creep, shrinkage);
        var changeValues = new double[_layout.Count];
        var changeSlopes = new double[_layout.Count];
        var unopened = true;
        for (var i = 0; i < present.Fibres; i++)
        {
            var modulus = moduli[concreteOf[i]];
            if (trial.Active[i])
            {
                unopened &= chain.OpeningValues[i] == 0 && chain.OpeningSlopes[i] == 0;
                changeValues[i] = chain.OpeningValues[i] + modulus * (trial.StrainR - _layout.Y_mm[i] * trial.Curvature_perMm) - freeValues[i];
                changeSlopes[i] = chain.OpeningSlopes[i] - modulus * trial.Curvature_perMm - freeSlopes[i];
                chain.OpeningValues[i] = 0;
                chain.OpeningSlopes[i] = 0;
            }
            else
            {
                unopened = false;
                changeValues[i] = -values[i];
                changeSlopes[i] = -slopes[i];
                chain.OpeningValues[i] = trial.FreeValues[i];
                chain.OpeningSlopes[i] = trial.FreeSlopes[i];
            }
        }

        var crept = Enumerable.Range(0, Math.Min(creep[0].Length, chain.Increments.Count))
            .Where(index => creep[0][index] != 0).ToArray();
        if (present.Concretes == 1 && unopened && crept.All(index => chain.Increments[index].Field is StressField.Plane))
        {
            // σ = E·(ε − y·κ) − E·(Σ Δφ·σ_j / E_ref + Δε_cs), each σ_j itself a plane.
            var modulus = moduli[0];
            var reference = ReferenceOf(0);
            var atOrigin = modulus * trial.StrainR - modulus * shrinkage[0];
            var gradient = -modulus * trial.Curvature_perMm;
            foreach (var index in crept)
            {
                var plane = (StressField.Plane)chain.Increments[index].Field;
                atOrigin -= modulus * creep[0][index] * plane.AtOrigin_MPa / reference;
                gradient -= modulus * creep[0][index] * plane.Gradient_MPaPerMm / reference;
            }
            return new StressField.Plane(atOrigin, gradient);
        }

        return new StressField.PerFibre(_layout, changeValues, changeSlopes);
    }

    /// <summary>
    /// The differential share of the stage's increment on a composite section: the later concretes' shrinkage beyond
    /// the section's own over the stage, the creep of the differential stresses the increments carry, and in a cracked
    /// chain the differential stress that cracks release, each solved on the trial's rigidity. The curvatures they give
    /// accumulate on the chain's differential history. Null where only the section's own concrete acts, or where nothing
    /// differential happens in the step.
    /// </summary>
    private StressField? ProjectDifferential(Chain chain, StageStepInput input, Present present, Trial trial, double[] moduli,
        double[][] creep, (Var E, Var S, Var I) rigidity, bool gradual)
    {
        if (present.Concretes == 1)
            return null;

        var k = input.Stage;
        var tag = chain.Kind.Tag;
        var concreteOf = ConcreteOf(present);
        var history = chain.Differential
                      ?? new DifferentialHistory(new double[_layout.Count], new double[_layout.Count], new DifferentialCurvatures(null, null, null));
        var fields = chain.Increments.Select(increment => FieldValues(increment.DifferentialField, present)).ToArray();
        var ownShrinkage = input.ShrinkageIncrement_permille.Value / 1000;

        // The free differential strain of each fibre, as a stress at the fibre's modulus.
        var creptValues = new double[_layout.Count];
        var creptSlopes = new double[_layout.Count];
        var shrunkValues = new double[_layout.Count];
        for (var i = 0; i < present.Fibres; i++)
        {
            var concrete = concreteOf[i];
            for (var index = 0; index < Math.Min(creep[concrete].Length, fields.Length); index++)
            {
                creptValues[i] += creep[concrete][index] * fields[index].Values[i];
                creptSlopes[i] += creep[concrete][index] * fields[index].Slopes[i];
            }
            creptValues[i] *= moduli[concrete] / ReferenceOf(concrete);
            creptSlopes[i] *= moduli[concrete] / ReferenceOf(concrete);
            if (gradual && concrete > 0)
                shrunkValues[i] = moduli[concrete] * (input.LaterConcretes[concrete - 1].ShrinkageIncrement_permille.Value / 1000 - ownShrinkage);
        }

        var creepForces = Resultant(creptValues, creptSlopes, i => trial.Active[i], 0, present.Fibres)
                          + Resultant(history.OpeningValues, history.OpeningSlopes, i => !trial.Active[i], 0, present.Fibres);
        var shrinkageForces = Resultant(shrunkValues, new double[_layout.Count], i => trial.Active[i], 0, present.Fibres);
        if (creepForces == default && shrinkageForces == default)
        {
            chain.Differential = history;
            return null;
        }

        var (creepStrain, creepCurvature) = trial.Rigidity.Solve(creepForces);
        var (shrinkageStrain, shrinkageCurvature) = trial.Rigidity.Solve(shrinkageForces);
        var strain = creepStrain + shrinkageStrain;
        var curvature_perMm = creepCurvature + shrinkageCurvature;

        var values = new double[_layout.Count];
        var slopes = new double[_layout.Count];
        var held = (double[])history.OpeningValues.Clone();
        var heldSlopes = (double[])history.OpeningSlopes.Clone();
        for (var i = 0; i < present.Fibres; i++)
        {
            var modulus = moduli[concreteOf[i]];
            values[i] = trial.Active[i]
                ? modulus * (strain - _layout.Y_mm[i] * curvature_perMm) - creptValues[i] - shrunkValues[i]
                : -held[i];
            slopes[i] = trial.Active[i] ? -modulus * curvature_perMm - creptSlopes[i] : -heldSlopes[i];
            held[i] += values[i];
            heldSlopes[i] += slopes[i];
        }

        // A curvature change from a pair of differential forces, added onto the one accumulated before.
        CalcValue<ReciprocalLength>? Added(CalcValue<ReciprocalLength>? before, Forces forces, string part, string cause)
        {
            if (forces == default)
                return before;
            var (E, S, I) = rigidity;
            var axial = Expr.Var(new SymbolDef("N", "diff," + part + tag, true).Indexed(k), forces.N, "N") with { Label = $"axial force of the {cause}" };
            var moment = Expr.Var(new SymbolDef("M", "diff," + part + tag, true).Indexed(k), forces.M, "N·mm") with { Label = $"moment of the {cause}" };
            var change = Expr.Step(new SymbolDef("\\Delta\\kappa", "diff," + part + tag, true).Indexed(k),
                (S * axial + E * moment) / (E * I - S * S),
                $"Curvature change from the {cause}",
                UnitConversion.PerMillimetre_to_PerMetre);
            return Accumulated(before, change, new SymbolDef("\\kappa", "diff," + part + tag, true).Indexed(k),
                $"Curvature from the {cause}, accumulated");
        }

        var curvatures = gradual
            ? history.Curvatures with
            {
                Creep = Added(history.Curvatures.Creep, creepForces, "cr", "creep of the differential shrinkage stresses"),
                Shrinkage = Added(history.Curvatures.Shrinkage, shrinkageForces, "cs", "shrinkage of the later concretes beyond the section's own"),
            }
            : history.Curvatures with
            {
                Sudden = Added(history.Curvatures.Sudden, creepForces, "el", "differential shrinkage stresses the cracks release"),
            };
        chain.Differential = new DifferentialHistory(held, heldSlopes, curvatures);
        return new StressField.PerFibre(_layout, values, slopes);
    }

    /// <summary>
    /// The rigidities as report variables: axial in N, coupling in N·mm and flexural in N·mm², about the reference axis;
    /// age-adjusted where the concrete is taken at its effective modulus.
    /// </summary>
    private static (Var E, Var S, Var I) RigidityVars(Rigidity rigidity, string tag, int k, bool ageAdjusted)
    {
        var adjusted = ageAdjusted ? ",eff" : "";
        var kind = ageAdjusted ? "age-adjusted " : "";
        return (
            Expr.Var(new SymbolDef("R", "A" + adjusted + tag, true).Indexed(k), rigidity.RA, "N") with { Label = kind + "axial rigidity" },
            Expr.Var(new SymbolDef("R", "B" + adjusted + tag, true).Indexed(k), rigidity.RB, "N·mm") with { Label = kind + "coupling rigidity" },
            Expr.Var(new SymbolDef("R", "I" + adjusted + tag, true).Indexed(k), rigidity.RI, "N·mm²") with { Label = kind + "flexural rigidity" });
    }

    /// <summary>
    /// The strain and curvature a pair of forces gives on the rigidities: ε = (RI·N + RB·M)/(RA·RI − RB²) and
    /// κ = (RB·N + RA·M)/(RA·RI − RB²), the curvature turned from per millimetre to per metre.
    /// </summary>
    private static (StepExpr Strain, StepExpr Curvature) PlaneIncrement((Var E, Var S, Var I) rigidity, NamedExpr axial,
        NamedExpr moment, string tag, int k, string description)
    {
        var (E, S, I) = rigidity;
        var determinant = E * I - S * S;
        return (
            Expr.Step(new SymbolDef("\\Delta\\varepsilon", "r," + tag, true).Indexed(k), (I * axial + S * moment) / determinant,
                description + ": strain at the reference axis", UnitConversion.Dimensionless),
            Expr.Step(new SymbolDef("\\Delta\\kappa", tag, true).Indexed(k), (S * axial + E * moment) / determinant,
                description + ": curvature", UnitConversion.PerMillimetre_to_PerMetre));
    }

    /// <summary>
    /// A part of the strain plane with a change added; with nothing before, the change alone.
    /// </summary>
    private static StrainPlane Accumulate(StrainPlane? before, StepExpr strain, StepExpr curvature, string tag, int k)
    {
        if (before is null)
            return new StrainPlane(new CalcExpr(strain, 1), curvature.AsCalcValue<ReciprocalLength>());

        var cause = tag.Split(',')[0] switch
        {
            "el" => "the sudden changes",
            "cr" => "creep",
            "cs" => "shrinkage",
            "r" => "relaxation",
            _ => "the stage's changes",
        };
        return new StrainPlane(
            new CalcExpr(Expr.Step(new SymbolDef("\\varepsilon", "r," + tag, true).Indexed(k), before.AxialStrain.Expr + strain,
                $"Strain at the reference axis from {cause}", UnitConversion.Dimensionless), 1),
            Expr.Step(new SymbolDef("\\kappa", tag, true).Indexed(k), before.Curvature.Expr + curvature,
                $"Curvature from {cause}", UnitConversion.PerMetre).AsCalcValue<ReciprocalLength>());
    }

    /// <summary>The composite strain at the precast slab's centroid: each plane part's ε − y·κ there.</summary>
    private static CalcExpr SlabCentroidStrain(IEnumerable<StrainPlane?> parts, double centroid_m, int k)
    {
        var level = Expr.Var(new SymbolDef("y", "c,slab", true), centroid_m, "m") with { Label = "precast slab centroid level" };
        return new CalcExpr(Expr.Step(new SymbolDef("\\varepsilon", "c,slab", true).Indexed(k),
            Sum([.. parts.OfType<StrainPlane>().Select(part => part.AxialStrain.Expr - level * part.Curvature.Expr)]),
            "Composite strain at the precast slab centroid", UnitConversion.Dimensionless), 1);
    }

    /// <summary>The terms added up; no term gives zero.</summary>
    private static Expr Sum(IReadOnlyList<Expr> terms) =>
        terms.Count == 0 ? new Const(0) : terms.Skip(1).Aggregate(terms[0], (sum, term) => sum + term);

    /// <summary>The concrete each present fibre belongs to.</summary>
    private int[] ConcreteOf(Present present)
    {
        var concreteOf = new int[present.Fibres];
        for (var concrete = 0; concrete < present.Concretes; concrete++)
            for (var i = _layout.RangeStart(concrete); i < _layout.RangeEnd(concrete); i++)
                concreteOf[i] = concrete;
        return concreteOf;
    }

    /// <summary>A field's value and slope at each present fibre it covers, zero elsewhere and for no field.</summary>
    private (double[] Values, double[] Slopes) FieldValues(StressField? field, Present present)
    {
        var values = new double[_layout.Count];
        var slopes = new double[_layout.Count];
        if (field is null)
            return (values, slopes);
        var limit = Math.Min(present.Fibres, field.FibresCovered(_layout));
        for (var i = 0; i < limit; i++)
        {
            values[i] = field.ValueAt(_layout, i);
            slopes[i] = field.SlopeAt(_layout, i);
        }
        return (values, slopes);
    }

    /// <summary>
    /// Each present fibre's free strain as a stress at its concrete's modulus: E·(Σ Δφ_j·σ_j / E_ref + Δε_cs), σ_j the
    /// stress of increment j there.
    /// </summary>
    private (double[] Values, double[] Slopes) FreeStresses(Chain chain, Present present, int[] concreteOf, double[] moduli,
        double[][] creep, double[] shrinkage)
    {
        var fields = chain.Increments.Select(increment => FieldValues(increment.Field, present)).ToArray();
        var values = new double[_layout.Count];
        var slopes = new double[_layout.Count];
        for (var i = 0; i < present.Fibres; i++)
        {
            var concrete = concreteOf[i];
            double stress = 0, slope = 0;
            for (var index = 0; index < Math.Min(creep[concrete].Length, fields.Length); index++)
            {
                stress += creep[concrete][index] * fields[index].Values[i];
                slope += creep[concrete][index] * fields[index].Slopes[i];
            }
            values[i] = moduli[concrete] * (stress / ReferenceOf(concrete) + shrinkage[concrete]);
            slopes[i] = moduli[concrete] * slope / ReferenceOf(concrete);
        }
        return (values, slopes);
    }

    /// <summary>
    /// The rigidities of the active fibres, each at its concrete's modulus, with the rebar, the bonded tendons and the
    /// rebar of each later concrete present at their own.
    /// </summary>
    private Rigidity RigidityOf(Present present, int[] concreteOf, double[] moduli, bool[] bonded, bool[] active)
    {
        double ra = 0, rb = 0, ri = 0;

        void Add(double modulus, double area_mm2, double y_mm, double ownI_mm4)
        {
            ra += modulus * area_mm2;
            rb += modulus * area_mm2 * y_mm;
            ri += modulus * (area_mm2 * y_mm * y_mm + ownI_mm4);
        }

        for (var i = 0; i < present.Fibres; i++)
            if (active[i])
                Add(moduli[concreteOf[i]], _layout.Area_mm2[i], _layout.Y_mm[i], _layout.OwnI_mm4[i]);
        foreach (var layer in Section.Rebar)
            Add(layer.Es_MPa, layer.Area_m2 * 1e6, layer.Y_m * 1000, 0);
        for (var index = 0; index < Section.Tendons.Length; index++)
            if (bonded[index])
                Add(Section.Tendons[index].Ep_MPa, Section.Tendons[index].Area_m2 * 1e6, Section.Tendons[index].Y_m * 1000, 0);
        for (var later = 0; later < present.Concretes - 1; later++)
            foreach (var layer in Section.LaterConcretes[later].Rebar)
                Add(layer.Es_MPa, layer.Area_m2 * 1e6, layer.Y_m * 1000, 0);

        return new Rigidity(ra, rb, ri);
    }

    /// <summary>Each increment's resultant over the active fibres of each present concrete.</summary>
    private Forces[][] IncrementResultants(Chain chain, Present present, bool[] active)
    {
        var fields = chain.Increments.Select(increment => FieldValues(increment.Field, present)).ToArray();
        return [.. Enumerable.Range(0, present.Concretes).Select(concrete => fields
            .Select(field => Resultant(field.Values, field.Slopes, i => active[i], _layout.RangeStart(concrete), _layout.RangeEnd(concrete)))
            .ToArray())];
    }

    /// <summary>Each present concrete's active area (as N) and its first moment about the reference axis (as M).</summary>
    private Forces[] ActiveAreas(Present present, bool[] active) =>
        [.. Enumerable.Range(0, present.Concretes).Select(concrete =>
        {
            double area = 0, firstMoment = 0;
            for (var i = _layout.RangeStart(concrete); i < _layout.RangeEnd(concrete); i++)
                if (active[i])
                {
                    area += _layout.Area_mm2[i];
                    firstMoment += _layout.Area_mm2[i] * _layout.Y_mm[i];
                }
            return new Forces(area, firstMoment);
        })];

    private sealed partial class Chain
    {
        /// <summary>
        /// On a composite section, the curvature with the differential shrinkage taken out of the prestress (what cracks
        /// release), creep and shrinkage parts and given its own part; otherwise the curvature as it is.
        /// </summary>
        private CurvatureByCause SplitDifferential(CurvatureByCause curvature, DifferentialCurvatures? differential, bool hasComposite, int k)
        {
            if (!hasComposite || differential is null)
                return curvature;

            var state = new StepState { k = k };
            var parts = new[] { differential.Sudden, differential.Creep, differential.Shrinkage }
                .Where(part => part.HasValue).Select(part => part!.Value.Expr).ToList();
            var symbol = new SymbolDef("\\kappa", "diff" + Kind.Tag, true).Indexed(k);
            return curvature with
            {
                Prestress = SplitCurvature(curvature.Prestress, differential.Sudden, PartOf(curvature.Prestress, k), ref state),
                Creep = SplitCurvature(curvature.Creep, differential.Creep, PartOf(curvature.Creep, k), ref state),
                Shrinkage = SplitCurvature(curvature.Shrinkage, differential.Shrinkage, PartOf(curvature.Shrinkage, k), ref state),
                DifferentialShrinkage = parts.Count == 0
                    ? Zero(symbol)
                    : Expr.Step(symbol, Sum(parts),
                        "Curvature from differential shrinkage between the later concretes and the section's own, including the creep of its stresses",
                        UnitConversion.PerMetre).AsCalcValue<ReciprocalLength>(),
            };
        }

        /// <summary>The subscript of a total's composite part: the total's own, its stage index dropped, marked ",c".</summary>
        private static string PartOf(CalcValue<ReciprocalLength> total, int k)
        {
            var subscript = ((NamedExpr)total.Expr).Symbol.Subscript ?? "";
            var index = "," + k.ToString(CultureInfo.InvariantCulture);
            return (subscript.EndsWith(index, StringComparison.Ordinal) ? subscript[..^index.Length] : subscript) + ",c";
        }
    }
}
