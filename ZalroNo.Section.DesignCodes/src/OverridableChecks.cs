using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.DesignCodes;

/// <summary>
/// The catalogue of checks whose value can be overridden.
/// </summary>
public static class OverridableChecks
{
    /// <summary>
    /// For the given design check type, return the supported overridable check, or
    /// <c>null</c> when the check type has no <see cref="OverridableCheck"/>
    /// mapping.
    /// </summary>
    /// <param name="type">The design check type to map.</param>
    /// <returns>The overridable check, or <c>null</c> when unmappable.</returns>
    public static OverridableCheck? For(DesignCheckType type)
    {
        // Only these three checks map. Every other type returns null, including the other
        // serviceability checks, so callers must treat null as not overridable.
        return type switch
        {
            DesignCheckType.SlsCrackWidth => OverridableCheck.CrackWidth,
            DesignCheckType.PrestressDecompression => OverridableCheck.Decompression,
            DesignCheckType.SlsMinReinforcementCrackControl => OverridableCheck.MinReinforcementCrackControl,

            _ => null
        };
    }
}
