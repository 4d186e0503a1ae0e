using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// One bar-count or bar-size setting a lever applies: the <see cref="LeverChange"/> to name it, and the
/// <see cref="ApplicationState"/> that results.
/// </summary>
internal sealed record LeverStep(LeverChange Change, ApplicationState Changed);

/// <summary>
/// The section's quantity takeoff, with links set at the cover the design code's cover rule gives them.
/// </summary>
internal static class LeverTakeoff
{
    /// <summary>
    /// Links are set at the cover the rule resolves for the section's link diameter, not at the
    /// bare required cover, so the quantities follow the cover setting actually chosen.
    /// </summary>
    public static QuantityTakeoff Of(ApplicationState state)
    {
        double stirrupDiameter = state.Stirrups.Diameter;
        return QuantityTakeoffCalculator.Compute(
            state.Geometry, state.Reinforcement, state.Stirrups,
            BarCoverRule.For(state, state.DesignCode.CreateDesignCode().NationalAnnex).LinkCover_mm(stirrupDiameter));
    }
}
