using System.Collections.Immutable;

using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The single group a "checked but not calculated" check sits under in the
/// results table, so every such check carries one and only one group.
/// </summary>
public enum NotCheckedGroupKind {
    /// <summary>The check wants figures the section does not carry, so there is nothing to calculate with yet.</summary>
    WaitingOnInput,

    /// <summary>Switched off in Settings.</summary>
    SwitchedOff,

    /// <summary>The run carried no forces or moments to check against.</summary>
    NothingToCheck,

    /// <summary>Carried out by a product test rather than a calculation.</summary>
    ByTest,

    /// <summary>Named in the standard but with no calculation built for it.</summary>
    NotYetImplemented,
    AtTransfer,
    Exact,
}
