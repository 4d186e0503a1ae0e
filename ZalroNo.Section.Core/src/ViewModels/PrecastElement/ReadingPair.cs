namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The two ends of a reaction, each as text.</summary>
public sealed record ReadingPair(string Left, string Right);
