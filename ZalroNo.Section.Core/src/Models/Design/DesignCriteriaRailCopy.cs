namespace ZalroNo.Section.Core.Models.Design;

/// <summary>The headings of the design criteria rail.</summary>
public static class DesignCriteriaRailCopy {
    /// <summary>
    /// The rail's headings, kept here so every surface shows the same words.
    /// </summary>
    public const string WhatMayChange = "What may change";
    public const string RankBy = "Rank by";
}
