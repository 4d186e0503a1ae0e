namespace ZalroNo.Section.Core.State;

/// <summary>A state the store has published, paired with the edit that produced it.</summary>
/// <param name="State">The published state.</param>
/// <param name="Cause">The edit that produced <paramref name="State"/>.</param>
public readonly record struct StateEmission(ApplicationState State, EditCause Cause);
