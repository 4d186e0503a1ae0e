namespace ZalroNo.Section.DesignCodes.Fire;

using UnitsNet;

/// <summary>
///     A level of reinforcement for the fire design (EN 1992-1-2): the distance <see cref="A" /> of its centreline
///     and the steel area at that level. <see cref="Annotation" /> optionally names what the level is.
/// </summary>
public sealed record FireSteelLevel(Length A, Area Area)
{
    /// <summary>
    /// Outside the positional parameters, yet still compared by record equality.
    /// </summary>
    public string? Annotation { get; init; }
}
