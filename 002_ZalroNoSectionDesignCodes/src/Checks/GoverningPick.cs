namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>How the governing case is picked among the evaluated ones.</summary>
internal enum GoverningPick {
    /// <summary>
    /// FirstEvaluated is 0, so an unset GoverningPick is FirstEvaluated.
    /// </summary>
    FirstEvaluated,
    StrictlyAboveZero,
    /// <summary>The first evaluated case is taken whatever its utilisation; a larger one then replaces it.</summary>
    WorstAmongEvaluated,
}
