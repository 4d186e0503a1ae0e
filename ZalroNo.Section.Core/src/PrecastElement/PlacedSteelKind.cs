namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Which kind a placed piece of steel belongs to: <see cref="Strands"/> for a
/// tendon, <see cref="Bars"/> for a rebar.
/// </summary>
public enum PlacedSteelKind { Strands, Bars }
