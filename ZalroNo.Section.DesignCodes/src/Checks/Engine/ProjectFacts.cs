using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using MathNet.Numerics.LinearAlgebra.Double;
using UnitsNet;
using static System.Math;


namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// All inputs the check engine needs about the assembly, in one place. The mandatory fields are required —
/// a caller that forgets one fails at compile time, not with a silent default.
/// </summary>
public sealed record ProjectFacts
{
    /// <summary>Whether the section is a beam or a slab — decides which checks apply. Has no default.</summary>
    public required MemberType MemberType { get; init; }

    /// <summary>The section's shape. Has no default.</summary>
    public required SectionShape Shape { get; init; }

    /// <summary>Whether prestress enters the cracking resistance. Has no default.</summary>
    public required bool IsPrestressed { get; init; }

    /// <summary>True for a slab.</summary>
    public bool IsSlab => MemberType == MemberType.Slab;

    /// <summary>The gross section height (mm).</summary>
    public required double SectionHeight_mm { get; init; }

    /// <summary>Whether the section has any longitudinal reinforcement.</summary>
    public required bool HasReinforcement { get; init; }

    /// <summary>
    /// A set of bar ids, so an id can count at most once, and an empty set means no bar qualifies.
    /// </summary>
    public required IReadOnlySet<Guid> BarsInTheLinksBend { get; init; }

    /// <summary>Characteristic yield strength of the reinforcement.</summary>
    public required Pressure ReinforcementFyk { get; init; }

    /// <summary>Young's modulus of the reinforcement.</summary>
    public required Pressure ReinforcementEs { get; init; }

    /// <summary>Bond condition of the longitudinal bars.</summary>
    public required BondCondition ReinforcementBond { get; init; }

    /// <summary>Cement strength class.</summary>
    public required CementClass CementClass { get; init; }

    /// <summary>The maximum aggregate size dg (mm).</summary>
    public required double MaxAggregateSize_mm { get; init; }

    public required CreepBasis Creep { get; init; }

    /// <summary>The loading age t0 (days) the creep is evaluated at.</summary>
    public required double CreepLoadingAge_days { get; init; }

    public required ExposureReading Exposure { get; init; }

    /// <summary>Which member type's crack-width limit applies.</summary>
    public required CrackWidthMemberType CrackWidthMemberType { get; init; }

    /// <summary>
    /// Deferred: the factory runs only on the first read of Value, so a check that never reads it
    /// never pays for it. Lazy&lt;T&gt; does not compare by value, so two facts built from the same
    /// inputs but with separate Lazy instances are unequal under record equality. A `with` copy
    /// shares the same instance and its computed value.
    /// </summary>
    public required Lazy<CrackWidthCoverReading> CrackWidthCovers { get; init; }

    public required Lazy<CoverReading> Cover { get; init; }

    public required Lazy<TendonSpacingReading> TendonSpacing { get; init; }

    public required ProducersEvidence TestEvidence { get; init; }

    public required SpallingAtRelease SpallingAtRelease { get; init; }

    public required IReadOnlyList<ISlabBarLayer> SlabLayers { get; init; }

    /// <summary>
    /// Evaluated only when a check first reads Value, so building the facts does not construct the
    /// plank.
    /// </summary>
    public required Lazy<HollowCorePlank> Plank { get; init; }

    /// <summary>The national annex's choices and option switches.</summary>
    public required CheckSettings Settings { get; init; }

    public required UlsLoadPath UlsLoadPath { get; init; }

    public required BeyondMidDepthCracking BeyondMidDepthCracking { get; init; }

    /// <summary>Which load the crack-width strain is taken at.</summary>
    public required CrackWidthStrainLevel CrackWidthStrainLevel { get; init; }

    public required HollowCoreWebShearMethod HollowCoreWebShearMethod { get; init; }

    /// <summary>Which reading of the minimum eccentricity the axial design force's lever uses. Has no default.</summary>
    public required MinimumEccentricityMode MinimumEccentricity { get; init; }

    /// <summary>The cot θ the calculation carries.</summary>
    public required double CotTheta { get; init; }

    /// <summary>
    /// Required yet nullable: the initializer must name it, but null is an allowed value, so every
    /// reader has to handle null.
    /// </summary>
    public required UncrackedShear? UncrackedShear { get; init; }

    public required ShearAggregate ShearAggregate { get; init; }

    /// <summary>The ductility class of the links.</summary>
    public required DuctilityClass LinkDuctility { get; init; }

    /// <summary>
    /// Must be written out even when null; leaving it out of the initializer does not compile.
    /// </summary>
    public required Length? DistanceFromMemberEnd { get; init; }

    /// <summary>
    /// Not required, unlike its neighbours: leaving it out silently gives null.
    /// </summary>
    public Length? InnerFaceFromMemberEnd { get; init; }

    /// <summary>
    /// Like DistanceFromMemberEnd, it must be set explicitly, and null is accepted.
    /// </summary>
    public required Length? HollowCoreDepth { get; init; }

    public required ShearTopping Topping { get; init; }

    /// <summary>The provided transverse reinforcement <c>Asw,y/s</c>.</summary>
    public required Lazy<ProvidedShearReinforcement> StirrupsY { get; init; }

    /// <summary>The provided transverse reinforcement <c>Asw,x/s</c>, declared apart from <see cref="StirrupsY"/>.</summary>
    public required Lazy<ProvidedShearReinforcement> StirrupsX { get; init; }

    public required bool MultiLegClosedLinks { get; init; }

    /// <summary>The member's gross cross-section area (mm²).</summary>
    public required double GrossArea_mm2 { get; init; }

    public required IPublishedResistance PublishedResistance { get; init; }

    public required FireDesign Fire { get; init; }

    public required Lazy<FireSectionReading> FireSection { get; init; }

    public required TorsionWallSteel WallSteel { get; init; }

    /// <summary>The cage's closed-link geometry.</summary>
    public required Lazy<LinkCageReading> LinkCage { get; init; }

    public required Lazy<ProvidedShearReinforcement> OuterLinkHorizontalLegs { get; init; }

    /// <summary>Whether the longitudinal chord-force check is in force.</summary>
    public required bool EvaluateLongitudinalChordAdequacy { get; init; }

    /// <summary>The cot θF for the flange diagonals.</summary>
    public required double CotThetaF { get; init; }

    public required Lazy<WebFlangeReading> WebFlange { get; init; }

    /// <summary>The total bar area (mm²).</summary>
    public required double TotalBarArea_mm2 { get; init; }

    public required ISlabLayerThroughTension SlabThroughTension { get; init; }

    public required TendonTensioning Tensioning { get; init; }

    public required RestraintReading Restraint { get; init; }

    /// <summary>Whether the restrained-cracking checks are evaluated.</summary>
    public required bool ChecksRestraintCracking { get; init; }

    /// <summary>The relative humidity, in percent.</summary>
    public required double RelativeHumidity { get; init; }

    /// <summary>
    /// Deferred like the other readings: computed on first read and then fixed for the life of this
    /// instance and any `with` copies.
    /// </summary>
    public required Lazy<double> DryingNotionalSize_mm { get; init; }

    public required Lazy<DetailingReading> Detailing { get; init; }
}
