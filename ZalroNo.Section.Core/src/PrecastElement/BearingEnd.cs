namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>Which end of a supported member a bearing belongs to.</summary>
public enum BearingEnd { Left, Right }
