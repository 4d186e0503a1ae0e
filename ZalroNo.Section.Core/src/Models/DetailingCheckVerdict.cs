namespace ZalroNo.Section.Core.Models;

/// <summary>How a work row's checks stand.</summary>
public enum DetailingCheckVerdict {
    /// <summary>Every check it runs passes.</summary>
    Passing,

    /// <summary>A check it runs does not pass.</summary>
    Failing,

    /// <summary>No check failed, but one of its checks could not be carried out.</summary>
    NotVerified,

    /// <summary>Its check reports as information rather than a pass or a fail.</summary>
    Information,
}
