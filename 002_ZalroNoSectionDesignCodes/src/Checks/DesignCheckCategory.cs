namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The category a design check belongs to.</summary>
public enum DesignCheckCategory {
    /// <summary>
    /// ULS is 0, so a default DesignCheckCategory reads as ULS.
    /// </summary>
    ULS,
    SLS,
    Prestress,
    Detailing,
    CiriaC766,

    // Names the callers in 007 use (issue 13).
    FinalStagesExceeding,
}
