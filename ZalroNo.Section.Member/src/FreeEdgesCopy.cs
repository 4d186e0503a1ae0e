namespace ZalroNo.Section.Member;

/// <summary>
/// The text for a slab whose free edges are not stated.
/// </summary>
internal static class FreeEdgesCopy
{
    /// <summary>
    /// Lists all four edge choices, so a new choice needs this text changed too.
    /// </summary>
    public const string NotStated =
        "EN 1168 C.2's effective width needs the slab's free edges: none, left, right or both.";
}
