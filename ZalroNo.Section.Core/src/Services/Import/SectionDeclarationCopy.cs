namespace ZalroNo.Section.Core.Services.Import;

/// <summary>
/// The standard names and the one-line consequences the declaration stage
/// shows, held in one place rather than two copies of a string.
/// </summary>
public static class SectionDeclarationCopy {
    /// <summary>
    /// Each name pairs with its Consequence below, so add both when adding a section kind.
    /// </summary>
    public const string CustomOutlineName = "Custom outline";

    public const string HollowCoreSlabName = "Hollow core slab (EN 1168)";

    public const string CustomOutlineConsequence =
        "No product-standard checks.";

    public const string HollowCoreSlabConsequence =
        "Adds the EN 1168 slab checks; the unbuilt ones are named as not implemented.";
}
