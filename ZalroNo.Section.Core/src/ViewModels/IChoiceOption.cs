namespace ZalroNo.Section.Core.ViewModels;

/// <summary>One option of a choice the view lists, with whether it is the one chosen.</summary>
public interface IChoiceOption
{
    bool IsSelected { get; }
}
