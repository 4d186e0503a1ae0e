namespace ZalroNo.Section.Core.ViewModels;

/// <summary>Which cover the links take: the member's required nominal cover, or a custom one.</summary>
public enum LinkCoverKind
{
    Required,
    Custom,
}
