namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The placeholder written as the concrete grade's name where no grade was stated.
/// </summary>
public sealed record UnstatedConcreteGrade(string Placeholder);
