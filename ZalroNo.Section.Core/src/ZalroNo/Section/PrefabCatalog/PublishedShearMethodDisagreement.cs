namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// A finding about how the direct shear methods of EN 1168:2005+A3:2011 §6
/// behave <b>on this unit</b>.
/// </summary>
/// <remarks>
/// This is a <b>finding</b> and not a comparison: the field is a sentence,
/// not a number, so that it can carry both the direction of the
/// disagreement and its cause.
/// </remarks>
public sealed record PublishedShearMethodDisagreement
{
    /// <summary>
    /// What the disagreement is and how this library resolves it.
    /// </summary>
    public required string Finding { get; init; }
}
