using System.Collections.Generic;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>Holds the cases a resistance is evaluated under.</summary>
internal interface IResistanceCaseCache<TCase> where TCase : IDesignCase {
    /// <summary>
    /// This returns a read-only list, so callers cannot add or remove cases through it.
    /// </summary>
    IReadOnlyList<TCase> ResistanceCases();
}
