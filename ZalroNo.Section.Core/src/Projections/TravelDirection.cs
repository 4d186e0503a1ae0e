namespace ZalroNo.Section.Core.Projections;

/// <summary>Which way the edit history is travelled.</summary>
public enum TravelDirection {
    /// <summary>
    /// Undo walks back through the edit history; Redo walks forward again.
    /// </summary>
    Undo,
    Redo,
}
