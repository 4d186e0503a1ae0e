using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>A check the preview has not computed.</summary>
/// <param name="Check">The check, as it is named in its own family.</param>
/// <param name="Stage">What that check reads. None of these is measurable from the geometry alone.</param>
public sealed record CauseLead(string Check, string Stage);
