using System.Collections.Immutable;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// What the picker shows for a given scope, query and filter — the grid of choices, the
/// family chips and the country/supplier tags.
///
/// <para>
/// Stand-alone: no network, no domain state. Cheap enough to recompute on every keystroke.
/// </para>
/// </summary>
public sealed record SectionPickerListing
{
    /// <summary>
    /// A query word counts when it is a prefix of one of these terms and has at least three
    /// letters, so "dra", "dwg" and "auto" count, but "drawings" and "cadfile" do not.
    /// </summary>
    private static readonly string[] ImportSearchTerms = ["import", "drawing", "dwg", "dxf", "cad", "autocad"];

    /// <summary>The choices, arranged by supplier.</summary>
    public required ImmutableArray<SectionPickerGroup> Groups { get; init; }

    /// <summary>The family chips, <see cref="ImmutableArray{T}.Empty"/> if there is only one.</summary>
    public required ImmutableArray<SectionFamilyChip> FamilyChips { get; init; }

    /// <summary>The country tags, <see cref="ImmutableArray{T}.Empty"/> if there is only one.</summary>
    public required ImmutableArray<SectionPickerTag> CountryTags { get; init; }

    /// <summary>The supplier tags, <see cref="ImmutableArray{T}.Empty"/> if there is only one.</summary>
    public required ImmutableArray<SectionPickerTag> SupplierTags { get; init; }

    /// <summary>
    /// How many products matched the search/family but are hidden by a country or supplier tag —
    /// for the "none match" state to say why. Zero when the tags aren't down.
    /// </summary>
    public required int HiddenByTagsCount { get; init; }

    /// <summary>Every choice, flattened in display order.</summary>
    public IEnumerable<SectionChoice> Choices => Groups.SelectMany(g => g.SubGroups).SelectMany(s => s.Choices);

    /// <summary>The rail for the same set: headings over their labels and rows.</summary>
    public ImmutableArray<SectionRailItem> Rail(
        string? highlightedId,
        CastabilityPremises premises,
        ImmutableHashSet<string> collapsedGroups)
    {
        ArgumentNullException.ThrowIfNull(collapsedGroups);

        var items = ImmutableArray.CreateBuilder<SectionRailItem>();
        foreach (var group in Groups)
        {
            // Collapse state is keyed on the raw heading, which is also the heading item's Key;
            // upper-casing only changes what is shown.
            var expanded = !collapsedGroups.Contains(group.Heading);
            items.Add(
                new SectionRailHeading
                {
                    Key = group.Heading,
                    Heading = Signpost(group.Heading),
                    Manufacturer = group.Manufacturer,
                    IsExpanded = expanded,
                });

            // A collapsed group still gets its heading so it can be expanded again, but none of
            // its labels or rows.
            if (!expanded)
                continue;

            foreach (var sub in group.SubGroups)
            {
                // The label is null for the parametric group and for a supplier with a single
                // family, so those get no label item.
                if (sub.Label is { } label)
                    items.Add(new SectionRailFamilyLabel { Label = Signpost(label) });

                foreach (var choice in sub.Choices)
                    items.Add(
                        new SectionRailRow
                        {
                            Choice = choice,
                            IsHighlighted = string.Equals(choice.Id, highlightedId, StringComparison.Ordinal),
                            ProducerCannotCastNote = choice.Match(
                                _ => null,
                                p => ProducerCannotCastNote.For(p.Profile, premises)),
                        });
            }
        }
        return items.ToImmutable();
    }

    /// <summary>The rail's headings and labels, in upper case.</summary>
    private static string Signpost(string label) => label.ToUpperInvariant();

    public bool IsEmpty => Choices.Any() == false;

    public bool HasProducts => Choices.Any(c => c.Match(_ => false, _ => true));

    /// <summary>
    /// These two split the empty state. Nothing matched at all, or matches exist but every one is
    /// behind a country or supplier tag. Both are false whenever a choice is shown.
    /// </summary>
    public bool HasNoMatches => IsEmpty && HiddenByTagsCount == 0;

    public bool IsHiddenOnly => IsEmpty && HiddenByTagsCount > 0;

    /// <summary>
    /// Whether a word of the query names *getting a drawing in* — a word of at least three letters
    /// that starts "import", "drawing", "dwg", "dxf", "cad" or "autocad". The picker answers by
    /// offering <b>Import drawing…</b>, the place a cross-section comes from. It is not a fuzzy match.
    /// </summary>
    public required bool FindsImport
    {
        get; init;
    }

    /// <summary>Whether the search names <b>getting a drawing in</b>.</summary>
    private static bool NamesImport(string query) =>
        query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(
                word => word.Length >= 3 &&
                    ImportSearchTerms.Any(term => term.StartsWith(word, StringComparison.OrdinalIgnoreCase)));

    public static SectionPickerListing Build(
        string? query,
        SectionPickerFilter filter,
        Func<string, int>? supplierUsageRank = null,
        HollowCoreProfile? citedProfile = null,
        SectionPickerScope? scope = null)
    {
        ArgumentNullException.ThrowIfNull(filter);

        // Without a usage rank, every supplier ranks 0, so suppliers fall back to name order.
        var rank = supplierUsageRank ?? (_ => 0);
        var pickerScope = scope ?? SectionPickerScope.Section;

        var all = SectionCatalog.AllFor(citedProfile);

        // For a member, the T-shaped section is offered as the member's inverted T and the L
        // section instead; every other choice passes through.
        IEnumerable<SectionChoice> scoped = pickerScope is SectionPickerScope.Member
            ? all.SelectMany(
                choice => choice is ParametricSectionChoice { Shape: DomainObjects.Geometry.SectionShape.TSection }
                    ? [SectionCatalog.MemberInvertedT, SectionCatalog.LSection]
                    : (IEnumerable<SectionChoice>) [choice])
            : all;

        // Scope, then family, then query; a null query is matched as the empty string.
        var matches = scoped
            .Where(pickerScope.Accepts)
            .Where(c => filter.Family is not { } family || c.Family == family)
            .Where(c => c.Matches(query ?? string.Empty))
            .ToList();

        var parametric = matches.OfType<ParametricSectionChoice>().ToList();
        var catalogue = matches.OfType<PrefabSectionChoice>().ToList();

        // Country tags come from every product match, but supplier tags come only from the
        // products the selected countries leave. Picking a country therefore narrows the supplier
        // tags.
        var countryTags = BuildCountryTags(catalogue, filter);
        // With fewer than two countries no tag is shown, so the country selection is ignored.
        // Otherwise it could hide products with no tag on screen to change it.
        var shownByCountry = countryTags.IsEmpty
            ? catalogue
            : catalogue.Where(p => filter.IsCountrySelected(p.Profile.Country)).ToList();

        var supplierTags = BuildSupplierTags(shownByCountry, filter, rank);
        var products = supplierTags.IsEmpty
            ? shownByCountry
            : shownByCountry.Where(p => filter.IsSupplierSelected(p.Profile.Manufacturer)).ToList();

        // Parametric choices are never hidden by tags, so HiddenByTagsCount counts products only.
        // For example, 10 product matches, 4 left by country and 3 left by supplier give 7.
        return new SectionPickerListing
        {
            Groups = BuildGroups(parametric, products, rank),
            FamilyChips = pickerScope.OffersFamilyChips ? BuildFamilyChips(filter) : ImmutableArray<SectionFamilyChip>.Empty,
            CountryTags = countryTags,
            SupplierTags = supplierTags,
            HiddenByTagsCount = catalogue.Count - products.Count,
            FindsImport = pickerScope.OffersImport && NamesImport(query ?? string.Empty),
        };
    }

    private static ImmutableArray<SectionPickerGroup> BuildGroups(
        IReadOnlyList<ParametricSectionChoice> parametric,
        IReadOnlyList<PrefabSectionChoice> products,
        Func<string, int> rank)
    {
        var groups = ImmutableArray.CreateBuilder<SectionPickerGroup>();

        // The parametric shapes come first, as one unlabelled subgroup ahead of every supplier.
        if (parametric.Count > 0)
            groups.Add(
                new SectionPickerGroup
                {
                    Heading = SectionFamilies.DisplayName(SectionFamily.Parametric),
                    Country = null,
                    Manufacturer = null,
                    SubGroups = [
                        new SectionPickerSubGroup
                        {
                            Label = null,
                            Choices = [
                                ..parametric
                            ]
                        }
                    ]
                });

        // Suppliers are grouped by ordinal name, so names that differ only in case form separate
        // groups. They are ordered by usage rank, highest first, then by name.
        foreach (var byProducer in products
            .GroupBy(p => p.Profile.Manufacturer, StringComparer.Ordinal)
            .OrderByDescending(g => rank(g.Key))
            .ThenBy(g => g.Key, StringComparer.CurrentCulture))
        {
            var families = byProducer
                .GroupBy(p => p.Family)
                .OrderBy(g => g.Key)
                .ToList();

            IEnumerable<SectionPickerSubGroup> subGroups = from f in families
                                                           select new SectionPickerSubGroup
                                                           {
                                                               // Family labels appear only when a supplier sells
                                                               // more than one family.
                                                               Label = families.Count > 1
                                                                       ? SectionFamilies.DisplayName(f.Key)
                                                                       : null,
                                                               Choices = [..f
                                                                   .OrderBy(p => p.Profile.OverallDepth_mm)
                                                                   .ThenBy(p => p.Profile.Designation, StringComparer.CurrentCulture)
                                                                   .ThenBy(p => p.Profile.Plant ?? string.Empty, StringComparer.CurrentCulture)]
                                                           };

            groups.Add(
                new SectionPickerGroup
                {
                    Heading = byProducer.Key,
                    Country = byProducer.Select(p => p.Profile.Country).Distinct().Count() == 1
                              ? byProducer.First().Profile.Country
                              : null,
                    Manufacturer = byProducer.Key,
                    SubGroups = [..subGroups]
                });
        }

        return groups.ToImmutable();
    }

    private static ImmutableArray<SectionFamilyChip> BuildFamilyChips(SectionPickerFilter filter)
    {
        // Chips come from the whole catalogue, not from the matches, so they stay put as the
        // search narrows.
        var families = SectionCatalog.All
            .Select(c => c.Family)
            .Distinct()
            .OrderBy(f => f)
            .ToList();

        if (families.Count < 2)
            return ImmutableArray<SectionFamilyChip>.Empty;

        // The "Everything" chip comes first and is selected when no family is filtered.
        var chips = new List<SectionFamilyChip>
        {
            new()
            {
                Family = null,
                Label = "Everything",
                IsSelected = filter.Family is null
            }
        };

        chips.AddRange(
            from f in families
            select new SectionFamilyChip
            {
                Family = f,
                Label = SectionFamilies.DisplayName(f),
                IsSelected = filter.Family == f
            });

        return [..chips];
    }

    /// <summary>
    /// The country tags — <see cref="ImmutableArray{T}.Empty"/> when the catalogue cites only one
    /// (whose tag would tag nothing).
    /// </summary>
    private static ImmutableArray<SectionPickerTag> BuildCountryTags(
        IReadOnlyList<PrefabSectionChoice> products,
        SectionPickerFilter filter)
    {
        var countries = products.Select(p => p.Profile.Country).Distinct().ToList();
        // A single country would tag every product, so no tags are offered.
        if (countries.Count < 2)
            return ImmutableArray<SectionPickerTag>.Empty;

        return [.. countries
            .OrderBy(ProfileCountries.DisplayName, StringComparer.CurrentCulture)
            .Select(c => new SectionPickerTag
            {
                Key = c.ToString(),
                Label = ProfileCountries.DisplayName(c),
                Country = c,
                IsSelected = filter.IsCountrySelected(c)
            })];
    }

    /// <summary>
    /// The supplier tags — <see cref="ImmutableArray{T}.Empty"/> when one supplier sells them all.
    /// </summary>
    private static ImmutableArray<SectionPickerTag> BuildSupplierTags(
        IReadOnlyList<PrefabSectionChoice> products,
        SectionPickerFilter filter,
        Func<string, int> rank)
    {
        var supplier = products.Select(p => p.Profile.Manufacturer).Distinct(StringComparer.Ordinal).ToList();
        // Supplier tags follow the same rank-then-name order as the groups.
        if (supplier.Count < 2)
            return ImmutableArray<SectionPickerTag>.Empty;

        return [.. supplier
            .OrderByDescending(rank)
            .ThenBy(s => s, StringComparer.CurrentCulture)
            .Select(s => new SectionPickerTag
            {
                Key = s,
                Label = s,
                Country = null,
                IsSelected = filter.IsSupplierSelected(s)
            })];
    }
}
