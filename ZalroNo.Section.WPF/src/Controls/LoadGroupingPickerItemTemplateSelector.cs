/*
 * Picks the data template for each picker row by the row view model's type, choosing from three
 * templates set by the owner.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.LoadCases;

namespace ZalroNo.Section.WPF.Controls;

public sealed class LoadGroupingPickerItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? SectionHeaderTemplate { get; set; }

    public DataTemplate? GroupingTemplate { get; set; }

    public DataTemplate? MemberTemplate { get; set; }

    /// <summary>
    /// A null item gets no template, and any other unlisted row type throws, so each new row kind
    /// needs its own template here.
    /// </summary>
    public override DataTemplate? SelectTemplate(object? item, DependencyObject container) =>
        item switch
        {
            LoadGroupingSectionHeaderViewModel _ => SectionHeaderTemplate,
            LoadGroupingRowViewModel _ => GroupingTemplate,
            LoadGroupingMemberRowViewModel _ => MemberTemplate,
            null => null,
            _ => throw new ArgumentOutOfRangeException(nameof(item), item, $"The load-grouping picker has no template for {item.GetType().Name}."),
        };
}
