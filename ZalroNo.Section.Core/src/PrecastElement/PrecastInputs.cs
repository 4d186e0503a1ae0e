namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>Whether a support block of a precast element is precast or cast in situ.</summary>
public enum SupportCasting {
    /// <summary>
    /// Casting and reinforcement are separate enums, so any pairing of the two can be stated.
    /// </summary>
    Precast,
    CastInSitu,
}

/// <summary>Whether a support block of a precast element is reinforced or plain.</summary>
public enum SupportReinforcement {
    Reinforced,
    Plain,
}
