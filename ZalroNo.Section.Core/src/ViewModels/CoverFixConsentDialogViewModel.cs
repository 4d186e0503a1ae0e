/*
 * Turns a cover-fix consent request into finished display strings and a direction flag, all set
 * once in the constructor so the view only binds. The direction drives the wording: a
 * required-cover Increase means the bars move inward, and that flag chooses both the title
 * phrasing and which reason sentence is used.
 */
using System.Globalization;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The consent dialog that precedes a cover fix. Built once from the request, so the shell
/// binds instead of assembling the sentences.
/// </summary>
public sealed class CoverFixConsentDialogViewModel
{
    public CoverFixConsentDialogViewModel(CoverFixConsentRequest request)
    {
        // Throws before any property is assigned, so a null request never yields a half-built
        // dialog.
        ArgumentNullException.ThrowIfNull(request);
        // Any direction other than Increase counts as outward and takes the decreased-demand
        // wording below.
        MovesInward = request.Direction == CoverRequirementChange.Increase;
        Title = ReinforcementCoverStrings.ConsentTitle(
            MovesInward, request.AffectedPieceCount, request.Kinds);
        Subtitle = ReinforcementCoverStrings.ConsentSubtitle(
            MovesInward, request.AffectedPieceCount, request.Kinds);
        AffectedLabel = ReinforcementCoverStrings.ConsentAffectedLabel(
            request.AffectedPieceCount, request.Kinds);
        AffectedCount = ReinforcementCoverStrings.ConsentAffectedCount(
            request.AffectedPieceCount, request.Kinds);
        MaxShift = Millimetres(request.MaxShiftMm);
        NewRequiredCover = ReinforcementCoverStrings.RequiredCover(request.NewRequiredCoverMm);
        Reason = MovesInward
            ? ReinforcementCoverStrings.CoverDemandIncreased(
                request.PreviousRequiredCoverMm, request.NewRequiredCoverMm)
            : ReinforcementCoverStrings.CoverDemandDecreased(
                request.PreviousRequiredCoverMm, request.NewRequiredCoverMm);
    }

    public bool MovesInward { get; }
    public string Title { get; }
    public string Subtitle { get; }
    public string AffectedLabel { get; }
    public string AffectedCount { get; }
    public string MaxShift { get; }
    public string NewRequiredCover { get; }
    public string Reason { get; }

    /// <summary>
    /// Uses invariant culture and no decimals, so 12.6 becomes "13 mm" whatever the user's locale.
    /// </summary>
    static string Millimetres(double value) => string.Format(CultureInfo.InvariantCulture, "{0:F0} mm", value);
}
