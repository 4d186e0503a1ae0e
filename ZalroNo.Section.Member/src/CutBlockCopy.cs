namespace ZalroNo.Section.Member;

/// <summary>
/// Shared wording of cut-block facts.
/// </summary>
internal static class CutBlockCopy
{
    /// <summary>
    /// The sentence stating how many cut blocks the member has and that this
    /// section step runs the profile uncut.
    /// </summary>
    public static string TakesNoCutBlock(int blocks) => "The member has "
        + (blocks == 1 ? "a cut block" : $"{blocks} cut blocks")
        + ", and this section step runs the profile uncut.";
}
