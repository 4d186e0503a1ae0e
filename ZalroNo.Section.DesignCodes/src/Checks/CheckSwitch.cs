namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>Optional checks and settings the user can switch on.</summary>
public enum CheckSwitch {
    /// <summary>
    /// Values follow declaration order from 0, so reordering renumbers the members.
    /// </summary>
    ChordAdequacyOptIn,
    RestraintCrackWidthOptIn,
    ExposureClassCrackWidthLimit,
    FireDesign,
    StrandDetailing,
    SpallingAtRelease,
}
