/*
 * Builds a WPF segmented selector: inline Items or a bound ItemsSource become a row of grouped
 * radio buttons in the template Grid, with thin separator rectangles between them and a sliding
 * pill Border behind the checked one. Property and collection changes all go through
 * ScheduleBuild, which merges them into one rebuild at Loaded priority. Each rebuild clears and
 * recreates columns, radios and separators, syncs check states from SelectedValue, and then places
 * the pill without animation. Selection works in both directions by string comparison: a checked
 * radio writes its Tag's ToString() to SelectedValue, and a SelectedValue change rechecks radios
 * and animates the pill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ZalroNo.UI.Behaviors;

namespace ZalroNo.UI.Controls;

[ContentProperty(nameof(Items))]
public class SegmentedRadioGroup : Control
{
    /// <summary>
    /// Set while a rebuild is queued, so several changes in one dispatcher pass produce a single
    /// BuildRadioButtons call.
    /// </summary>
    private bool _buildScheduled;
    private Grid? _itemsPanel;
    private Border? _pill;
    private TranslateTransform? _pillTranslate;
    /// <summary>
    /// Each instance gets its own GroupName, so radios of two groups under the same root don't
    /// uncheck each other.
    /// </summary>
    private readonly string _groupName = $"SegRadio_{Guid.NewGuid():N}";
    /// <summary>
    /// Kept in column order; separator i lies between radio i and radio i+1, which
    /// UpdateSeparatorVisibility relies on.
    /// </summary>
    private readonly List<Rectangle> _separators = [];
    /// <summary>
    /// False until the post-build pill placement has run; until then, resizes don't move the pill.
    /// </summary>
    private bool _hasRendered;

    #region Dependency Properties

    /// <summary>
    /// Binds two-way by default; a change rechecks the radios and moves the pill.
    /// </summary>
    public static readonly DependencyProperty SelectedValueProperty =
        DependencyProperty.Register(nameof(SelectedValue), typeof(string), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedValueChanged));

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(null, OnItemTemplateChanged));

    /// <summary>
    /// With the default empty path, ItemsSource radios get no Tag, so they can never match
    /// SelectedValue or write to it.
    /// </summary>
    public static readonly DependencyProperty SelectedValuePathProperty =
        DependencyProperty.Register(nameof(SelectedValuePath), typeof(string), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata("", OnSelectedValuePathChanged));

    /// <summary>
    /// Has no change callback; a new path takes effect only at the next rebuild.
    /// </summary>
    public static readonly DependencyProperty IsEnabledPathProperty =
        DependencyProperty.Register(nameof(IsEnabledPath), typeof(string), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(""));

    /// <summary>
    /// Set on each generated radio; defaults to true, so radios without an enabled path count as
    /// available.
    /// </summary>
    public static readonly DependencyProperty IsItemAvailableProperty =
        DependencyProperty.RegisterAttached("IsItemAvailable", typeof(bool), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty IsItemHighlightedProperty =
        DependencyProperty.RegisterAttached("IsItemHighlighted", typeof(bool), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// IsCompact, ItemPadding and StretchItems are read only while radios are built, so each change
    /// queues a rebuild.
    /// </summary>
    public static readonly DependencyProperty IsCompactProperty =
        DependencyProperty.Register(nameof(IsCompact), typeof(bool), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(false, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    public static readonly DependencyProperty ItemPaddingProperty =
        DependencyProperty.Register(nameof(ItemPadding), typeof(Thickness), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(default(Thickness), (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    public static readonly DependencyProperty StretchItemsProperty =
        DependencyProperty.Register(nameof(StretchItems), typeof(bool), typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(false, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    public string? SelectedValue
    {
        get => (string?)GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public string SelectedValuePath
    {
        get => (string)GetValue(SelectedValuePathProperty);
        set => SetValue(SelectedValuePathProperty, value);
    }

    public string IsEnabledPath
    {
        get => (string)GetValue(IsEnabledPathProperty);
        set => SetValue(IsEnabledPathProperty, value);
    }

    public static bool GetIsItemAvailable(DependencyObject d) => (bool)d.GetValue(IsItemAvailableProperty);
    public static void SetIsItemAvailable(DependencyObject d, bool value) => d.SetValue(IsItemAvailableProperty, value);

    public static bool GetIsItemHighlighted(DependencyObject d) => (bool)d.GetValue(IsItemHighlightedProperty);
    public static void SetIsItemHighlighted(DependencyObject d, bool value) => d.SetValue(IsItemHighlightedProperty, value);

    public bool IsCompact
    {
        get => (bool)GetValue(IsCompactProperty);
        set => SetValue(IsCompactProperty, value);
    }

    public Thickness ItemPadding
    {
        get => (Thickness)GetValue(ItemPaddingProperty);
        set => SetValue(ItemPaddingProperty, value);
    }

    public bool StretchItems
    {
        get => (bool)GetValue(StretchItemsProperty);
        set => SetValue(StretchItemsProperty, value);
    }

    #endregion

    /// <summary>
    /// Inline content of the control; it is used only while ItemsSource is null.
    /// </summary>
    public ObservableCollection<SegmentedItem> Items { get; } = [];

    public SegmentedRadioGroup()
    {
        Items.CollectionChanged += (_, _) => ScheduleBuild();
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Both parts are optional: without the panel, builds do nothing, and without the pill, no
        // selection marker moves.
        _itemsPanel = GetTemplateChild("PART_ItemsPanel") as Grid;
        _pill = GetTemplateChild("PART_Pill") as Border;
        if (_pill != null)
        {
            // Replaces any template RenderTransform with a transform owned here, so its X can be
            // animated.
            _pillTranslate = new TranslateTransform();
            _pill.RenderTransform = _pillTranslate;
        }
        ScheduleBuild();
    }

    private void ScheduleBuild()
    {
        if (_buildScheduled) return;
        _buildScheduled = true;
        // Loaded priority runs after pending layout and render work, so the build sees the applied
        // template and current property values.
        Dispatcher.InvokeAsync(() =>
        {
            // Cleared before building, so changes made during the build queue another pass.
            _buildScheduled = false;
            BuildRadioButtons();
        }, System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SegmentedRadioGroup)d).UpdateRadioStates();
    }

    /// <summary>
    /// The slide and width animations share one 250 ms ease-out curve.
    /// </summary>
    static readonly CubicEase PillEase = new() { EasingMode = EasingMode.EaseOut };
    static readonly Duration PillDuration = new(TimeSpan.FromMilliseconds(250));

    static SegmentedRadioGroup()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(typeof(SegmentedRadioGroup)));
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The handler moves from the old collection to the new one, so only the current source
        // triggers rebuilds; a non-observable source is read only at build time.
        var self = (SegmentedRadioGroup)d;
        // Unsubscribe old
        if (e.OldValue is INotifyCollectionChanged oldCollection)
            oldCollection.CollectionChanged -= self.OnItemsSourceCollectionChanged;
        // Subscribe new
        if (e.NewValue is INotifyCollectionChanged newCollection)
            newCollection.CollectionChanged += self.OnItemsSourceCollectionChanged;
        self.ScheduleBuild();
    }

    private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SegmentedRadioGroup)d).ScheduleBuild();
    }

    private static void OnSelectedValuePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SegmentedRadioGroup)d).ScheduleBuild();
    }

    private void OnItemsSourceCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        ScheduleBuild();
    }

    private void BuildRadioButtons()
    {
        // Everything is rebuilt from scratch; no radio or separator survives between builds.
        if (_itemsPanel == null)
            return;

        // Unsubscribe from old radio buttons before removing them
        foreach (var child in _itemsPanel.Children)
        {
            // Detaches the Checked handler from the outgoing radios so they don't write
            // SelectedValue afterwards.
            if (child is RadioButton rb)
                rb.Checked -= RadioButton_Checked;
        }

        _itemsPanel.Children.Clear();
        _itemsPanel.ColumnDefinitions.Clear();
        _separators.Clear();

        // ItemsSource wins whenever it is non-null, even if it is empty.
        if (ItemsSource != null)
            BuildFromItemsSource();
        else
            BuildFromItems();

        UpdateRadioStates();

        // Once layout has sized the new radios, the pill is placed without animation; only after
        // that do resizes re-place it.
        _hasRendered = false;
        Dispatcher.InvokeAsync(() =>
        {
            UpdatePillPosition(animate: false);
            _hasRendered = true;
        }, System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private Style? GetInternalItemStyle()
    {
        // Looked up from the pill so resources in the template's scope are found; with no pill,
        // the radios keep their default style.
        return _pill?.TryFindResource("SegmentedPillItemStyle") as Style;
    }

    private void BuildFromItems()
    {
        var items = Items.ToList();
        var internalStyle = GetInternalItemStyle();
        // Stretching gives every item an equal star column; separator columns are always Auto.
        // Three items give columns 0, 2 and 4 for radios and 1 and 3 for separators.
        var columnWidth = StretchItems ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;

        int columnIndex = 0;
        for (var i = 0; i < items.Count; i++)
        {
            if (i > 0)
            {
                _itemsPanel!.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                AddSeparator(columnIndex++);
            }

            _itemsPanel!.ColumnDefinitions.Add(new ColumnDefinition { Width = columnWidth });
            var radio = new RadioButton
            {
                Content = items[i].Content ?? items[i].Label,
                Tag = items[i].Value,
                GroupName = _groupName
            };
            SetIsItemAvailable(radio, items[i].IsEnabled);
            // An unavailable item stays enabled so it renders normally, but it takes no focus and
            // its clicks are swallowed.
            if (!items[i].IsEnabled)
            {
                radio.Focusable = false;
                radio.PreviewMouseLeftButtonDown += OnUnavailableItemClick;
            }
            // The internal style must be applied before ApplyCompactOverrides, which uses the
            // radio's current style as its base.
            if (internalStyle != null)
                radio.Style = internalStyle;
            ApplyCompactOverrides(radio);
            radio.Checked += RadioButton_Checked;

            Grid.SetColumn(radio, columnIndex++);
            _itemsPanel.Children.Add(radio);
        }
    }

    private void BuildFromItemsSource()
    {
        var sourceItems = ItemsSource!.Cast<object>().ToList();
        var internalStyle = GetInternalItemStyle();
        var columnWidth = StretchItems ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;

        int columnIndex = 0;
        for (var i = 0; i < sourceItems.Count; i++)
        {
            if (i > 0)
            {
                _itemsPanel!.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                AddSeparator(columnIndex++);
            }

            _itemsPanel!.ColumnDefinitions.Add(new ColumnDefinition { Width = columnWidth });
            var item = sourceItems[i];
            var radio = new RadioButton
            {
                Content = item,
                ContentTemplate = ItemTemplate,
                GroupName = _groupName
            };
            if (internalStyle != null)
                radio.Style = internalStyle;
            ApplyCompactOverrides(radio);

            if (!string.IsNullOrEmpty(SelectedValuePath))
            {
                // Tag follows the item's property at the path and is compared with SelectedValue
                // through ToString().
                BindingOperations.SetBinding(radio, FrameworkElement.TagProperty,
                    new Binding(SelectedValuePath) { Source = item });
            }

            if (!string.IsNullOrEmpty(IsEnabledPath))
            {
                // Availability and focusability come from the same item property; the click
                // handler checks availability at click time, so it follows later changes.
                BindingOperations.SetBinding(radio, IsItemAvailableProperty,
                    new Binding(IsEnabledPath) { Source = item });
                BindingOperations.SetBinding(radio, UIElement.FocusableProperty,
                    new Binding(IsEnabledPath) { Source = item });
                radio.PreviewMouseLeftButtonDown += OnUnavailableItemClick;
            }

            radio.Checked += RadioButton_Checked;

            Grid.SetColumn(radio, columnIndex++);
            _itemsPanel.Children.Add(radio);
        }
    }

    private void ApplyCompactOverrides(RadioButton radio)
    {
        if (!IsCompact) return;

        var fontSizeSource = DependencyPropertyHelper.GetValueSource(this, Control.FontSizeProperty);
        // Keeps the control's FontSize if it comes from a Style or from a higher-precedence source
        // such as a local value; otherwise it uses 11. An inherited 14 therefore becomes 11.
        double fontSize = (int)fontSizeSource.BaseValueSource >= (int)BaseValueSource.Style ? FontSize : 11;
        // Padding and weight keep the control's values only when they are set locally; otherwise
        // compact defaults apply.
        var padding = ReadLocalValue(ItemPaddingProperty) != DependencyProperty.UnsetValue ? ItemPadding : new Thickness(8, 3, 8, 3);
        var fontWeight = ReadLocalValue(Control.FontWeightProperty) != DependencyProperty.UnsetValue ? FontWeight : FontWeights.Medium;

        var baseStyle = radio.Style;
        // BasedOn the radio's existing style, so the internal style's setters still apply under
        // these three setters.
        var overrideStyle = new Style(typeof(RadioButton), baseStyle);
        overrideStyle.Setters.Add(new Setter(Control.PaddingProperty, padding));
        overrideStyle.Setters.Add(new Setter(Control.FontSizeProperty, fontSize));
        overrideStyle.Setters.Add(new Setter(Control.FontWeightProperty, fontWeight));
        radio.Style = overrideStyle;

        // Plain-string content is wrapped in a TextBlock that carries the font size and weight
        // directly.
        if (radio.Content is string text)
        {
            radio.Content = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                FontWeight = fontWeight
            };
        }
    }

    private void AddSeparator(int columnIndex)
    {
        // Insets the line from top and bottom: 4 in compact mode, 5 otherwise.
        var verticalMargin = IsCompact ? 4.0 : 5.0;
        var separator = new Rectangle
        {
            Width = 1,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, verticalMargin, 0, verticalMargin),
            IsHitTestVisible = false
        };
        // A resource reference, so a replaced brush resource updates existing separators.
        separator.SetResourceReference(Shape.FillProperty, "SegmentSeparatorBrush");
        Grid.SetColumn(separator, columnIndex);
        _separators.Add(separator);
        _itemsPanel!.Children.Add(separator);
    }

    private void UpdateRadioStates()
    {
        if (_itemsPanel == null)
            return;

        foreach (var child in _itemsPanel.Children)
        {
            if (child is RadioButton radio)
            {
                // A null SelectedValue unchecks everything. Checking a radio raises Checked, which
                // writes the same string back, so no change loop follows.
                radio.IsChecked = SelectedValue != null && radio.Tag?.ToString() == SelectedValue;
            }
        }

        // Before the first placement, the post-build pass positions the pill instead.
        if (_hasRendered)
            UpdatePillPosition(animate: true);
    }

    private void UpdatePillPosition(bool animate = true)
    {
        if (_pill == null || _pillTranslate == null || _itemsPanel == null)
            return;

        RadioButton? checkedRadio = null;
        var checkedIndex = -1;
        var index = 0;
        // Only radios are counted and separators are skipped, so checkedIndex is the item index
        // that separator numbering uses.
        foreach (var child in _itemsPanel.Children)
        {
            if (child is RadioButton radio)
            {
                if (radio.IsChecked == true)
                {
                    checkedRadio = radio;
                    checkedIndex = index;
                }
                index++;
            }
        }

        if (checkedRadio == null)
        {
            // With nothing checked, the pill is hidden rather than moved.
            _pill.Opacity = 0;
            return;
        }

        // Not measured yet; retry once the layout settles.
        if (checkedRadio.ActualWidth == 0)
        {
            Dispatcher.InvokeAsync(() => UpdatePillPosition(animate),
                System.Windows.Threading.DispatcherPriority.Loaded);
            return;
        }

        _pill.Opacity = 1;
        // The offset is measured relative to the panel, the space in which the pill's translate is
        // applied.
        var position = checkedRadio.TranslatePoint(new Point(0, 0), _itemsPanel);
        var x = position.X;
        var width = checkedRadio.ActualWidth;

        // Edge items extend pill to panel boundary so inner border-radius
        // corners are hidden behind the outer clip corners — no visible gap.
        int radioCount = index;
        // A first radio at x 2 with width 50 gives a pill at 0 with width 52. A last radio at x
        // 240 in a panel 300 wide gives width 60. A single item takes only the first branch.
        if (checkedIndex == 0)
        {
            width += x;
            x = 0;
        }
        else if (checkedIndex == radioCount - 1)
        {
            width = _itemsPanel.ActualWidth - x;
        }

        UpdateSeparatorVisibility(checkedIndex);

        if (!animate)
        {
            // Running animations are removed first; otherwise they would keep overriding the
            // directly set values.
            _pillTranslate.BeginAnimation(TranslateTransform.XProperty, null);
            _pill.BeginAnimation(WidthProperty, null);
            _pillTranslate.X = x;
            _pill.Width = width;
            return;
        }

        AnimatePill(x, width);
    }

    private void AnimatePill(double targetX, double targetWidth)
    {
        // No From value is given, so each animation starts from the current animated value, and a
        // change mid-slide continues smoothly.
        var slideAnim = new DoubleAnimation(targetX, PillDuration) { EasingFunction = PillEase };
        var widthAnim = new DoubleAnimation(targetWidth, PillDuration) { EasingFunction = PillEase };
        _pillTranslate!.BeginAnimation(TranslateTransform.XProperty, slideAnim);
        _pill!.BeginAnimation(WidthProperty, widthAnim);
    }

    private void UpdateSeparatorVisibility(int checkedIndex)
    {
        for (var i = 0; i < _separators.Count; i++)
        {
            // Separator i sits between radio i and radio i+1.
            // Hide separators adjacent to the checked (pill) item so there is
            // no gap between the pill and its inner corners.
            var adjacentToChecked = i == checkedIndex - 1 || i == checkedIndex;
            // With the item at index 2 checked, separators 1 and 2 are hidden and all others are
            // shown.
            _separators[i].Opacity = adjacentToChecked ? 0 : 1;
        }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);

        if (!ScrollWheelSettings.IsScrollToChangeEnabled)
            return;

        if (_itemsPanel == null)
            return;

        // Only available radios are stepped through; wheel up moves left and wheel down moves
        // right.
        var enabledRadios = _itemsPanel.Children.OfType<RadioButton>()
            .Where(r => GetIsItemAvailable(r))
            .ToList();
        if (enabledRadios.Count < 2)
            return;

        // If SelectedValue matches no available radio, the index is -1: wheel down selects the
        // first radio, and wheel up gives -2 and is ignored.
        var currentIndex = enabledRadios.FindIndex(r => r.Tag?.ToString() == SelectedValue);
        var newIndex = currentIndex + (e.Delta > 0 ? -1 : 1);

        if (newIndex >= 0 && newIndex < enabledRadios.Count)
        {
            SelectedValue = enabledRadios[newIndex].Tag?.ToString();
            // The event is marked handled only when the selection moves, so at either end the
            // wheel reaches outer scrollers.
            e.Handled = true;
        }
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // A resize moves radios, so the pill is re-placed immediately without animation.
        if (_hasRendered)
            UpdatePillPosition(animate: false);
    }

    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {
        // Ignore bubbled Checked from internal radios
        if (e.OriginalSource != sender)
            return;
        // Unavailable items are display-only — never accept a check.
        if (sender is RadioButton rb && !GetIsItemAvailable(rb))
        {
            // The group has already unchecked the previous radio; recomputing from SelectedValue
            // rechecks it.
            rb.IsChecked = false;
            UpdateRadioStates();
            return;
        }
        // A bound non-string Tag is written back by its ToString(), the form UpdateRadioStates
        // compares.
        if (sender is RadioButton radio && radio.Tag is { } value)
        {
            SelectedValue = value.ToString();
        }
    }

    private static void OnUnavailableItemClick(object sender, MouseButtonEventArgs e)
    {
        // Runs on the preview event, before the radio's own click handling can check it or take
        // focus.
        if (sender is RadioButton rb && !GetIsItemAvailable(rb))
            e.Handled = true;   // suppress Checked and focus change
    }
}
