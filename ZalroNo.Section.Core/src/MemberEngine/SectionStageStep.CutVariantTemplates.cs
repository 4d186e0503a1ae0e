/*
 * Holds one cut of a member together with the inputs its section checks read, and derives check
 * templates that change along the member with link zoning. TemplateFor finds the zone at a
 * position and memoises a template whose project carries that zone's closed links, which CageOf
 * builds from the section's stirrup state. Outside every zone, it returns the base template
 * unchanged. The per-stage sections and contexts are built lazily, once each. AcrossOf and
 * TendonAt map tendons and strand geometry back to the cut's level and placement data.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;
#nullable disable

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    private sealed partial class CutVariant
    {
        public required CutSection Section { get; init; }
        public required SectionCheckInput Template { get; init; }
        public required CalcValue<Pressure> ReleaseDesignTensileStrength { get; init; }
        public required MemberDefinition Member { get; init; }
        public required IEurocode2NationalAnnex NationalAnnex { get; init; }

        /// <summary>
        /// Whether the member's links are zoned, so the template varies along the member.
        /// </summary>
        public bool LinksVary => Member.Links is MemberLinks.Zoned;

        /// <summary>
        /// The template for the cage at <paramref name="x_m"/> along the member, for the
        /// member's own links.
        /// </summary>
        public SectionCheckInput TemplateAt(double x_m) => TemplateFor(Member.Links, x_m);

        /// <summary>
        /// The template for the cage at <paramref name="x_m"/> along the member, for a given
        /// zoning: the base template outside any zone, else one with that zone's closed
        /// links, memoised per zone.
        /// </summary>
        public SectionCheckInput TemplateFor(MemberLinks links, double x_m) =>
            links.ZoneAt(x_m) is { } zone
                ? _templateWithLinksOf.GetOrAdd(
                    zone.Zone,
                    read => Template with
                    {
                        Project = EngineInputs.WithLinks(
                            Template.Project,
                            Section.State.WithStirrups(CageOf(read)),
                            NationalAnnex)
                    })
                : Template;

        private StirrupState CageOf(LinkZone zone)
        {
            // Only beams carry closed-link zones, so any other member type fails here, before the
            // stirrup state is read, with an error naming the type found.
            if (Template.Project.MemberType != MemberType.Beam)
                throw new InvalidOperationException(
                    $"Link zones hold a beam's closed links; this member is a {Template.Project.MemberType}.");

            // The zone's diameter, legs and spacing overwrite the profile, which is enabled first
            // if it was disabled. The bend diameter is kept only when the profile was already
            // enabled with the same diameter. For example, an enabled 10 mm profile in a 10 mm
            // zone keeps its bend, while a 12 mm zone gets the default bend for 12 mm. A
            // smeared-link state throws.
            return Section.State.Stirrups.Match<StirrupState>(
                profile => (profile.IsEnabled ? profile : profile.Enable()) with
                {
                    Diameter = zone.Diameter_mm, LegCount = zone.Legs, Spacing = zone.Spacing_mm,
                    BendDiameter = zone.Diameter_mm == profile.Diameter && profile.IsEnabled
                        ? profile.BendDiameter
                        : StirrupState.DefaultBendDiameterForStirrup(zone.Diameter_mm)
                },
                _ => throw new InvalidOperationException("Link zones hold a beam's closed links, not a slab strip's smeared links."));
        }

        /// <summary>
        /// AcrossOf relies on LevelIds and LevelAcross_m sharing an index, so the level arrays must
        /// be kept in step with one another.
        /// </summary>
        public required ImmutableArray<StrandLayer> Layers { get; init; }
        public required ImmutableArray<Guid> LevelIds { get; init; }
        public required ImmutableArray<double> LevelY_m { get; init; }
        public required ImmutableArray<double> LevelArea_m2 { get; init; }
        public required ImmutableArray<double> LevelInitialStress_MPa { get; init; }
        public required ImmutableArray<double> LevelLpt1_m { get; init; }
        public required ImmutableArray<double> LevelAcross_m { get; init; }
        /// <summary>
        /// X, Y, and TendonId of each strand, in its order in the cut.
        /// </summary>
        public required ImmutableArray<(double X, double Y, Guid TendonId)> Placements { get; init; }
        public required AemmStageStep Prototype { get; init; }
        public required SectionFrame Frame { get; init; }
        public SectionFrame? CompositeFrame { get; init; }
        public VariantTopping? Topping { get; init; }
        /// <summary>The per-stage sections the checks read.</summary>
        public PerStage<PrestressedSection> SectionIn =>
            LazyInitializer.EnsureInitialized(ref _sectionIn, ref _stagesLock, () => PerStage.Of(SectionOf));
        /// <summary>
        /// Uses the same lock as SectionIn, and each value's factory runs only once even when read
        /// concurrently.
        /// </summary>
        public PerStage<StageContext> ContextIn =>
            LazyInitializer.EnsureInitialized(ref _contextIn, ref _stagesLock, () => PerStage.Of(ContextOf));
        public required double Width_m { get; init; }
        public required double Height_m { get; init; }
        public required double Area_m2 { get; init; }
        public required double CentroidAcross_m { get; init; }

        /// <summary>
        /// A tendon missing from LevelIds makes IndexOf return -1, so the indexer throws rather
        /// than returning a value.
        /// </summary>
        public double AcrossOf(Guid tendon) =>
            LevelAcross_m[LevelIds.IndexOf(tendon)];

        /// <summary>
        /// Picks the placement nearest the strand's centroid by squared distance, which ranks the
        /// same as true distance without a square root. For example, a strand at (0.10, 0.05)
        /// against placements at (0.10, 0.06) and (0.12, 0.05) scores 0.0001 and 0.0004, so the
        /// first wins. Ties go to the earlier placement, and an empty Placements throws.
        /// </summary>
        public Guid TendonAt(StrandGeometry strand)
        {
            var x = strand.Centroid.X.Meters;
            var y = strand.Centroid.Y.Meters;
            return Placements.MinBy(p => (p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y)).TendonId;
        }
    }
}
