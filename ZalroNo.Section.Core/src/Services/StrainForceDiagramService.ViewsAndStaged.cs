using System.Collections.Immutable;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

public static partial class StrainForceDiagramService
{
    /// <summary>
    /// Chooses the diagram view for a load case. A prestressed section at a limit state with a concrete
    /// stress row reads the characteristic prestress the finished design check run recorded for that row;
    /// every other case, and any case the run cannot answer, falls back to the mean prestress view.
    /// </summary>
    public static StrainForceView ViewOf(
        ConcreteSection section,
        PrestressArtifacts? prestress,
        LoadCombinationState loadCase,
        Computed<DesignCheckRun?> run)
    {
        // A non-prestressed section, or a limit state without a concrete stress row (including
        // frequent), always gets the mean prestress view.
        if (section is not PrestressedSection slab || ConcreteStressRowOf(loadCase.LimitState) is not { } rowType)
            return AtTheMeanPrestress(section, prestress, loadCase);

        // An in-flight run is no answer either way — the reactive cell may still carry the previous edit's run.
        if (run.InFlight)
            return new StrainForceView.AwaitingTheRun();

        // Any missing link falls back to the mean view: no finished run, no row of that type, no
        // bond reading with a read point and characteristic value, or no reading with a final
        // section there.
        if (run.Ghost is not { } ghost
            || ghost.Results.FirstOrDefault(r => r.CheckType == rowType)?.Bond
                is not { ReadAt: { } readAt, Characteristic: { } characteristic }
            || ghost.Inputs.ReadingAt(readAt)
                is not { Prestress: { FinalSection: { } finalSection } readPrestress } reading)
            return AtTheMeanPrestress(slab, prestress, loadCase);

        // A cast topping owns the whole picture: the staged view at the recorded characteristic prestress.
        if (readPrestress.Topping is SectionTopping.Cast topping)
            return new StrainForceView.Staged(finalSection, topping, loadCase)
            {
                Prestress = characteristic
            };

        // A run that recorded nothing for this load case cannot answer it.
        if (!reading.CaseOutcomes.TryGetValue(loadCase.Id, out var outcome))
            return AtTheMeanPrestress(slab, prestress, loadCase);

        // An evaluated case draws its own stress field at the characteristic prestress. A withheld
        // case draws nothing.
        return outcome switch
        {
            SlsCaseOutcome.Evaluated evaluated => new StrainForceView.AtCharacteristic(
                finalSection, loadCase, evaluated.Field, characteristic),
            SlsCaseOutcome.Withheld => new StrainForceView.WithheldAtCharacteristic(),
        };
    }

    /// <summary>The concrete stress check row a limit state is read against, if any.</summary>
    private static DesignCheckType? ConcreteStressRowOf(LimitState limitState) =>
        limitState switch
        {
            LimitState.SLS_Characteristic => DesignCheckType.SlsConcreteStress,
            LimitState.SLS_QuasiPermanent => DesignCheckType.SlsConcreteStressQuasiPermanent,
            LimitState.ULS or LimitState.ACC or LimitState.SLS_Frequent or LimitState.EQU => null,
        };

    /// <summary>
    /// The staged view needs all three: a service limit state, a cast topping and a prestressed
    /// section. Anything else draws the plain section.
    /// </summary>
    private static StrainForceView AtTheMeanPrestress(
        ConcreteSection section,
        PrestressArtifacts? prestress,
        LoadCombinationState loadCase) =>
        loadCase.LimitState.IsSls()
        && prestress?.Topping is SectionTopping.Cast topping
        && section is PrestressedSection slab
            ? new StrainForceView.Staged(slab, topping, loadCase)
            : new StrainForceView.OnTheSection();

    /// <summary>
    /// The gates run in order: no demand, an unstated loading split, unreleased shrinkage, then a
    /// cracked staged reading. Each returns its own non-drawn result before any geometry is built.
    /// </summary>
    internal static StagedStrainForceDiagram ComputeStaged(
        PrestressedSection slab,
        IToppedSlab topping,
        ConcreteGrade slabGrade,
        LoadingConditionSplit split,
        LoadCombinationState loadCase,
        MemberType memberType,
        IReadOnlyList<ReinforcementBarState> bars,
        CharacteristicPrestressReading prestress)
    {
        if (loadCase.HasNoAxialOrMomentDemand)
            return new StagedStrainForceDiagram.NoDemand();

        if (split is not LoadingConditionSplit.Stated stated)
            return new StagedStrainForceDiagram.WaitingOn(
                LoadingConditionSplit.UnstatedAmong([split]).Caveat);

        if (topping.Shrinkage is not ToppingShrinkage.Released released)
            return new StagedStrainForceDiagram.WaitingOn(((ToppingShrinkage.NotComputable) topping.Shrinkage).Reason.Caveat);

        var topped = topping.On(slab);
        var staged = SectionCheckEngine.UncrackedStagedReading(
            topped, topping, slabGrade, stated, released.Release);

        // The staged reading holds only for an uncracked section; past the tensile strength no stage is drawn.
        if (staged is null)
            return new StagedStrainForceDiagram.PastTheTensileStrength();

        var field = topped.StagedFieldUnder(stated.SlabAloneElastic, stated.CompositeElastic, released.Release);

        var actions = DesignActions.For(loadCase.CachedForces, memberType);
        // The bending axis may be turned half a turn so the compressed face is drawn up.
        var theta = CompressedFaceUp(
            UlsFailureStateResolver.BendingAxisFromLoads(actions.Mx, actions.My),
            staged);

        // The prestress reading is attached to the drawn data, not used to compute it.
        return new StagedStrainForceDiagram.Drawn(
            DrawStaged(topped, theta, bars, staged, field) with
        {
            Prestress = prestress
        });
    }

    /// <summary>
    /// Keeps the bending axis, or turns it half a turn when the fibre of greatest local height reads a
    /// positive stress and the fibre of least local height a negative one.
    /// </summary>
    private static Angle CompressedFaceUp(Angle theta, StagedStresses staged)
    {
        var fibres = staged.Topping.Concat(staged.Slab)
            .Select(f => (Depth: f.Stress.Location.ToLocal(theta).Y.Millimeters, Stress: f.Stress.Total.Megapascals))
            .ToList();

        // The stress of largest magnitude among the fibres co-located at a height.
        double At(double y) => fibres
            .Where(f => Math.Abs(f.Depth - y) <= SameFibreDepth_mm)
            .MaxBy(f => Math.Abs(f.Stress))
            .Stress;

        // Negative stress is compression, so a tensile top over a compressive bottom is turned
        // over. 30° becomes −150°, −30° becomes 150°, and 0° becomes 180°.
        return At(fibres.Max(f => f.Depth)) > 0 && At(fibres.Min(f => f.Depth)) < 0
            ? Angle.FromRadians(theta.Radians > 0 ? theta.Radians - Math.PI : theta.Radians + Math.PI)
            : theta;
    }

    /// <summary>
    /// Draws one topped section: the topping and slab fibre sets on one distribution, each part's own
    /// linear segment, joined by the step at the interface.
    /// </summary>
    private static StrainForceDiagramData DrawStaged(
        ToppedSection topped,
        Angle theta,
        IReadOnlyList<ReinforcementBarState> bars,
        StagedStresses staged,
        StressAnalysisResult field)
    {
        var composite = topped.Composite;
        var (extremeFibre, extremeFibreDistance) = ConcreteSection.CalculateExtremeFibre_Local(composite.Points, theta);
        double sectionDepth = extremeFibreDistance.Millimeters;
        double depthFromTop(Point p) => (extremeFibre.Y - p.ToLocal(theta).Y).Millimeters;

        // Sorting by shallow depth makes the upper part whichever lies nearer the extreme fibre,
        // which can be the slab once the axis is turned.
        var parts = new[]
        {
            StepPart(staged.Topping), StepPart(staged.Slab)
        }.OrderBy(p => p.Shallow_mm).ToArray();
        var upper = parts[0];
        var lower = parts[1];
        // The step sits at the upper part's deep fibre. Each side's strain uses its own part's
        // modulus, so strain as well as stress can jump there.
        var step = new ToppingInterface(upper.Deep_mm, upper.DeepStress_MPa, lower.ShallowStress_MPa,
            -upper.DeepStress_MPa / upper.E_MPa, -lower.ShallowStress_MPa / lower.E_MPa);

        // Extreme fibre strains from the extreme fibre stresses of each part.
        double ε_top = -upper.ShallowStress_MPa / upper.E_MPa;
        // The bottom strain uses the lower part's modulus, as the top uses the upper part's.
        double ε_bottom = -lower.DeepStress_MPa / lower.E_MPa;

        // Slab bars and topping bars form two histories, so they never share a layer. The
        // interpolated plane applies only to strand strains.
        var layers = BuildSlsReinforcementLayers(
            composite,
            field,
            extremeFibre,
            theta,
            [
                PlacedBar.Drawn(bars, topped.Slab.LumpedReinforcementGeometries),
                topped.ToppingBars.Select(PlacedBar.Representative)
            ],
            InterpolateAtDepth);

        var concreteForces = field.ConcreteStressField.CompressionResultant() is (var force, var location)
            ? new ConcreteForceData(force.Kilonewtons, (extremeFibre.Y - location.ToLocal(theta).Y).Millimeters)
            : null;

        // The block's peak is the largest magnitude of the four profile stresses, so a step can
        // set it.
        double[] stresses =
        [
            upper.ShallowStress_MPa, step.StressBefore_MPa, step.StressAfter_MPa, lower.DeepStress_MPa
        ];
        // The first sign change from top to bottom, through both sides of the step. (0, −6) to
        // (500, 4) crosses at 300 mm. With no change it gives NaN.
        double neutralAxisDepth_mm = ZeroCrossing(
            (0, upper.ShallowStress_MPa),
            (step.Depth_mm, step.StressBefore_MPa),
            (step.Depth_mm, step.StressAfter_MPa),
            (sectionDepth, lower.DeepStress_MPa));

        // Stage 1 uncracked, since a staged reading exists only below the tensile strength.
        return new StrainForceDiagramData(
            Stage: new AnalysisStageInfo(1, "SLS", false),
            NeutralAxis: new NeutralAxisInfo(neutralAxisDepth_mm, theta.Degrees, sectionDepth),
            Strains: new StrainDistributionData(
                ε_top,
                ε_bottom,
                layers.Select(l => l.Strain).ToList()),
            ConcreteForce: concreteForces,
            ReinforcementForces: layers.Select(l => l.Force).ToList(),
            StressBlock: new StressBlockData(
                StressBlockType.Linear,
                stresses.Select(Math.Abs).Max(),
                neutralAxisDepth_mm,
                null,
                new LinearStressProfile(upper.ShallowStress_MPa, lower.DeepStress_MPa)),
            SectionDepth_mm: sectionDepth,
            SectionOutlines: ProjectSectionOutlines(composite, extremeFibre, theta),
            BarPositions: [
                .. ProjectBarPositions(bars, extremeFibre, theta),
                .. topped.ToppingBars.Select(bar =>
                    DiagramPositionOf(bar.Centroid, EquivalentDiameter.Of(bar.Area), extremeFibre, theta))
            ],
            StrandPositions: ProjectStrandPositions(composite, extremeFibre, theta),
            CompressionAtBottom: IsCompressionAtBottom(theta),
            Interface: step);

        StagedPart StepPart(ImmutableArray<StagedFibre> fibres)
        {
            var byDepth = fibres.Select(f => (
                Depth: depthFromTop(f.Stress.Location),
                Stress: f.Stress.Total.Megapascals)).ToList();

            double shallow = byDepth.Min(f => f.Depth);
            double deep = byDepth.Max(f => f.Depth);

            // Each part's modulus is taken from its first fibre's concrete.
            return new StagedPart(
                shallow,
                deep,
                StressAt(shallow),
                StressAt(deep),
                fibres[0].Concrete.ElasticModulus.Megapascals);

            // The stress of largest magnitude among the fibres co-located at a depth.
            double StressAt(double depth) => byDepth
                .Where(f => Math.Abs(f.Depth - depth) <= SameFibreDepth_mm)
                .MaxBy(f => Math.Abs(f.Stress))
                .Stress;
        }

        // Depths at or above the step follow the upper line, and deeper ones the lower line.
        double InterpolateAtDepth(double depth_mm) => depth_mm <= step.Depth_mm
            ? Interpolate(0, ε_top, step.Depth_mm, step.StrainBefore, depth_mm)
            : Interpolate(step.Depth_mm, step.StrainAfter, sectionDepth, ε_bottom, depth_mm);
    }

    /// <summary>
    /// A zero or negative span returns the start value instead of dividing by zero.
    /// </summary>
    private static double Interpolate(double d0, double v0, double d1, double v1, double depth) =>
        d1 - d0 <= 0 ? v0 : v0 + ((v1 - v0) * (depth - d0) / (d1 - d0));

    /// <summary>
    /// Depth of the first sign change along a piecewise-linear stress profile; NaN where the stress never
    /// changes sign. A vertical segment (a step) crosses at its own depth.
    /// </summary>
    private static double ZeroCrossing(params (double Depth_mm, double Stress_MPa)[] profile)
    {
        for (int i = 0; i + 1 < profile.Length; i++)
        {
            var (d0, s0) = profile[i];
            var (d1, s1) = profile[i + 1];
            // Math.Sign gives 0 for a zero stress, so going from zero to any non-zero stress
            // counts as a change at the first depth.
            if (Math.Sign(s0) != Math.Sign(s1))
                return d1 > d0 ? d0 + (d1 - d0) * s0 / (s0 - s1) : d0;
        }

        return double.NaN;
    }

    private sealed record StagedPart(
        double Shallow_mm, double Deep_mm, double ShallowStress_MPa, double DeepStress_MPa, double E_MPa);
}
