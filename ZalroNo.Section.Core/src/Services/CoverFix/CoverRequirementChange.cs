namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>Which way a cover requirement changes, or <see cref="None"/> when it does not.</summary>
public enum CoverRequirementChange { None, Increase, Decrease }
