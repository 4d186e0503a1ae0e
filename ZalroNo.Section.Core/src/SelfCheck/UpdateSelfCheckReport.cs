namespace ZalroNo.Section.Core.SelfCheck;

/// <summary>
/// <c>--update-self-check</c> sonucunun rapor kaydı.
/// </summary>
public sealed record UpdateSelfCheckReport(
    bool Ok,
    string Step,
    string Version,
    string? OfferedVersion = null,
    string? Detail = null,
    WindowTreeAnswer? WindowTree = null);
