using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.SectionPicker
{
    /// <summary>
    /// The spec sheet for one catalogue hollow core profile: what the manufacturer prints
    /// for the unit, set beside what its drawn geometry works out to.
    /// </summary>
    public sealed record PickedProfileSheet
    {
        /// <summary>The catalogue entry every row on this sheet is built from.</summary>
        public required HollowCoreProfile Profile { get; init; }

        public string Manufacturer => Profile.Manufacturer;

        public ProfileCountry Country => Profile.Country;

        public string CountryName => ProfileCountries.DisplayName(Profile.Country);

        public string Designation => Profile.Designation;

        /// <summary>
        /// When the source names no plant, a fixed fallback text is shown instead.
        /// </summary>
        public string PlantLabel => Profile.Plant ?? "Plant not stated";

        /// <summary>
        /// The sentence naming the strand pattern this profile was applied to the section as,
        /// or <c>null</c> when the section carries no published pattern from this profile.
        /// </summary>
        public required string? AppliedPattern { get; init; }

        public string FamilyLabel => SectionFamilies.DisplayName(SectionFamily.HollowCore);

        /// <summary>
        /// What the manufacturer prints for this unit.
        /// </summary>
        public required ImmutableArray<SpecSheetRow> ManufacturerRows { get; init; }

        /// <summary>
        /// The note on the manufacturer's published shear capacity, or <c>null</c> when no
        /// published capacity applies to the section's strand pattern.
        /// </summary>
        public required string? PublishedShearCapacityNote { get; init; }

        /// <summary>
        /// Worked through from the profile's drawn geometry and set beside
        /// <see cref="ManufacturerRows"/>.
        /// </summary>
        public required ImmutableArray<SpecSheetRow> CalculatedRows { get; init; }

        public required string VerificationStatement { get; init; }

        public required string SourceCitation { get; init; }

        /// <summary>The closures that had to be taken on the manufacturer's drawing, in recorded order.</summary>
        public required ImmutableArray<string> DrawingClosures { get; init; }

        /// <summary>
        /// Null when there are no closures, so no heading goes out with an empty list.
        /// </summary>
        public string? DrawingClosuresHeading =>
            DrawingClosures.IsEmpty ? null : "CLOSED BY US ON THE MANUFACTURER'S DRAWING";

        public string CalculatedHeading => "Calculated from the geometry";

        /// <summary>
        /// One sentence on how the calculated weight sat against what the manufacturer prints
        /// for the same slab.
        /// </summary>
        private static string SelfWeightNote(ProfileSelfWeight selfWeight)
        {
            // A missing self-weight gets the same sentence as a missing printed figure rather than
            // throwing.
            if (selfWeight is null)
            {
                return "The drawing prints no weight, so there is nothing to check this against.";
            }

            // Both the printed figure and the deviation are needed; if either is missing there is
            // nothing to compare against.
            if (selfWeight.Published is not { } published
                || selfWeight.DeviationFromPublishedPercent is not { } deviation)
            {
                return "The drawing prints no weight, so there is nothing to check this against.";
            }

            var bare = Printed(published.Bare);
            string weight = $"{bare.Value} {bare.Unit}";

            // Only the worst-case basis yields a caveat; the other two give null, which the join
            // at the end drops.
            var (printedSentence, caveat) = published.Basis.Match<(string, string?)>(
                obtainedByWeighing: () => (SectionPickerCopy.WeighedByTheManufacturer(weight, published.Citation), null),
                notStated: () => (SectionPickerCopy.PrintedByTheManufacturer(weight, published.Citation), null),
                statedAsAWorstCase: () => (SectionPickerCopy.WorstCaseFromTheManufacturer(weight, published.Citation),
                    "Their figure allows for extra concrete in the cores from worn casting tubes, which they say may not be counted structurally."));

            // The module-width figure is optional, and whether it exists also changes the closing
            // sentence.
            string? overModuleWidth = published.NormalisedOverModuleWidth_mm is { } moduleWidth
                ? Number(moduleWidth)
                : null;
            // A null agreement counts as disagreement.
            bool agrees = selfWeight.AgreesWithPublished == true;
            // This can only be true on the worst-case basis, since that is the only basis with a
            // caveat, and only when the deviation is negative.
            bool moreThanPublished = caveat is not null && deviation < 0;

            // OfType drops the null caveat, so no trailing space is left when there is none.
            return string.Join(" ", new[]
            {
                agrees
                    ? SectionPickerCopy.CalculatedWeightMatchesPublished(printedSentence, overModuleWidth)
                    : SectionPickerCopy.CalculatedWeightDiffersFromPublished(
                        Number(Math.Round(Math.Abs(deviation), 1)),
                        deviation < 0,
                        printedSentence,
                        overModuleWidth),
                SectionPickerCopy.WhatTheComparisonLeavesOpen(!agrees && !moreThanPublished, overModuleWidth is not null),
                caveat
            }.OfType<string>());
        }

        /// <summary>
        /// Assembles the sheet for one canonical profile.
        /// </summary>
        /// <remarks>
        /// <paramref name="section"/> is the section the card describes the unit against, or
        /// <c>null</c> when there is none yet; without it the sheet carries no applied pattern
        /// and no published capacity.
        /// </remarks>
        public static PickedProfileSheet For(HollowCoreProfile profile, PrestressingState? section = null)
        {
            // Only the profile is required; a null section leaves the sheet without an applied
            // pattern and without any published capacity.
            ArgumentNullException.ThrowIfNull(profile);

            // Looked up once and shared, so the cracking-moment row and the shear note either both
            // appear or both stay off the sheet.
            PublishedCapacity? capacity = PublishedCapacityOn(profile, section);
            return new PickedProfileSheet
            {
                Profile = profile,
                AppliedPattern = AppliedPatternOn(profile, section),
                ManufacturerRows = TracedRows(profile, capacity),
                PublishedShearCapacityNote = capacity is { } traced
                    ? SectionPickerCopy.PublishedShearCapacityAvailableNote(
                        profile.Manufacturer,
                        traced.ShearMethod,
                        traced.Citation)
                    : null,
                CalculatedRows = CalculatedFromGeometry(
                    profile.SelfWeight,
                    SelfWeightNote(profile.SelfWeight)),
                VerificationStatement = ProfileVerifications.Statement(profile.Verification),
                SourceCitation = profile.Source.Citation,
                DrawingClosures = ClosuresOn(profile),
            };
        }

        /// <summary>
        /// The clause the cracking moment note carries for the published capacity's basis.
        /// </summary>
        private static string? BasisSaid(PublishedCapacityBasis basis) => basis.Match<string?>(
            perSlabIncludingSelfWeight: () => "per slab, with the unit's self-weight already in it",
            notStated: () => null);

        /// <summary>
        /// The drawing's closure clauses in recorded order, each naming the entity and how far
        /// apart its two ends stood.
        /// </summary>
        private static ImmutableArray<string> ClosuresOn(HollowCoreProfile profile) =>
            profile.Boundary.Closures.Select(c =>
                $"{c.Entity}, its two ends {Number(c.EndsStoodApart_mm)} mm apart. {c.Because}")
            .ToImmutableArray();

        /// <summary>
        /// The sentence on the pattern the section is set up with, when that pattern was
        /// published for this profile; otherwise <c>null</c>.
        /// </summary>
        private static string? AppliedPatternOn(
            HollowCoreProfile profile,
            PrestressingState? section)
        {
            // The pattern must be a published one and taken from this same profile. A pattern
            // published for another profile gives no sentence.
            if (section?.StrandPattern
                is not StrandPatternOrigin.Published { ProfileId: var id }
                || id != profile.Id)
            {
                return null;
            }

            // Unlike PublishedCapacityOn, this does not check whether the pattern still stands as
            // published, so the sentence can show with no capacity beside it.
            return StrandPatternStandings.PublishedSentence(section);
        }

        /// <summary>
        /// The published capacity for the section's applied pattern — only when the pattern is
        /// this profile's and still stands as published; otherwise <c>null</c>.
        /// </summary>
        private static PublishedCapacity? PublishedCapacityOn(
            HollowCoreProfile profile,
            PrestressingState? section) =>
            section?.StrandPattern
                is StrandPatternOrigin.Published { ProfileId: var id } origin
            && id == profile.Id
            && StrandPatternStandings.PublishedStanding(section)
                is CatalogOriginStanding.AsPublished
            && profile.PublishedCapacityFor(origin.Rung)
                is { } capacity
                ? capacity
                : null;

        private static ImmutableArray<SpecSheetRow> TracedRows(
            HollowCoreProfile profile,
            PublishedCapacity? capacity)
        {
            // Rows appear on the sheet in the order they are added here.
            var rows = ImmutableArray.CreateBuilder<SpecSheetRow>();

            // The unit's own concrete grade, where the source prints one.
            if (profile.ConcreteGrade is { } concreteGrade)
            {
                // A grade has no unit, so the unit cell is left empty.
                rows.Add(new("Concrete", concreteGrade, ""));
            }

            // The manufacturer's own printed self-weight figures, in the unit the catalogue
            // prints them in.
            if (profile.PublishedSelfWeight is { } selfWeight)
            {
                var bare = Printed(selfWeight.Bare);
                rows.Add(new($"Self-weight", bare.Value, bare.Unit));

                if (selfWeight.Jointed is { } jointed)
                {
                    var grouted = Printed(jointed);
                    rows.Add(new($"Self-weight, joints grouted", grouted.Value, grouted.Unit));
                }

                if (selfWeight.GroutedChannelPerMetre_kg is { } grout)
                {
                    rows.Add(new("One fully grouted channel", Number(grout), "kg/m"));
                }
            }

            // The property sheet's published section properties.
            if (profile.PublishedProperties is { } properties)
            {
                rows.Add(new("Concrete area, property sheet", Number(Math.Round(properties.Area_mm2)), "mm²"));
                // Scaled to ×10⁶ before rounding: 1,234,567,890 mm⁴ prints as 1234.6.
                rows.Add(new(
                    "Second moment of area, $I_{xx}$",
                    Number(Math.Round(properties.SecondMomentOfArea_mm4 / 1_000_000.0, 1)),
                    "×10⁶ mm⁴"));
                rows.Add(new(
                    "Second moment of area, $I_{yy}$",
                    Number(Math.Round(properties.SecondMomentAboutY_mm4 / 1_000_000.0, 1)),
                    "×10⁶ mm⁴"));
                rows.Add(new(
                    "Centroid above the soffit",
                    Number(Math.Round(properties.CentroidFromBottom_mm, 1)),
                    "mm"));
            }

            // The cross-section drawing's own printed concrete area, kept apart from the
            // property sheet's.
            if (profile.SectionDrawingCaptionArea_mm2 is { } captionArea)
            {
                rows.Add(new("Concrete area, section drawing caption", Number(Math.Round(captionArea)), "mm²"));
            }

            // The cracking moment, only where a published capacity applies to the section's
            // strand pattern.
            if (capacity is { } capacities)
            {
                // The note names the pattern, grade and citation. It also carries the basis
                // clause, which is null for a stress basis.
                rows.Add(
                    new(
                        "Cracking moment, Mr",
                        Number(capacities.M_r_kNm),
                        "kNm",
                        Note: SectionPickerCopy.PublishedCrackingMomentNote(
                    capacities.PatternName,
                    capacities.ConcreteGrade,
                    BasisSaid(capacities.Basis),
                    capacities.Citation)));
            }

            return rows.ToImmutable();
        }

        /// <summary>
        /// The slab worked through from its drawn cross-section: its concrete area and the
        /// self-weight that follows from it.
        /// </summary>
        private static ImmutableArray<SpecSheetRow> CalculatedFromGeometry(
            ProfileSelfWeight selfWeight,
            string? note)
        {
            var rows = ImmutableArray.CreateBuilder<SpecSheetRow>();

            rows.Add(new(
                "Concrete area",
                Number(Math.Round(selfWeight.ConcreteArea_mm2)),
                "mm²"));

            // Where the manufacturer prints its total in kilonewtons, the calculated rows are
            // in kilonewtons too.
            if (selfWeight.PublishedInKilonewtons)
            {
                // Both rows share one label, so only the unit tells them apart. The comparison
                // note sits on the per-square-metre row alone.
                rows.Add(new(
                    SectionPickerCopy.CalculatedWeightRow,
                    Kilonewtons(selfWeight.Calculated_kN_per_m2),
                    "kN/m²",
                    ProfileSelfWeightPopupBuilder.BuildWeightPerSquareMetre(selfWeight),
                    note));
                rows.Add(new(
                    SectionPickerCopy.CalculatedWeightRow,
                    Kilonewtons(selfWeight.Calculated_kN_per_m),
                    "kN/m",
                    ProfileSelfWeightPopupBuilder.BuildWeightPerMetre(selfWeight)));
            }
            else
            {
                // Rounded to one decimal before formatting: 412.36 kg/m² prints as 412.4.
                rows.Add(new(
                    SectionPickerCopy.CalculatedSelfWeightRow,
                    CalculatedNumber(selfWeight.Calculated_kg_per_m2),
                    "kg/m²",
                    ProfileSelfWeightPopupBuilder.BuildPerSquareMetre(selfWeight),
                    note));
                rows.Add(new(
                    SectionPickerCopy.CalculatedSelfWeightRow,
                    CalculatedNumber(selfWeight.Calculated_kg_per_m),
                    "kg/m",
                    ProfileSelfWeightPopupBuilder.BuildPerMetre(selfWeight)));
            }

            return rows.ToImmutable();
        }

        /// <summary>Builds the card for whatever the active section is built on.</summary>
        public static PickedProfileSheet? ForCurrentSection(
            GeometryState geometry,
            PrestressingState prestressing)
        {
            ArgumentNullException.ThrowIfNull(geometry);
            ArgumentNullException.ThrowIfNull(prestressing);

            // The arms are positional: only the hollow-core arm can give a card, and every other
            // geometry gives null.
            return geometry.Match<PickedProfileSheet?>(
                    _ => null,
                    _ => null,
                    _ => null,
                    _ => null,
                    _ => null,
                    _ => null,
                    h => h.Origin?.Match(
                        p =>
                            HollowCoreProfileCatalog.TryFind(p.ProfileId) is { } profile
                                ? For(profile, prestressing).SawnAs(geometry)
                                : null,
                        _ => null),
                    _ => null);
        }

        /// <summary>
        /// Re-works the calculated rows for a slab sawn from this unit, at the width it was
        /// cut to; returns the card unchanged when the section is not a cut of this profile.
        /// </summary>
        public PickedProfileSheet SawnAs(GeometryState section)
        {
            var attribution = GeometryOriginStandings.CitationOf(section);

            // The section is sawn only if it carries a cut and that cut is from this very profile.
            if (attribution?.Cut is not { } cut || attribution.ProfileId != Profile.Id)
            {
                return this;
            }

            // A cut that yields no fitting slab keeps the full-width rows instead of failing.
            var slab = FittingSlab.Of(Profile, cut).SlabOrNull;

            if (slab is null)
            {
                return this;
            }

            // Only the calculated rows change. The note becomes the sawn-width sentence, so the
            // comparison with the printed figure is no longer shown there.
            return this with
            {
                CalculatedRows = CalculatedFromGeometry(
                    slab.SelfWeight,
                    SectionPickerCopy.SawnSlabWeight(Number(cut.WidthLeft_mm))),
            };
        }

        /// <summary>
        /// A printed per-square-metre figure with its unit.
        /// </summary>
        private static (string Value, string Unit) Printed(PublishedPerSquareMetre printed) => printed.Match(
            mass => (Number(mass.PerSquareMetre_kg), "kg/m²"),
            weight => (Kilonewtons(weight.PerSquareMetre_kN), "kN/m²"));

        /// <summary>
        /// A kilonewton figure with up to two decimal places.
        /// </summary>
        private static string Kilonewtons(double value) =>
            DisplayDecimals.WithDecimalsForLatex(value, 0, 2, DisplayDecimals.TextNumberFormat);

        /// <summary>Up to one decimal.</summary>
        internal static string Number(double value) =>
            DisplayDecimals.WithDecimalsForLatex(value, 0, 1, DisplayDecimals.TextNumberFormat);

        /// <summary>At most one decimal (already computed — no "2.500").</summary>
        internal static string CalculatedNumber(double value) => Number(Math.Round(value, 1));

    }
}
