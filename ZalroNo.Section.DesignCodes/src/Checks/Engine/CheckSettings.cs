using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Which design checks apply, captured once per run, together with the overrides of the overridable checks.
/// </summary>
public sealed record CheckSettings(
    ImmutableSortedSet<DesignCheckType> Deactivated,
    CheckOverrides CrackWidth,
    CheckOverrides Decompression,
    CheckOverrides MinReinforcementCrackControl)
{
    /// <summary>
    /// A check runs unless it is listed in Deactivated, so an empty set means every check is
    /// active.
    /// </summary>
    public bool IsCheckActivated(DesignCheckType type) => !Deactivated.Contains(type);

    /// <summary>
    /// The switch has no fallback arm, so a new OverridableCheck member throws
    /// SwitchExpressionException here until it gets its own arm.
    /// </summary>
    public CheckOverrides Overrides(OverridableCheck check) => check switch
    {
        OverridableCheck.CrackWidth => CrackWidth,
        OverridableCheck.Decompression => Decompression,
        OverridableCheck.MinReinforcementCrackControl => MinReinforcementCrackControl,
    };
}
