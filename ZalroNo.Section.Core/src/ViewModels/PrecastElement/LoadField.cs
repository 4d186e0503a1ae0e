namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The field of the load editor that takes the focus when it opens.</summary>
public enum LoadField
{
    Name,
    LeftSlabSpan,
    RightSlabSpan,
}
