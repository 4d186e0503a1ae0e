namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>What the reinforcement editor's panel is for: adding bars, changing the placed ones, or reviewing the design.</summary>
public enum EditorPanelMode
{
    Place,
    Edit,
    Review,
}
