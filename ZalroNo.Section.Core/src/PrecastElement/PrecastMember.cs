using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Section.PrefabCatalog;
using UnitsNet;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// One precast piece, in one place: its own section and concrete, how long it is, how its concrete is
/// placed and ages at each stage, every load on it, the end cut, the web, the topping.
/// </summary>
/// <remarks>
/// A member carries no project basis: the design code, the safety class, the permanent factors and the
/// project's cement class come with the <see cref="PrecastBasis"/> that
/// <see cref="Profile(PrecastBasis)"/> and <see cref="Definition(PrecastBasis)"/> are given.
/// </remarks>
public sealed record PrecastMember
{
    private static readonly DesignCheckSettingsState SectionDefaults = new();

    private readonly PrecastSection _section;
    private readonly PrecastStageChain _stages;

    /// <summary>The member's identity on the board; renaming it does not move it.</summary>
    public required Guid Id { get; init; }

    public required string Name { get; init; }

    public required double Length_m { get; init; }

    /// <summary>
    /// The cross-section, a complete <see cref="PrecastSection"/> on its own, so a piece on the board is
    /// the same kind of thing as the section it was drawn from.
    /// </summary>
    public required PrecastSection Section
    {
        get => _section;
        init
        {
            // Section and Stages restate each other, so whichever of the two is set second does
            // the restatement. When Section is set first, _stages is still null and the section is
            // taken as given; the Stages init then restates it. In a with-expression both fields
            // are already copied, so setting either one alone restates against the other.
            _section = _stages == null ? value : OnTheTransferStagesBasis(value, _stages);
        }
    }

    /// <summary>
    /// The member's stage chain: the ages, supports and transfer its loads are tied to. Setting it
    /// restates the section's transfer on the chain's basis.
    /// </summary>
    public required PrecastStageChain Stages
    {
        get => _stages;
        init
        {
            _stages = value;
            if (_section != null)
            {
                // With _section still null, Stages was set first, and the Section init will
                // restate the section against this chain when it runs.
                _section = OnTheTransferStagesBasis(_section, value);
            }
        }
    }

    /// <summary>
    /// The section's prestressing restated on the chain's transfer basis. Where transfer is stated by an
    /// age at which the concrete's strength does not follow from the age, the strength at transfer is
    /// not stated at that age; otherwise it is read from the prestressing on that basis.
    /// </summary>
    private static PrecastSection OnTheTransferStagesBasis(PrecastSection section, PrecastStageChain stages)
    {
        var basis = stages.Transfer.Basis;
        var prestressing = section.Prestressing;
        // Where transfer is by an age at which strength does not follow from the age, the origin
        // is NotStated at that age. Any other basis reads its origin from the prestressing as if
        // it already stood on the new basis.
        StrengthAtTransferOrigin origin = basis is TransferBasis.ByAge aged &&
            !ConcreteAtAge.StrengthFollowsFromTheAge(aged.AgeAtTransfer_days)
            ? new StrengthAtTransferOrigin.NotStated(aged.AgeAtTransfer_days)
            : StrengthAtTransferOrigin.Read(prestressing with { TransferBasis = basis });
        // The same instance comes back when nothing differs, so restating an unchanged section
        // yields a section equal to the one held.
        return prestressing.TransferBasis == basis && prestressing.StrengthAtTransferOrigin == origin
            ? section
            : section with { Prestressing = prestressing with { TransferBasis = basis, StrengthAtTransferOrigin = origin } };
    }

    /// <summary>How the concrete cures and gains load-bearing strength.</summary>
    public required PrecastCreepShrinkage CreepShrinkage { get; init; }

    /// <summary>The final bearing under each end, drawn or not.</summary>
    public required PrecastFinalBearings FinalBearings { get; init; }

    /// <summary>
    /// Whether the lateral faces are free edges (EN 1168 4.6.3). A stated value is this member's own;
    /// <see cref="PrecastFreeEdges.NotStated"/> leaves the project-wide value to be taken.
    /// </summary>
    public required PrecastFreeEdges FreeEdges { get; init; }

    /// <summary>
    /// The safety classes and the fire resistance. A stated value is this member's own;
    /// <see cref="PrecastFire.NotStated"/> leaves the project-wide value to be taken.
    /// </summary>
    public required PrecastFire Fire { get; init; }

    /// <summary>
    /// The exposure classes (EN 1992-1-1 Table 4.1) and the maximum crack width (EN 1992-1-1 7.3.1).
    /// </summary>
    public required PrecastExposure Exposure { get; init; }

    /// <summary>
    /// The loads on the member, each tied to the stages it is on the member. Empty until one is placed.
    /// </summary>
    public required ImmutableList<PrecastLoad> Loads { get; init; }

    /// <summary>
    /// Cut blocks along the member's length. They change the member's rigidity and the zones its
    /// strength is checked across.
    /// </summary>
    public required ImmutableList<PrecastCutBlock> CutBlocks { get; init; }

    /// <summary>
    /// The cement class the member's ageing reads, from its own statement or the project's class; null
    /// where there is none.
    /// </summary>
    public CementClass? CementClassOver(PrecastBasis basis) => CreepShrinkage.CementClassOver(basis.CementClass);

    /// <summary>
    /// The member's free edges over the project's: a member that has taken its own value keeps it, and one
    /// that has not takes the project's.
    /// </summary>
    public PrecastFreeEdges FreeEdgesOver(PrecastBasis basis) =>
        FreeEdges != PrecastFreeEdges.NotStated ? FreeEdges : basis.FreeEdges;

    /// <summary>
    /// The application state every check, render and report reads the member through: the section's
    /// profile under the project's design code, with the member's own check settings, cement class and
    /// exposure over it.
    /// </summary>
    public ApplicationState Profile(PrecastBasis basis)
    {
        var profile = Section.Profile(basis.DesignCode);
        var applied = profile with
        {
            DesignCheckSettings = profile.DesignCheckSettings with
            {
                // The member's own check settings over the section's.
                AllowPretensionedTransferCompressionIncrease = Stages.Transfer.AllowPretensionedTransferCompressionIncrease,
                CotTheta = CotTheta,
                CotThetaF = CotThetaF,
                HollowCoreWebShearMethod = HollowCoreWebShearMethod,
                CrackWidthStrainLevel = CrackWidthStrainLevel
            }
        };
        var cement = CementClassOver(basis);
        return applied with
        {
            // The member's cement class, where it has one, over the section's.
            CreepShrinkage = cement is { } c ? profile.CreepShrinkage with { CementClass = c } : profile.CreepShrinkage,
            ExposureClassParameters = Exposure.Over(profile.ExposureClassParameters)
        };
    }

    /// <summary>Whether any of its loads is a ledge line that places slabs on both ledges in <paramref name="stage"/>.</summary>
    public bool PlacesSlabsOnBothLedgesIn(Stage stage) =>
        Loads.Select(load => load.ToMemberLoad()).OfType<MemberLoad.LedgeLine>()
            .Any(load => load.PlacesSlabsOnBothLedgesIn(stage));

    /// <summary>
    /// <para>
    /// Whether this member's ageing reads a relative humidity at all.
    /// </para>
    /// <para>
    /// Ageing that is not typed always reads it. Typed ageing reads it only where the member departs from
    /// the stated history: a load not on the member from transfer to the end, a support that moves after
    /// transfer, a filled core at a final bearing, or grouted joints heavier than the published slab.
    /// </para>
    /// </summary>
    internal bool UsesHumidityForAgeing()
    {
        // Ageing that is not typed always reads the humidity.
        if (CreepShrinkage.Source != AgeingSource.Typed)
        {
            return true;
        }

        // Any load not on the member for the whole span from Transfer to FinalLong departs from
        // the stated history.
        if (Loads.Any(load => load.Window.Start != Stage.Transfer || load.Window.End != Stage.FinalLong))
        {
            return true;
        }

        // Support positions are compared exactly with those at transfer, so any move at all
        // counts.
        if (Stages.Supports.Any(support =>
                support.Left.X_m != Stages.Transfer.Supports.Left.X_m ||
                support.Right.X_m != Stages.Transfer.Supports.Right.X_m))
        {
            return true;
        }

        if (FinalBearings.Left.Fill is PrecastCoreFill.Filled || FinalBearings.Right.Fill is PrecastCoreFill.Filled)
        {
            return true;
        }

        // Only a published self-weight with grouted joints heavier than the bare slab counts as a
        // departure.
        return SelfWeightOnTheMember() is MemberSelfWeight.Published { Joints: JointGrout.Grouted grouted } published &&
            grouted.Downward_kNPerM > published.Downward_kNPerM;
    }

    /// <summary>The member design the core façade checks.</summary>
    public MemberDefinition Definition(PrecastBasis basis) => new(
        Length_m,
        Stages.ToChain(),
        System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsImmutableArray(
            Loads.Select(load => load.ToMemberLoad()).ToArray()),
        basis.SafetyClass,
        Fire.ToMemberFire(),
        CreepShrinkage.Source == AgeingSource.Typed && CementClassOver(basis) == null
            ? throw new ArgumentException(
                "The concrete's strength at each stage needs the cement class, which sets how fast it gains " +
                "strength (EC2 3.1.2(6)).")
            : CreepShrinkage.ToInput(
                basis,
                usesHumidity: UsesHumidityForAgeing(),
                topped: Topping != null),
        FinalBearings.ToFinalBearings(),
        FreeEdgesOver(basis) switch
        {
            PrecastFreeEdges.NotStated => new Member.FreeEdges.NotStated(),
            PrecastFreeEdges.None => new Member.FreeEdges.Stated(false, false),
            PrecastFreeEdges.Left => new Member.FreeEdges.Stated(true, false),
            PrecastFreeEdges.Right => new Member.FreeEdges.Stated(false, true),
            PrecastFreeEdges.Both => new Member.FreeEdges.Stated(true, true),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(FreeEdgesOver(basis))
        },
        SelfWeightOnTheMember(),
        CutBlocksAcross(),
        (MemberTopping?)Topping?.ToMemberTopping() ?? new MemberTopping.None())
    {
        // These are set after the constructor. LoadNames throws where a member load shares an id
        // with a diagram's own load, because ToImmutableDictionary refuses duplicate keys.
        StrandDebonding = StrandDebonding(),
        HeatCuring = HeatCuringRise_K is { } rise ? new HeatCuring.Rise(rise) : new HeatCuring.NotStated(),
        SelfWeightFactorAtRelease = SelfWeightFactorAtRelease,
        SpallingAtRelease = SpallingAtRelease.Of(ChecksSpallingAtRelease),
        PermanentFactors = basis.PermanentFactors,
        Links = LinksOf(LinkZones),
        FirstLink_mm = FirstLink_mm,
        LedgeBearingSetbacks = Section.LedgeBearingSetbacks,
        LeftEndBars = AnchorageBars(Section.LeftEndBars),
        RightEndBars = AnchorageBars(Section.RightEndBars),
        // Every load by id, the diagrams' own loads among them, so a row citing a load reads its name.
        LoadNames = MemberDiagrams.OwnLoads.Select(load => (load.Id, load.Name)).Concat(
                Loads.Select(load => (load.Id, load.Name)))
            .ToImmutableDictionary(load => load.Id, load => load.Name)
    };

    /// <summary>A member's anchored end bars as the certificate reads them, none when not stated.</summary>
    private static BeamEndBars AnchorageBars(PrecastEndBars? bars) => bars == null ? BeamEndBars.None :
        new(System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsImmutableArray(
                bars.Reinforcement.Bars.Select(bar => new BeamBar(
                    new Point(Length.FromMillimeters(bar.X), Length.FromMillimeters(bar.Y)),
                    Length.FromMillimeters(bar.Diameter))).ToArray()),
            bars.Steel.Grade, bars.Anchorage);

    /// <summary>
    /// A beam's shear steel, as zones; where the first stirrup sits is the member's
    /// <see cref="FirstLink_mm"/>.
    /// </summary>
    public ImmutableList<LinkZone> LinkZones { get; init; } = ImmutableList<LinkZone>.Empty;

    /// <summary>The member with its beam shear steel wholly replaced by <paramref name="zones"/>.</summary>
    public PrecastMember WithLinkZones(ImmutableList<LinkZone> zones)
    {
        ArgumentNullException.ThrowIfNull(zones);
        // An empty list clears the zones on any member. Only a beam may hold zones.
        if (!zones.IsEmpty && Section.MemberType != MemberType.Beam)
        {
            throw new ArgumentException($"{Name} is not a beam; link zones hold a beam's closed links.", nameof(zones));
        }

        // A zone may cover only part of the member, but none may run past its end.
        if (LinksOf(zones) is MemberLinks.Zoned { Zones: {} zoned } && zoned[^1].To_m > Length_m)
        {
            throw new ArgumentException(
                string.Create(CultureInfo.InvariantCulture,
                    $"A link zone ends at x {zoned[^1].To_m} m, past {Name}'s end at {Length_m} m."),
                nameof(zones));
        }

        // Kept ordered by x.
        return this with { LinkZones = [.. zones.OrderBy(zone => zone.From_m)] };
    }

    /// <summary>
    /// The steel closing the member's rib at <paramref name="x_m"/>: where a zone of its shear steel
    /// covers it and the section has closed links, those links sized by the zone; otherwise the section's
    /// own stirrups.
    /// </summary>
    public StirrupState StirrupsAt(double x_m)
    {
        // Where no zone covers x_m, the section's own stirrups are used.
        var zone = LinksOf(LinkZones).ZoneAt(x_m)?.Zone;
        if (zone == null || Section.Stirrups is not StirrupState.ClosedLink closed)
        {
            return Section.Stirrups;
        }

        // A disabled closed link is enabled. Its bend diameter is kept only where the diameter is
        // unchanged and the link was already enabled; otherwise the default for the zone's
        // diameter is used.
        return (closed.IsEnabled ? closed : closed.Enable()) with
        {
            Diameter = zone.Diameter_mm,
            LegCount = zone.Legs,
            Spacing = zone.Spacing_mm,
            BendDiameter = zone.Diameter_mm == closed.Diameter && closed.IsEnabled
                ? closed.BendDiameter
                : StirrupState.DefaultBendDiameterForStirrup(zone.Diameter_mm)
        };
    }

    /// <summary>
    /// Where the first stirrup of a beam's shear steel sits, a distance from an end.
    /// </summary>
    public double FirstLink_mm { get; init; } = 50;

    /// <summary>The member with its first stirrup of shear steel a distance from the end.</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="fromEnd_mm"/> is not finite, or not above zero.</exception>
    public PrecastMember WithFirstLink(double fromEnd_mm)
    {
        // NaN and infinities are refused, and so is zero, because the first link needs a positive
        // distance from the end.
        if (!double.IsFinite(fromEnd_mm) || fromEnd_mm <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(fromEnd_mm), fromEnd_mm, "The first link sits a positive distance from the end.");
        }

        return this with { FirstLink_mm = fromEnd_mm };
    }

    /// <summary>
    /// The cotangent of the concrete compression strut's angle the member's shear checks read, at least 1.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">The value is not finite, or not at least 1.</exception>
    public double CotTheta
    {
        get;
        // The init validates every assignment, including those made in with-expressions. The
        // default value from SectionDefaults does not pass through it.
        init => field = StrutCotangent(value, nameof(CotTheta));
    } = SectionDefaults.CotTheta;

    /// <summary>
    /// The cotangent of the compression strut's angle beside a flange, read in place of
    /// <see cref="CotTheta"/> where a flange is checked; at least 1.
    /// </summary>
    public double CotThetaF
    {
        get;
        init => field = StrutCotangent(value, nameof(CotThetaF));
    } = SectionDefaults.CotThetaF;

    /// <summary>
    /// The hollow core web shear method the member's shear check reads.
    /// </summary>
    public HollowCoreWebShearMethod HollowCoreWebShearMethod { get; init; } = SectionDefaults.HollowCoreWebShearMethod;

    /// <summary>
    /// The strain level the member's crack width check reads.
    /// </summary>
    public CrackWidthStrainLevel CrackWidthStrainLevel { get; init; } = SectionDefaults.CrackWidthStrainLevel;

    /// <summary>
    /// A cotangent of at least 1 keeps the strut angle at or below 45°. NaN and infinities are
    /// refused as well.
    /// </summary>
    private static double StrutCotangent(double value, string name)
    {
        if (!double.IsFinite(value) || value < 1)
        {
            throw new ArgumentOutOfRangeException(name, value, "A strut angle's cotangent is at least 1.");
        }

        return value;
    }

    /// <summary>
    /// An empty list reads the profile's own links. The array comes fresh from ToArray, so wrapping
    /// it without a copy leaves no other holder.
    /// </summary>
    private static MemberLinks LinksOf(ImmutableList<LinkZone> zones) => zones.IsEmpty ? new MemberLinks.AsTheProfile()
        : new MemberLinks.Zoned(
            System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsImmutableArray(zones.ToArray()));

    /// <summary>A cast-in topping over the member's top; absent on a bare hollow core slab.</summary>
    public PrecastTopping? Topping { get; init; }

    /// <summary>
    /// The factor on the self-weight at release, from 1 up to but not including 2; a value outside it is
    /// refused where it is stated.
    /// </summary>
    public double SelfWeightFactorAtRelease
    {
        get;
        init
        {
            // Both tests are written negated so that NaN, which fails every comparison, is
            // refused. Values from 1 up to 1.99… pass, and 2 is refused.
            if (!(value >= 1) || !(value < 2))
            {
                throw new ArgumentOutOfRangeException(nameof(SelfWeightFactorAtRelease), value,
                    "The self-weight factor at release lies from 1 up to below 2.");
            }

            field = value;
        }
    } = 1.0;

    /// <summary>
    /// Whether the end spalling at release (EN 1992-1-1 8.10.2.2) is checked; off on a member the
    /// engineer has ruled it out for.
    /// </summary>
    public bool ChecksSpallingAtRelease { get; init; } = true;

    /// <summary>
    /// The temperature rise over the ambient the cast added during heat curing, K; null when nothing was
    /// stated.
    /// </summary>
    public double? HeatCuringRise_K
    {
        get;
        init
        {
            // Here && binds tighter than ||. A zero or negative rise is refused, and so are NaN
            // and both infinities, which the second test catches. Null passes.
            if (value is { } rise && rise <= 0 || value.HasValue && !double.IsFinite(value.Value))
            {
                throw new ArgumentOutOfRangeException(nameof(HeatCuringRise_K), value,
                    "A heat-curing temperature rise is above 0 K, or not stated.");
            }

            field = value;
        }
    }

    /// <summary>
    /// The member with its cast-in topping taken whole. A member that had no topping, whose final stages
    /// start no later than erection, has them moved to three days after erection, and where they stood is
    /// remembered; a topping replacing another keeps what the first remembered.
    /// </summary>
    public PrecastMember WithTopping(PrecastTopping topping)
    {
        ArgumentNullException.ThrowIfNull(topping);
        if (Topping is not null)
        {
            // A topping replacing another does not move the stages again. It takes over the first
            // topping's remembered start, so WithoutTopping still restores the original.
            return this with { Topping = topping with { MovedFinalShortFrom_days = Topping.MovedFinalShortFrom_days } };
        }

        var stripping = Stages.Erection.StartAge_days;
        var finalShort = Stages.FinalShort.StartAge_days;
        // The move happens only where the final stages start no later than erection. For example,
        // with erection at 28 days and FinalShort at 28 days, FinalShort moves to 31 days and 28
        // is remembered. With FinalShort at 60 days, nothing moves and nothing is remembered.
        return finalShort <= stripping
            ? this with
            {
                // The final stages start three days after the topping is cast, and where they stood is
                // remembered so that taking the topping off again restores them.
                Topping = topping with { MovedFinalShortFrom_days = finalShort },
                Stages = Stages.MovingStart(Stage.FinalShort, stripping + 3)
            }
            : this with { Topping = topping with { MovedFinalShortFrom_days = null } };
    }

    /// <summary>
    /// How many days after erection the topping acts with the slab: the start of
    /// <see cref="Stage.FinalShort"/> less that of <see cref="Stage.Erection"/>. A member with no topping
    /// has none.
    /// </summary>
    public double? DaysBeforeTheToppingActsWithTheSlab =>
        Topping == null ? null : Stages.FinalShort.StartAge_days - Stages.Erection.StartAge_days;

    /// <summary>
    /// The member with the topping's act restated as <paramref name="days"/> after erection, moving
    /// the final stages with it.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="days"/> is not above zero.</exception>
    /// <exception cref="InvalidOperationException">The member carries no topping to state the act of.</exception>
    public PrecastMember WithToppingActingAfter(double days)
    {
        // NaN fails days <= 0 but is caught by the IsFinite test.
        if (days <= 0 || !double.IsFinite(days))
        {
            throw new ArgumentOutOfRangeException(nameof(days), days, "The topping acts with the slab a finite number of days above zero after it is cast.");
        }

        if (Topping is null)
        {
            throw new InvalidOperationException("A member without a topping has no day its topping acts from.");
        }

        // Only the chain is set here, so the topping keeps any remembered start. WithStages, by
        // contrast, drops the remembered start when the chain changes.
        return this with
        {
            Stages = Stages.MovingStart(Stage.FinalShort, Stages.Erection.StartAge_days + days)
        };
    }

    /// <summary>The member with no topping; where the topping had moved the final stages, they go back to where they stood.</summary>
    public PrecastMember WithoutTopping() => Topping?.MovedFinalShortFrom_days is not { } remembered
        ? this with { Topping = null }
        : this with
        {
            Topping = null,
            Stages = Stages
                .WithStartAge(Stage.FinalShort, remembered)
                .WithStartAge(Stage.FinalLong, Stages.FinalLong.StartAge_days - (Stages.FinalShort.StartAge_days - remembered))
        };

    /// <summary>The engineer's own figure for the slab self-weight, downward kN/m; unset where none is typed.</summary>
    public double? TypedSelfWeight_kNPerM { get; init; }

    /// <summary>The member with the engineer's own slab self-weight figure, kN/m downward, or none as null.</summary>
    public PrecastMember WithTypedSelfWeight(double? downward_kNPerM) => this with { TypedSelfWeight_kNPerM = downward_kNPerM };

    /// <summary>
    /// Where the slab's self-weight is read from: what the engineer typed
    /// (<see cref="SelfWeightOrigin.Typed"/>), the weight the cited catalogue profile publishes
    /// (<see cref="SelfWeightOrigin.Printed"/>), or else the outline's own drawn area
    /// (<see cref="SelfWeightOrigin.FromArea"/>).
    /// </summary>
    public SelfWeightOrigin SelfWeightOrigin()
    {
        // A typed figure comes before the catalogue figure, and the catalogue figure comes before
        // the drawn area.
        if (TypedSelfWeight_kNPerM is { } typed)
        {
            return new SelfWeightOrigin.Typed(typed);
        }

        if (Section.Geometry is HollowCoreGeometryState hollowCore &&
            GeometryOriginStandings.For(hollowCore) == CatalogOriginStanding.AsPublished &&
            GeometryOriginStandings.CitedProfile(hollowCore) is { PublishedSelfWeight: { } printed } per)
        {
            // The published normalised module width is used where given, and otherwise the
            // profile's own module width.
            return new SelfWeightOrigin.Printed(printed.Bare, printed.NormalisedOverModuleWidth_mm ?? per.SelfWeight.ModuleWidth_mm, printed.Jointed);
        }

        return new SelfWeightOrigin.FromArea();
    }

    /// <summary>The slab's self-weight as the member carries it, from whichever origin supplies it.</summary>
    public MemberSelfWeight SelfWeightOnTheMember() => SelfWeightOrigin().OnTheMember;

    /// <summary>The member's own cut blocks, across its full width.</summary>
    public ImmutableArray<CutBlock> CutBlocksAcross() => System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsImmutableArray(
        CutBlocks.Select(block => block.ToCutBlockAcross(Section.Geometry.OverallWidth)).ToArray());

    /// <summary>Whether <paramref name="length_m"/> is longer than the longest debonded length of the member's own strands.</summary>
    public bool DebondingFits(double length_m)
    {
        // A member without its own strand layout fits any length. The comparison is strict.
        var layout = Section.OwnStrands;
        return layout == null || layout.LongestDebondedLength_m < length_m;
    }

    /// <summary>
    /// The per-strand debond lengths, read off the member's own strand layout, keyed by strand id.
    /// </summary>
    private ImmutableDictionary<Guid, DebondedLengths> StrandDebonding()
    {
        // Only discrete strands under the member's own layout with some debonding are read.
        // Strands with no debonding are left out of the result.
        if (Section.Prestressing is not null &&
            Section.OwnStrands is { LongestDebondedLength_m: > 0 } own &&
            Section.Prestressing.Layout is DiscreteStrands discrete)
        {
            return discrete.Strands.Select(strand => KeyValuePair.Create(
                    strand.Id, own.DebondingAt(Section.Geometry, strand.X, strand.Y)))
                .Where(pair => pair.Value.HasDebonding).ToImmutableDictionary();
        }

        return ImmutableDictionary<Guid, DebondedLengths>.Empty;
    }

    /// <summary>How far the member runs past the span of its supports at the stage it does so most; zero where it does not.</summary>
    public double LengthExceeding_m => Math.Max(0, Stages.Supports.Max(supports => Length_m - supports.Span_m));

    /// <summary>
    /// The first stage whose supports a member of <paramref name="length_m"/> would be left short of;
    /// null where there is none.
    /// </summary>
    public Stage? SupportLeftBehindAt(double length_m)
    {
        // Stages are walked in their chain order, so the earliest stage left behind is the one
        // named.
        foreach (var stage in Member.Stages.InOrder)
        {
            // WithLength shifts the right supports by the change in length, so a stage's span
            // becomes span + (length_m - Length_m). That span is zero or negative exactly when
            // this test holds. For example, a 10 m member on a 9.6 m span is left behind at a new
            // length of 0.4 m or less.
            if (length_m <= Length_m - Stages.SupportsAt(stage).Span_m)
            {
                return stage;
            }
        }

        return null;
    }

    /// <summary>
    /// The member trimmed or extended to <paramref name="length_m"/>, its right supports shifted with the
    /// end.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="length_m"/> is not over <see cref="LengthExceeding_m"/>, or does not run clear of the debonded lengths.</exception>
    public PrecastMember WithLength(double length_m)
    {
        // Every stage's span must stay positive after the right supports shift, which needs a
        // length strictly over LengthExceeding_m. A NaN or infinite length is refused by the
        // IsFinite test.
        if (!double.IsFinite(length_m) || length_m <= LengthExceeding_m)
        {
            throw new ArgumentOutOfRangeException(
                nameof(length_m), length_m,
                string.Create(CultureInfo.InvariantCulture, $"A length over {LengthExceeding_m:0.##} m."));
        }

        // Equal to the longest debonded length is refused too, because DebondingFits asks for
        // strictly longer.
        if (!DebondingFits(length_m))
        {
            throw new ArgumentOutOfRangeException(
                nameof(length_m), length_m,
                "Enter a member length greater than the sum of the debonded lengths on each strand.");
        }

        // Zones starting past the new end go, and one running past it is cut at it.
        return this with
        {
            Length_m = length_m,
            Stages = Stages.ShiftingRightSupports(length_m - Length_m),
            LinkZones = [.. LinkZones.Where(zone => zone.From_m < length_m)
                .Select(zone => zone.To_m <= length_m
                    ? zone
                    : new LinkZone(zone.From_m, length_m, zone.Diameter_mm, zone.Legs, zone.Spacing_mm))]
        };
    }

    /// <summary>The member with its content kept, under <paramref name="id"/> and <paramref name="name"/>.</summary>
    public PrecastMember CopiedAs(Guid id, string name) => this with { Id = id, Name = name };

    /// <summary>
    /// The member with its concrete grade replaced by <paramref name="grade"/>, now a stated grade.
    /// </summary>
    public PrecastMember WithConcreteGrade(ConcreteGrade grade)
    {
        ArgumentNullException.ThrowIfNull(grade);
        // The unstated grade is cleared because the grade is now chosen.
        return this with { Section = Section with { Concrete = Section.Concrete with { Grade = grade }, UnstatedGrade = null } };
    }

    /// <summary>The member with its cement class replaced by <paramref name="cementClass"/>, or its project's back as null.</summary>
    public PrecastMember WithCementClass(CementClass? cementClass) => this with
    {
        CreepShrinkage = CreepShrinkage with { CementClass = cementClass }
    };

    /// <summary>The member with the source of its ageing set to <paramref name="source"/>.</summary>
    public PrecastMember WithAgeingSource(AgeingSource source) => this with
    {
        CreepShrinkage = CreepShrinkage with { Source = source }
    };

    /// <summary>The member with its ageing typed from the on-screen stage entries, and from the topping's where given.</summary>
    public PrecastMember WithAgeingTypedFrom(StageAgeingEntries onScreen, PrecastToppingAgeing? toppingOnScreen = null) => this with
    {
        CreepShrinkage = CreepShrinkage.TypedFrom(onScreen, toppingOnScreen)
    };

    /// <summary>The member with one stage's topping ageing entry typed as given.</summary>
    public PrecastMember WithToppingAgeingEntry(Stage stage, StageAgeingEntry entry) => this with
    {
        CreepShrinkage = CreepShrinkage.WithToppingTyped(stage, entry)
    };

    /// <summary>The member with one stage's ageing entry replaced by <paramref name="entry"/>, typed or cited.</summary>
    public PrecastMember WithAgeingEntry(Stage stage, StageAgeingEntry entry) => this with
    {
        CreepShrinkage = CreepShrinkage.WithEntry(stage, entry)
    };

    /// <summary>The member with <paramref name="stage"/>'s relative humidity set to <paramref name="fraction"/>, or unset as null.</summary>
    public PrecastMember WithHumidity(Stage stage, double? fraction)
    {
        // NaN fails the pattern and is refused. The value is a fraction, so 0.7 stands for 70 %,
        // and 1 is the largest allowed.
        if (fraction.HasValue && fraction.Value is not (> 0 and <= 1))
        {
            throw new ArgumentOutOfRangeException(nameof(fraction), fraction,
                "A relative humidity above 0 % and at most 100 %.");
        }

        return this with { CreepShrinkage = CreepShrinkage with { RelativeHumidity = CreepShrinkage.RelativeHumidity.With(stage, fraction) } };
    }

    /// <summary>The member with its final end <paramref name="end"/>'s own bearing taken whole.</summary>
    public PrecastMember WithFinalBearing(BearingEnd end, PrecastBearing bearing) => this with
    {
        FinalBearings = FinalBearings.With(end, bearing)
    };

    /// <summary>The member with its stage chain taken whole; a topping that had moved the final stages forgets where they stood once the chain changes.</summary>
    public PrecastMember WithStages(PrecastStageChain stages)
    {
        // Setting Stages here also restates the section's transfer on the new chain through the
        // Stages init.
        var moved = this with { Stages = stages };
        // The remembered start is dropped only where the new chain differs from the one held.
        // Passing in the current chain keeps it, and so does passing a chain the != operator finds
        // equal to it.
        return moved with
        {
            Topping = Topping is { MovedFinalShortFrom_days: not null } remembered && stages != Stages
                ? remembered with { MovedFinalShortFrom_days = null }
                : Topping
        };
    }

    /// <summary>The member with its free edges taken whole; <see cref="PrecastFreeEdges.NotStated"/> hands the project-wide value back.</summary>
    public PrecastMember WithFreeEdges(PrecastFreeEdges freeEdges) => this with { FreeEdges = freeEdges };

    /// <summary>The member with its own safety classes and fire resistance taken whole; <see cref="PrecastFire.NotStated"/> hands the project-wide value back.</summary>
    public PrecastMember WithFire(PrecastFire fire)
    {
        ArgumentNullException.ThrowIfNull(fire);
        return this with { Fire = fire };
    }

    /// <summary>
    /// The member with its exposure classified as <paramref name="exposureClass"/>.
    /// </summary>
    public PrecastMember WithExposureClass(ExposureClass exposureClass) => this with
    {
        Exposure = Exposure with { Class = exposureClass }
    };

    /// <summary>The member with its limit on the calculated crack width taken whole.</summary>
    public PrecastMember WithMaxCrackWidth(PrecastMaxCrackWidth maxCrackWidth)
    {
        ArgumentNullException.ThrowIfNull(maxCrackWidth);
        return this with { Exposure = Exposure with { MaxCrackWidth = maxCrackWidth } };
    }

    /// <summary>The member's load of that id, if there is one.</summary>
    public PrecastLoad? FindLoad(Guid loadId) => Loads.Find(load => load.Id == loadId);

    /// <summary>
    /// The member with <paramref name="load"/> added, or in place of the load of the same id; the load
    /// must resolve to a member load.
    /// </summary>
    /// <exception cref="ArgumentException">The load does not resolve.</exception>
    public PrecastMember WithLoad(PrecastLoad load)
    {
        ArgumentNullException.ThrowIfNull(load);
        // The load is resolved only so that one which does not resolve throws before it is stored.
        // The result is dropped.
        load.ToMemberLoad();
        // A load with the same id is replaced where it stands, keeping the order. Any other load
        // is appended.
        var index = Loads.FindIndex(existing => existing.Id == load.Id);
        return this with { Loads = index < 0 ? Loads.Add(load) : Loads.SetItem(index, load) };
    }

    /// <summary>The member with its load of that id gone.</summary>
    public PrecastMember WithoutLoad(Guid loadId) => this with
    {
        Loads = Loads.RemoveAll(load => load.Id == loadId)
    };

    /// <summary>
    /// The member with <paramref name="block"/> added at the end of its cut blocks.
    /// </summary>
    public PrecastMember AddingCutBlock(PrecastCutBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        // With no index excepted, any cut block equal to the new one is refused.
        RefuseATwin(block, except: null);
        return this with { CutBlocks = CutBlocks.Add(block) };
    }

    /// <summary>The member with the cut block at that index replaced by <paramref name="block"/>.</summary>
    /// <exception cref="ArgumentOutOfRangeException">The member holds no cut block at that index.</exception>
    public PrecastMember WithCutBlock(int index, PrecastCutBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        if (index < 0 || index >= CutBlocks.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(index), index, $"{Name} holds {CutBlocks.Count} cut blocks.");
        }

        // The block may be equal to the one it replaces at the same index.
        RefuseATwin(block, index);
        return this with { CutBlocks = CutBlocks.SetItem(index, block) };
    }

    /// <summary>The member with the cut block at that index gone.</summary>
    /// <exception cref="ArgumentOutOfRangeException">The member holds no cut block at that index.</exception>
    public PrecastMember WithoutCutBlock(int index)
    {
        if (index < 0 || index >= CutBlocks.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(index), index, $"{Name} holds {CutBlocks.Count} cut blocks.");
        }

        return this with { CutBlocks = CutBlocks.RemoveAt(index) };
    }

    private void RefuseATwin(PrecastCutBlock block, int? except)
    {
        var twin = CutBlocks.FindIndex(existing => existing == block);
        if (twin >= 0 && twin != except)
        {
            // The position in the message counts from one.
            throw new ArgumentException($"{Name} already holds that cut block as cut block {twin + 1}.", nameof(block));
        }
    }

    /// <summary>The member with its load's stage window taken whole.</summary>
    /// <exception cref="ArgumentException">The member carries no load of that id.</exception>
    public PrecastMember WithLoadWindow(Guid loadId, StageWindow window)
    {
        ArgumentNullException.ThrowIfNull(window);
        var load = FindLoad(loadId) ?? throw new ArgumentException($"{Name} holds no load {loadId}.", nameof(loadId));
        // The changed load goes through WithLoad, so it is resolved again.
        return WithLoad(load with { Window = window });
    }

    /// <summary>The member with its strand-release method taken whole.</summary>
    public PrecastMember WithStrandRelease(StrandRelease release) =>
        this with { Section = Section with { Prestressing = Section.Prestressing with { StrandRelease = release } } };

    /// <summary>The member with every strand's or layer's initial prestress, and its default, stated as <paramref name="sigma_p0_MPa"/>, typed.</summary>
    public PrecastMember WithInitialStress(double sigma_p0_MPa)
    {
        var prestressing = Section.Prestressing;
        // Each strand or layer, and the default as well, take the one stress. Any other layout is
        // refused.
        PrestressLayout layout = prestressing.Layout switch
        {
            DiscreteStrands discrete => discrete with
            {
                Strands = [.. discrete.Strands.Select(strand => strand with { InitialStress_MPa = sigma_p0_MPa })]
            },
            SmearedSlabStrands smeared => smeared with
            {
                Layers = [.. smeared.Layers.Select(layer => layer with { InitialStress_MPa = sigma_p0_MPa })]
            },
            _ => throw new InvalidOperationException($"Unhandled prestress layout '{prestressing.Layout.GetType().Name}'.")
        };
        return this with { Section = Section with { Prestressing = prestressing with { Layout = layout, DefaultInitialStress_MPa = sigma_p0_MPa, InitialStressOrigin = new InitialStressOrigin.Typed() } } };
    }

    /// <summary>
    /// The member with the initial stress another drawing of the same strand states taken up, its origin
    /// noted as that drawing's producer; unchanged where no other drawing offers one.
    /// </summary>
    public PrecastMember WithInitialStressFromOtherDrawings()
    {
        // With no other drawing offering a stress, the member is returned unchanged.
        if (PrestressPremises.For(Section.Prestressing).InitialStressOffer is not { } offered)
        {
            return this;
        }

        // WithInitialStress marks the origin as typed, so the origin is overwritten here with the
        // producer's drawing.
        var member = WithInitialStress(offered.Stress.Evaluate());
        return member with { Section = member.Section with { Prestressing = member.Section.Prestressing with { InitialStressOrigin = new InitialStressOrigin.OnOtherDrawings(offered.Producer) } } };
    }

    /// <summary>
    /// The member with the initial stress stated as <paramref name="force_kN"/> per strand over the
    /// strands' one area; unchanged where the strands do not share one area.
    /// </summary>
    public PrecastMember WithInitialStressPerStrand(double force_kN)
    {
        // Where the strands do not share one area, the member is returned unchanged.
        if (InitialStressFromForce.UniformAreaPerStrand_mm2(Section.Prestressing.Layout) is not { } area)
        {
            return this;
        }

        // As above, the typed origin is replaced by the per-strand force it came from.
        var member = WithInitialStress(InitialStressFromForce.Typed(force_kN, area).Evaluate());
        return member with { Section = member.Section with { Prestressing = member.Section.Prestressing with { InitialStressOrigin = new InitialStressOrigin.TypedPerStrand(force_kN) } } };
    }

    /// <summary>
    /// The member with the producer's own pattern statement taken whole.
    /// </summary>
    public PrecastMember WithProducersOwnPattern(ProducersOwnPattern statement) => this with
    {
        Section = Section with
        {
            Prestressing = Section.Prestressing with
            {
                ProducersOwn = statement
            }
        }
    };

    /// <summary>The member with the concrete's tensile strength at release stated as <paramref name="f_ct_MPa"/>, or unset as null.</summary>
    public PrecastMember WithReleaseTensileStrength(double? f_ct_MPa) => this with
    {
        Section = Section with
        {
            Prestressing = Section.Prestressing with
            {
                ReleaseTensileStrength_MPa = f_ct_MPa
            }
        }
    };

    /// <summary>
    /// The member with its transfer stated on <paramref name="basis"/>. A changed basis or a changed age
    /// is set down to the engineer, and a changed age is checked against the stage chain.
    /// </summary>
    public PrecastMember WithTransferBasis(TransferBasis basis)
    {
        ArgumentNullException.ThrowIfNull(basis);
        // A ByAge basis on a member whose strength at transfer is not stated stays not stated, now
        // at the new age. Every other case carries no origin into the restatement.
        StrengthAtTransferOrigin? held = basis is TransferBasis.ByAge aged &&
            StrengthAtTransferOrigin.Read(Section.Prestressing) is StrengthAtTransferOrigin.NotStated
            ? new StrengthAtTransferOrigin.NotStated(aged.AgeAtTransfer_days)
            : null;
        var transfer = Stages.Transfer;
        // Section is set before Stages in this initializer. The Stages init runs last and restates
        // the section on the new basis, so the origin held here is only what that restatement
        // starts from.
        var member = this with
        {
            Section = Section with
            {
                Prestressing = Section.Prestressing with
                {
                    StrengthAtTransferOrigin = held
                }
            },
            Stages = Stages with
            {
                // The basis counts as changed only where it differs from the old one at the same age.
                Transfer = transfer with
                {
                    Basis = basis,
                    BasisSetBy = basis == (transfer.Basis with { AgeAtTransfer_days = basis.AgeAtTransfer_days })
                        ? transfer.BasisSetBy
                        : TransferBasisSetBy.Engineer,
                    AgeSetBy = basis.AgeAtTransfer_days == transfer.Basis.AgeAtTransfer_days
                        ? transfer.AgeSetBy
                        : TransferAgeSetBy.Engineer
                }
            }
        };
        // This compares against this member's chain, which is the one from before the change. The
        // new chain is built only so that a changed age is checked against it; the built chain
        // itself is dropped.
        if (basis.AgeAtTransfer_days != Stages.Transfer.Basis.AgeAtTransfer_days)
        {
            member.Stages.ToChain();
        }

        return member;
    }

    /// <summary>
    /// The member with whether its pretensioned transfer may carry the increased compression limit, set
    /// on its chain's transfer stage.
    /// </summary>
    public PrecastMember WithTransferCompressionIncrease(bool allowed) => this with
    {
        Stages = Stages with
        {
            Transfer = Stages.Transfer with { AllowPretensionedTransferCompressionIncrease = allowed }
        }
    };

    /// <summary>The member with where creep is counted from at transfer, set on its chain's transfer stage.</summary>
    public PrecastMember WithCreepCountedFrom(CreepFromTransferAge countedFrom) => this with
    {
        Stages = Stages with
        {
            Transfer = Stages.Transfer with { CreepCountedFrom = countedFrom }
        }
    };

    /// <summary>The member with its heat-curing temperature rise stated in K, or unset as null.</summary>
    public PrecastMember WithHeatCuring(double? rise_K) => this with { HeatCuringRise_K = rise_K };

    /// <summary>The member with spalling at release checked, or left to the producer.</summary>
    public PrecastMember WithSpallingAtRelease(bool checks) => this with { ChecksSpallingAtRelease = checks };

    /// <summary>The member with the dynamic factor on its self-weight at release.</summary>
    public PrecastMember WithSelfWeightFactorAtRelease(double factor) => this with { SelfWeightFactorAtRelease = factor };

    /// <summary>The premises the prestressing still awaits: an initial stress not stated for a layout that has strands, and a strength at transfer not stated.</summary>
    public SectionPicker.AwaitedPremises Awaited() => new(
        PrestressPremises.For(Section.Prestressing).InitialStressOrigin is InitialStressOrigin.NotStated && !Section.Prestressing.Layout.IsEmpty,
        PrestressPremises.For(Section.Prestressing).StrengthAtTransferOrigin is StrengthAtTransferOrigin.NotStated);

    /// <summary>The member taking <paramref name="typed"/>'s premises where <see cref="Awaited"/> names them awaited: the initial stress, and the strength at transfer at the chain's age of transfer.</summary>
    public PrecastMember TakingPremises(SectionPicker.RungPremises typed)
    {
        ArgumentNullException.ThrowIfNull(typed);
        var awaited = Awaited();
        // The initial stress is taken first, then a strength-based transfer at the member's own
        // age of transfer.
        var member = awaited.InitialStress && typed.InitialStress_MPa is { } stress ? WithInitialStress(stress) : this;
        return awaited.StrengthAtTransfer && typed.StrengthAtTransfer_MPa is { } strength
            ? member.WithTransferBasis(new TransferBasis.ByStrength(strength, member.Stages.Transfer.Basis.AgeAtTransfer_days))
            : member;
    }

    /// <summary>The member on a picked profile and pattern; where the member already carries that published pattern on the same profile, it keeps its own (<see cref="WithProfile"/>).</summary>
    public PrecastMember PickingProfile(HollowCoreProfile profile, StrandPatternRef picked) => WithProfile(profile, PatternUnlessTheMembersOwn(profile, picked));

    /// <summary>
    /// What picking <paramref name="profile"/> and <paramref name="picked"/> does to the member, with the
    /// bars the new section no longer holds.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="profile"/> is null.</exception>
    public OutlineChange PreviewProfile(HollowCoreProfile profile, StrandPatternRef picked, PrecastBasis projectBasis) =>
        PickingProfile(profile, picked).CarryingBarsFrom(this, projectBasis);

    /// <summary>A drawn outline under the declaration it was declared as, with the bars carried along.</summary>
    public OutlineChange PreviewStatedOutline(CustomOutlineGeometryState outline, SectionDeclaration declaration,
        PrecastBasis projectBasis) => WithStatedOutline(outline, declaration).CarryingBarsFrom(this, projectBasis);

    /// <summary>An imported section, with the bars carried along through <see cref="WithImported"/>.</summary>
    public OutlineChange PreviewImported(TracedSection section, PrecastBasis projectBasis) =>
        WithImported(section).CarryingBarsFrom(this, projectBasis);

    /// <summary>
    /// The outline change a new section makes: the bars of <paramref name="before"/>, reframed onto the
    /// new outline where the section takes bars, with those no longer inside the outline and its cover
    /// or clear of the strands removed; a section with no bars before changes nothing.
    /// </summary>
    private OutlineChange CarryingBarsFrom(PrecastMember before, PrecastBasis projectBasis)
    {
        var carried = before.Section.Reinforcement.Bars;
        // A section with no bars changes nothing and reports nothing removed.
        if (carried.IsEmpty)
        {
            return new OutlineChange(this, []);
        }

        // A section that takes no bars drops every carried bar, and all of them are reported as
        // removed.
        Func<ReinforcementBarState, ReinforcementBarState>? reframe =
            Section.TakesBars ? Reframing(before.Section.Geometry, Section.Geometry) : null;
        var reframed = reframe == null ? ImmutableList<ReinforcementBarState>.Empty
            : carried.Select(reframe).ToImmutableList();
        // The old section's reinforcement state is taken whole, with only its bars replaced by the
        // reframed ones.
        var member = this with { Section = Section with { Reinforcement = before.Section.Reinforcement with { Bars = reframed } } };
        var state = member.Profile(projectBasis);
        // With no outline there is nothing to be contained in, so no bar is kept.
        var outline = SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon;
        var cover = CoverAdequacyService.PieceCoverDemandsOf(state);
        var strands = ReinforcementOccupancy.PrestressDisks(state.Prestressing).ToList();
        var environment = ReinforcementOccupancy.EnvironmentFor(state, requiredClearance_mm: 0, reinforcementOverride: null);
        // A bar is kept only where it sits inside the outline with its placement cover and clashes
        // with no strand or other occupant.
        var kept = ReinforcementOccupancy.BarDisks(reframed)
            .Where(bar => outline != null &&
                ReinforcementPlacementValidator.IsContained(bar, outline, cover(bar).PlacementMm) &&
                ReinforcementPlacementValidator.ValidateCandidate(bar, strands, environment).Count == 0)
            .Select(bar => bar.Id).ToHashSet();
        // Removed bars are reported at their old positions, matched to the kept ones by id.
        var removedBars = ReinforcementOccupancy.BarDisks(carried).Where(bar => !kept.Contains(bar.Id)).ToImmutableArray();
        return new OutlineChange(member with
        {
            Section = member.Section with { Reinforcement = member.Section.Reinforcement with { Bars = reframed.RemoveAll(bar => !kept.Contains(bar.Id)) } }
        }, removedBars);
    }

    /// <summary>
    /// Moves a beam's bars from one outline's frame onto another's: centred across the new width and kept
    /// at their height over the soffit; null where either outline has no frame.
    /// </summary>
    private static Func<ReinforcementBarState, ReinforcementBarState>? Reframing(GeometryState from, GeometryState to)
    {
        if (OwnStrandLayout.FrameOf(from) is not (var left, var soffit, var width) ||
            OwnStrandLayout.FrameOf(to) is not (var toLeft, var toSoffit, var toWidth))
        {
            return null;
        }

        // The difference between the two widths is split evenly, so bars stay centred. For
        // example, with both lefts at 0 and a width of 400 going to 600, dx is 100, and a bar at x
        // 200 moves to x 300, the new centre.
        var dx = toLeft - left + (toWidth - toLeft - (width - left)) / 2;
        // Height over the soffit is kept: the old soffit is taken off and the new one added.
        return bar => bar with { X = bar.X + dx, Y = bar.Y - soffit + toSoffit };
    }

    /// <summary>
    /// The picked pattern, or null where it is the published pattern the member already carries on the
    /// same profile with a known strand grade, so the member keeps its own.
    /// </summary>
    private StrandPatternRef? PatternUnlessTheMembersOwn(HollowCoreProfile profile, StrandPatternRef? picked)
    {
        if (picked != null && UnresolvedCatalogReference.StrandGradeIsKnown(Section.Prestressing) &&
            GeometryOriginStandings.CitedProfileId(Section.Geometry) == profile.Id &&
            Section.Prestressing.StrandPattern is StrandPatternOrigin.Published published &&
            published.ProfileId == profile.Id && new StrandPatternRef(published.Rung, published.AlternativeSymbol) == picked)
        {
            return null;
        }

        return picked;
    }

    /// <summary>
    /// The member on <paramref name="profile"/>: its outline and concrete grade, and the picked pattern
    /// applied to the prestressing. With no pattern, a member already on the same profile keeps its
    /// strands and transfer; otherwise its strands are emptied, its initial stress kept where typed and
    /// else the app default, not stated, and its transfer taken from the profile's release strength or,
    /// lacking one, as no drawing states it. The member keeps its own concrete, cure and exposure.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="profile"/> is null.</exception>
    public PrecastMember WithProfile(HollowCoreProfile profile, StrandPatternRef? strandPattern)
    {
        ArgumentNullException.ThrowIfNull(profile);
        var concrete = StandardMaterials.Concrete.Named(profile.ConcreteGrade);
        var pick = strandPattern == null ? null : StrandPatternPick.Resolve(profile, strandPattern);
        var prestressing = Section.Prestressing;
        // With no pattern picked and the member already on this profile, its strands and transfer
        // stand as they are.
        var wasUntouched = pick == null && GeometryOriginStandings.CitedProfileId(Section.Geometry) == profile.Id;
        var layout = pick?.ApplyTo(prestressing) ?? (wasUntouched
            ? prestressing with { }
            : !PrestressPremises.InitialStressIsTyped(prestressing)
                ? prestressing with
                {
                    Layout = EmptyLayoutFor(profile),
                    StrandPattern = null,
                    DefaultInitialStress_MPa = InitialStressOrigin.AppDefault_MPa(prestressing.StrandGrade),
                    InitialStressOrigin = new InitialStressOrigin.NotStated()
                }
                : prestressing with
                {
                    Layout = EmptyLayoutFor(profile),
                    StrandPattern = null,
                    InitialStressOrigin = prestressing.InitialStressOrigin
                        is InitialStressOrigin.TypedPerStrand ? prestressing.InitialStressOrigin : new InitialStressOrigin.Typed()
                });
        // The transfer basis is kept as it was, or taken by strength at the profile's release
        // strength on the chain's age, or else taken as a drawing that states no strength leaves
        // it.
        var (transferBasis, strength, setBy) = wasUntouched
            ? (prestressing.TransferBasis, prestressing.StrengthAtTransferOrigin, Stages.Transfer.BasisSetBy)
            : profile.StrandLadder?.ReleaseStrength_MPa is { } release
                ? (new TransferBasis.ByStrength(release, Stages.Transfer.Basis.AgeAtTransfer_days),
                    null, TransferBasisSetBy.Drawing)
                : OnADrawingStatingNoStrength();
        var replacedInitialStress = layout with { TransferBasis = transferBasis, StrengthAtTransferOrigin = strength };
        // The chain's transfer is set first. Setting Section then restates the prestressing on
        // that chain. This is a new section, not a copy: only the geometry, concrete and
        // prestressing are carried over.
        return WithDrawingTransfer(transferBasis, setBy) with
        {
            // A hollow core profile carries no beam link zones.
            LinkZones = [],
            Section = new PrecastSection
            {
                Geometry = HollowCoreProfileResolver.Resolve(profile),
                Concrete = Section.Concrete with { Grade = concrete },
                Prestressing = replacedInitialStress
            }
        };
    }

    /// <summary>
    /// The member on an imported section: its outline and strands, the strand grade it names or the
    /// default grade, and its transfer as no drawing states it.
    /// </summary>
    public PrecastMember WithImported(TracedSection section)
    {
        ArgumentNullException.ThrowIfNull(section);
        var (transferBasis, strength, setBy) = OnADrawingStatingNoStrength();
        var prestressing = Section.Prestressing with
        {
            Layout = section.Strands,
            StrandPattern = null,
            StrandGrade = section.StrandGrade ?? "Y1860S",
            AppDefaultStrandGrade = section.StrandGrade == null ? new AppDefaultStrandGrade("Y1860S") : null,
            TransferBasis = transferBasis,
            StrengthAtTransferOrigin = strength
        };
        return WithDrawingTransfer(transferBasis, setBy) with
        {
            Section = Section with
            {
                Geometry = section.Geometry,
                Prestressing = prestressing,
                UnstatedGrade = GradeNoDrawingStates()
            }
        };
    }

    /// <summary>
    /// The member with its own strand layout, and a beam's untouched starter steel seeded again for the
    /// new strands under <paramref name="projectBasis"/>.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="projectBasis"/> is null.</exception>
    public PrecastMember WithOwnStrands(OwnStrandLayout layout, PrecastBasis projectBasis)
    {
        ArgumentNullException.ThrowIfNull(projectBasis);
        return ReseedUntouchedStarterSteel(WithOwnStrands(layout), projectBasis);
    }

    /// <summary>
    /// Where <paramref name="updated"/> is this member changed, restates the top bars and the links a
    /// beam carried untouched since they were seeded, as <paramref name="projectBasis"/> seeds them.
    /// No-op for a non-beam, or once both were changed by hand.
    /// </summary>
    public PrecastMember ReseedUntouchedStarterSteel(PrecastMember updated, PrecastBasis projectBasis)
    {
        ArgumentNullException.ThrowIfNull(updated);
        ArgumentNullException.ThrowIfNull(projectBasis);
        // Both the member before and the member after must be parametric beams for reseeding to
        // apply.
        if (!Section.IsParametricBeam || !updated.Section.IsParametricBeam)
        {
            return updated;
        }

        // Seeding this member afresh and comparing the result with what it holds tells whether the
        // engineer has touched the top bars or the links since they were seeded.
        var current = BeamTopBarSeed.Seed(this, projectBasis, sizeBars: true, sizeLinks: true, ct: default);
        var barsUntouched = BeamTopBarSeed.Matches(Section.Reinforcement, current.Reinforcement);
        var linksUntouched = BeamTopBarSeed.LinksMatch(this, current);
        if (!barsUntouched && !linksUntouched)
        {
            return updated;
        }

        // The updated member is seeded only for the parts found untouched.
        var preview = BeamTopBarSeed.Seed(updated, projectBasis, barsUntouched, linksUntouched, default);
        return updated with
        {
            Section = updated.Section with
            {
                Reinforcement = barsUntouched ? preview.Reinforcement : updated.Section.Reinforcement,
                Stirrups = linksUntouched ? preview.Stirrups : updated.Section.Stirrups
            },
            LinkZones = linksUntouched ? preview.LinkZones : updated.LinkZones
        };
    }

    public PrecastMember WithOwnStrands(OwnStrandLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);
        var geometry = Section.Geometry;
        if (OwnStrandLayout.FrameOf(geometry) == null)
        {
            throw new InvalidOperationException("An own strand layout is placed on a hollow core section or a beam.");
        }

        // The layout's debonded lengths must fit the member.
        if (DebondingRefusal(layout) is { } whyNot)
        {
            throw new ArgumentException(whyNot, nameof(layout));
        }

        var prestressing = Section.Prestressing;
        var (stress, origin) = InitialStressWithoutThePattern(prestressing);
        // A stress typed as a force per strand is recomputed over the new layout's strand area.
        if (origin is InitialStressOrigin.TypedPerStrand perStrand)
        {
            stress = InitialStressFromForce.Typed(perStrand.Force_kN, layout.Area_mm2).Evaluate();
        }

        // A layout that reproduces a pattern the catalog publishes for the profile is taken as that pattern.
        if (geometry is VoidedOutlineGeometryState outline && ThePublishedPatternOf(layout, outline) is { } pick)
        {
            return this with
            {
                Section = Section with
                {
                    Prestressing = pick.ApplyTo(prestressing),
                    OwnStrands = null
                }
            };
        }

        return this with
        {
            Section = Section with
            {
                Prestressing = prestressing with
                {
                    Layout = layout.LayoutOn(geometry, stress),
                    StrandPattern = null,
                    DefaultInitialStress_MPa = stress,
                    InitialStressOrigin = origin
                },
                OwnStrands = layout
            }
        };
    }

    /// <summary>
    /// What a re-cut layout keeps of the initial stress: a typed stress stays typed, one from the drawing
    /// or carried is carried, and otherwise -- or for an empty layout with nothing typed -- the app default
    /// for the strand grade stands, not stated.
    /// </summary>
    private static (double Mpa, InitialStressOrigin Origin) InitialStressWithoutThePattern(PrestressingState prestressing)
    {
        (double Mpa, InitialStressOrigin Origin) AppDefault() =>
            (InitialStressOrigin.AppDefault_MPa(prestressing.StrandGrade), new InitialStressOrigin.NotStated());
        (double Mpa, InitialStressOrigin Origin) CarriedDefault() =>
            (prestressing.DefaultInitialStress_MPa, new InitialStressOrigin.Carried());

        // An empty layout with no typed stress falls back to the app default for the strand grade.
        if (prestressing.Layout.IsEmpty && !PrestressPremises.InitialStressIsTyped(prestressing))
        {
            return AppDefault();
        }

        return PrestressPremises.For(prestressing).InitialStressOrigin.Match<(double Mpa, InitialStressOrigin Origin)>(
            _ => CarriedDefault(),
            _ => AppDefault(),
            _ => AppDefault(),
            _ => AppDefault(),
            _ => CarriedDefault(),
            typed => (prestressing.DefaultInitialStress_MPa, typed),
            perStrand => (prestressing.DefaultInitialStress_MPa, perStrand));
    }

    /// <summary>
    /// The pattern the catalog publishes for the cited profile that the layout reproduces strand for
    /// strand, at the same strand diameter; null where none does.
    /// </summary>
    private static StrandPatternPick? ThePublishedPatternOf(OwnStrandLayout layout, VoidedOutlineGeometryState geometry)
    {
        var profile = HollowCoreProfileCatalog.TryFind(GeometryOriginStandings.CitedProfileId(geometry));
        if (profile?.StrandLadder is not { } ladder)
        {
            return null;
        }

        var strands = layout.StrandsOn(geometry);
        // A diameter counts as the same within 0.05 mm.
        return ladder.Alternatives.Where(alternative => Math.Abs(alternative.Diameter_mm - layout.Diameter_mm) < 0.05)
            .SelectMany(alternative => alternative.Patterns.Select(pattern => StrandPatternPick.Resolve(
                profile, new StrandPatternRef(pattern.Name, alternative.Symbol))))
            .OfType<StrandPatternPick>()
            .FirstOrDefault(pick => pick.Positions.Length == strands.Length &&
                pick.Positions.All(drawn => strands.Count(strand => OwnStrandLayout.SamePosition(strand.X, strand.Y, drawn.X_mm, drawn.Y_mm)) == 1));
    }

    /// <summary>
    /// Why the layout's debonding cannot go on this member: a hollow core strand is not debonded, and the
    /// debonded lengths must be shorter than the member; null where they fit.
    /// </summary>
    private string? DebondingRefusal(OwnStrandLayout layout)
    {
        var debondedLength = layout.LongestDebondedLength_m;
        // The hollow core refusal is checked before the length. A debonded length equal to the
        // member's length is refused.
        return debondedLength > 0 && Section.MemberType == MemberType.HollowCoreSlab ? "Set both debonded lengths to zero for a hollow core strand."
            : debondedLength >= Length_m ? "Reduce the debonded lengths so their sum is less than the member length."
            : null;
    }

    /// <summary>
    /// The reason <paramref name="layout"/> cannot be placed on this member under <paramref name="basis"/>,
    /// or null where it can: its debonding, else the placement the section builder refuses.
    /// </summary>
    public string? OwnStrandsRefusal(OwnStrandLayout layout, PrecastBasis basis)
    {
        if (DebondingRefusal(layout) is { } debonding)
        {
            return debonding;
        }

        try
        {
            // The refusal message is returned rather than thrown.
            SectionGeometryBuilder.ValidatePlacementOrThrow(WithOwnStrands(layout).Profile(basis), CoordinateConvention.YZ);
            return null;
        }
        catch (SectionConstructionException refusal)
        {
            return refusal.Message;
        }
    }

    /// <summary>
    /// The member taken to <paramref name="geometry"/>: a slab strip, or a rectangular or ledged beam
    /// outline. A beam's bars and strands move with the outline, those the new outline and its cover no
    /// longer hold are removed and returned in <see cref="OutlineChange.RemovedBars"/>, and starter steel
    /// untouched since it was seeded is seeded again.
    /// </summary>
    public OutlineChange PreviewParametricOutline(GeometryState geometry, PrecastBasis projectBasis)
    {
        // A slab strip carries no bars, so none are reported as removed.
        if (geometry is SlabStripGeometryState strip)
        {
            return new OutlineChange(WithSlabStrip(strip), []);
        }

        if (geometry is not (RectangularGeometryState or InvertedTGeometryState))
        {
            throw new ArgumentException("A beam outline is rectangular or ledged.", nameof(geometry));
        }

        // The same outline leaves the member unchanged, with nothing removed.
        if (Equals(Section.Geometry, geometry))
        {
            return new OutlineChange(this, []);
        }

        var priorReinforcement = Section.Reinforcement;
        // A parametric beam is seeded afresh to tell whether its starter steel was touched by
        // hand. Any other piece counts as untouched only where it has no placed bars or no link
        // zones.
        var projected = Section.IsParametricBeam
            ? BeamTopBarSeed.Seed(this, projectBasis, sizeBars: true, sizeLinks: true, ct: default)
            : null;
        var barsUntouched = projected is not null
            ? BeamTopBarSeed.Matches(priorReinforcement, projected.Reinforcement)
            : Section.PlacedBars == 0;
        var linksUntouched = projected is not null
            ? BeamTopBarSeed.LinksMatch(this, projected)
            : LinkZones.IsEmpty;
        // Bars that were untouched are dropped before the move and seeded again at the end, so
        // they are never checked against the new cover.
        var reframed = WithBeamGeometry(geometry);
        var section = reframed.Section;
        // Half the change in width. For example, going from 300 to 400 gives dx 50, which
        // recentres each bar and strand.
        var dx = (geometry.OverallWidth - Section.Geometry.OverallWidth) / 2;
        // An outline with no frame is measured from the origin across its overall width.
        var (left, soffit, _) = OwnStrandLayout.FrameOf(Section.Geometry)
                                ?? (0.0, 0.0, Section.Geometry.OverallWidth);
        // Bars and strands keep their place against the outline's left side and soffit, centred on the new width.
        var redrawnBars = barsUntouched ? ImmutableList<ReinforcementBarState>.Empty
            : section.Reinforcement.Bars.Select(bar => bar with { X = bar.X - left + dx, Y = bar.Y - soffit })
                .ToImmutableList();
        var prestressing = section.Prestressing;
        if (prestressing.Layout is DiscreteStrands discrete)
        {
            prestressing = prestressing with
            {
                Layout = discrete with
                {
                    Strands = discrete.Strands.Select(strand =>
                        strand with { X = strand.X - left + dx, Y = strand.Y - soffit }).ToImmutableList()
                }
            };
        }

        section = section with
        {
            Reinforcement = section.Reinforcement with { Bars = redrawnBars },
            Prestressing = prestressing
        };
        // The outline and the cover demands are read from the moved section under the project
        // basis. An incomplete outline is refused rather than treated as holding nothing.
        var coveringState = (reframed with { Section = section }).Profile(projectBasis);
        var outline = SectionGeometryBuilder.BuildRenderOutline(coveringState)?.Polygon
                      ?? throw new InvalidOperationException("The new beam outline is incomplete.");
        var cover = CoverAdequacyService.PieceCoverDemandsOf(coveringState);
        // A bar or strand is out where the new outline no longer holds it within its cover.
        var removedBars = ReinforcementOccupancy.BarDisks(redrawnBars)
            .Concat(ReinforcementOccupancy.PrestressDisks(prestressing))
            .Where(piece => !ReinforcementPlacementValidator.IsContained(piece, outline, cover(piece).PlacementMm))
            .ToImmutableArray();
        // Bars and strands share this one id set, so both lists are pruned by it.
        var removedIds = removedBars.Select(piece => piece.Id).ToHashSet();
        if (prestressing.Layout is DiscreteStrands placed)
        {
            prestressing = prestressing with
            {
                Layout = placed with { Strands = placed.Strands.RemoveAll(strand => removedIds.Contains(strand.Id)) }
            };
        }

        // The member's own strand layout follows the strands kept, their debonding read where they stood.
        var ownStrands = Section.OwnStrands is { } original &&
            prestressing.Layout is DiscreteStrands { Strands: { Count: > 0 } keptStrands }
            ? OwnStrandLayout.Of(original.Diameter_mm, keptStrands.Select(strand =>
                (strand.X, strand.Y, original.DebondingAt(Section.Geometry, strand.X + left - dx, strand.Y + soffit))))
            : null;
        var member = reframed with { Section = section with
        {
            Reinforcement = section.Reinforcement with
            {
                Bars = redrawnBars.RemoveAll(bar => removedIds.Contains(bar.Id))
            },
            Prestressing = prestressing,
            OwnStrands = ownStrands
        } };
        // Once both the bars and the links were changed by hand, nothing is reseeded.
        if (!barsUntouched && !linksUntouched)
        {
            return new OutlineChange(member, removedBars);
        }

        // Only the parts found untouched are taken from the fresh seed. The rest keep what the
        // member holds.
        var core = BeamTopBarSeed.Seed(member, projectBasis, barsUntouched, linksUntouched, default);
        return new OutlineChange(member with { Section = member.Section with
            {
                Reinforcement = barsUntouched ? core.Reinforcement : member.Section.Reinforcement,
                Stirrups = linksUntouched ? core.Stirrups : member.Section.Stirrups
            }, LinkZones = linksUntouched ? core.LinkZones : member.LinkZones
        }, removedBars);
    }

    /// <summary>
    /// The member as a slab strip: a strip only takes the new outline; another piece becomes one with
    /// smeared strands, no bars, links, end bars, topping or filled cores, no free edges, and its transfer
    /// as no drawing states it.
    /// </summary>
    private PrecastMember WithSlabStrip(SlabStripGeometryState strip)
    {
        // A strip that is already a strip only takes the new outline.
        if (Section.IsSlabStrip)
        {
            return this with { Section = Section with { Geometry = strip } };
        }

        var (transferBasis, strength, setBy) = OnADrawingStatingNoStrength();
        var prestressing = Section.Prestressing;
        var (stress, origin) = InitialStressWithoutThePattern(prestressing);
        var layout = prestressing with
        {
            Layout = new SmearedSlabStrands(),
            StrandPattern = null,
            TransferBasis = transferBasis,
            StrengthAtTransferOrigin = strength,
            DefaultInitialStress_MPa = stress,
            InitialStressOrigin = origin
        };
        return WithDrawingTransfer(transferBasis, setBy) with
        {
            Section = Section with
            {
                Geometry = strip, Prestressing = layout,
                Reinforcement = ReinforcementState.Empty, BarLayers = null,
                Stirrups = StirrupState.EmptyFor(MemberType.Slab),
                OwnStrands = null, LedgeBearingSetbacks = null,
                LeftEndBars = null, RightEndBars = null,
                UnstatedGrade = GradeNoDrawingStates()
            },
            FreeEdges = PrecastFreeEdges.None,
            // A strip carries no topping.
            Topping = null,
            LinkZones = [],
            FinalBearings = FinalBearings with
            {
                Left = FinalBearings.Left with { Fill = new PrecastCoreFill.None() },
                Right = FinalBearings.Right with { Fill = new PrecastCoreFill.None() }
            }
        };
    }

    /// <summary>
    /// The member on a beam outline: a beam only takes the new outline; another piece keeps its own strands
    /// where it has them and otherwise starts with none, its stirrups entered for a beam, no free edges,
    /// and its transfer as no drawing states it.
    /// </summary>
    private PrecastMember WithBeamGeometry(GeometryState geometry)
    {
        // A beam that is already a beam only takes the new outline.
        if (Section.IsParametricBeam)
        {
            return this with { Section = Section with { Geometry = geometry } };
        }

        var (transferBasis, strength, setBy) = OnADrawingStatingNoStrength();
        var prestressing = Section.Prestressing;
        var (stress, origin) = InitialStressWithoutThePattern(prestressing);
        return WithDrawingTransfer(transferBasis, setBy) with
        {
            Section = Section with
            {
                Geometry = geometry,
                Prestressing = prestressing with
                {
                    Layout = Section.OwnStrands != null ? prestressing.Layout : new DiscreteStrands(),
                    StrandPattern = null,
                    TransferBasis = transferBasis,
                    StrengthAtTransferOrigin = strength,
                    DefaultInitialStress_MPa = stress,
                    InitialStressOrigin = origin
                },
                Stirrups = StirrupState.EnteredAsFor(MemberType.Beam, Section.Stirrups),
                OwnStrands = null,
                UnstatedGrade = GradeNoDrawingStates()
            },
            FreeEdges = PrecastFreeEdges.None
        };
    }

    /// <summary>
    /// The member with a drawn outline taken whole, as a custom outline or, declared a hollow core, as a
    /// hollow core built from the outline and its voids; its strands emptied and its transfer as no
    /// drawing states it.
    /// </summary>
    public PrecastMember WithStatedOutline(CustomOutlineGeometryState outline, SectionDeclaration declaration)
    {
        ArgumentNullException.ThrowIfNull(outline);
        ArgumentNullException.ThrowIfNull(declaration);
        var geometry = declaration.Match<GeometryState>(
            customOutline: _ => outline,
            hollowCoreSlab: _ => HollowCoreGeometryState.Create(outline.Outline, outline.Voids));
        var (transferBasis, strength, setBy) = OnADrawingStatingNoStrength();
        var prestressing = Section.Prestressing;
        return WithDrawingTransfer(transferBasis, setBy) with
        {
            Section = Section with
            {
                Geometry = geometry,
                Prestressing = prestressing with
                {
                    Layout = new DiscreteStrands(),
                    StrandPattern = null,
                    TransferBasis = transferBasis,
                    StrengthAtTransferOrigin = strength
                },
                UnstatedGrade = GradeNoDrawingStates()
            }
        };
    }

    /// <summary>
    /// The one strand diameter and area the profile's ladder offers; null where it offers none or more
    /// than one.
    /// </summary>
    public static (double Diameter_mm, double Area_mm2)? DrawnStrandOf(HollowCoreProfile? profile)
    {
        var strands = profile?.StrandLadder?.Alternatives
            .Select(alternative => (alternative.Diameter_mm, alternative.AreaPerStrand_mm2))
            .Distinct().ToArray();
        // The profile must offer exactly one distinct pair of diameter and area.
        return strands is { Length: 1 } ? strands[0] : null;
    }

    /// <summary>An empty strand layout, sized for the profile's one strand where it has one.</summary>
    private static DiscreteStrands EmptyLayoutFor(HollowCoreProfile profile) =>
        DrawnStrandOf(profile) is { } strand
            ? new DiscreteStrands
            {
                IndividualStrandDiameter_mm = strand.Diameter_mm,
                DefaultIndividualStrandArea_mm2 = strand.Area_mm2
            }
            : new DiscreteStrands();

    /// <summary>
    /// The transfer a drawing that states no strength leaves: a basis the engineer set stays; otherwise
    /// transfer is at the chain's age of transfer, its strength not stated.
    /// </summary>
    private (TransferBasis Basis, StrengthAtTransferOrigin? Strength, TransferBasisSetBy SetBy) OnADrawingStatingNoStrength()
    {
        var transfer = Stages.Transfer;
        var kept = transfer.Basis.AgeAtTransfer_days;
        return transfer.BasisSetBy switch
        {
            TransferBasisSetBy.AppDefault or TransferBasisSetBy.Drawing =>
                (new TransferBasis.ByAge(kept), new StrengthAtTransferOrigin.NotStated(kept), TransferBasisSetBy.Drawing),
            TransferBasisSetBy.Engineer => (transfer.Basis, null, TransferBasisSetBy.Engineer)
        };
    }

    /// <summary>
    /// The member with its chain's transfer restated on <paramref name="basis"/>, set by
    /// <paramref name="setBy"/>.
    /// </summary>
    private PrecastMember WithDrawingTransfer(TransferBasis basis, TransferBasisSetBy setBy) => this with
    {
        Stages = Stages with { Transfer = Stages.Transfer with { Basis = basis, BasisSetBy = setBy } }
    };

    /// <summary>
    /// The section's grade marked as not stated by a drawing, where it was never stated or is only the
    /// cited catalogue profile's grade; null where the grade was chosen.
    /// </summary>
    private UnstatedConcreteGrade? GradeNoDrawingStates()
    {
        // The grade counts as unstated where it was never stated, or where it only echoes the
        // cited catalogue profile's grade.
        if (Section.ConcreteGradeIsNotStated() ||
            HollowCoreProfileCatalog.TryFind(GeometryOriginStandings.CitedProfileId(Section.Geometry))?.ConcreteGrade == Section.Concrete.Grade.Name)
        {
            return new UnstatedConcreteGrade(Section.Concrete.Grade.Name);
        }

        return null;
    }
}
