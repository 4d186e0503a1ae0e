/*
 * Builds an immutable model of a continuous concrete beam from spans, a cross-section, concrete,
 * loads and reinforcement options, and derives everything the analysis needs once, in the
 * constructor. A T-section flange may be narrowed to its effective width. Creep and shrinkage come
 * either from the section with the largest h0 or from user values. Supports become nodes with two
 * numbered degrees of freedom each, and load cases and combinations are sorted into ULS,
 * accidental, crack-width and deflection lists. Per-position queries find the span, its section,
 * the edge reinforcement and the minimum effective depth, caching the last two under locks so
 * parallel callers share the results.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Eurocode;
using BeamEC2.Core.Extensions;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.Calculators;
using BeamEC2.StructuralAnalysis;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics;
using UnitsNet;


namespace BeamEC2.Model;

public class BeamModel
{
    /// <summary>
    /// Minimum effective depth cached per position and guarded by d_minLock. Entries are only
    /// added, never removed, which is valid because the model does not change after construction.
    /// </summary>
    private readonly Dictionary<XKey, Length> d_minCache = [];
    private readonly object d_minLock = new();
    /// <summary>
    /// Edge reinforcement cached per position, one dictionary per edge, each guarded by its own
    /// lock below.
    /// </summary>
    private Dictionary<XKey, CrossSectionReinforcement> _lowerEdgeReinforcement = [];
    private Dictionary<XKey, CrossSectionReinforcement> _upperEdgeReinforcement = [];
    private readonly object lowerEdgeLock = new object();
    private readonly object upperEdgeLock = new object();

    public BeamModel(IReadOnlyCollection<Span> spans, IConcreteSection section,
        ConcreteMaterial concrete, IReadOnlyCollection<LoadCase> loadCases,
        IReadOnlyCollection<LoadComb> loadCombinations,
        IReadOnlyCollection<EnvelopeCombination> envelopeCombinations,
        LongitudinalReinforcementOption? longitudinalReinforcementOption,
        ShearReinforcementOption? shearReinforcementOption, CalculationSettings calculationSettings,
        BaselineEdge baselineEdge = BaselineEdge.BottomFlat)
    {
        BaselineEdge = baselineEdge;
        Spans = spans;
        InputCrossSection = section;
        // CrossSection may be replaced by a narrowed flange below, while InputCrossSection keeps
        // the section as given. UpdateWith passes the input section, so the flange reduction is
        // applied again from scratch rather than applied twice.
        CrossSection = section;

        // The flange is narrowed only for a T-section with the flag set. If no governing flange
        // region is found, the full flange is kept.
        if (section is TSection tSection && tSection.LimitFlangeToEffectiveWidth)
        {
            var governingRegion = EffectiveFlange.Governing(spans.ToList());
            if (governingRegion is not null)
            {
                EffectiveFlangeRegion = governingRegion;
                EffectiveFlangeWidth = EffectiveFlange.Width(tSection, governingRegion);
                CrossSection = tSection.UpdateWith(flangeWidth: EffectiveFlangeWidth.Result);
            }
        }

        ConcreteMaterial = concrete ?? throw new ArgumentNullException(nameof(concrete));
        // Null collections become empty, so the LINQ queries below never see null.
        LoadCases = loadCases ?? [];
        LoadCombinations = loadCombinations ?? Array.Empty<LoadComb>();
        EnvelopeCombinations = envelopeCombinations ?? Array.Empty<EnvelopeCombination>();

        SlsCombinationsDeflectionInstant = LoadCases
            .Where(x => x.IsInstant)
            .Select(x => x.Id)
            .ToList();

        // One candidate section per distinct height. Spans without an override all share
        // CrossSection's height and collapse into one entry. For example, two default spans of 500
        // mm plus one override of 600 mm give two candidates. With no spans, the section as passed
        // in is used.
        var maxSections = spans.Count == 0
            ? [section]
            : spans
                .Select(GetSectionForSpan)
                .DistinctBy(s => s.Height)
                .ToList();

        // h0 is computed for every candidate, failed calculations are dropped and the largest h0
        // is kept. If none succeed, the input section's h0 calculation is used instead.
        var maxSection = maxSections.Select(s => s.Get_h0(concrete.CreepShrinkageParameters.DryingExposed))
            .Where(x => x.WasSuccessful)
            .MaxBy(x => x.Result) ??
                         section.Get_h0(concrete.CreepShrinkageParameters.DryingExposed);

        // When automatic calculation is off, the user's value is wrapped as a user-defined
        // calculation labelled φ(t,t0) so it reports like a computed one.
        Creep = ConcreteMaterial.CreepShrinkageParameters.CalculateCreepShrinkageAuto
            ? CreepCalculator.CalculateCreep(maxSection, concrete.ConcreteQuality.fcm,
                concrete.CreepShrinkageParameters)
            : Calculation<double>.UserDefined(ConcreteMaterial.CreepShrinkageParameters.UserdefinedCreep,
                ("\\varphi(t,t" + "0".Sub()) + ")", x => x.ToUnitValue());


        // User shrinkage is reported in per mille, scaling by 1000, so 0.0004 is shown as 0.4 ‰.
        Shrinkage = ConcreteMaterial.CreepShrinkageParameters.CalculateCreepShrinkageAuto
            ? ShrinkageCalculator.CalculateShrinkage(maxSection, concrete)
            : Calculation<double>.UserDefined(ConcreteMaterial.CreepShrinkageParameters.UserdefinedShrinkage,
                "\\varepsilon" + "cs".Sub(), x => (x * 1000).ToUnitValue("\\text{‰}", 1, 3));


        // Each span contributes its left support and only the last span adds its right support, so
        // n spans give n+1 supports. Adjacent spans are expected to share the support between
        // them. Length is the X of the last support, or zero with no spans.
        Supports = spans.Count != 0 ? spans.Select(s => s.LeftSupport).Append(spans.Last().RightSupport).ToList().AsReadOnly() : new List<Support>().AsReadOnly();
        Length = Supports.LastOrDefault()?.X ?? Length.Zero;
        // indx advances twice per support, so support k gets translational DOF 2k and rotational
        // DOF 2k+1; three supports give DOFs 0 to 5. ToDictionary throws if the same support
        // appears twice.
        var indx = 0;
        Nodes = Supports.ToDictionary(sup => sup, sup => new Node(sup.X,
            new TranslationalDegreeOfFreedom(indx++, sup.IsVerticalDofFree, sup.TranslationalStiffness),
            new RotationalDegreeOfFreedom(indx++, sup.IsRotationalDofFree, sup.RotationalStiffness)));

        LongitudinalReinforcementOption = longitudinalReinforcementOption;

        if (shearReinforcementOption is not null)
        {
            // Adjust shear reinforcement groups to ensure they definitely fit within the beam
            var clampedGroups = shearReinforcementOption.ClampTo(Length);
            // Steel weight is recomputed for the clamped groups. GetSteelWeight needs Spans,
            // CrossSection and ConcreteMaterial, which is why those are assigned before this
            // point.
            shearReinforcementOption = shearReinforcementOption.UpdateWith(reinforcementGroups: new Optional<IEnumerable<ShearReinforcementGroup>>(clampedGroups), steelWeight: GetSteelWeight(clampedGroups));
        }

        ShearReinforcementOption = shearReinforcementOption;
        CalculationSettings = calculationSettings;
        // True when any type A group starts after the beam start or ends before its end; for an 8
        // m beam, a group from 0.5 m to 8 m counts.
        HasShortenedBars = LongitudinalReinforcementOption is not null &&
                           LongitudinalReinforcementOption.ReinforcementGroups.Where(x =>
                                   x.ReinforcementType == ReinforcementType.A).Any(grp =>
                                   grp.X0 > Length.Zero || grp.X1 < Length);


        LoadCaseCombinations = LoadCases.Concat<ILoadCaseCombination>(LoadCombinations)
            .Concat(EnvelopeCombinations).ToList().AsReadOnly();

        // Each limit-state list holds the flagged combinations, then the flagged envelopes, then
        // the flagged load cases that no flagged combination already contains. A load case used
        // inside a ULS combination is therefore not analysed again on its own for ULS. The same
        // rule is applied for ACC, crack width and deflection below.
        var ulsCombinations = LoadCombinations.Where(x => x.CalculateULS);
        UlsCombinations = ulsCombinations
            .Concat<ILoadCaseCombination>(EnvelopeCombinations.Where(x => x.CalculateULS))
            .Concat(LoadCases.Where(x => x.CalculateULS).Where(loadCase => !ulsCombinations.Any(loadComb => loadComb.Contains(loadCase.Id)))).ToList()
            .AsReadOnly();


        var accCombinations = LoadCombinations.Where(x => x.CalculateACC);
        AccCombinations = accCombinations
            .Concat<ILoadCaseCombination>(EnvelopeCombinations.Where(x => x.CalculateACC))
            .Concat(LoadCases.Where(x => x.CalculateACC).Where(loadCase => !accCombinations.Any(loadComb => loadComb.Contains(loadCase.Id)))).ToList().AsReadOnly();


        var slsCombinationsCrackWidth = LoadCombinations.Where(x => x.CalculateSLSCrackWidth);
        SlsCombinationsCrackWidth = slsCombinationsCrackWidth
            .Concat<ILoadCaseCombination>(EnvelopeCombinations.Where(x => x.CalculateSLSCrackWidth))
            .Concat(LoadCases.Where(x => x.CalculateSLSCrackWidth).Where(loadCase => !slsCombinationsCrackWidth.Any(loadComb => loadComb.Contains(loadCase.Id)))).ToList().AsReadOnly();


        var slsCombinationsDeflection = LoadCombinations.Where(x => x.CalculateSLSDeflection);
        SlsCombinationsDeflection = slsCombinationsDeflection
            .Concat<ILoadCaseCombination>(EnvelopeCombinations.Where(x => x.CalculateSLSDeflection))
            .Concat(LoadCases.Where(x => x.CalculateSLSDeflection).Where(loadCase => !slsCombinationsDeflection.Any(loadComb => loadComb.Contains(loadCase.Id)))).ToList().AsReadOnly();

        // Loads from all load cases are flattened into single lists without inactivated loads.
        // These lists no longer record which load case each load came from.
        PointLoads = LoadCases.SelectMany(x => x.PointLoads).Where(l => !l.IsInactivated).ToList();
        PointMoments = LoadCases.SelectMany(x => x.PointMoments).Where(l => !l.IsInactivated).ToList();
        UniformLoads = LoadCases.SelectMany(x => x.UniformLoads).Where(l => !l.IsInactivated).ToList();
        TrapezoidalLoads = LoadCases.SelectMany(x => x.TrapezoidalLoads).Where(l => !l.IsInactivated).ToList();
    }

    /// <summary>
    /// Rebuilds the whole model with new longitudinal reinforcement, so all derived values are
    /// recomputed and the caches start empty. The shear option passed here is the already clamped
    /// one and is clamped again.
    /// </summary>
    public BeamModel UpdateWith(LongitudinalReinforcementOption? longitudinalReinforcementOption) =>
        new(Spans, InputCrossSection, ConcreteMaterial, LoadCases, LoadCombinations, EnvelopeCombinations, longitudinalReinforcementOption, ShearReinforcementOption, CalculationSettings, BaselineEdge);


    public IReadOnlyCollection<Span> Spans { get; }
    public IConcreteSection InputCrossSection { get; }
    public IConcreteSection CrossSection { get; }
    public FlangeSpanRegion? EffectiveFlangeRegion { get; }
    public Calculation<Length>? EffectiveFlangeWidth { get; }

    /// <summary>
    /// Returns the cross-section for a given span. If the span has an
    /// override height, returns a copy of the design cross-section with
    /// that height. Otherwise returns the governing design cross-section.
    /// </summary>
    public IConcreteSection GetSectionForSpan(Span span) => span.HeightOverride is not null
        ? CrossSection.WithHeight(span.HeightOverride.Value)
        : CrossSection;

    /// <summary>
    /// Returns the cross-section at an arbitrary longitudinal position x.
    /// </summary>
    public IConcreteSection GetSectionAtX(XKey xKey)
    {
        // Positions outside every span, or at an outer edge on the excluded side, fall back to
        // CrossSection.
        var span = GetSpan(xKey);
        return span is not null ? GetSectionForSpan(span) : CrossSection;
    }

    /// <summary>
    /// Lowest height over all spans, including height overrides.
    /// </summary>
    public Length MinHeight =>
        Spans.Count > 0
            ? Spans.Min(s => GetSectionForSpan(s).Height)
            : CrossSection.Height;

    public IReadOnlyCollection<Support> Supports { get; }

    public Length Length { get; }

    public ConcreteMaterial ConcreteMaterial { get; }

    public IReadOnlyList<PointLoad> PointLoads { get; }
    public IReadOnlyList<PointMoment> PointMoments { get; }
    public IReadOnlyList<UniformLoad> UniformLoads { get; }
    public IReadOnlyList<TrapezoidalLoad> TrapezoidalLoads { get; }

    public IReadOnlyCollection<LoadCase> LoadCases { get; }

    /// <summary>
    /// Contains all load case combinations.
    /// </summary>
    public IReadOnlyCollection<LoadComb> LoadCombinations { get; }

    /// <summary>
    /// Contains all envelope combinations.
    /// </summary>
    public IReadOnlyCollection<EnvelopeCombination> EnvelopeCombinations { get; }

    /// <summary>
    /// Contains all load cases, comb, and envelopes.
    /// </summary>
    public IReadOnlyCollection<ILoadCaseCombination> LoadCaseCombinations { get; }

    /// <summary>
    /// Contains load cases and combinations used in ULS design.
    /// </summary>
    public IReadOnlyCollection<ILoadCaseCombination> UlsCombinations { get; }

    /// <summary>
    /// Contains load cases and combinations used in ACC design.
    /// </summary>
    public IReadOnlyCollection<ILoadCaseCombination> AccCombinations { get; }

    /// <summary>
    /// Contains load cases and combinations used in SLS crack width design.
    /// </summary>
    public IReadOnlyCollection<ILoadCaseCombination> SlsCombinationsCrackWidth { get; }

    /// <summary>
    /// Contains load cases and combinations used in SLS deflection design.
    /// </summary>
    public IReadOnlyCollection<ILoadCaseCombination> SlsCombinationsDeflection { get; }

    /// <summary>
    /// Ids of the load cases whose IsInstant flag is set.
    /// </summary>
    public IReadOnlyCollection<Guid> SlsCombinationsDeflectionInstant { get; }

    /// <summary>
    /// Analysis nodes keyed by support, built in support order.
    /// </summary>
    public Dictionary<Support, Node> Nodes { get; }

    #region Analysis

    /// <summary>
    /// Longitudinal reinforcement, possibly null if reinforcement cannot or is not calculated.
    /// </summary>
    public LongitudinalReinforcementOption? LongitudinalReinforcementOption { get; }

    public ShearReinforcementOption? ShearReinforcementOption { get; }

    public CalculationSettings CalculationSettings { get; }

    /// <summary>
    /// If the upper or lower edge of the beam pertaining to the actual longitudinal reinforcement
    /// layers makes up the baseline edge. This is necessary as soon as some longitudinal reinforcement is updated
    /// during update of the cross-section.
    /// </summary>
    public BaselineEdge BaselineEdge { get; }

    public bool HasShortenedBars { get; }

    #endregion

    #region ConcreteMaterial

    public Calculation<double> Creep { get; }
    public Calculation<double> Shrinkage { get; }

    #endregion

    /// <summary>
    /// Returns the total weight of the reinforcement of the beam.
    /// </summary>
    /// <param name="groups">Shear reinforcement groups in the beam.</param>
    public Mass GetSteelWeight(IEnumerable<ShearReinforcementGroup> groups)
    {
        // Each group is weighed with the section at its midpoint, so a group from 1 m to 3 m uses
        // the section at 2 m. A group crossing spans of different heights is weighed with that
        // single section. Weights are summed in kilograms and converted back to Mass.
        var weight = groups.Sum(grp =>
        {
            var x = (grp.X0 + grp.X1) / 2; // Central longitudinal position of reinforcement group
            var section = GetSectionAtX(new XKey(x, SectionSide.Middle));
            return grp.GetSteelWeight(section, ConcreteMaterial).Kilograms;
        });

        return weight.Kilograms();
    }

    public CrossSectionReinforcement GetLowerEdgeReinforcement(Length x) =>
        GetLowerEdgeReinforcement(XKey.Center(x));

    public CrossSectionReinforcement GetUpperEdgeReinforcement(Length x) =>
        GetUpperEdgeReinforcement(XKey.Center(x));

    /// <summary>
    /// Use lock when this is called in parallel to avoid race conditions.
    /// </summary>
    public CrossSectionReinforcement GetLowerEdgeReinforcement(XKey xKey)
    {
        // The lock is held while a missing entry is created, so each position is built only once
        // and concurrent lookups for this edge run one at a time.
        lock (lowerEdgeLock)
        {
            if (!_lowerEdgeReinforcement.TryGetValue(xKey, out var crossSectionReinforcement))
            {
                crossSectionReinforcement = this.CreateLowerEdgeReinforcement(xKey);
                _lowerEdgeReinforcement.Add(xKey, crossSectionReinforcement);
            }

            return crossSectionReinforcement;
        }
    }


    public CrossSectionReinforcement GetUpperEdgeReinforcement(XKey xKey)
    {
        // Same caching pattern as the lower edge, with its own lock, so the two edges do not block
        // each other.
        lock (upperEdgeLock)
        {
            if (!_upperEdgeReinforcement.TryGetValue(xKey, out var crossSectionReinforcement))
            {
                crossSectionReinforcement = this.CreateUpperEdgeReinforcement(xKey);
                _upperEdgeReinforcement.Add(xKey, crossSectionReinforcement);
            }

            return crossSectionReinforcement;
        }
    }

    public Span? GetSpan(XKey xKey)
    {
        var x = xKey.X;
        // The first span that matches wins. A key strictly inside a span returns that span. At an
        // end, within 0.01 mm, a Left key belongs to the span ending there and a Right key to the
        // span starting there. With spans 0–5 m and 5–10 m, a Left key at 5 m gives the first span
        // and a Right key gives the second. A Middle key at 5 m gives the first span.
        foreach (var span in Spans)
        {
            if (x.IsWithinExclusive(span.X0, span.X1))
            {
                return span;
            }

            // Left edge
            if (span.X0.Millimeters.AlmostEqual(x.Millimeters, 0.01))
            {
                if (xKey.SectionSide != SectionSide.Left) return span;
            }

            // Right edge
            if (span.X1.Millimeters.AlmostEqual(x.Millimeters, 0.01))
            {
                if (xKey.SectionSide != SectionSide.Right) return span;
            }
        }

        return null;
    }

    public Length dmin(XKey xKey)
    {
        // Calculate_dmin takes the edge-reinforcement locks while d_minLock is held, so the lock
        // order is always d_min first, then edge.
        lock (d_minLock)
        {
            if (!d_minCache.TryGetValue(xKey, out var d))
            {
                d = Calculate_dmin(xKey);
                d_minCache.Add(xKey, d);
            }

            return d;
        }
    }


    private Length Calculate_dmin(XKey xKey)
    {
        // The position must lie within a span; the null-forgiving operator assumes GetSpan finds
        // one.
        var span = GetSpan(xKey)!;
        var h = GetSectionForSpan(span).Height;

        // Without longitudinal reinforcement, the full section height stands in for the effective
        // depth.
        if (LongitudinalReinforcementOption is null)
        {
            return h;
        }

        // Sample points lie one section height in from each span end; for a 0–6 m span with h =
        // 0.5 m, they are at 0.5 m and 5.5 m. Both edges are read at both points through the
        // caches.
        var x_left = span.X0 + h;
        var x_right = span.X1 - h;

        // Get all second layers
        var crossSectionUpper_left = GetUpperEdgeReinforcement(x_left);
        var crossSectionUpper_right = GetUpperEdgeReinforcement(x_right);
        var crossSectionLower_left = GetLowerEdgeReinforcement(x_left);
        var crossSectionLower_right = GetLowerEdgeReinforcement(x_right);

        var d_eff_upper_left = crossSectionUpper_left.EffectiveHeight;
        var d_eff_upper_right = crossSectionUpper_right.EffectiveHeight;
        var d_eff_lower_left = crossSectionLower_left.EffectiveHeight;
        var d_eff_lower_right = crossSectionLower_right.EffectiveHeight;

        // The smallest of the four effective heights governs; for 455, 460, 440 and 450 mm, dmin
        // is 440 mm.
        h = new[]
        {
            d_eff_upper_left.Result,
            d_eff_upper_right.Result,
            d_eff_lower_left.Result,
            d_eff_lower_right.Result
        }.Min();

        return h;
    }
}
