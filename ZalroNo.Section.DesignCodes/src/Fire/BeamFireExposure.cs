namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// The faces of a beam exposed to fire.
/// </summary>
public enum BeamFireExposure
{
    /// <summary>Beneath and both sides.</summary>
    ThreeSides,

    /// <summary>Every face.</summary>
    AllSides,
}
