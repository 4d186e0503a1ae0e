namespace ZalroNo.Section.Core.Services;

/// <summary>The step a placement run has reached.</summary>
public enum PlacementPhase {
    /// <summary>
    /// Empty is zero, so a run with nothing placed yet starts here.
    /// </summary>
    Empty,
    BottomRight,
    TopLeft,
    TopRight,
    FillBottomRow,
    FillRow,
    NewRow,
}
