using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The invitation a workspace shows when its cover requirement moved: the direction, how many
/// pieces of which kinds are affected, the largest proposed shift, and the previous and new
/// required cover.
/// </summary>
public sealed record CoverFixConsentRequest(
    CoverRequirementChange Direction,
    int AffectedPieceCount,
    IReadOnlyCollection<ElementKind> Kinds,
    double MaxShiftMm,
    double PreviousRequiredCoverMm,
    double NewRequiredCoverMm);
