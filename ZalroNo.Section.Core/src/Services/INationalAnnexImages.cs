/*
 * Maps each Eurocode 2 national annex edition to the pack URIs of the table images it cites. Every
 * URI is built from one asset root, and a table an edition has no image for stays null. The
 * General, Norwegian and Danish editions share the base EC2 set, while the Swedish and Finnish
 * editions carry their own. The Swedish editions also reuse some EKS11 and EKS12 assets across
 * editions.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Common;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The image URIs each national annex's cited tables appear under.
/// </summary>
public sealed record NAImageSet(
    string? MinCoverTable = null,
    string? MaxCrackWidthTable = null,
    string? CrackSafetyFactorTable = null,
    string? SafetyClassFactorTable = null,
    string? UlsLoadCombinationTable = null,
    string? MaterialPartialFactorsTable = null)
{
    /// <summary>
    /// An empty set, in which all six table URIs are null.
    /// </summary>
    public static NAImageSet None { get; } = new();
}

/// <summary>
/// Selects the image URIs for each Eurocode 2 national annex edition.
/// </summary>
public static class NationalAnnexImageCatalog
{
    // One root for every asset URI.
    private const string Base = "pack://application:,,,/ZalroNo Section;component/Assets/";
    /// <summary>
    /// Only the cover and crack-width tables are set here, so the other four URIs stay null for
    /// every edition that shares this set.
    /// </summary>
    private static readonly NAImageSet BaseEc2 = new(
        MinCoverTable: $"{Base}EC2_Table4_4N.png",
        MaxCrackWidthTable: $"{Base}EC2_Table7_1N.png");

    // The asset name is the table number the catalogue carries the value under.
    private static readonly NationalAnnexEditionTable<NAImageSet> ByEdition = new()
    {
        SwedishBfs2024_6 = new(
            MinCoverTable: $"{Base}EKS12_Table_D1.png",
            MaxCrackWidthTable: $"{Base}EKS11_Table_D2.png",
            CrackSafetyFactorTable: $"{Base}EKS11_Table_D3.png",
            SafetyClassFactorTable: $"{Base}BFS2024_6_SafetyClass.png",
            UlsLoadCombinationTable: $"{Base}BFS2024_6_ULS_LoadCombos.png",
            MaterialPartialFactorsTable: $"{Base}BFS2024_6_Material_Partials.png"),
        SwedishEks12 = new(
            MinCoverTable: $"{Base}EKS12_Table_D1.png",
            MaxCrackWidthTable: $"{Base}EKS11_Table_D2.png",
            CrackSafetyFactorTable: $"{Base}EKS11_Table_D3.png"),
        SwedishEks11 = new(
            MinCoverTable: $"{Base}EKS11_Table_D1.png",
            MaxCrackWidthTable: $"{Base}EKS11_Table_D2.png",
            CrackSafetyFactorTable: $"{Base}EKS11_Table_D3.png"),
        Finnish = new(
            MinCoverTable: $"{Base}FI_NA_Table2_Cover.png",
            MaterialPartialFactorsTable: $"{Base}FI_NA_Table1_Partials.png"),
        General = BaseEc2,
        Norwegian = BaseEc2,
        Danish = BaseEc2,
    };

    /// <summary>
    /// Passes the annex to the ByEdition table's For lookup and returns the set found there for the
    /// annex's edition.
    /// </summary>
    public static NAImageSet Get(IEurocode2NationalAnnex na)
        => ByEdition.For(na);
}
