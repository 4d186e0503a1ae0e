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

    // A category ZalroNo.Section.Core's member pages filter on; no row of the engine carries it.
    FinalStagesExceeding,
}
