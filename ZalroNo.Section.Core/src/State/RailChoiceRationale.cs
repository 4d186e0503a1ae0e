namespace ZalroNo.Section.Core.State;

/// <summary>
/// The explanation of a rail choice: <paramref name="Title"/> is its heading, and <paramref name="Text"/> is the text beneath it.
/// </summary>
public sealed record RailChoiceRationale(string Title, string Text);
