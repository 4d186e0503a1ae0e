namespace ZalroNo.Section.Core.State;

/// <summary>
/// How a held outline or strand layout stands against the catalog citation it names.
/// </summary>
public enum CatalogOriginStanding
{
    /// <summary>Exactly as the manufacturer publishes it.</summary>
    AsPublished,

    /// <summary>As published, sawn to the cut the citation names.</summary>
    Cut,

    /// <summary>Started as published and edited since.</summary>
    Modified,

    /// <summary>Saved as published, which the catalog data no longer confirms.</summary>
    Unverifiable,
}
