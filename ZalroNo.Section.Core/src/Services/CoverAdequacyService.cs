/*
 * Judges the concrete cover of each bar, strand, duct and link in a section against the
 * durability-required nominal cover, and publishes the verdict as a stream. Static helpers derive
 * required cover from the exposure parameters and national annex, then derive specified cover by
 * rounding up to a 5 mm grid with a 30 mm floor in automatic mode, and adjust both when a link
 * cage wraps or insets the bars. Compute turns the section into cover elements, judges them
 * together, then adds findings for the links, sawn hollow-core faces and tested layouts. The
 * instance recomputes whenever the watched state slices change and pushes each result into a
 * subject seeded at construction. Dispose ends that subscription.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The cover badge: adequacy of every bar, link and strand in the section against the nominal cover
/// required by EN 1992-1-1 §4.4.1, recomputed whenever the relevant parts of the state change.
/// </summary>
public sealed class CoverAdequacyService : ICoverAdequacyService, IDisposable
{
    /// <summary>
    /// Specified nominal cover rounds up to whole 5 mm.
    /// </summary>
    private const double SpecifiedCoverStep_mm = 5.0;

    /// <summary>
    /// The specified nominal cover never falls below 30 mm.
    /// </summary>
    private const double SpecifiedCoverFloor_mm = 30.0;

    /// <summary>
    /// Read again on each recompute through CurrentState, not through the value the stream emits.
    /// </summary>
    private readonly StateStore _stateStore;
    /// <summary>
    /// Holds the latest result, so Current answers synchronously and a new subscriber to Result
    /// receives the last verdict at once.
    /// </summary>
    private readonly BehaviorSubject<CoverAdequacyResult> _result;
    /// <summary>
    /// Cited on the exposed face of hollow-core strands; the nearest and sawn faces cite the
    /// splitting clause instead.
    /// </summary>
    private const string DurabilityClause = "EC2 4.4.1";

    /// <summary>
    /// The required nominal cover (EN 1992-1-1 §4.4.1.2) for <paramref name="ecParams"/>, bonded to the
    /// outermost bar when its diameter is given and to no bar otherwise.
    /// </summary>
    public static double GetRequiredNominalCover_mm(
        ExposureClassParametersState ecParams,
        IEurocode2NationalAnnex nationalAnnex,
        double? outermostDiameter_mm)
    {
        // A positive diameter bonds the cover to that bar, for example 12 gives Reinforcing(12
        // mm). A null, zero or negative diameter falls to NoBar.
        var bond = outermostDiameter_mm is > 0
            ? (CoverBond)new CoverBond.Reinforcing(Length.FromMillimeters(outermostDiameter_mm.Value))
            : CoverBond.NoBar.Instance;
        // A null here means the calculator had no model for a reinforcing or no-bar bond. That is
        // treated as an error rather than a fallback, so callers get either a number or an
        // exception.
        return RequiredNominalCover_mm(ecParams, nationalAnnex, bond)
            ?? throw new InvalidOperationException(
                $"Reinforcing c_min,dur must be Modelled but was {"NotModelled"} under '{nationalAnnex.Name}'.");
    }

    /// <summary>The required nominal cover for <paramref name="bond"/>, or <c>null</c> when
    /// <see cref="CoverAdequacyCalculator.RequiredNominalCover"/> has no usable model for it.</summary>
    private static double? RequiredNominalCover_mm(
        ExposureClassParametersState ecParams, IEurocode2NationalAnnex nationalAnnex, CoverBond bond) =>
        CoverAdequacyCalculator.RequiredNominalCover(ecParams.ExposureClass, ecParams.ToDurabilityInput(), bond, nationalAnnex,
            ManualNominalCover(ecParams))?.Value.Millimeters;

    /// <summary>
    /// The entered nominal cover in manual mode; automatic mode has no override.
    /// </summary>
    internal static Length? ManualNominalCover(ExposureClassParametersState ecParams) =>
        ecParams.IsAutomatic || ecParams.ManualNominalCover_mm is not { } manual
            ? null
            : Length.FromMillimeters(manual);

    /// <summary>
    /// The cover the drawing specifies: the required cover rounded up to the 5 mm grid in automatic mode,
    /// the required cover itself when a manual cover is entered.
    /// </summary>
    public static double GetSpecifiedNominalCover_mm(
        ExposureClassParametersState ecParams, IEurocode2NationalAnnex nationalAnnex, double? outermostDiameter_mm)
    {
        // Computed in both modes, so the missing-model exception surfaces even when a manual cover
        // is entered.
        var required_mm = GetRequiredNominalCover_mm(ecParams, nationalAnnex, outermostDiameter_mm);
        // Rounding applies only in automatic mode or when no manual value exists. For example,
        // required 32 gives ceil(6.4)·5 = 35, and required 22 gives 25, which is raised to the 30
        // floor.
        return ecParams.IsAutomatic || ecParams.ManualNominalCover_mm is null ? ToSpecifiedCover_mm(required_mm) : required_mm;
    }

    /// <summary>
    /// The required cover on the 5 mm grid (<see cref="SpecifiedCoverStep_mm"/>), never below
    /// <see cref="SpecifiedCoverFloor_mm"/>.
    /// </summary>
    internal static double ToSpecifiedCover_mm(double required_mm) =>
        Math.Max(Math.Ceiling(required_mm / SpecifiedCoverStep_mm) * SpecifiedCoverStep_mm, SpecifiedCoverFloor_mm);

    /// <summary>
    /// The specified cover at a strand's surface: automatic rounds the required strand cover to the grid,
    /// manual returns the entered cover as it stands.
    /// </summary>
    public static double GetSpecifiedStrandCover_mm(
        ExposureClassParametersState ecParams, IEurocode2NationalAnnex nationalAnnex, TendonSystem system, double strandDiameter_mm) =>
        ecParams.IsAutomatic || ecParams.ManualNominalCover_mm is null
            ? ToSpecifiedCover_mm(GetRequiredStrandCover_mm(ecParams, nationalAnnex, system, strandDiameter_mm))
            : ecParams.ManualNominalCover_mm.Value;

    /// <summary>
    /// The required cover at a strand's surface; where the prestressing chain is not modelled, the
    /// reinforcing chain on the strand's bond cover is used instead.
    /// </summary>
    private static double GetRequiredStrandCover_mm(
        ExposureClassParametersState ecParams, IEurocode2NationalAnnex nationalAnnex, TendonSystem system, double strandDiameter_mm)
    {
        // Only the bond is used here; the footprint and kind that FootprintAndBond also returns
        // are dropped.
        var bond = FootprintAndBond(system, strandDiameter_mm).Item2;
        // First the prestressing bond is tried. If it has no model, the same bond cover length is
        // retried as a reinforcing bond, and only when both give null does this throw.
        return RequiredNominalCover_mm(ecParams, nationalAnnex, bond)
               ?? RequiredNominalCover_mm(ecParams, nationalAnnex, new CoverBond.Reinforcing(bond.BondCover.Value))
               ?? throw new InvalidOperationException(
                   $"Reinforcing c_min,dur must be Modelled but was {"NotModelled"} under '{nationalAnnex.Name}'.");
    }

    /// <summary>
    /// With specified false, returns just the required strand cover as the floor. With specified
    /// true, seats the strand behind an insetting link when there is one, and otherwise combines
    /// the specified strand cover with the cover under a wrapping link.
    /// </summary>
    private static CoverFix.CoverMinimum StrandCover(
        ApplicationState state, IEurocode2NationalAnnex nationalAnnex, double strandDiameter_mm, bool specified)
    {
        var ecParams = state.ExposureClassParameters;
        var required_mm = GetRequiredStrandCover_mm(ecParams, nationalAnnex, state.Prestressing.System, strandDiameter_mm);
        // The floor ignores links entirely; only the placement cover accounts for them.
        if (!specified)
            return new CoverFix.CoverMinimum.Owed(required_mm);

        var specified_mm = GetSpecifiedStrandCover_mm(ecParams, nationalAnnex, state.Prestressing.System, strandDiameter_mm);
        // The inset case is checked first. UnderTheLink returns null for an insetting region, so
        // the two link cases never both apply.
        if (BehindAnInsetLink_mm(state, nationalAnnex) is { } behindTheLink_mm)
            return new CoverFix.CoverMinimum.Owed(BarSeat.FaceCover_mm(behindTheLink_mm, required_mm, specified_mm));

        return CoverFix.CoverMinimum.Deeper(specified_mm,
            UnderTheLink(state, outermost => GetSpecifiedNominalCover_mm(ecParams, nationalAnnex, outermost)));
    }

    /// <summary>
    /// The bar diameter and the stirrup diameter are both fed through the same required-cover
    /// function, so the link candidate is judged on the same basis as the bar.
    /// </summary>
    public static double GetRequiredLongitudinalBarCover_mm(
        ApplicationState state, IEurocode2NationalAnnex nationalAnnex, double? barDiameter_mm) =>
        BarCover(state, barDiameter_mm, (ecParams, outermost) => GetRequiredNominalCover_mm(ecParams, nationalAnnex, outermost));

    /// <summary>
    /// Gives the specified cover to a longitudinal bar. Without an insetting link it mirrors the
    /// required variant using specified cover; with one, it seats the bar behind that link.
    /// </summary>
    public static double GetSpecifiedLongitudinalBarCover_mm(
        ApplicationState state, IEurocode2NationalAnnex nationalAnnex, double barDiameter_mm)
    {
        // A null bar diameter is not accepted here, unlike the required variant, since the inset
        // branch passes the diameter straight on.
        if (BehindAnInsetLink_mm(state, nationalAnnex) is not { } behindTheLink_mm)
            return BarCover(state, barDiameter_mm, (ecParams, outermost) => GetSpecifiedNominalCover_mm(ecParams, nationalAnnex, outermost));

        return BarSeat.FaceCover_mm(
            behindTheLink_mm,
            GetRequiredNominalCover_mm(state.ExposureClassParameters, nationalAnnex, barDiameter_mm),
            GetSpecifiedNominalCover_mm(state.ExposureClassParameters, nationalAnnex, barDiameter_mm));
    }

    /// <summary>
    /// The cover to a bar seated behind a link that insets the region, or <c>null</c> when there is no such link.
    /// </summary>
    public static double? BehindAnInsetLink_mm(ApplicationState state, IEurocode2NationalAnnex nationalAnnex)
    {
        // The && stops StirrupCage.For from being evaluated when stirrups are disabled. The cage
        // is placed using the required cover at the stirrup diameter, and only a placed cage that
        // insets the region qualifies.
        if (state.Stirrups.IsEnabled
            && StirrupCage.For(state.Stirrups, state.Geometry, state.Reinforcement,
                    GetRequiredNominalCover_mm(state.ExposureClassParameters, nationalAnnex, state.Stirrups.Diameter))
                is StirrupCage.Placed { Placement: CagePlacement.InsetsTheRegion } placed)
        {
            // The seat is derived from the cage's placed outer cover and its link diameter.
            return BarSeat.BehindTheLink_mm(placed.OuterCover_mm, placed.Diameter_mm);
        }

        return null;
    }

    /// <summary>
    /// Reduces the bar's cover minimum to its millimetre value.
    /// </summary>
    private static double BarCover(
        ApplicationState state, double? barDiameter_mm, Func<ExposureClassParametersState, double?, double> nominalCover) =>
        BarMinimum(state, barDiameter_mm, nominalCover).Mm;

    /// <summary>
    /// Feeds the same cover function twice: once at the bar diameter, and once at the stirrup
    /// diameter for the link that may wrap the bar.
    /// </summary>
    private static CoverFix.CoverMinimum BarMinimum(
        ApplicationState state, double? barDiameter_mm, Func<ExposureClassParametersState, double?, double> nominalCover) =>
        CoverFix.CoverMinimum.Deeper(
            nominalCover(state.ExposureClassParameters, barDiameter_mm),
            UnderTheLink(state, d => nominalCover(state.ExposureClassParameters, d)));

    /// <summary>
    /// Gives the link's own nominal cover together with its diameter, so the bar behind it can be
    /// measured from the link.
    /// </summary>
    private static CoverFix.CoverMinimum.UnderTheLink? UnderTheLink(ApplicationState state, Func<double?, double> nominalCover)
    {
        // Returns nothing when links are off. It also returns nothing when the region is inset,
        // because that case is handled by BehindAnInsetLink_mm.
        if (!state.Stirrups.IsEnabled || StirrupGeometry.ResolveRegion(state.Geometry).Item2 == CagePlacement.InsetsTheRegion)
            return null;

        return new CoverFix.CoverMinimum.UnderTheLink(nominalCover(state.Stirrups.Diameter), state.Stirrups.Diameter);
    }

    /// <summary>
    /// Finds the smallest provided cover per steel type for crack-width work. For hollow-core
    /// sections only the exposed-face strand elements are included, not the nearest or sawn faces.
    /// </summary>
    public static CrackWidthCoverReading CrackWidthCovers(ApplicationState state, IEurocode2NationalAnnex nationalAnnex)
    {
        var hollowCore = HollowCoreStrandCover.Of(state);
        var elements = BuildCoverElements(state, nationalAnnex,
            hollowCore is null ? null : [.. HollowCoreStrandItems(hollowCore, state.Prestressing.System).Select(i => i.Exposed)]);

        // The third Match arm maps the no-bar fallback element to null, so it never counts as
        // steel of either type.
        Length? Smallest(SteelType steelType) => elements
            .Where(e => e.Bond.Match<SteelType?>(
                _ => SteelType.Reinforcing,
                _ => SteelType.Prestressing,
                _ => null) == steelType)
            .Select(e => (Length?)e.ProvidedCover)
            .Min();

        var reinforcing = Smallest(SteelType.Reinforcing);
        var prestressing = Smallest(SteelType.Prestressing);
        // Returns NoSteel only when neither type has any element.
        if (reinforcing is null && prestressing is null)
            return CrackWidthCoverReading.NoSteel.Instance;

        // Comparisons against a null Length are false, so a missing type does not trigger this.
        // For example, reinforcing 25 mm with no prestressing gives Measured, while reinforcing 0
        // mm gives SteelWithoutCover.
        if (reinforcing <= Length.Zero || prestressing <= Length.Zero)
            return CrackWidthCoverReading.SteelWithoutCover.Instance;

        return new CrackWidthCoverReading.Measured(new MemberNominalCovers(reinforcing, prestressing));
    }

    public IObservable<CoverAdequacyResult> Result => _result.AsObservable();

    public CoverAdequacyResult Current => _result.Value;

    /// <summary>
    /// Owns the state subscription that Dispose tears down.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();

    public CoverAdequacyService(StateStore stateStore)
    {
        _stateStore = stateStore;
        // Seeded synchronously, so Current is valid before any state change arrives.
        _result = new BehaviorSubject<CoverAdequacyResult>(ComputeFromCurrent());

        // Only the listed slices are watched. DistinctUntilChanged suppresses emissions where none
        // of them changed, and Skip(1) drops the first tuple that passes, leaving the seed
        // computed above to stand for it.
        _stateStore.State
            .Select(s => (s.Reinforcement, s.SlabReinforcement, s.Stirrups, s.Geometry, s.ExposureClassParameters,
                s.DesignCode, s.MemberType, s.Prestressing))
            .DistinctUntilChanged()
            .Skip(1)
            .Select(_ => ComputeFromCurrent())
            .Subscribe(r => _result.OnNext(r))
            .DisposeWith(_disposables);
    }

    /// <summary>
    /// The national annex is resolved from the design code on every recompute, so a change of
    /// design code takes effect at once.
    /// </summary>
    private CoverAdequacyResult ComputeFromCurrent()
    {
        var state = _stateStore.CurrentState;
        var nationalAnnex = state.DesignCode.CreateDesignCode().NationalAnnex;
        return Compute(state, nationalAnnex);
    }

    /// <summary>
    /// Strands left to the supplier are removed by emptying Prestressing before judging. If nothing
    /// measurable remains once they are removed, the reading is OnlyStrands rather than a verdict
    /// over an empty section.
    /// </summary>
    public static CoverReading Read(ApplicationState state, IEurocode2NationalAnnex nationalAnnex, StrandDetailing strandDetailing)
    {
        if (!state.LeavesItsStrandsToTheSupplier(strandDetailing))
            return new CoverReading.EveryItem(Compute(state, nationalAnnex));

        var withoutStrands = state with { Prestressing = PrestressingState.Empty };
        if (!withoutStrands.HasMeasurableCoverElement())
            return new CoverReading.OnlyStrands();

        return new CoverReading.AllButTheStrands(Compute(withoutStrands, nationalAnnex));
    }

    /// <summary>
    /// Judges all elements together for the governing verdict, with the manual cover passed as the
    /// required-cover override. Single elements are then judged alone for the link and sawn-face
    /// findings.
    /// </summary>
    public static CoverAdequacyResult Compute(ApplicationState state, IEurocode2NationalAnnex nationalAnnex)
    {
        var ecParams = state.ExposureClassParameters;
        var durability = ecParams.ToDurabilityInput();
        var cNomRequiredOverride = ManualNominalCover(ecParams);

        CoverAdequacyResult Judge(IReadOnlyList<CoverElement> judged) =>
            CoverAdequacyCalculator.ComputeGoverning(judged, ecParams.ExposureClass, durability, nationalAnnex, cNomRequiredOverride);

        bool IsInadequate(CoverElement item) => Judge([item]).Verdict is CoverVerdict.Inadequate;

        // For hollow-core sections, each strand yields an exposed, a nearest and possibly a sawn
        // element. The exposed elements replace the ordinary prestress elements.
        var hollowCore = HollowCoreStrandCover.Of(state);
        var hollowCoreItems = hollowCore is null
            ? []
            : HollowCoreStrandItems(hollowCore, state.Prestressing.System).ToList();

        var elements = BuildCoverElements(state, nationalAnnex,
            hollowCore is null ? null : [.. hollowCoreItems.Select(i => i.Exposed)]);
        // OfType drops strands with no sawn face, because a null nullable value is not of the
        // target type.
        var sawnFaces = hollowCoreItems.Select(i => i.Sawn).OfType<CoverElement>().ToList();
        var evidence = hollowCore?.TestedLayout;

        // With tested-layout evidence, the nearest-face elements are kept out of the governing
        // verdict and reported under the evidence instead. Without evidence, they are judged with
        // everything else.
        IReadOnlyList<CoverElement> judgedElements = evidence is null
            ? [.. elements, .. hollowCoreItems.Select(i => i.Nearest), .. sawnFaces]
            : [.. elements, .. sawnFaces];

        var result = Judge(judgedElements);

        // When no element is the links, FirstOrDefault yields a default value, which the
        // IsShearLinks test below screens out.
        var links = elements.FirstOrDefault(e => e.IsShearLinks);
        // Only a placed cage whose outer cover was entered has its links judged alone, so a short
        // link is reported separately from the governing verdict.
        if (links.IsShearLinks
            && StirrupCage.For(state).AsPlaced is { OuterCoverDerivation: LinkCover.Entered })
        {
            result = result with { LinkShortAtItsEnteredCover = CoverShortfall.Of(Judge([links])) };
        }

        // Collects each strand whose sawn face fails when judged alone, keeping its three elements
        // together.
        var sawnShortfalls = hollowCoreItems
            .Where(i => i.Sawn is { } sawn && IsInadequate(sawn))
            .Select(i => (i.Exposed, i.Nearest, Sawn: i.Sawn!.Value))
            .ToList();
        if (sawnShortfalls.Count > 0)
        {
            // ShortOnlyAtASawnFace holds when every inadequate judged element belongs to a strand
            // with a failing sawn face. Shortfalls are ordered worst first, so required 30 over
            // provided 20 (1.5) comes before 30 over 25 (1.2).
            var sawnPieces = sawnShortfalls.SelectMany(i => new[] { i.Exposed, i.Nearest, i.Sawn }).ToHashSet();
            result = result with
            {
                SawnFaceShortfalls =
                [
                    .. sawnShortfalls
                        .Select(i => CoverShortfall.Of(Judge([i.Sawn])))
                        .OfType<CoverShortfall>()
                        .OrderByDescending(s => s.Required_mm / s.Provided_mm)
                ],
                ShortOnlyAtASawnFace = judgedElements.Where(IsInadequate).All(sawnPieces.Contains)
            };
        }

        // Nearest faces are judged one group per face, with all strands on that face together.
        // Exposed faces are judged one strand at a time, and the strand count is carried
        // alongside.
        if (evidence is not null)
        {
            return result with
            {
                UnderTestEvidence = new ProducersTestEvidence(
                    LayoutOf(evidence),
                    [
                        .. hollowCoreItems
                            .GroupBy(i => i.NearestFace)
                            .Select(g => CoverShortfall.Of(Judge([.. g.Select(i => i.Nearest)])))
                            .OfType<CoverShortfall>()
                    ],
                    [
                        .. hollowCoreItems
                            .Select(i => CoverShortfall.Of(Judge([i.Exposed])))
                            .OfType<CoverShortfall>()
                    ],
                    hollowCoreItems.Count)
            };
        }

        return result;
    }

    /// <summary>
    /// Names the layout evidence by who supplied it: a published pattern by manufacturer and rung,
    /// or a producer stated by the engineer.
    /// </summary>
    private static string LayoutOf(ProducersEvidence evidence) => evidence switch
    {
        ProducersEvidence.Published published =>
            ReinforcementCoverStrings.PublishedLayout(published.Pattern.Manufacturer, published.Pattern.Rung),
        ProducersEvidence.StatedByTheEngineer stated =>
            ReinforcementCoverStrings.StatedLayout(stated.Producer),
    };

    /// <summary>
    /// A slab gives one element per reinforcing layer and smeared prestress layer. Other sections
    /// give one element per bar and strand plus one for the link cage. An empty result is replaced
    /// by a single fallback element, so the verdict is never taken over an empty list.
    /// </summary>
    private static IReadOnlyList<CoverElement> BuildCoverElements(
        ApplicationState state, IEurocode2NationalAnnex nationalAnnex, IReadOnlyList<CoverElement>? hollowCoreDurability)
    {
        if (state.IsSlab)
        {
            var height = state.Geometry.OverallHeight;
            var layers = state.SlabReinforcement.Layers
                .Select(layer => new CoverElement(
                    Length.FromMillimeters(SlabReinforcementLayerProjection.CoverFromDepth(layer.Depth_Y_mm, layer.Diameter_mm, height)),
                    Length.FromMillimeters(layer.Diameter_mm),
                    LayerLabel("layer", layer.Depth_Y_mm, height)))
                .ToList();
            layers.AddRange(SlabPrestressElements(state.Prestressing, height));
            // The fallback is a no-bar element at the required cover, so sections without steel
            // still get a cover reading.
            return layers.Count != 0 ? layers : [FallbackElement(state, nationalAnnex)];
        }

        var bars = state.Reinforcement.Bars;
        var cage = StirrupCage.For(state).AsPlaced;
        var surface = SectionConcreteSurface.For(state.Geometry);
        // Without a concrete surface, clearances cannot be measured, so only the fallback is
        // judged.
        if (surface is null)
            return [FallbackElement(state, nationalAnnex)];

        var elements = bars
            .Select(bar => new CoverElement(
                Length.FromMillimeters(surface.Clearance_mm(bar.X, bar.Y, bar.Diameter)),
                Length.FromMillimeters(bar.Diameter),
                PositionLabel(ReinforcementValidationStrings.PieceNoun(ElementKind.Rebar), bar.X, bar.Y)))
            .ToList();
        // A non-null hollow-core list, even an empty one, replaces the discrete strand elements
        // entirely.
        elements.AddRange(hollowCoreDurability ?? PrestressElements(state.Prestressing, surface.Clearance_mm));

        if (cage is not null)
        {
            var outerCover = Length.FromMillimeters(cage.OuterCover_mm);
            var noun = ReinforcementValidationStrings.PieceNoun(ElementKind.Link);
            var diameter = Length.FromMillimeters(cage.Diameter_mm);
            // The derivation is passed on when the cage reports how its outer cover was obtained;
            // the Entered case is what Compute later judges alone.
            elements.Add(cage.OuterCoverDerivation is { } derivation
                ? CoverElement.ShearLinks(outerCover, diameter, derivation, noun)
                : CoverElement.ShearLinks(outerCover, diameter, noun));
        }

        return elements.Count != 0 ? elements : [FallbackElement(state, nationalAnnex)];
    }

    /// <summary>
    /// Handles only discrete strands; smeared layers belong to the slab path and yield nothing
    /// here. Clearance is measured with the footprint as the diameter, so a duct is judged at its
    /// duct size rather than its strand size.
    /// </summary>
    private static IEnumerable<CoverElement> PrestressElements(
        PrestressingState prestressing, Func<double, double, double, double> minClearance)
    {
        DiscreteStrands? strands = prestressing.Layout switch
        {
            DiscreteStrands discrete => discrete,
            SmearedSlabStrands => null,
            _ => throw new UnreachableException(
                prestressing.Layout.GetType().Name + " is a prestress layout with no PrestressElements arm.")
        };
        if (strands is null || strands.Strands.IsEmpty)
            return [];

        var (footprint, bond, kind) = FootprintAndBond(prestressing.System, strands.IndividualStrandDiameter_mm);
        var noun = ReinforcementValidationStrings.PieceNoun(kind);
        return strands.Strands.Select(s => new CoverElement(
            Length.FromMillimeters(minClearance(s.X, s.Y, footprint.Millimeters)),
            footprint,
            bond,
            PositionLabel(noun, s.X, s.Y)));
    }

    /// <summary>
    /// The slab counterpart: each smeared layer gets its own footprint and bond, because the
    /// footprint depends on that layer's diameter.
    /// </summary>
    private static IEnumerable<CoverElement> SlabPrestressElements(PrestressingState prestressing, double sectionHeight_mm)
    {
        SmearedSlabStrands? smeared = prestressing.Layout switch
        {
            SmearedSlabStrands slabStrands => slabStrands,
            DiscreteStrands => null,
            _ => throw new UnreachableException(
                prestressing.Layout.GetType().Name + " is a prestress layout with no SlabPrestressElements arm.")
        };
        if (smeared is null || smeared.Layers.IsEmpty)
            return [];

        return smeared.Layers.Select(layer =>
        {
            var (footprint, bond, kind) = FootprintAndBond(prestressing.System, layer.Diameter_mm);
            return new CoverElement(
                Length.FromMillimeters(SlabReinforcementLayerProjection.CoverFromDepth(layer.Depth_Y_mm, footprint.Millimeters, sectionHeight_mm)),
                footprint,
                bond,
                LayerLabel(ReinforcementValidationStrings.PieceNoun(kind) + " layer", layer.Depth_Y_mm, sectionHeight_mm));
        });
    }

    /// <summary>
    /// The footprint and the kind come from the tendon system. A duct gets the duct bond cover, and
    /// any other kind gets the pre-tensioned strand bond cover.
    /// </summary>
    private static (Length Footprint, CoverBond.Prestressing Bond, ElementKind Kind) FootprintAndBond(
        TendonSystem system, double diameter_mm)
    {
        var (footprint_mm, kind) = ReinforcementOccupancy.StrandFootprint(system, diameter_mm);
        var footprint = Length.FromMillimeters(footprint_mm);
        var bondCover = kind == ElementKind.Duct
            ? PrestressBondCover.ForDuct(footprint)
            : PrestressBondCover.ForPreTensionedStrand(footprint);
        return (footprint, new CoverBond.Prestressing(bondCover), kind);
    }

    /// <summary>
    /// Uses invariant formatting, so labels read "noun at (120.0, 45.5) mm" whatever the culture.
    /// </summary>
    private static string PositionLabel(string noun, double x_mm, double y_mm) =>
        FormattableString.Invariant($"{noun} at ({x_mm:F1}, {y_mm:F1}) mm");

    /// <summary>
    /// The face is derived from the depth and the section height. The depth is rounded to whole
    /// millimetres, as in "bottom layer at y=40 mm".
    /// </summary>
    private static string LayerLabel(string noun, double depthY_mm, double sectionHeight_mm)
    {
        var face = SlabReinforcementLayerProjection.FaceOf(depthY_mm, sectionHeight_mm) == SlabFace.Bottom ? "bottom" : "top";
        return $"{face} {noun} at y={depthY_mm:F0} mm";
    }

    /// <summary>
    /// A null diameter gives the required longitudinal bar cover with no bar bonded.
    /// </summary>
    private static CoverElement FallbackElement(ApplicationState state, IEurocode2NationalAnnex nationalAnnex) =>
        CoverElement.NoBar(Length.FromMillimeters(GetRequiredLongitudinalBarCover_mm(state, nationalAnnex, null)), null);

    /// <summary>
    /// Instance form that resolves the national annex from the state itself.
    /// </summary>
    public double GetRequiredNominalCover_mm(ApplicationState state, double? outermostDiameter_mm) =>
        GetRequiredNominalCover_mm(state.ExposureClassParameters, ResolveNationalAnnex(state), outermostDiameter_mm);

    public double GetSpecifiedLongitudinalBarCover_mm(ApplicationState state, double barDiameter_mm) =>
        GetSpecifiedLongitudinalBarCover_mm(state, ResolveNationalAnnex(state), barDiameter_mm);

    /// <summary>
    /// Uses the largest existing bar, since that bar sets the demand. With no bars, it uses the
    /// diameter that would be added for the member type.
    /// </summary>
    public CoverFix.CoverDemand BarCoverDemand(ApplicationState state)
    {
        var diameter_mm = state.Reinforcement.Bars.Count > 0
            ? state.Reinforcement.Bars.Max(b => b.Diameter)
            : state.Reinforcement.DiameterToAddOn(state.MemberType);
        return BarDemand(state, ResolveNationalAnnex(state), diameter_mm);
    }

    public Func<OccupancyDisk, CoverFix.CoverDemand> PieceCoverDemands(ApplicationState state) => PieceCoverDemandsOf(state);

    /// <summary>
    /// The cover demand of each piece: pieces outside the placed cage are judged as if there were no links.
    /// </summary>
    public static Func<OccupancyDisk, CoverFix.CoverDemand> PieceCoverDemandsOf(ApplicationState state)
    {
        var nationalAnnex = ResolveNationalAnnex(state);
        var cage = PlacedCage(state);
        var unwrapped = state.WithStirrups(state.Stirrups.Disable());
        var strandDemand = StrandDemandOf(state);
        var unwrappedStrandDemand = StrandDemandOf(unwrapped);

        // The test is strict interior to the cage centerline. With Left 40 and Width 220, a piece
        // at x = 40 counts as outside and one at x = 41 as inside. With no cage or no centerline,
        // nothing is outside.
        bool OutsideTheCage(OccupancyDisk disk) =>
            cage?.Centerline is { } centerline
            && !(disk.X_mm > centerline.Left && disk.X_mm < centerline.Left + centerline.Width
                 && disk.Y_mm > centerline.Bottom && disk.Y_mm < centerline.Bottom + centerline.Height);

        return piece => piece.Kind switch
        {
            ElementKind.Rebar => OutsideTheCage(piece)
                ? BarDemand(unwrapped, nationalAnnex, piece.Diameter_mm)
                : BarDemand(state, nationalAnnex, piece.Diameter_mm),
            ElementKind.Strand or ElementKind.Duct => OutsideTheCage(piece) ? unwrappedStrandDemand : strandDemand,
            ElementKind.Link => throw new ArgumentException(
                "The link is judged as the cage it is, never as a piece wrapped by one.", nameof(piece)),
        };
    }

    private static StirrupCage.Placed? PlacedCage(ApplicationState state) => StirrupCage.For(state).AsPlaced;

    /// <summary>
    /// The minimum comes from the required cover and the placement from the specified cover, and
    /// the placement never drops below the minimum. For example, a minimum of 35 with a specified
    /// cover of 30 places at 35.
    /// </summary>
    private static CoverFix.CoverDemand BarDemand(ApplicationState state, IEurocode2NationalAnnex nationalAnnex, double barDiameter_mm)
    {
        var minimum = BarMinimum(state, barDiameter_mm, (ecParams, d) => GetRequiredNominalCover_mm(ecParams, nationalAnnex, d));
        var specified_mm = GetSpecifiedLongitudinalBarCover_mm(state, nationalAnnex, barDiameter_mm);
        return new CoverFix.CoverDemand(minimum, Math.Max(specified_mm, minimum.Mm));
    }

    public CoverFix.CoverDemand BarCoverDemand(ApplicationState state, double barDiameter_mm) =>
        BarDemand(state, ResolveNationalAnnex(state), barDiameter_mm);

    public Services.CoverFix.CoverDemand StrandCoverDemand(ApplicationState state) => StrandDemandOf(state);

    /// <summary>
    /// When the layout is not discrete, the diameter falls back to that of a new DiscreteStrands.
    /// </summary>
    internal static Services.CoverFix.CoverDemand StrandDemandOf(ApplicationState state)
        => StrandDemandOf(state, state.Prestressing.Layout is DiscreteStrands d ? d.IndividualStrandDiameter_mm : new DiscreteStrands().IndividualStrandDiameter_mm);

    public Services.CoverFix.CoverDemand StrandCoverDemand(ApplicationState state, double strandDiameter_mm)
        => StrandDemandOf(state, strandDiameter_mm);

    /// <summary>
    /// The floor is the unspecified strand cover. The placement is the larger of the specified
    /// strand cover and that floor.
    /// </summary>
    internal static Services.CoverFix.CoverDemand StrandDemandOf(ApplicationState state, double strandDiameter_mm)
    {
        var nationalAnnex = ResolveNationalAnnex(state);
        var floor = StrandCover(state, nationalAnnex, strandDiameter_mm, specified: false);
        var specified_mm = StrandCover(state, nationalAnnex, strandDiameter_mm, specified: true).Mm;
        return new Services.CoverFix.CoverDemand(floor, Math.Max(specified_mm, floor.Mm));
    }

    /// <summary>
    /// Returns the placement cover from the strand demand at the state's own strand diameter.
    /// </summary>
    public double SpecifiedStrandCover_mm(ApplicationState state) => StrandCoverDemand(state).PlacementMm;

    /// <summary>
    /// Creates the design code on every call and takes its national annex.
    /// </summary>
    internal static IEurocode2NationalAnnex ResolveNationalAnnex(ApplicationState state) =>
        state.DesignCode.CreateDesignCode().NationalAnnex;

    public void Dispose()
    {
        _disposables.Dispose();
    }

    /// <summary>
    /// The sequence is lazy and recomputed on each enumeration; Compute materialises it once with
    /// ToList. Every strand gets an exposed element bonded as prestressing and a splitting element
    /// at its nearest face. A sawn element is added only when the sawn clearance is finite.
    /// </summary>
    private static IEnumerable<(CoverElement Exposed, CoverElement Nearest, HollowCoreFace NearestFace, CoverElement? Sawn)> HollowCoreStrandItems(
        HollowCoreStrandCover hollowCore, TendonSystem system)
    {
        var (footprint, bond, kind) = FootprintAndBond(system, hollowCore.Footprint_mm);
        var noun = ReinforcementValidationStrings.PieceNoun(kind);

        foreach (var strand in hollowCore.JudgeAll())
        {
            var label = PositionLabel(noun, strand.X_mm, strand.Y_mm);
            var exposed = new CoverElement(
                Length.FromMillimeters(strand.Clearances.Exposed_mm),
                footprint,
                bond,
                ReinforcementCoverStrings.HollowCoreFaceLabel(label, HollowCoreFace.Exposed, DurabilityClause));
            var nearest = CoverElement.Splitting(
                Length.FromMillimeters(strand.Clearances.Nearest_mm),
                footprint,
                bond,
                strand.SplittingCover,
                ReinforcementCoverStrings.HollowCoreFaceLabel(label, strand.Clearances.NearestFace, "EN 1168 §4.3.1.2.2"));
            CoverElement? sawn = double.IsFinite(strand.Clearances.Sawn_mm)
                ? CoverElement.Splitting(
                    Length.FromMillimeters(strand.Clearances.Sawn_mm),
                    footprint,
                    bond,
                    strand.SplittingCover,
                    ReinforcementCoverStrings.HollowCoreFaceLabel(label, HollowCoreFace.Sawn, "EN 1168 §4.3.1.2.2"))
                : null;

            yield return (exposed, nearest, strand.Clearances.NearestFace, sawn);
        }
    }
}
