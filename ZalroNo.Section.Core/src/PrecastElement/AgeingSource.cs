namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Where an age input's value comes from: <see cref="FromInputs"/> works it
/// out from the plant inputs, <see cref="Typed"/> takes the age the engineer typed.
/// </summary>
public enum AgeingSource {
    /// <summary>
    /// FromInputs is zero, so an unset source works the age out from the plant inputs.
    /// </summary>
    FromInputs,
    Typed,
}
