using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The check, from the menu, that is being inspected, and the pick-state to return to once it is left.
/// A check is worked out for one design tree leaf at a time: the leaf is switched to silently, the
/// calculation shown in full, and the leaf switched back when inspecting ends.
/// </summary>
/// <param name="PriorCombinationId">The selected leaf before this inspection began; <c>null</c> if the
/// design was on no leaf.</param>
/// <param name="PriorManualPick">The leaf the design was pinned to by hand before, if any.</param>
public sealed record InspectedCheck(DesignCheckType Check,
    string CheckName,
    Guid CombinationId, 
    string CombinationName,
    Guid? PriorCombinationId,
    Guid? PriorManualPick) {
    /// <summary>
    /// True only while the selected leaf is the inspected one; selecting another leaf makes it
    /// false.
    /// </summary>
    public bool IsShownIn(UiState ui) =>
        ui.SelectedLoadCombinationId == CombinationId;

    /// <summary>
    /// Clears the inspection and restores leaf and pin together; null priors leave the design on no
    /// leaf and unpinned.
    /// </summary>
    public UiState Leave(UiState ui) =>
        ui with {
            InspectedCheck = null,
            SelectedLoadCombinationId = PriorCombinationId,
            ManuallyPickedCaseId = PriorManualPick,
        };
}
