namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// The classification of an action by its origin. Together with a <see cref="LoadType"/> this is the label an analysis
/// engine's load case carries (dead, imposed, snow, wind, accidental, …).
/// </summary>
public enum LoadActionKind
{
    /// <summary>A self-weight or other permanent load (the code's G-type permanent action).</summary>
    Permanent = 0,

    /// <summary>An accidental action (an impact, an explosion, a fire).</summary>
    Accidental = 1,

    /// <summary>A live load — imposed by occupancy or use (the code's Q-type imposed action).</summary>
    Imposed = 2,

    /// <summary>A snow load.</summary>
    Snow = 3,

    /// <summary>A wind load.</summary>
    Wind = 4,

    /// <summary>A temperature action.</summary>
    Temperature = 5,

    /// <summary>An action of an origin the standard load classes do not cover.</summary>
    Custom = 6
}
