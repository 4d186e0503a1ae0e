using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.Materials;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Picks the grade-list item template by the item's concrete type -
/// group header, grade row, advisory, or grade-name alias line. An
/// unmatched type falls back to the base selector.
/// </summary>
public class GradeListItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? SectionTemplate { get; set; }

    public DataTemplate? GradeRowTemplate { get; set; }

    public DataTemplate? NoticeTemplate { get; set; }

    public DataTemplate? AliasTemplate { get; set; }

    /// <summary>
    /// Type patterns also match subclasses, so a type derived from one of these takes that
    /// template; a null item reaches the base selector.
    /// </summary>
    public override DataTemplate? SelectTemplate(object? item, DependencyObject container) => item switch
    {
        GradeListSection => SectionTemplate,
        GradeListRow => GradeRowTemplate,
        GradeListNotice => NoticeTemplate,
        GradeListAlias => AliasTemplate,
        _ => base.SelectTemplate(item, container),
    };
}
