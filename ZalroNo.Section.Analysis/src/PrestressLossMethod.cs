namespace ZalroNo.Section.Analysis;

/// <summary>
/// Identifies which time-dependent prestress-loss model a requested strand stress can be run through.
/// </summary>
public enum PrestressLossMethod
{
    /// <summary>The Gilbert (1988) time-step computed loss calculator for bonded members.</summary>
    GilbertSimplified,

    /// <summary>The Eurocode 2 long-term loss calculator (EN 1992-1-1 &#167;5.10.5).</summary>
    Eurocode2,
}
