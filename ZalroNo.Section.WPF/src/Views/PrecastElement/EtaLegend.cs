/*
 * Shows chart legend keys in a WrapPanel, one swatch-and-label pair per ChartLegendEntry. Entries
 * feeds ItemsSource through its change callback, and every item is given a ContentPresenter whose
 * content is built in code rather than from a template.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>A row of legend keys: for each entry a swatch in its ink and its label.</summary>
public sealed class EtaLegend : ItemsControl
{
    /// <summary>
    /// Whenever Entries changes, the new list becomes ItemsSource, so binding or setting Entries
    /// replaces the shown keys.
    /// </summary>
    public static readonly DependencyProperty EntriesProperty = DependencyProperty.Register(
        nameof(Entries), typeof(IList), typeof(EtaLegend), new PropertyMetadata(null, (d, e) => ((EtaLegend)d).ItemsSource = (IList?)e.NewValue));

    public EtaLegend()
    {
        Focusable = false;
        ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        // SetCurrentValue starts with an empty list without overriding a binding or a value set
        // later from markup.
        SetCurrentValue(EntriesProperty, new List<ChartLegendEntry>());
    }

    /// <summary>The keys shown, in order; set from code or markup, or bound to a drawing's legend.</summary>
    public IList Entries
    {
        get => (IList)GetValue(EntriesProperty);
        set => SetValue(EntriesProperty, value);
    }

    /// <summary>
    /// Returning false makes every item, even a UI element, go into a ContentPresenter from the
    /// override below.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item) => false;

    protected override DependencyObject GetContainerForItemOverride() => new ContentPresenter();

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);
        // Items that are not ChartLegendEntry keep only what the base preparation gives them.
        if (element is not ContentPresenter presenter || item is not ChartLegendEntry entry) return;
        var swatch = new Rectangle { Width = 14, Height = 8, Fill = entry.Brush, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
        var label = new TextBlock { Text = entry.Label, VerticalAlignment = VerticalAlignment.Center };
        presenter.Content = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 12, 0), Children = { swatch, label } };
    }
}
