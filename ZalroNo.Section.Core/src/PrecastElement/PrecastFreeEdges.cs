namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>The member's free edges in plan.</summary>
public enum PrecastFreeEdges {
    /// <summary>
    /// NotStated is first, so an unset value reads as unknown rather than as None.
    /// </summary>
    NotStated,
    None,
    Left,
    Right,
    Both,
}
