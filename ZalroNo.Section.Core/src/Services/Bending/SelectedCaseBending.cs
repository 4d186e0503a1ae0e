using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

namespace ZalroNo.Section.Core.Services.Bending;

/// <summary>
/// Bending result for the selected case.
/// </summary>
public sealed record SelectedCaseBending(
    Guid LoadCaseId,
    BendingDesignResult Result,
    bool CrackedAtTheAnchorage
);
