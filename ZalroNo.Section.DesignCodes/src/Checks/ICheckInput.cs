using System.Collections.Generic;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The input a design check reads: its cases and the activation and overrides of checks.</summary>
public interface ICheckInput<TCase> : ICheckInput where TCase : IDesignCase {
    /// <summary>
    /// TCase is bound to IDesignCase, so every case exposes its id, forces and limit state.
    /// </summary>
    IReadOnlyList<TCase> Cases { get; }

    RankedCases Ranked { get; }

    bool SectionHasCoupledBendingAxes { get; }

    bool IsCheckActivated(DesignCheckType type);

    CheckOverrides Overrides(OverridableCheck check);
}
