using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Identity of one report row that could not be evaluated.
/// </summary>
public abstract record NotCheckedRowId
{
    /// <summary>
    /// Only the nested records can derive, which keeps the set of row kinds closed.
    /// </summary>
    private NotCheckedRowId() { }

    /// <summary>Per-limit-state unity family can't be computed.</summary>
    public sealed record InputGap(MissingInputGap Gap) : NotCheckedRowId;

    /// <summary>Per-limit-state single check skipped.</summary>
    public sealed record SingleCheck(NotRunKind Kind, DesignCheckType CheckType) : NotCheckedRowId;

    /// <summary>Section-level presence switch not engaged (strategy coupling / TSC).</summary>
    public sealed record Switch(CheckSwitch By) : NotCheckedRowId;

    /// <summary>Registered for the selected code but not built for it.</summary>
    public sealed record UnbuiltCheck(DesignCheckType CheckType) : NotCheckedRowId;

    /// <summary>Section-level check not evaluated this run — no mechanical ULS verdict.</summary>
    public sealed record ByTestCheck(DesignCheckType CheckType) : NotCheckedRowId;
}
