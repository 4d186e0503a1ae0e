namespace ZalroNo.Section.Core.State;

/// <summary>
/// One rail choice, by its key and its display name.
/// </summary>
public sealed record RailChoiceOption(string Key, string Name)
{
    /// <summary>The option's accessible name, which is its display name.</summary>
    public string AccessibleName => Name;
}
