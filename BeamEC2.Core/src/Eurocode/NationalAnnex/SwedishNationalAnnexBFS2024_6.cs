/*
 * Reuses every rule of the Swedish EKS 12 annex and changes only its name, the psi factor image,
 * the ULS combination names, the moment redistribution limits and the wording of table references
 * for BFS 2024:6.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

namespace BeamEC2.Core.Eurocode.NationalAnnex;

public class SwedishNationalAnnexBFS2024_6 : SwedishNationalAnnexEKS12
{
    private static readonly Lazy<SwedishNationalAnnexBFS2024_6> lazy = new(() => new SwedishNationalAnnexBFS2024_6());

    public static SwedishNationalAnnexBFS2024_6 Instance => lazy.Value;
    public override string Name { get; } = "Swedish BFS 2024:6";
    public override string PsiFactorsImagePath { get; } = @"/Resources/Images/Eurocode/BFS/Tabell 3-5 och 3-6.png";
    public override UlsCombinationNames UlsCombinationNames { get; } = UlsCombinationNames.Bfs2024_6;

    /// <summary>
    /// The redistribution limits are read from the external library's BFS 2024:6 annex rather than
    /// inherited from EKS 12.
    /// </summary>
    protected override MomentRedistributionLimits MomentRedistributionLimits => ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.SwedishBfs2024_6().MomentRedistributionLimits;

    public override string TableReference(string table) => $"BFS 2024:6 as EKS 12, {table}";
}
