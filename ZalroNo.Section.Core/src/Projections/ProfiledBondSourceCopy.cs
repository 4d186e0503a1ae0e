namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The one sentence of rail copy the two sources do not share: profiled is where they part ways.
/// BBK 04 gives a $k_1$ for a profiled surface; EC2 gives none, so there the bar reads as
/// effectively plain.
/// </summary>
public static class ProfiledBondSourceCopy
{
    /// <summary>
    /// Used as the rail's title in Rail below, so renaming it renames the setting on the page.
    /// </summary>
    public const string SettingTitle = "Profiled bar bond coefficient";

    /// <summary>
    /// Printed after BranchesNote as the second caption of both branches. It must read correctly
    /// whichever source is chosen, so it marks neither as selected.
    /// </summary>
    public const string SourceNote =
        "EC2 states no $k_1$ for a profiled surface. BBK 04, the code these bars were designed to, does.";

    /// <summary>
    /// The source with the way it reads the bar, as the rail names each branch.
    /// </summary>
    public static string Name(ProfiledBarBondSource source) => source switch
    {
        ProfiledBarBondSource.Bbk04 => "BBK 04, profiled bar",
        ProfiledBarBondSource.En1992 => "EC2, effectively plain",
    };

    /// <summary>
    /// The clause reference a source's profiled values cite, read from the bond provenance copy.
    /// </summary>
    public static string ClauseReference(ProfiledBarBondSource source) =>
        BondProvenanceCopy.Clause(source);

    /// <summary>
    /// The rider both branches print: each source's clause and its $k_1$.
    /// </summary>
    public static readonly string BranchesNote =
        $"BBK 04 §4.5.5: $k_1$ = {BondProvenanceCopy.Coefficient(ProfiledBarBondSource.Bbk04)}. Read as effectively " +
        $"plain, EC2 §7.3.4(3): $k_1$ = {BondProvenanceCopy.Coefficient(ProfiledBarBondSource.En1992)}.";

    /// <summary>The setting's two branches and their caption.</summary>
    public static readonly RailChoiceCopy<ProfiledBarBondSource> Rail = new(
        SettingTitle,
        new EquatableArray<ProfiledBarBondSource>(new[] { ProfiledBarBondSource.Bbk04, ProfiledBarBondSource.En1992 }),
        Name,
        new RailChoiceCaption<ProfiledBarBondSource>.BothBranches(BranchesNote, SourceNote));
}
