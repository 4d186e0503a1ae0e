using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public sealed class ToppedSection
{
    private ToppedSection(
        PrestressedSection slab,
        PrestressedSection composite,
        ImmutableArray<CPGeom> topping)
    {
        Slab = slab;
        Composite = composite;
        Topping = topping;
    }

    /// <summary>The slab alone, with no topping on it.</summary>
    public PrestressedSection Slab { get; }

    /// <summary>The section after the topping has cured into it: the slab with the topping's
    /// concrete and its bars added.</summary>
    public PrestressedSection Composite { get; }

    /// <summary>The parts of <see cref="Composite"/> cast on the slab: its concrete, and the
    /// reinforcement among them.</summary>
    public ImmutableArray<CPGeom> Topping { get; }

    /// <summary>The topping's concrete.</summary>
    public IEnumerable<CPGeom> ToppingConcrete =>
        Topping.Where(g => g.Material is Concrete);

    /// <summary>The topping's bars.</summary>
    public IReadOnlyList<RebarGeometry> ToppingBars
    {
        get
        {
            // A bar belongs to the topping when its geometry is one of the topping's pieces,
            // matched through Contains on the stored array.
            return [.. Composite.LumpedReinforcementGeometries
                .Where(b => Topping.Contains(b.Geom))];
        }
    }

    /// <summary>How long the interface is: where the topping meets the slab, along it.</summary>
    public Length InterfaceWidth { get; private init; }

    /// <summary>
    /// Couples a slab to the topping cast on it. The topping must hold concrete, no prestressing
    /// strand, and share a joint with the slab's concrete.
    /// </summary>
    public static ToppedSection Cast(PrestressedSection slab, IReadOnlyList<CPGeom> topping)
    {
        // At least one piece must be concrete. Bars alone cannot form a topping.
        if (!topping.Any(g => g.Material is Concrete))
        {
            throw new SectionConstructionException(
                "A topping holds concrete: the pieces cast on the slab hold none.", nameof(ToppedSection));
        }

        if (topping.Any(g => g.Material is SteelStrand))
        {
            throw new SectionConstructionException(
                "A topping holds no prestressing strand: its strands would be stressed on the "
                + "composite, which the staged reading never prices.", nameof(ToppedSection));
        }

        // The length of boundary the topping's concrete shares with the slab's concrete.
        var joint = topping.Where(g => g.Material is Concrete).Sum(piece => slab
            .ConcreteGeometries.Sum(precast => piece.Polygon.Boundary
                .Intersection(precast.Polygon.Boundary).Length));
        if (joint <= 0)
        {
            throw new SectionConstructionException(
                "A topping is cast against the slab's top: these pieces share no joint with it.",
                nameof(ToppedSection));
        }

        return new ToppedSection(
            slab,
            slab.WithToppingCastOn(topping),
            [.. topping])
        {
            InterfaceWidth = Length.FromMeters(joint)
        };
    }

    /// <summary>
    /// The stress increment the composite's elastic plane under <paramref name="composite"/> gives
    /// the slab's concrete at <paramref name="location"/>.
    /// </summary>
    public Pressure SlabConcreteIncrementAt(Point location, ElasticActions composite)
    {
        var compositePlane = new ElasticStrainPlane(
            composite.N,
            composite.M_x,
            composite.M_y,
            Composite.ElasticProps.EA,
            Composite.ElasticProps.ReferencePoint,
            Composite.ElasticProps.EI_xx,
            Composite.ElasticProps.EI_yy,
            Composite.ElasticProps.EI_xy);

        // Only the composite increment is read here: no slab-alone case and no prestressing. It is
        // read with the first slab piece's concrete.
        return StressFieldRules.ElasticIncrement(
            new StrainField(compositePlane.StrainAt))(
            location,
            Slab.ConcreteGeometries.First().Material);
    }

    /// <summary>The two incremental rules of the topped section. Under case I the slab alone carries
    /// <paramref name="slabAlone"/> on its uncracked plane; under case II the composite carries the
    /// increment <paramref name="composite"/> on top of it.
    /// <para><paramref name="prestressShare"/> scales the slab's prestressing in both.</para></summary>
    private (StressFieldRule ConditionI, StressFieldRule ConditionII) Conditions(
        ElasticActions slabAlone,
        ElasticActions composite,
        double prestressShare)
    {
        var slabPlane = Slab.UncrackedStrainPlane(
            slabAlone.N, slabAlone.M_x, slabAlone.M_y, prestressShare);
        // The composite increment plane is built on top of the slab's own strain field, so case II
        // starts from case I's strains.
        var compositePlane = Composite.IncrementPlaneUnder(
            composite.N, composite.M_x, composite.M_y, new StrainField(slabPlane.StrainAt), prestressShare);

        return (
            Slab.LinearElasticStressFieldRule(new StrainField(slabPlane.StrainAt)),
            StressFieldRules.ElasticIncrement(new StrainField(compositePlane.StrainAt)));
    }

    /// <summary>
    /// The carried field recast relative to the stresses the sustained actions give: the slab's
    /// concrete relative to both cases, the topping's concrete relative to case II, and steel
    /// relative to case II plus, at or below the topping's underside, case I.
    /// </summary>
    public IDifferentialShrinkageStress RebaseOn(
        ElasticActions slabAlone,
        ElasticActions composite,
        IDifferentialShrinkageStress carried)
    {
        var (conditionI, conditionII) = Conditions(slabAlone, composite, prestressShare: 1);
        var slabTop = ToppingConcrete.SelectMany(piece => piece.Points)
            .Min(point => point.Y);
        var concrete = ToppingConcrete.First().Material;

        return new CarriedStress(
            point => RelativeTo(carried.SlabConcreteAt(point),
                conditionI(point, SlabConcrete) + conditionII(point, SlabConcrete)),
            point => RelativeTo(carried.ToppingConcreteAt(point), conditionII(point, concrete)),
            (point, steel) => RelativeTo(
                carried.SteelAt(point, steel),
                (point.Y <= slabTop ? conditionI(point, OwnSteelAt(point, steel)) : Pressure.Zero)
                    + conditionII(point, steel)));
    }

    /// <summary>A strand's steel read as the material of the slab's bonded strand nearest the
    /// point; any other steel as it is.</summary>
    private IMaterial OwnSteelAt(Point location, IMaterial steel)
    {
        if (steel is not SteelStrand)
        {
            return steel;
        }

        var nearest = Slab.BondedStrandGeometries.MinBy(strand =>
            Math.Pow((strand.Centroid.X - location.X).Meters, 2)
            + Math.Pow((strand.Centroid.Y - location.Y).Meters, 2));
        return nearest.Material;
    }

    /// <summary>
    /// The carried stress less the reference stress of the sustained actions, as a named
    /// calculation step.
    /// </summary>
    private static CalcValue<Pressure> RelativeTo(CalcValue<Pressure> carried, Pressure reference)
    {
        const string beforeTheCasting = "σ_hist";
        var transition = carried.Expr
            - (Expr.Var("σ_ref", reference.Megapascals, "MPa")
                with { Label = "reference stress from the sustained actions" });

        return Expr.Step(
                beforeTheCasting,
                transition,
                "Stress carried by the member relative to its sustained loading reference",
                UnitConversion.Megapascals)
            .AsCalcValue<Pressure>();
    }

    /// <summary>
    /// The composite's section properties with the slab's concrete weighted by
    /// <paramref name="slabModulus"/>, the topping's by <paramref name="toppingModulus"/> and every
    /// other material by its own modulus, located from the weighted centroid.
    /// </summary>
    public AgeAdjustedComposite AgeAdjusted(Pressure slabModulus, Pressure toppingModulus)
    {
        // Weighting by modulus makes the "area" an axial stiffness in Pa·m², which is newtons. For
        // example, 0.1 m² at 30 GPa gives 3e9 N.
        Func<CPGeom, double> concreteModulus = g => g.Material is Concrete
            ? (Topping.Contains(g) ? toppingModulus : slabModulus).Pascals
            : g.Material.ElasticModulus.Pascals;
        var (area, staticX, staticY) = Services.SectionPropertyCalculator
            .CalculateFirstMoments(Composite.AllGeometries, concreteModulus);
        // The x centroid comes from the first moment about y, hence the swapped order.
        var (xCentroid, yCentroid) = Services.SectionPropertyCalculator
            .CalculateCentroid(staticY, staticX, area);
        var (iGlobalX, iGlobalY, iGlobalXY) = Services.SectionPropertyCalculator
            .CalculateGlobalSecondMoments(Composite.AllGeometries, concreteModulus);
        var (i11, i22, i12) = Services.SectionPropertyCalculator.TransferToCentroidal(
            iGlobalX, iGlobalY, iGlobalXY, staticX, staticY, area);

        return new AgeAdjustedComposite(
            Force.FromNewtons(area),
            new Point(xCentroid, yCentroid),
            i11,
            i22,
            i12,
            ConcretePart.Of(Composite.ConcreteGeometries.Where(g => !Topping.Contains(g))),
            ConcretePart.Of(ToppingConcrete));
    }

    /// <summary>
    /// Every fibre's stress where the slab carries <paramref name="slabAlone"/> and the composite
    /// carries <paramref name="composite"/>, with the stresses <paramref name="shrinkage"/> carries.
    /// </summary>
    public StagedStresses UncrackedUnder(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage)
        => UncrackedUnder(slabAlone, composite, shrinkage, prestressShare: 1);

    /// <summary>
    /// <paramref name="prestressShare"/> scales the slab's prestressing in both cases.
    /// </summary>
    public StagedStresses UncrackedUnder(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        double prestressShare)
    {
        var (conditionI, conditionII) = Conditions(slabAlone, composite, prestressShare);

        var (strands, bars) = AtTheSteel(
            Slab.LumpedReinforcementGeometries,
            Slab.BondedStrandGeometries,
            conditionI,
            conditionII,
            shrinkage);
        // Topping bars carry nothing under case I, since they were not yet cast. Only case II and
        // their shrinkage reach them.
        var (_, casting) = AtTheSteel(ToppingBars, [], NotYetCast, conditionII, shrinkage);

        return new StagedStresses(
            AtTheCorners(Slab.ConcreteGeometries, conditionI, conditionII, shrinkage.SlabConcreteAt),
            AtTheCorners(ToppingConcrete, NotYetCast, conditionII, shrinkage.ToppingConcreteAt),
            strands,
            [.. bars, .. casting]);
    }

    /// <summary>The slab's concrete stress at <paramref name="location"/> under both cases, with
    /// its carried shrinkage stress.</summary>
    public StagedStress SlabConcreteAt(
        Point location, ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage)
    {
        var slabConcrete = SlabConcrete;
        var (conditionI, conditionII) = Conditions(slabAlone, composite, prestressShare: 1);

        return new StagedStress(
            location,
            conditionI(location, slabConcrete),
            conditionII(location, slabConcrete),
            shrinkage.SlabConcreteAt(location));
    }

    /// <summary>The actions on the slab alone that give its concrete the same stresses as both
    /// cases and the carried shrinkage together.</summary>
    public ElasticActions SlabEquivalentOf(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        double prestressShare)
    {
        var (conditionI, conditionII) = Conditions(slabAlone, composite, prestressShare);
        var concrete = SlabConcrete;

        // The target includes the carried shrinkage, so it need not be planar. The equivalent
        // actions match it at three corners.
        return SlabActionsFor(p =>
            conditionI(p, concrete) + conditionII(p, concrete) + shrinkage.SlabConcreteAt(p).Value);
    }

    /// <summary>
    /// The share of the slab's prestressing at which the slab's worst fibre reaches
    /// <paramref name="f_ct"/>: uncracked without prestressing, cracked even at full prestressing,
    /// or the share reached together with that fibre's staged stress and the change the
    /// prestressing makes to it.
    /// </summary>
    public PrestressShareAtTensileStrength ShareOfPrestressAtTensileStrength(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        Pressure f_ct)
    {
        // The prestressing is read by running the two cases with no prestressing and with all of
        // it, then subtracting. That treats each fibre's stress as linear in the share, which the
        // interpolation below relies on.
        var (withoutI, withoutII) = Conditions(slabAlone, composite, prestressShare: 0);
        var (fullI, fullII) = Conditions(slabAlone, composite, prestressShare: 1);

        // The fibre's stress without the prestressing, and the change the full prestressing
        // makes to it.
        var withoutPrestressing = Slab.ConcreteGeometries.SelectMany(g => g.Points.Select(p =>
            new StagedFibreUnderPrestress(
                new StagedStress(p, withoutI(p, g.Material), withoutII(p, g.Material), shrinkage.SlabConcreteAt(p)),
                (fullI(p, g.Material) - withoutI(p, g.Material)) + (fullII(p, g.Material) - withoutII(p, g.Material))))).ToList();

        // With no prestressing the worst fibre already sits at or below f_ct, so no share is
        // needed and the search stops here.
        var atZero = withoutPrestressing.Max(f => f.Without.Total);
        if (atZero <= f_ct)
        {
            return new PrestressShareAtTensileStrength.UncrackedWithoutPrestress(atZero);
        }

        // Only fibres the prestressing relieves (Change < 0) can be brought down to f_ct. For
        // example, without 3 MPa, f_ct 2 MPa and Change −4 MPa gives a share of (3 − 2)/4 = 0.25.
        var crossings = withoutPrestressing
            .Where(f => f.Change < Pressure.Zero)
            .Select(f => ((f.Without.Total - f_ct) / -f.Change, f))
            .ToList();
        // Fibres the prestressing loads (Change > 0) cap the share: past (f_ct − without)/Change
        // they cross f_ct themselves. With no such fibre there is no cap, so the value is +∞.
        var upToFullPrestress = withoutPrestressing
            .Where(f => f.Change > Pressure.Zero)
            .Select(f => (f_ct - f.Without.Total) / f.Change)
            .DefaultIfEmpty(double.PositiveInfinity)
            .Min();
        // A fibre over f_ct that the prestressing does not relieve stays cracked at every share.
        var crackedBeyond = withoutPrestressing.Any(f => f.Change >= Pressure.Zero && f.Without.Total > f_ct);

        // Every relieved fibre must come under f_ct, so the largest share among them governs.
        var atStrength = crossings.Count == 0 ? default : crossings.MaxBy(s => s.Item1);

        // The governing share must fit below both the cap from the loaded fibres and the full
        // prestressing (1). Otherwise the result is the worst fibre at full prestressing.
        if (crackedBeyond || crossings.Count == 0 || atStrength.Item1 > Math.Min(upToFullPrestress, 1))
        {
            return new PrestressShareAtTensileStrength.CracksAtFullPrestress(
                withoutPrestressing.Max(f => f.Without.Total + f.Change));
        }

        return new PrestressShareAtTensileStrength.ReachedUnderStagedStresses(
            atStrength.Item1, atStrength.Item2.Without, -atStrength.Item2.Change);
    }

    /// <summary>
    /// The cracking state at the scale of the moments at which the first fibre reaches its tensile
    /// strength, or null where no such scale lies within the actions or a fibre already beyond its
    /// strength is not relieved by them.
    /// </summary>
    public ToppedCrackingState? CrackingStateUnder(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        Pressure slabTensileStrength, Pressure toppingTensileStrength, double prestressShare)
    {
        // Zeroing the moments leaves the axial and shrinkage part. Each fibre's stress is then
        // axial + scale·(full − axial), linear in the scale of the moments.
        var axialOnly = UncrackedUnder(
            slabAlone with { M_x = Torque.Zero, M_y = Torque.Zero },
            composite with { M_x = Torque.Zero, M_y = Torque.Zero },
            shrinkage,
            prestressShare);
        var full = UncrackedUnder(slabAlone, composite, shrinkage, prestressShare);

        // Both runs build their corners from the same geometries in the same order, so Zip pairs
        // each fibre with itself.
        var fibres = axialOnly.Slab.Zip(full.Slab)
            .Select(p => (Axial: p.First.Stress.Total, Full: p.Second.Stress.Total, Strength: slabTensileStrength, InTheTopping: false))
            .Concat(axialOnly.Topping.Zip(full.Topping)
                .Select(p => (Axial: p.First.Stress.Total, Full: p.Second.Stress.Total, Strength: toppingTensileStrength, InTheTopping: true)));

        double? crossing = null;
        var relieved = 0.0;
        var inTheTopping = false;
        foreach (var (axial, atFull, strength, topping) in fibres)
        {
            var fromMoments = atFull - axial;
            // A fibre already at or over its strength under the axial part alone must be brought
            // back under it by the moments. Otherwise no scale leaves it uncracked, and the method
            // returns null.
            if (axial >= strength)
            {
                if (fromMoments >= Pressure.Zero)
                {
                    return null;
                }

                // This is the scale at which the moments bring that fibre back to its strength.
                // For example, axial 3 MPa, strength 2 MPa and moments −4 MPa give (3 − 2)/4 =
                // 0.25. The largest such scale over all fibres is kept.
                relieved = Math.Max(relieved, (axial - strength) / -fromMoments);
            }
            else if (fromMoments > Pressure.Zero)
            {
                // This is the scale at which the fibre rises to its strength. For example, axial 1
                // MPa, strength 2 MPa and moments +4 MPa give 0.25. The smallest over all fibres
                // is the first crack.
                var atStrength = (strength - axial) / fromMoments;
                if (crossing is null || atStrength < crossing)
                {
                    crossing = atStrength;
                    inTheTopping = topping;
                }
            }
        }

        // No state is returned when no fibre is driven up to its strength, when some fibre needs
        // more than the full moments to be relieved, or when the first crack comes no later than
        // the last relief.
        if (crossing is not { } scale || relieved > 1 || scale <= relieved)
        {
            return null;
        }

        // With concrete cast after stressing or grout, the response is not linear in the moments.
        // The linear scale above then only seeds a search on the actual stresses.
        if (!Slab.CastAfterStressing.IsEmpty || !Composite.Grout.IsEmpty)
        {
            (scale, inTheTopping) = ScaleAtTensileStrength(
                slabAlone, composite, shrinkage, slabTensileStrength, toppingTensileStrength, prestressShare, scale);
        }

        return StateAt(slabAlone, composite, shrinkage, prestressShare, scale, inTheTopping);
    }

    /// <summary>
    /// The cracking state under the full actions, the crack in whichever concrete stands nearer
    /// its tensile strength.
    /// </summary>
    public ToppedCrackingState StateUnderTheCase(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        Pressure slabTensileStrength, Pressure toppingTensileStrength, double prestressShare)
    {
        var stresses = UncrackedUnder(slabAlone, composite, shrinkage, prestressShare);
        // Each concrete is compared by its worst fibre's stress over its own strength. A tie
        // leaves the crack in the slab.
        var slabRatio = stresses.Slab.Max(f => f.Stress.Total / slabTensileStrength);
        var toppingRatio = stresses.Topping.Max(f => f.Stress.Total / toppingTensileStrength);

        return StateAt(slabAlone, composite, shrinkage, prestressShare, 1, toppingRatio > slabRatio);
    }

    /// <summary>
    /// The cracking state with the moments scaled by <paramref name="scale"/>: the crack reaches
    /// the topping where it starts there or the slab is in tension at the interface; otherwise it
    /// stays in the slab, read under the slab's equivalent actions.
    /// </summary>
    private ToppedCrackingState StateAt(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        double prestressShare, double scale, bool crackInTheTopping)
    {
        var crackingI = Scaled(slabAlone, scale);
        var crackingII = Scaled(composite, scale);
        var stresses = UncrackedUnder(crackingI, crackingII, shrinkage, prestressShare);
        var (conditionI, conditionII) = Conditions(crackingI, crackingII, prestressShare);
        var slabConcrete = SlabConcrete;
        // The cracked solve runs only if a strand's cracked stress is asked for through
        // StrandStressOf.
        var inTheCrack = new Lazy<StagedCrackedState>(() => CrackedUnder(crackingI, crackingII, shrinkage, prestressShare));

        // Each strand's second stress is its staged stress less E_p times the slab concrete's
        // strain at the strand's centroid. That strain is the stress of both cases over the
        // concrete's modulus, plus the carried shrinkage strain.
        IReadOnlyList<StrandStress> crackedStrands = [.. Slab.BondedStrandGeometries
            .Zip(stresses.Strands)
            .Select(t => new StrandStress(
                t.First,
                t.Second.Stress.Total,
                t.Second.Stress.Total - t.First.Material.ElasticModulus
                    * ((conditionI(t.First.Centroid, slabConcrete) + conditionII(t.First.Centroid, slabConcrete))
                        / slabConcrete.ElasticModulus + shrinkage.SlabConcreteStrainAt(t.First.Centroid, slabConcrete.ElasticModulus))))];

        Pressure StrandStressOf(StrandGeometry strand) => inTheCrack.Value.Strands.GetStress(strand.Geom);

        // The interface is taken as the lowest Y among the topping concrete's corners.
        var interfaceY = ToppingConcrete.SelectMany(g => g.Points).Min(p => p.Y.Meters);

        // A slab fibre at the interface (within 1e-9 m) in tension also sends the crack into the
        // topping, not only a crack that starts there.
        if (crackInTheTopping
            || stresses.Slab.Any(f => f.Stress.Location.Y.Meters >= interfaceY - 1e-9 && f.Stress.Total > Pressure.Zero))
        {
            var toppingConcrete = ToppingConcrete.First().Material;
            return new ToppedCrackingState.ReachesTheTopping(
                PlaneThrough(
                    Slab.ConcreteGeometries.SelectMany(g => g.Points),
                    p => conditionI(p, slabConcrete) + conditionII(p, slabConcrete) + shrinkage.SlabConcreteAt(p).Value),
                PlaneThrough(
                    ToppingConcrete.SelectMany(g => g.Points),
                    p => conditionII(p, toppingConcrete) + shrinkage.ToppingConcreteAt(p).Value),
                crackInTheTopping,
                crackedStrands,
                StrandStressOf,
                stresses.Bars);
        }

        // A crack kept in the slab is read as the slab alone under actions that reproduce its
        // staged concrete stresses.
        var equivalent = SlabEquivalentOf(crackingI, crackingII, shrinkage, prestressShare);
        return new ToppedCrackingState.InTheSlab(new PrestressedCrackingState(
            equivalent.N, equivalent.M_x, equivalent.M_y, crackedStrands, StrandStressOf));
    }

    /// <summary>The plane of stress through three well-spread corners.</summary>
    private static ConcreteStressPlane PlaneThrough(IEnumerable<Point> corners, Func<Point, Pressure> stress)
    {
        var (constant, alongX, alongY) = FitPlane([.. corners], p => stress(p).Pascals);
        return new ConcreteStressPlane(Pressure.FromPascals(constant), alongX, alongY);
    }

    /// <summary>The plane a + b·x + c·y through a value at three corners: the first, the one
    /// farthest from it, and the one farthest off the line between those two.</summary>
    private static (double Constant, double AlongX, double AlongY) FitPlane(
        IReadOnlyList<Point> corners, Func<Point, double> value)
    {
        // Solving for the plane's constant and two slopes needs three points that span a triangle.
        // The farthest point from the first, then the point farthest off that line, keep the
        // system as far from singular as the corners allow.
        var p0 = corners[0];
        var p1 = corners.MaxBy(p => Math.Pow(p.X.Meters - p0.X.Meters, 2) + Math.Pow(p.Y.Meters - p0.Y.Meters, 2));
        var p2 = corners.MaxBy(p => Math.Abs(
            (p1.X.Meters - p0.X.Meters) * (p.Y.Meters - p0.Y.Meters)
            - (p1.Y.Meters - p0.Y.Meters) * (p.X.Meters - p0.X.Meters)));
        Point[] chosen = [p0, p1, p2];

        // Each row holds 1, x and y, with x and y in metres. The slopes therefore come out per
        // metre.
        var matrix = new double[3, 3];
        var values = new double[3];
        for (var row = 0; row < 3; row++)
        {
            matrix[row, 0] = 1;
            matrix[row, 1] = chosen[row].X.Meters;
            matrix[row, 2] = chosen[row].Y.Meters;
            values[row] = value(chosen[row]);
        }

        return SolveThree(matrix, values);
    }

    /// <summary>
    /// The staged cracked state: the composite's cracked plane under both cases' actions, each
    /// concrete at its own stress-free strain and the steel carrying its uncracked stress.
    /// </summary>
    public StagedCrackedState CrackedUnder(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage)
        => CrackedUnder(slabAlone, composite, shrinkage, prestressShare: 1);

    /// <summary>
    /// <paramref name="prestressShare"/> scales the slab's prestressing.
    /// </summary>
    public StagedCrackedState CrackedUnder(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        double prestressShare)
    {
        var conditionI = Slab.UncrackedRuleUnder(slabAlone.N, slabAlone.M_x, slabAlone.M_y, prestressShare);

        var concrete = Composite.ConcreteGeometries
            .Select(g => (Geom: g, StressFree: StressFreeStrainOf(
                g,
                Topping.Contains(g)
                    ? (Point p) => shrinkage.ToppingConcreteAt(p).Value
                    : (Point p) => conditionI(p, g.Material) + shrinkage.SlabConcreteAt(p).Value)))
            .ToList();

        var atCracking = UncrackedUnder(slabAlone, ElasticActions.None, shrinkage, prestressShare);

        // The part of the prestressing that the share leaves out is added back onto the slab's
        // actions.
        var (withheldN, withheldMx, withheldMy) = Slab.PrestressWithheld(prestressShare);
        var axial = slabAlone.N + withheldN;
        var slabConcrete = SlabConcrete;

        List<StagedSteel> steel = [.. atCracking.Strands, .. atCracking.Bars];
        var centroid = Slab.ElasticCentroid;
        var reference = Composite.ElasticProps.ReferencePoint;
        var castAfterStressing = ConcreteCastAfterStressing.OfEachConcrete(concrete);

        var (line, increment) = SelfConsistentCrackedSolver.SolveWithEachConcreteAtItsOwnStrain(
            Composite,
            steel.Select(s => s.Geom).ToList(),
            [.. steel.Select(s => new PrestressPointAction(s.Stress.Total * s.Geom.Area, s.Stress.Location))],
            castAfterStressing,
            axial + composite.N,
            composite.M_x + slabAlone.M_x + withheldMx - axial * (centroid.Y - reference.Y),
            composite.M_y + slabAlone.M_y + withheldMy - axial * (centroid.X - reference.X));

        var strandStresses = new ReinforcementStresses(
            atCracking.Strands.Select(s => new ReinforcementStress(s.Stress.Location, s.Stress.Total, s.Geom)));
        var compressed = castAfterStressing.CompressedCorners(increment);
        var depth = Length.Zero;
        // No compressed corner reads as uncracked, with depth zero. The early return below skips
        // the depth search.
        var uncracked = compressed.Count == 0;

        double StressFreeStrainAt(Point p) =>
            conditionI(p, slabConcrete).Pascals / slabConcrete.ElasticModulus.Pascals
            + shrinkage.SlabConcreteStrainAt(p, slabConcrete.ElasticModulus);

        // After the solve, each bar and strand keeps its uncracked stress less E times the
        // increment's strain at its location.
        ReinforcementStresses BeyondIncrement(IEnumerable<StagedSteel> group) =>
            new(group.Select(s => new ReinforcementStress(
                s.Stress.Location,
                s.Stress.Total - s.Geom.Material.ElasticModulus
                    * increment.StrainAt(s.Stress.Location.X.Meters, s.Stress.Location.Y.Meters),
                s.Geom)));

        var state = new StagedCrackedState(
            line.Theta, depth, uncracked, increment, concrete,
            BeyondIncrement(atCracking.Bars), BeyondIncrement(atCracking.Strands),
            strandStresses, StressFreeStrainAt);
        if (uncracked)
        {
            return state;
        }

        var (top, height) = ConcreteSection.CalculateExtremeFibre_Local(Composite.Points, line.Theta);
        var bottom = new Point(top.X, top.Y - height);
        // The extreme fibre with the larger concrete strain sets the side the depth is measured
        // from. Depth runs from that fibre to the farthest compressed corner, in axes turned by
        // the line's angle.
        var fromTheTop = state.ConcreteStrainAt(top.ToGlobal(line.Theta))
            >= state.ConcreteStrainAt(bottom.ToGlobal(line.Theta));
        var edge = fromTheTop
            ? compressed.Min(c => c.ToLocal(line.Theta).Y)
            : compressed.Max(c => c.ToLocal(line.Theta).Y);
        depth = fromTheTop ? top.Y - edge : edge - bottom.Y;

        return new StagedCrackedState(
            line.Theta, depth, uncracked, increment, concrete,
            state.Bars, state.Strands, strandStresses, StressFreeStrainAt);
    }

    /// <summary>The concrete's stress-free strain: the reference stress over the piece's modulus,
    /// fitted as a plane over its corners.</summary>
    private static StrainField StressFreeStrainOf(CPGeom piece, Func<Point, Pressure> referenceStress)
    {
        var modulus = piece.Material.ElasticModulus.Pascals;
        // Only three corners fix the plane. A reference stress that is not planar over the piece
        // is matched at those corners alone.
        var (constant, alongX, alongY) = FitPlane(piece.Points, p => referenceStress(p).Pascals / modulus);
        return new StrainField((x, y) => constant + alongX * x + alongY * y);
    }

    /// <summary>
    /// The scale of the moments at which the largest excess over the tensile strengths vanishes,
    /// and whether that fibre lies in the topping.
    /// </summary>
    private (double Scale, bool InTheTopping) ScaleAtTensileStrength(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage,
        Pressure slabTensileStrength, Pressure toppingTensileStrength, double prestressShare,
        double linearReach)
    {
        IEnumerable<(double Excess, bool InTheTopping)> Excesses(double scale)
        {
            var stresses = UncrackedUnder(Scaled(slabAlone, scale), Scaled(composite, scale), shrinkage, prestressShare);
            return stresses.Slab.Select(f => ((f.Stress.Total - slabTensileStrength).Pascals, false))
                .Concat(stresses.Topping.Select(f => ((f.Stress.Total - toppingTensileStrength).Pascals, true)));
        }

        double MaxExcess(double scale) => Excesses(scale).Max(e => e.Excess);

        var (governs, scale) = PrestressedSection.ScaleWhereTheExcessVanishes(
            MaxExcess, slabTensileStrength, linearReach);
        if (!governs)
        {
            // Only the moments are scaled, so the reported axial force is the unscaled sum.
            throw PrestressedSection.GroutCrackingDidNotSettle(
                slabAlone.N + composite.N,
                (slabAlone.M_x + composite.M_x) * scale,
                (slabAlone.M_y + composite.M_y) * scale);
        }

        return (scale, Excesses(scale).MaxBy(e => e.Excess).InTheTopping);
    }

    /// <summary>The actions with their moments scaled.</summary>
    private static ElasticActions Scaled(ElasticActions actions, double scale)
        => actions with { M_x = actions.M_x * scale, M_y = actions.M_y * scale };

    /// <summary>
    /// Every piece of slab concrete is read with the first piece's material.
    /// </summary>
    private IMaterial SlabConcrete => Slab.ConcreteGeometries.First().Material;

    /// <summary>
    /// The actions on the slab alone whose uncracked rule meets <paramref name="target"/> at three
    /// well-spread corners of its concrete; cast-after-stressing, refined by Newton steps.
    /// </summary>
    private ElasticActions SlabActionsFor(Func<Point, Pressure> target)
    {
        var corners = Slab.ConcreteGeometries.SelectMany(g => g.Points).ToList();
        var p0 = corners[0];
        var p1 = corners.MaxBy(p => Math.Pow(p.X.Meters - p0.X.Meters, 2) + Math.Pow(p.Y.Meters - p0.Y.Meters, 2));
        var p2 = corners.MaxBy(p => Math.Abs(
            (p1.X.Meters - p0.X.Meters) * (p.Y.Meters - p0.Y.Meters)
            - (p1.Y.Meters - p0.Y.Meters) * (p.X.Meters - p0.X.Meters)));
        Point[] points = [p0, p1, p2];
        var concrete = SlabConcrete;
        // The uncracked rule is matched at three corners only. This gives three equations for N,
        // M_x and M_y.
        var goal = points.Select(p => target(p).Pascals).ToArray();
        // The stresses are sampled at unit steps of 1 kN and 1 kN·m. The solved values are
        // therefore counts of those units.
        var unitForce = Force.FromKilonewtons(1);
        var unitMoment = Torque.FromKilonewtonMeters(1);

        double[] StressesUnder(Force n, Torque mx, Torque my)
        {
            var rule = Slab.UncrackedRuleUnder(n, mx, my);
            return points.Select(p => rule(p, concrete).Pascals).ToArray();
        }

        (double, double, double) StepAround(Func<Force, Torque, Torque, double[]> around)
        {
            // Each column is the stress change a unit of one action makes. For a linear rule this
            // is exact, so one step from zero solves the system.
            var origin = around(Force.Zero, Torque.Zero, Torque.Zero);
            var underN = around(unitForce, Torque.Zero, Torque.Zero);
            var underMx = around(Force.Zero, unitMoment, Torque.Zero);
            var underMy = around(Force.Zero, Torque.Zero, unitMoment);
            var matrix = new double[3, 3];
            var rhs = new double[3];
            for (var row = 0; row < 3; row++)
            {
                matrix[row, 0] = underN[row] - origin[row];
                matrix[row, 1] = underMx[row] - origin[row];
                matrix[row, 2] = underMy[row] - origin[row];
                rhs[row] = goal[row] - origin[row];
            }

            return SolveThree(matrix, rhs);
        }

        var (forceUnits, momentXUnits, momentYUnits) = StepAround(StressesUnder);
        var actions = new ElasticActions(unitForce * forceUnits, unitMoment * momentXUnits, unitMoment * momentYUnits);
        // Without concrete cast after stressing the rule is linear, so the single step above
        // already meets the goal.
        if (Slab.CastAfterStressing.IsEmpty)
        {
            return actions;
        }

        // The tolerance is relative to the largest goal stress, with a 1e-6 Pa floor for goals
        // near zero. For example, a largest goal of 5 MPa gives 1e-9·5e6 + 1e-6 ≈ 0.005 Pa.
        var tolerance = 1e-9 * goal.Max(v => Math.Abs(v)) + 1e-6;
        for (var attempt = 1; attempt <= 200; attempt++)
        {
            var reached = StressesUnder(actions.N, actions.M_x, actions.M_y);
            if (goal.Zip(reached).All(t => Math.Abs(t.First - t.Second) <= tolerance))
            {
                return actions;
            }

            // Each Newton step re-linearises around the current actions by finite differences of
            // one unit each. After 200 steps without settling it throws.
            var from = actions;
            var (stepN, stepMx, stepMy) = StepAround(
                (extraN, extraMx, extraMy) => StressesUnder(from.N + extraN, from.M_x + extraMx, from.M_y + extraMy));
            actions = new ElasticActions(
                from.N + unitForce * stepN,
                from.M_x + unitMoment * stepMx,
                from.M_y + unitMoment * stepMy);
        }

        throw PrestressedSection.GroutCrackingDidNotSettle(actions.N, actions.M_x, actions.M_y);
    }

    /// <summary>Solves a three-by-three linear system by Cramer's rule.</summary>
    private static (double, double, double) SolveThree(double[,] a, double[] b)
    {
        double Det(double[,] m) =>
            m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
            - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
            + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);

        double[,] Replaced(int column)
        {
            var replaced = (double[,])a.Clone();
            for (var row = 0; row < 3; row++)
            {
                replaced[row, column] = b[row];
            }

            return replaced;
        }

        // Cramer's rule divides by the determinant. Collinear points or a singular response make
        // it zero, and the double division then yields infinities or NaN rather than throwing.
        var d = Det(a);
        return (Det(Replaced(0)) / d, Det(Replaced(1)) / d, Det(Replaced(2)) / d);
    }

    /// <summary>
    /// The whole composite's stress field, piece by piece: the slab's pieces under both cases with
    /// their carried shrinkage, the topping's under case II with theirs.
    /// </summary>
    public StressAnalysisResult StagedFieldUnder(
        ElasticActions slabAlone, ElasticActions composite, IDifferentialShrinkageStress shrinkage)
    {
        // The assembled field always uses the full prestressing.
        const double prestressShare = 1;
        var (conditionI, conditionII) = Conditions(slabAlone, composite, prestressShare);

        Pressure InTheSlab(Point point, IMaterial material) =>
            conditionI(point, material)
            + conditionII(point, material)
            + (material is Concrete
                ? shrinkage.SlabConcreteAt(point)
                : shrinkage.SteelAt(point, material)).Value;

        Pressure InTheTopping(Point point, IMaterial material) =>
            conditionII(point, material)
            + (material is Concrete
                ? shrinkage.ToppingConcreteAt(point)
                : shrinkage.SteelAt(point, material)).Value;

        // Concrete pieces in the topping get case II alone. Pieces in the slab get both cases.
        // Each also takes its own carried shrinkage.
        StressFieldRule inTheSlab = InTheSlab;
        StressFieldRule inTheTopping = InTheTopping;

        IReadOnlyList<CPGeom> concrete = [.. Composite.MeshedGeometries.Where(g => g.Material is Concrete)];
        IReadOnlyList<RebarGeometry> rebar = [.. Slab.LumpedReinforcementGeometries, .. ToppingBars];

        return StressFieldAssembler.AssembleUncrackedPieceByPiece(
            concrete,
            rebar,
            Slab.BondedStrandGeometries,
            Composite.ConcreteGeometries,
            g => Topping.Contains(g) ? inTheTopping : inTheSlab,
            Composite.GetAnalysisSection);
    }

    /// <summary>Each concrete corner's stress under both cases, with its carried shrinkage
    /// stress.</summary>
    private static ImmutableArray<StagedFibre> AtTheCorners(
        IEnumerable<CPGeom> concrete,
        StressFieldRule conditionI, StressFieldRule conditionII,
        Func<Point, CalcValue<Pressure>> shrinkage)
        => [.. concrete.SelectMany(g => g.Points.Select(p => new StagedFibre(
            (Concrete)g.Material,
            new StagedStress(
                p,
                conditionI(p, g.Material),
                conditionII(p, g.Material),
                shrinkage(p)))))];

    /// <summary>
    /// The stresses of the strands and of the bars under both cases, with their carried shrinkage
    /// stresses.
    /// </summary>
    private static (ImmutableArray<StagedSteel> Strands, ImmutableArray<StagedSteel> Bars) AtTheSteel(
        IReadOnlyList<RebarGeometry> bars,
        IReadOnlyList<StrandGeometry> strands,
        StressFieldRule conditionI,
        StressFieldRule conditionII,
        IDifferentialShrinkageStress shrinkage)
    {
        var (barI, strandI) = StressFieldAssembler.EvaluateLumped(bars, strands, conditionI);
        var (barII, strandII) = StressFieldAssembler.EvaluateLumped(bars, strands, conditionII);

        return (
            Paired(strands.Select(s => s.Geom), strandI, strandII, shrinkage),
            Paired(bars.Select(b => b.Geom), barI, barII, shrinkage));
    }

    private static ImmutableArray<StagedSteel> Paired(
        IEnumerable<CPGeom> geoms,
        List<ReinforcementStress> conditionI,
        List<ReinforcementStress> conditionII,
        IDifferentialShrinkageStress shrinkage)
        => [.. geoms.Zip(conditionI, conditionII)
            .Select(t => new StagedSteel(t.First, new StagedStress(
                t.Second.Location,
                t.Second.Stress,
                t.Third.Stress,
                shrinkage.SteelAt(t.Second.Location, t.First.Material))))];

    /// <summary>Steel and topping alike: not yet in the section, so carrying nothing.</summary>
    private static readonly StressFieldRule NotYetCast = (_, _) => Pressure.Zero;

    /// <summary>
    /// A carried field given by one function each for the slab's concrete, the topping's concrete
    /// and the steel.
    /// </summary>
    private sealed record CarriedStress(
        Func<Point, CalcValue<Pressure>> Slab,
        Func<Point, CalcValue<Pressure>> Topping,
        Func<Point, IMaterial, CalcValue<Pressure>> Steel) : IDifferentialShrinkageStress
    {
        public CalcValue<Pressure> SlabConcreteAt(Point location) => Slab(location);

        public CalcValue<Pressure> ToppingConcreteAt(Point location) => Topping(location);

        public CalcValue<Pressure> SteelAt(Point location, IMaterial steel) => Steel(location, steel);
    }

    /// <summary>One fibre of the slab: <paramref name="Without"/> is its staged stress without the
    /// slab's prestressing; <paramref name="Change"/> is what the full prestressing adds to it.</summary>
    private sealed record StagedFibreUnderPrestress(StagedStress Without, Pressure Change);
}
