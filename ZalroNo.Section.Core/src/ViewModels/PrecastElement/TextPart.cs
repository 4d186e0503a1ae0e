namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One run of a line of text; a code run (a designation, a figure) is set in the figure font.</summary>
public sealed record TextPart(string Text, bool IsCode = false);
