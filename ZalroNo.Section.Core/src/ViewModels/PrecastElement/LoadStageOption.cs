/*
 * Offers a load stage as a selectable choice, labelled by its result text.
 */
namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed record LoadStageOption(ZalroNo.Section.Member.Stage Stage, bool IsSelected) : IChoiceOption
{
    /// <summary>
    /// Computed on each read, so record equality compares only Stage and IsSelected.
    /// </summary>
    public string Label => ZalroNo.Section.Core.Projections.ResultText.Stage(Stage);
}
