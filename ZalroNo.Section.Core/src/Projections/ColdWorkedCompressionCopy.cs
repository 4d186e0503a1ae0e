using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Copy for the rail's cold-worked bars switch: the name each state shows, and the two caption
/// branches the adjacent-state rule asks of any rail choice.
/// </summary>
public static class ColdWorkedCompressionCopy
{
    // The settings card's heading.
    public const string SettingTitle = "Cold-worked bar in compression";

    // EC2 §3.2.7's own equality, f_scd = f_yd, followed by what the bar's regulation makes of it.
    // Always true: both statements depend on nothing about which state is active.
    public const string BranchesNote =
        "EC2 §3.2.7 states one design law for both directions: $f_{\\mathrm{scd}}$ = $f_{\\mathrm{yd}}$."
      + " The bar's own regulation halves it: $f_{\\mathrm{sck}}$ = $f_{\\mathrm{yk}}/2$.";

    // Where the halved value comes from. Always true: it depends on nothing about which state
    // is active.
    public const string SourceNote =
        "BBK 04 and NR 1988 are the codes these bars were designed to; Betongrapport 15 vol I"
      + " §3.2.3 holds that their values may still be applied.";

    /// <summary>
    /// Only the two listed states are handled; any other value throws SwitchExpressionException at
    /// run time.
    /// </summary>
    public static string Name(ColdWorkedCompressionSource source) => source switch
    {
        ColdWorkedCompressionSource.En1992 => "EC2, unchanged",
        ColdWorkedCompressionSource.OriginRegulation => "BBK 04 / NR 1988, halved",
    };

    /// <summary>
    /// The list sets the order the states are offered in. The notes are constants and Name is a
    /// method, so this initializer waits on no other static field.
    /// </summary>
    public static readonly RailChoiceCopy<ColdWorkedCompressionSource> Rail =
        new(
            "Cold-worked bar in compression",
            [ColdWorkedCompressionSource.En1992, ColdWorkedCompressionSource.OriginRegulation],
            Name,
            new RailChoiceCaption<ColdWorkedCompressionSource>.BothBranches(BranchesNote, SourceNote));
}
