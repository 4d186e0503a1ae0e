namespace ZalroNo.Section.Analysis;

/// <summary>
/// Classifies a reinforcing element as a rolled bar or compacted strand, selecting the material stress–strain law.
/// </summary>
public enum ReinforcementElement
{
    /// <summary>
    /// Bar is value zero, so default(ReinforcementElement) selects the bar law.
    /// </summary>
    Bar,
    Strand
}
