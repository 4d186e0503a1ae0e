namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>How the governing case is picked among the evaluated ones.</summary>
internal enum GoverningPick {
    /// <summary>
    /// FirstEvaluated is 0, so an unset GoverningPick is FirstEvaluated.
    /// </summary>
    FirstEvaluated,
    StrictlyAboveZero,
    /// <summary>The first evaluated case is taken whatever its utilisation, even zero; a later one replaces it only
    /// where it outranks it (for RankBy a larger governing key, elsewhere a larger utilisation), so the first built
    /// result stands when nothing later ranks above it.</summary>
    WorstAmongEvaluated,
}
