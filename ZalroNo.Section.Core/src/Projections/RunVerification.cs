namespace ZalroNo.Section.Core.Projections;

/// <summary>The state a run's verification band reads as: nothing checked, at least one check carried out with none failed, or a failure.</summary>
public enum RunVerification { NothingVerified, Verified, Failed }
