using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The bars set into one end of a precast unit, and the steel they are made of.
/// </summary>
public sealed record PrecastEndBars(ReinforcementState Reinforcement, SteelState Steel)
{
    /// <summary>
    /// The anchorage at the end of the bars.
    /// </summary>
    public EndBarAnchorage Anchorage { get; init; }
}
