using ZalroNo.Section.Core.Services.Navigation;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>Where a failed check is fixed: the page that opens, and the area the fix must reach when the check names one.</summary>
public sealed record FixLink(RailPage Page, string? RequiredArea);
