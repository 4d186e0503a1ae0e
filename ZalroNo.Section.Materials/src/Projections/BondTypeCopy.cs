using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Materials.Projections;

/// <summary>The words for a bar's surface, and the tags the bond segment names its choices by.</summary>
public static class BondTypeCopy
{
    /// <summary>The surfaces in display order; the only ones <see cref="FromKey"/> returns.</summary>
    public static readonly IReadOnlyList<BondType> Ordered = [BondType.HighBond, BondType.Plain, BondType.Profiled];

    /// <summary>The surface in a grade's qualifier: "ribbed", "plain" or "indented".</summary>
    public static string Short(BondType bond) => bond switch
    {
        BondType.HighBond => "ribbed",
        BondType.Plain => "plain",
        BondType.Profiled => "indented",
        _ => throw new ArgumentOutOfRangeException(nameof(bond), bond, null),
    };

    /// <summary>The surface as the bond row describes it.</summary>
    public static string Row(BondType bond) => bond switch
    {
        BondType.HighBond => "High bond (ribbed)",
        BondType.Plain => "Plain (smooth)",
        BondType.Profiled => "Indented or profiled",
        _ => throw new ArgumentOutOfRangeException(nameof(bond), bond, null),
    };

    /// <summary>The segment tag: the member's name, so renaming a member changes the tag.</summary>
    public static string Key(BondType bond) => bond.ToString();

    /// <summary>The surface whose tag is exactly <paramref name="key"/>, or null.</summary>
    public static BondType? FromKey(string key) =>
        Ordered.Where(b => Key(b) == key).Select(b => (BondType?)b).FirstOrDefault();
}
