namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The face of the section in tension for a crack check.</summary>
public enum CrackTensionFace {
    /// <summary>
    /// Top is 0, so a default CrackTensionFace is Top.
    /// </summary>
    Top,
    Bottom,
}
