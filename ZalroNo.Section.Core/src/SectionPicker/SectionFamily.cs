namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>The section kind a candidate ladder offers rungs from.</summary>
public enum SectionFamily {
    /// <summary>A rectangular member.</summary>
    Parametric,

    /// <summary>A hollow core slab of a named catalogue profile.</summary>
    HollowCore,
}
