namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// A stage of a precast member's life after transfer: the age it starts at and the supports it
/// stands on.
/// </summary>
public sealed record PrecastStageAtAge
{
    public required double StartAge_days { get; init; }

    /// <summary>
    /// Bearing lengths here may be Carried from the stage behind this one.
    /// </summary>
    public required PrecastSupports Supports { get; init; }

    public bool HeldAgainstRotation { get; init; }
}
