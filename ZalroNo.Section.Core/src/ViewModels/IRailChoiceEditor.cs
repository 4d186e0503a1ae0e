using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>A radio editor for one design-check setting, as the rail choice view shows it.</summary>
public interface IRailChoiceEditor
{
    IReadOnlyList<RailChoiceOption> Options { get; }
    string SectionHeader { get; }
    string SelectionNote { get; }
    string SourceNote { get; }
    string ScopeNote { get; }
    IReadOnlyList<Services.StandardTableFigure> SourceFigures { get; }
    RailChoiceRationale Rationale { get; }
    string? SelectedKey { get; set; }
}
