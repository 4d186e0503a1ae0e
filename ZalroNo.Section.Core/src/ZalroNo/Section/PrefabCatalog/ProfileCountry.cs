namespace ZalroNo.Section.PrefabCatalog;

/// <summary>The country whose manufacturers publish a catalogued profile.</summary>
public enum ProfileCountry
{
    Sweden,
    Norway,
}
