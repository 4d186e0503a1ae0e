namespace ZalroNo.Section.Core.SelfCheck;

/// <summary>
/// <c>--update-self-check</c> girdisi: rapor yolu + sınanacak dal.
/// </summary>
public sealed record UpdateSelfCheckRequest(string ReportPath, UpdateSelfCheckJob Job);
