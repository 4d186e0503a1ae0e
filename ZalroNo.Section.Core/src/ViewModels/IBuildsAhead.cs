namespace ZalroNo.Section.Core.ViewModels;

/// <summary>A page that can build its content before it is shown, when the tab beside it is picked.</summary>
public interface IBuildsAhead
{
    void BuildAhead();
}
