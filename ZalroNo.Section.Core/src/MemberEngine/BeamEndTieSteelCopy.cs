namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The wording of the two anchorage-zone tie steel limits, shared by the
/// capacity search and its checklist's judgement so the two can not drift apart.
/// </summary>
internal static class BeamEndTieSteelCopy {
    /// <summary>
    /// Both the search and its checklist match on these strings, so change the wording only here.
    /// </summary>
    public const string StressLimit = "Anchorage-zone tie steel stress limit";

    public const string LongitudinalStressLimit = "Longitudinal tie steel stress limit";
}
