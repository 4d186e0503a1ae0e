/*
 * Builds, when XAML loads, a MultiBinding over a contiguous range of the enclosing DataGrid's
 * columns, so an element's width can follow theirs as they resize. Each column adds two bindings,
 * its ActualWidth and its Visibility, and each binding finds its source by walking up to the
 * nearest DataGrid ancestor. One shared SumConverter combines the values.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Controls;

using ZalroNo.Section.WPF.Converters;

namespace ZalroNo.Section.WPF.MarkupExtensions;

/// <summary>
/// Returns a <see cref="MultiBinding"/> with a <c>SumConverter</c> for preserving columns width.
/// Usage in XAML:
/// 
/// Width="{markupExtensions:DataGridColumnSpan 4,6}"
/// </summary>
public sealed class DataGridColumnSpanExtension : MarkupExtension
{
    private static readonly SumConverter Sum = new();

    public DataGridColumnSpanExtension(int from, int to)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(from);
        // to may equal from, so "4,4" binds a single column.
        ArgumentOutOfRangeException.ThrowIfLessThan(to, from);

        From = from;
        To = to;
    }

    [ConstructorArgument("from")]
    public int From { get; }

    [ConstructorArgument("to")]
    public int To { get; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var multiBinding = new MultiBinding
        {
            Converter = Sum
        };

        // The range is inclusive: "4,6" adds columns 4, 5 and 6, six bindings in all.
        for (var i = From; i <= To; i++)
        {
            multiBinding.Bindings.Add(ColumnBinding(i, nameof(DataGridColumn.ActualWidth)));
            multiBinding.Bindings.Add(ColumnBinding(i, nameof(DataGridColumn.Visibility)));
        }

        return multiBinding.ProvideValue(serviceProvider);
    }

    private static Binding ColumnBinding(int column, string property) => new($"Columns[{column}].{property}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
        {
            AncestorType = typeof(DataGrid)
        }
    };
}
