namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>The check popup's "Load combination" readout.</summary>
public enum LoadCaseDisplayMode {
    /// <summary>No label at all, for a check whose result is not per-case.</summary>
    Hidden,

    /// <summary>A single line naming the selected case.</summary>
    Single,

    /// <summary>The multi-case list.</summary>
    Multi,
}
