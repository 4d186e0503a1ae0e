namespace ZalroNo.Section.Core.State;

/// <summary>
/// What a load acts on: the precast slab alone, or the composite section once the topping has hardened.
/// </summary>
public enum LoadingCondition
{
    SlabAlone,
    Composite,
}
