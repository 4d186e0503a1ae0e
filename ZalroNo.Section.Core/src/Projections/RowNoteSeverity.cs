namespace ZalroNo.Section.Core.Projections;

/// <summary>How a note's left edge reads: none, a warning rule, or a failure rule.</summary>
public enum RowNoteSeverity { Info, Warning, Fails }
