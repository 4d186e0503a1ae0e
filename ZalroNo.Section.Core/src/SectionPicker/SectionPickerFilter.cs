using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>Filter on the section picker's list. Null <see cref="Family"/> means every family.</summary>
public sealed record SectionPickerFilter
{
    /// <summary>Picks only one family of profiles when set, every family otherwise.</summary>
    public SectionFamily? Family
    {
        get;
        init;
    }

    /// <summary>Countries hidden from the list.</summary>
    public ImmutableHashSet<ProfileCountry> DeselectedCountries
    {
        get;
        init =>
            field = value;
    } = ImmutableHashSet<ProfileCountry>.Empty;

    /// <summary>Suppliers hidden from the list.</summary>
    public ImmutableHashSet<string> DeselectedSuppliers
    {
        get;
        // The empty set uses the default string comparer, so supplier names match
        // case-sensitively.
        init =>
            field = value;
    } = ImmutableHashSet<string>.Empty;

    /// <summary>Filter on every profile of the catalog.</summary>
    public static SectionPickerFilter Everything { get; } = new();

    /// <summary>
    /// Hides the countries not governed by the project's national annex, provided at least one
    /// catalogued country is governed by it; otherwise nothing is hidden.
    /// The country in use stays listed in any case.
    /// </summary>
    public static SectionPickerFilter ForProject(string nationalAnnexCode, ProfileCountry? countryInUse)
    {
        // Only countries present in the catalog can be hidden, each checked once.
        var countries = SectionCatalog.PrefabChoices
            .Select(c => c.Profile.Country)
            .Distinct()
            .ToList();

        // Any() is false on an empty catalog, so an empty catalog also gets the unfiltered result.
        if (countries.Any(c => ProfileCountries.IsGovernedBy(c, nationalAnnexCode)) is not true)
        {
            // No country is governed by the annex, so hiding the ungoverned ones would hide every
            // country but the one in use; nothing is hidden instead.
            return Everything;
        }

        // Anything but a true answer from IsGovernedBy counts as not governed. With no country in
        // use, every ungoverned country is hidden.
        var deselected = countries
            .Where(c => c != countryInUse)
            .Where(c => ProfileCountries.IsGovernedBy(c, nationalAnnexCode) is not true);

        // Family stays null and no supplier is hidden.
        return new SectionPickerFilter
        {
            DeselectedCountries = deselected.ToImmutableHashSet()
        };
    }

    /// <summary>Whether the country is listed at all.</summary>
    public bool IsCountrySelected(ProfileCountry country) =>
        !this.DeselectedCountries.Contains(country);

    /// <summary>Whether the supplier is listed at all.</summary>
    public bool IsSupplierSelected(string supplier) =>
        !this.DeselectedSuppliers.Contains(supplier);

    /// <summary>Hides or unhides one country.</summary>
    public SectionPickerFilter ToggleCountry(ProfileCountry country) => this with
    {
        DeselectedCountries = this.IsCountrySelected(country)
            ? this.DeselectedCountries.Add(country)
            : this.DeselectedCountries.Remove(country)
    };

    /// <summary>Hides or unhides one supplier.</summary>
    public SectionPickerFilter ToggleSupplier(string supplier) => this with
    {
        DeselectedSuppliers = this.IsSupplierSelected(supplier)
            ? this.DeselectedSuppliers.Add(supplier)
            : this.DeselectedSuppliers.Remove(supplier)
    };

    /// <summary>Lists every country and every supplier again; the family is kept.</summary>
    public SectionPickerFilter WithAllTagsSelected() => this with
    {
        DeselectedCountries = ImmutableHashSet<ProfileCountry>.Empty,
        DeselectedSuppliers = ImmutableHashSet<string>.Empty
    };
}
