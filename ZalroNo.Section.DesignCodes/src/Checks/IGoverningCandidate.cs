/*
 * Declares the read-only view of a check row that may govern its category: whether it is
 * activated, its status and utilisation, and its popup result.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>A check row that may govern its category.</summary>
public interface IGoverningCandidate {
    bool IsActivated { get; }

    DesignCheckCategory Category { get; }

    DesignCheckStatus Status { get; }

    RowUtilization Utilization { get; }

    DesignCheckType CheckType { get; }

    string DisplayName { get; }

    IPopupDesignResult Popup { get; }

    RowStanding Standing { get; }
}
