namespace ZalroNo.Section.Core.Models;

/// <summary>The verdict for a demand against an affordance, before it is rendered.</summary>
public enum ComplianceStatus {
    /// <summary>Not yet classified. The safe default, never presented as compliant.</summary>
    Unknown,
    /// <summary>
    /// Unknown must stay first, so default(ComplianceStatus) is never Pass or Fail.
    /// </summary>
    Pass,
    Fail,
}
