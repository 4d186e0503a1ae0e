namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The words for the beyond mid-depth description. The description has two readings, and
/// which one a design takes is a judgement the engineer makes — it is not a safety factor
/// and it does not sit with the other variables.
///
/// The two readings differ by the whole of the §7.3.4 (3) credit, so the choice is
/// surfaced beside the result it changes rather than filed among the design criteria.
/// </summary>
public static class BeyondMidDepthCrackingCopy
{
    /// <summary>
    /// Shared by the rail title and any other surface naming this setting.
    /// </summary>
    public const string SettingTitle = "Steel beyond mid-depth";

    /// <summary>
    /// There is no default arm, so a reading not listed here throws at run time.
    /// </summary>
    public static string Name(BeyondMidDepthCracking reading) => reading switch
    {
        BeyondMidDepthCracking.DeterminedNotPossible => "Only on a face that cracks",
        BeyondMidDepthCracking.AlwaysCracked => "Always, as cracked",
    };

    public static string Note(BeyondMidDepthCracking reading) => reading switch
    {
        BeyondMidDepthCracking.DeterminedNotPossible =>
            "$w_k$ is calculated for a tension face whose steel lies beyond mid-depth only where an SLS combination cracks that face.",
        BeyondMidDepthCracking.AlwaysCracked =>
            "$w_k$ is calculated for a tension face whose steel lies beyond mid-depth even where no SLS combination cracks it.",
    };

    /// <summary>
    /// The rail reuses Name and Note, so its option labels and caption match the wording elsewhere.
    /// Options appear in the listed order.
    /// </summary>
    public static readonly RailChoiceCopy<BeyondMidDepthCracking> Rail = new(
        settingTitle: SettingTitle,
        ordered: [BeyondMidDepthCracking.DeterminedNotPossible, BeyondMidDepthCracking.AlwaysCracked],
        name: Name,
        caption: new RailChoiceCaption<BeyondMidDepthCracking>.SelectedOption(Note));
}
