/*
 * Shows a group of mutually exclusive segment buttons with a sliding highlight ("pill") behind the
 * selected one, built either from the XAML `Items` collection or from a bound `ItemsSource`.
 * Property, collection and template changes all funnel into a coalesced rebuild, which clears the
 * template's items `Grid`, lays the buttons out in a row, a column or a wrapped table, and then
 * positions the pill after layout. `SelectedValue` is matched against each button's `Tag` string
 * and drives the checked state, the tab stop and the pill. User actions such as clicks, the mouse
 * wheel and arrow keys write `SelectedValue` back and raise `UserSelectionChanged`; programmatic
 * syncing is flagged so it raises nothing. In table mode, separator rules and an outline shape for
 * a short last row are also built and kept in step with the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZalroNo.UI.Behaviors;

namespace ZalroNo.UI.Controls;

/// <summary>
/// Child elements written inside the control in XAML go into `Items`, because `Items` is the
/// content property.
/// </summary>
[ContentProperty(nameof(Items))]
public class SegmentedRadioGroup : Control
{
    // 静态构造函数
    static SegmentedRadioGroup()
    {
        // The default style key is needed so that the theme style supplying the `PART_` template
        // parts is found.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(typeof(SegmentedRadioGroup)));

        // 内容水平对齐会传给每个项目，变化时需要重建
        HorizontalContentAlignmentProperty.OverrideMetadata(typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(HorizontalAlignment.Center,
                propertyChangedCallback: (d, e) => ((SegmentedRadioGroup)d).ScheduleBuild()));
        VerticalContentAlignmentProperty.OverrideMetadata(typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(VerticalAlignment.Center));
        
        // 默认不可聚焦，这样就不会有外部边框 —— 成员 RadioButton 本身就是可聚焦的元素
        FocusableProperty.OverrideMetadata(typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(false));
        
        // 默认不在 Tab 键顺序中；由 UpdateTabStops 为其中一个成员 RadioButton 设置 Tab 停靠。
        IsTabStopProperty.OverrideMetadata(typeof(SegmentedRadioGroup),
            new FrameworkPropertyMetadata(false));
    }

    /// <summary>
    /// The subscriptions here live as long as the control, so they are never removed.
    /// </summary>
    public SegmentedRadioGroup()
    {
        // Any add, remove, move or replace in `Items` schedules a full rebuild; buttons are never
        // patched in place.
        Items.CollectionChanged += (_, _) => ScheduleBuild();
        // The rule brush key depends on `IsEnabled`, so the resource references on the separator
        // rules are reapplied whenever it flips.
        IsEnabledChanged += (_, _) => ApplyRuleBrush();
    }

    // 常量
    
    // 滑块的非线性动画曲线
    private static readonly CubicEase PillEase = CreateFrozenPillEase();
    // 滑块的动画时长
    private static readonly Duration PillDuration = new(TimeSpan.FromMilliseconds(250));

    /// <summary>
    /// 在 XAML 中声明的项目；未设置 ItemsSource 时使用。
    /// </summary>
    public ObservableCollection<SegmentedItem> Items { get; } = [];
    
    /// <summary>
    /// 选定项目的值
    /// </summary>
    public string SelectedValue
    {
        get => (string)GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }
    /// <summary>
    /// 项目的数据源
    /// </summary>
    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// 数据源项目的显示模板。
    /// </summary>
    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    /// <summary>
    /// 用于计算选中值的属性路径。
    /// </summary>
    public string SelectedValuePath
    {
        get => (string)GetValue(SelectedValuePathProperty);
        set => SetValue(SelectedValuePathProperty, value);
    }

    /// <summary>
    /// 用于计算任何项目是否可用的属性路径。
    /// </summary>
    public string IsEnabledPath
    {
        get => (string)GetValue(IsEnabledPathProperty);
        set => SetValue(IsEnabledPathProperty, value);
    }

    /// <summary>
    /// 用于计算任何项目的辅助功能名称的属性路径。
    /// </summary>
    public string AutomationNamePath
    {
        get => (string)GetValue(AutomationNamePathProperty);
        set => SetValue(AutomationNamePathProperty, value);
    }

    /// <summary>
    /// `IsItemAvailable` defaults to true, so buttons built from `ItemsSource` without an
    /// `IsEnabledPath` count as available.
    /// </summary>
    public static bool GetIsItemAvailable(DependencyObject d) => (bool)d.GetValue(IsItemAvailableProperty);

    public static void SetIsItemAvailable(DependencyObject d, bool value) =>
        d.SetValue(IsItemAvailableProperty, value);

    /// <summary>
    /// Both attached flags below are registered with `Inherits`, so a value set on an ancestor
    /// flows down to every descendant unless that descendant overrides it.
    /// </summary>
    public static bool GetIsItemHighlighted(DependencyObject d) => (bool)d.GetValue(IsItemHighlightedProperty);

    public static void SetIsItemHighlighted(DependencyObject d, bool value) =>
        d.SetValue(IsItemHighlightedProperty, value);

    public static bool GetIsOnDarkTheme(DependencyObject d) => (bool)d.GetValue(IsOnDarkThemeProperty);

    public static void SetIsOnDarkTheme(DependencyObject d, bool value) =>
        d.SetValue(IsOnDarkThemeProperty, value);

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

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    private bool IsVertical => Orientation == Orientation.Vertical;

    public bool StretchItems
    {
        get => (bool)GetValue(StretchItemsProperty);
        set => SetValue(StretchItemsProperty, value);
    }

    public int Columns
    {
        get => (int)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }
    
    public bool ShowGridBorders
    {
        get => (bool)GetValue(ShowGridBordersProperty);
        set => SetValue(ShowGridBordersProperty, value);
    }

    // 仅水平方向且设置了列数时按表格排列
    private bool IsGrid => !IsVertical && Columns > 0;

    /// <summary>
    /// 计算实际列数：项目超过 Columns 时，在相同行数下尽量让各行数量均衡。
    /// </summary>
    private int GridColumnsFor(int count)
    {
        // When the count fits in one row, the configured column count is kept, and
        // `BuildGridTracks` then creates only `Math.Min(count, columns)` tracks; for example, 3
        // items with `Columns` = 4 give 3 column tracks.
        if (count <= Columns) return Columns;
        // This is the ceiling of count/Columns, the fewest rows that hold every item.
        int rows = (count + Columns - 1) / Columns;
        // The items are then spread evenly over those rows. For example, 6 items with `Columns` =
        // 4 give rows = (6+3)/4 = 2 and columns = (6+1)/2 = 3, producing a 3+3 layout instead of
        // 4+2.
        return (count + rows - 1) / rows;
    }

    // 最后一行中的项目数量
    private int FilledInLastRow => _cellCount - (_cellCount - 1) / _gridColumns * _gridColumns;
    
    /// <summary>
    /// The binding is two-way by default, so selections made by the user flow back to a bound view
    /// model without `Mode=TwoWay`.
    /// </summary>
    public static readonly DependencyProperty SelectedValueProperty = 
        DependencyProperty.Register(nameof(SelectedValue), typeof(string), typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnSelectedValueChanged));

    /// <summary>
    /// The change callback swaps the collection-change subscription from the old source to the new
    /// one and then schedules a rebuild.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource),
        typeof(IEnumerable),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
        nameof(ItemTemplate),
        typeof(DataTemplate),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(null, OnItemTemplateChanged));

    public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register(
        nameof(SelectedValuePath),
        typeof(string),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata("", OnSelectedValuePathChanged));

    public static readonly DependencyProperty IsEnabledPathProperty = DependencyProperty.Register(
        nameof(IsEnabledPath),
        typeof(string),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(""));

    public static readonly DependencyProperty AutomationNamePathProperty = DependencyProperty.Register(
        nameof(AutomationNamePath),
        typeof(string),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(""));

    public static readonly DependencyProperty IsItemAvailableProperty = DependencyProperty.RegisterAttached(
        "IsItemAvailable",
        typeof(bool),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty IsItemHighlightedProperty = DependencyProperty.RegisterAttached(
        "IsItemHighlighted",
        typeof(bool),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty IsOnDarkThemeProperty = DependencyProperty.RegisterAttached(
        "IsOnDarkTheme",
        typeof(bool),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty IsCompactProperty = DependencyProperty.Register(
        nameof(IsCompact),
        typeof(bool),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(false, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    public static readonly DependencyProperty ItemPaddingProperty = DependencyProperty.Register(
        nameof(ItemPadding),
        typeof(Thickness),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(new Thickness(), (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
        nameof(Orientation),
        typeof(Orientation),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(Orientation.Horizontal, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    public static readonly DependencyProperty StretchItemsProperty = DependencyProperty.Register(
        nameof(StretchItems),
        typeof(bool),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(false, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    /// <summary>
    /// The validate callback rejects negative values, so setting one throws instead of being
    /// stored; 0 means no table layout.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
        nameof(Columns),
        typeof(int),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(0, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()),
        value => (int)value >= 0);

    public static readonly DependencyProperty ShowGridBordersProperty = DependencyProperty.Register(
        nameof(ShowGridBorders),
        typeof(bool),
        typeof(SegmentedRadioGroup),
        new FrameworkPropertyMetadata(false, (d, _) => ((SegmentedRadioGroup)d).ScheduleBuild()));

    // 表格分隔线的画刷资源键；控件禁用时使用次要描边色
    private string RuleBrushKey =>
        IsEnabled ? "SegmentSeparatorBrush" : "ControlStrokeColorSecondaryBrush";

    /// <summary>
    /// A `SetResourceReference` call keeps tracking the resource, so theme changes reach the rules;
    /// only the key choice has to be refreshed here.
    /// </summary>
    private void ApplyRuleBrush()
    {
        foreach (var (rule, _, _) in _gridRules)
            rule.SetResourceReference(Shape.FillProperty, RuleBrushKey);
    }
    
    /// <summary>
    /// 设置创建 SegmentedRadioGroup 的 AutomationPeer。
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new SegmentedRadioGroupAutomationPeer(this);
    }
    
    /// <summary>
    /// 应用模板并获取控件部件。
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Each part is looked up with `as`, so a template that lacks a part leaves the field null,
        // and every method that uses that part returns early.
        _itemsPanel = GetTemplateChild(ItemsPanelPart) as Grid;
        _track = GetTemplateChild(TrackPart) as Border;
        _outline = GetTemplateChild(OutlinePart) as Path;
        _pill = GetTemplateChild(PillPart) as Border;
        if (_pill is not null)
        {
            // A fresh transform is created for each applied template, so animations left on a
            // previous pill do not carry over.
            _pillTranslate = new TranslateTransform();
            _pill.RenderTransform = _pillTranslate;
        }

        // The template parts have only just become available, so the buttons are rebuilt into the
        // new panel.
        ScheduleBuild();
    }

    // 多个属性或集合变化可能连续发生；防止重复构建
    private bool _buildScheduled;

    /// <summary>
    /// 以 Loaded 优先级将异步构建操作排队。
    /// </summary>
    private void ScheduleBuild()
    {
        // Several property changes in a row, such as those during XAML load, collapse into a
        // single queued build.
        if (_buildScheduled) return;
        _buildScheduled = true;
        // Loaded priority sits below data binding and render work, so bindings set in the same
        // pass have settled before the build runs.
        _ = Dispatcher.InvokeAsync(() =>
        {
            // The flag is cleared before building, so any change raised during the build queues
            // another pass instead of being lost.
            _buildScheduled = false;
            BuildRadioButtons();
        }, DispatcherPriority.Loaded);
    }

    /// <summary>
    /// 当选中的值改变时调用的回调。
    /// </summary>
    private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SegmentedRadioGroup)d;
        // A selection change only re-syncs the checked states; it does not rebuild the buttons.
        control.UpdateRadioStates();
    }

    /// <summary>
    /// 当项目源发生更改时调用的回调。
    /// </summary>
    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The control stays subscribed to the source collection until `ItemsSource` changes again,
        // so the collection holds a reference to the control for that time.
        var control = (SegmentedRadioGroup)d;

        // 取消对旧集合变化的监听
        if (e.OldValue is INotifyCollectionChanged oldCollection)
            oldCollection.CollectionChanged -= control.OnItemsSourceCollectionChanged;

        // 监听新集合的变化
        if (e.NewValue is INotifyCollectionChanged newCollection)
            newCollection.CollectionChanged += control.OnItemsSourceCollectionChanged;
        
        // A rebuild is scheduled even when the new value is null; in that case the build falls
        // back to `Items`.
        control.ScheduleBuild();
    }

    /// <summary>
    /// 当项目模板发生更改时调用的回调。
    /// </summary>
    private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SegmentedRadioGroup)d;
        control.ScheduleBuild();
    }

    /// <summary>
    /// 当选定的值路径改变时调用的回调。
    /// </summary>
    private static void OnSelectedValuePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SegmentedRadioGroup)d;
        control.ScheduleBuild();
    }
    
    /// <summary>
    /// 当项目源集合发生变化时调用的回调
    /// </summary>
    private void OnItemsSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ScheduleBuild();
    }
    
    /// <summary>
    /// 根据当前项目构建 RadioButton 元素
    /// </summary>
    private void BuildRadioButtons()
    {
        // Until `OnApplyTemplate` has found the panel there is nowhere to put buttons, and the
        // build is silently skipped.
        if (_itemsPanel is null) return;

        // ——清空旧项目——
        foreach (var child in _itemsPanel.Children)
        {
            if (child is RadioButton rb)
                rb.Checked -= RadioButton_Checked;
        }
        // The separator rules live in the same panel, so clearing the children also removes them;
        // `_gridRules` is cleared below to match.
        _itemsPanel.Children.Clear();
        _itemsPanel.ColumnDefinitions.Clear();
        _itemsPanel.RowDefinitions.Clear();
        _gridRules.Clear();

        // Pill animations and size are reset before new tracks exist, so a stale pill from the old
        // layout is never left visible.
        ApplyOrientationToPill();

        // `ItemsSource`, when set, wins outright, and `Items` is ignored even if it is not empty.
        if (ItemsSource is not null)
            BuildFromItemsSource();
        else
            BuildFromItems();

        // Checked states must be applied to the new buttons before the pill pass below can find
        // the selected one.
        UpdateRadioStates();
        // While this flag is false, `UpdateRadioStates` and resize handling leave the pill alone,
        // so the first placement is never animated from the old spot.
        _hasRendered = false;
        // The pill is placed at Loaded priority, after the new buttons have been measured, because
        // `UpdatePillPosition` needs their actual sizes and offsets.
        _ = Dispatcher.InvokeAsync(() =>
        {
            UpdatePillPosition(animate: false);
            _hasRendered = true;
        }, DispatcherPriority.Loaded);
    }

    /// <summary>
    /// 从滑块的资源中查找内部项目样式。
    /// </summary>
    private Style? GetInternalItemStyle()
    {
        // The style is looked up from the pill's resource scope, so it resolves through the
        // template and the theme; if it is missing, buttons keep their default style.
        return _pill?.TryFindResource("SegmentedPillItemStyle") as Style;
    }

    // 按方向添加一行或一列轨道
    private void AddTrack(GridLength length)
    {
        if (IsVertical)
            _itemsPanel!.RowDefinitions.Add(new RowDefinition { Height = length });
        else
            _itemsPanel!.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
    }

    private void PlaceAt(UIElement element, int index)
    {
        if (IsVertical) Grid.SetRow(element, index);
        else Grid.SetColumn(element, index);
    }
    
    /// <summary>
    /// 从 Items 集合构建 RadioButton 表格。
    /// </summary>
    private void BuildFromItems()
    {
        // The collection is copied first so the loop works on a fixed snapshot.
        var itemsList = Items.ToList();
        var itemStyle = GetInternalItemStyle();
        // A star track shares the free space evenly when `StretchItems` is set; an auto track
        // sizes each button to its content.
        var itemTrack = StretchItems ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        // `next` counts the row or column tracks added by `PlaceRadio` in non-table mode.
        int next = 0;

        // Table tracks and rules must exist before `PlaceRadio` assigns rows and columns.
        BuildGridTracks(itemsList.Count, itemTrack);
        
        for (int i = 0; i < itemsList.Count; i++)
        {
            var item = itemsList[i];
            // The shared `_groupName` makes WPF uncheck the other buttons in this group when one
            // is checked. `Tag` carries the value compared with `SelectedValue`.
            var radio = new SegmentRadioButton(this)
            {
                Content = item.Content ?? item.Label,
                Tag = item.Value,
                GroupName = _groupName,
                // 沿用分组的内容水平对齐
                HorizontalContentAlignment = HorizontalContentAlignment
            };

            // 有标签时用作辅助功能名称
            if (!string.IsNullOrEmpty(item.Label))
                AutomationProperties.SetName(radio, item.Label);

            // 不可用项目不可聚焦，并拦截鼠标点击
            SetIsItemAvailable(radio, item.IsEnabled);
            // An unavailable item can still be checked by a click unless the click is swallowed,
            // so the preview handler is attached here.
            if (!item.IsEnabled)
            {
                radio.Focusable = false;
                radio.PreviewMouseLeftButtonDown += OnUnavailableItemClick;
            }

            // The style must be set before `ApplyCompactOverrides`, which builds its style on top
            // of `radio.Style`; in the other order the compact style would replace this style.
            if (itemStyle is not null)
                radio.Style = itemStyle;

            ApplyCompactOverrides(radio);

            // The handler is removed again at the start of the next build, before the panel is
            // cleared.
            radio.Checked += RadioButton_Checked;
            // In table mode `PlaceRadio` only sets the row and column; otherwise it appends one
            // track per button.
            PlaceRadio(radio, i, itemTrack, ref next);
            _itemsPanel!.Children.Add(radio);
        }
    }

    private void BuildFromItemsSource()
    {
        // `Cast<object>` turns a non-generic source into a list, which is the snapshot this build
        // works from.
        var itemsList = ItemsSource!.Cast<object>().ToList();
        var itemStyle = GetInternalItemStyle();
        var itemTrack = StretchItems ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        int next = 0;

        BuildGridTracks(itemsList.Count, itemTrack);
        
        for (int i = 0; i < itemsList.Count; i++)
        {
            var item = itemsList[i];
            // The data item itself is the content, rendered through `ItemTemplate`; `Tag` stays
            // unset unless `SelectedValuePath` binds it below.
            var radio = new SegmentRadioButton(this)
            {
                Content = item,
                ContentTemplate = ItemTemplate,
                GroupName = _groupName,
                // 沿用分组的内容水平对齐
                HorizontalContentAlignment = HorizontalContentAlignment
            };

            if (itemStyle is not null)
                radio.Style = itemStyle;

            // Compact overrides wrap content only when it is a string, so only string data items
            // get a `TextBlock`.
            ApplyCompactOverrides(radio);

            // 值、辅助功能名称和可用性通过路径绑定到数据项
            if (!string.IsNullOrEmpty(SelectedValuePath))
                BindingOperations.SetBinding(radio, FrameworkElement.TagProperty, new Binding(SelectedValuePath) { Source = item });

            if (!string.IsNullOrEmpty(AutomationNamePath))
                BindingOperations.SetBinding(radio, AutomationProperties.NameProperty, new Binding(AutomationNamePath) { Source = item });

            // Availability and `Focusable` are bound to the same path, so an item's enabled state
            // can change after the build without a rebuild.
            if (!string.IsNullOrEmpty(IsEnabledPath))
            {
                // Each binding uses the data item as an explicit `Source`, so it does not depend
                // on the button's `DataContext`.
                BindingOperations.SetBinding(radio, IsItemAvailableProperty, new Binding(IsEnabledPath) { Source = item });
                BindingOperations.SetBinding(radio, UIElement.FocusableProperty, new Binding(IsEnabledPath) { Source = item });
                // The handler is attached to every button here and checks availability at click
                // time, because the bound value can change later.
                radio.PreviewMouseLeftButtonDown += OnUnavailableItemClick;
            }

            radio.Checked += RadioButton_Checked;
            PlaceRadio(radio, i, itemTrack, ref next);
            _itemsPanel!.Children.Add(radio);
        }
    }

    /// <summary>
    /// 表格模式下预先创建行列轨道，并在需要时添加单元格之间的分隔线。
    /// </summary>
    private void BuildGridTracks(int count, GridLength itemTrack)
    {
        // These two fields feed `FilledInLastRow`, which equals `_cellCount` minus the cells in
        // full rows; for example, 7 cells in 4 columns give 7 − 6/4·4 = 3.
        _cellCount = count;
        // Outside table mode, the column count is 1, so the divisions used by the table helpers
        // stay defined.
        _gridColumns = IsGrid ? GridColumnsFor(count) : 1;

        // The outline choice depends on the new counts just stored, so it has to follow the
        // assignments above.
        ApplyTrackOutline();
        
        // In row or column mode, tracks are added one per button by `PlaceRadio` instead.
        if (!IsGrid) return;

        int columns = _gridColumns;
        
        // 多行且显示分隔线时，各列等宽
        if (ShowGridBorders && count > columns)
            itemTrack = new GridLength(1, GridUnitType.Star);

        // With fewer items than columns, only as many columns as items are created, so there are
        // no empty trailing columns.
        for (int c = 0; c < Math.Min(count, columns); c++)
            _itemsPanel!.ColumnDefinitions.Add(new ColumnDefinition { Width = itemTrack });

        // Each pass of `start` covers one row of `columns` cells; for example, 7 items in 4
        // columns create 2 rows.
        for (int start = 0; start < count; start += columns)
            _itemsPanel!.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        
        // 每个单元格与左侧、上方的相邻单元格之间各有一条分隔线
        if (!ShowGridBorders || count <= columns) return;

        // No rules are drawn for a single-row table, since the return above exits when count ≤
        // columns.
        for (int start = 0; start < count; start += columns)
        {
            // For 5 items in 3 columns, row 1 starts at cell 3 and holds `Math.Min(3, 5 − 3)` = 2
            // cells.
            int row       = start / columns;
            int rowCount  = Math.Min(columns, count - start);
            for (int j = 0; j < rowCount; j++)
            {
                int cell = start + j;
                // The vertical rule sits on the left edge of the cell and is paired with the cell
                // to its left, so both can hide it when selected.
                if (j > 0)
                    AddGridRule(row, j, cell, cell - 1, vertical: true);
                // The horizontal rule sits on the top edge and is paired with the cell directly
                // above; for cell 4 in 3 columns that is 3 − 3 + 1 = 1.
                if (start > 0)
                    AddGridRule(row, j, cell, start - columns + j, vertical: false);
            }
        }
    }

    /// <summary>
    /// 表格有多行且最后一行未填满时为真；此时用自定义轮廓代替轨道边框。
    /// </summary>
    private bool HasShortLastRow =>
        IsGrid && _cellCount > _gridColumns && FilledInLastRow < _gridColumns;

    /// <summary>
    /// 在轨道边框和自定义轮廓之间切换。
    /// </summary>
    private void ApplyTrackOutline()
    {
        // Both parts are needed, because one replaces the other.
        if (_track is null || _outline is null) return;

        // For example, 7 items in 4 columns leave 3 cells in the last row, which is fewer than 4,
        // so the track border is hidden and the notched outline is used.
        if (HasShortLastRow)
        {
            // 隐藏轨道边框，改由轮廓绘制
            _track.BorderBrush = Brushes.Transparent;

            _outline.Visibility = Visibility.Visible;
        }
        else
        {
            // 恢复样式中的轨道边框
            _track.ClearValue(Border.BorderBrushProperty);
            // Clearing the geometry makes sure `UpdateOutlineGeometry` never shows a stale shape
            // if the outline is shown again later.
            _outline.Visibility = Visibility.Collapsed;
            _outline.Data = null;
        }
    }

    /// <summary>
    /// 为最后一行未填满的表格计算沿项目外缘的轮廓形状。
    /// </summary>
    private void UpdateOutlineGeometry()
    {
        // This runs on every pill update, so resizes and rebuilds also refresh the outline using
        // current track offsets.
        if (_outline is null || _itemsPanel is null || !HasShortLastRow) return;

        // Track offsets are only valid after layout, which is why this runs from the pill pass and
        // not from the build.
        var rows = _itemsPanel.RowDefinitions;
        var cols = _itemsPanel.ColumnDefinitions;
        // 轨道尚未构建完整时跳过
        if (rows.Count < 2 || cols.Count <= FilledInLastRow) return;

        // 半像素偏移，使描边落在像素中心
        const double Inset = 0.5;
        // The half-pixel inset together with the shift of (1,1) passed below places every edge at
        // 0.5 past a whole pixel.
        double w = _itemsPanel.ActualWidth + Inset;
        double h = _itemsPanel.ActualHeight + Inset;

        // 最后一行结束处的横坐标，以及最后一行的顶边
        double lastRowTop    = cols[FilledInLastRow].Offset + Inset;
        // `lastRowTop` is the x where the filled part of the last row ends, read from the next
        // column's offset. `lastRowBottom` is the y where the last row begins.
        double lastRowBottom = rows[rows.Count - 1].Offset + Inset;

        // 圆角半径取 ControlCornerRadius.TopLeft
        double radius = Math.Max(0, (TryFindResource("ControlCornerRadius") is CornerRadius c ? c.TopLeft : 0) - Inset);
        // The corners run clockwise on screen: the outer top edge, down the right side to the last
        // row, in to the notch, down to the bottom, and back. The concave notch corner is the only
        // square one.
        _outline.Data = RoundedOutline(
        [
            (new Point(-Inset, -Inset),   true),
            (new Point(w, -Inset),        true),
            (new Point(w, lastRowBottom), true),
            (new Point(lastRowTop, lastRowBottom), false),
            (new Point(lastRowTop, h),    true),
            (new Point(-Inset, h),        true)
        ], radius, new Vector(1, 1));
    }

    /// <summary>
    /// 按给定的角点生成闭合折线，标记为圆角的角点用圆弧过渡。
    /// </summary>
    private static Geometry RoundedOutline(
        IReadOnlyList<(Point Corner, bool Rounded)> corners, double radius, Vector shift)
    {
        // The geometry is frozen before it is returned, so it can be assigned and shared without
        // further change tracking.
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            // 从第一条边的中点开始，避免起点落在圆角上
            var start = corners[0].Corner + (corners[1].Corner - corners[0].Corner) / 2 + shift;
            // The figure is closed and unfilled, so it draws only a stroke.
            ctx.BeginFigure(start, isFilled: false, isClosed: true);

            // The loop runs one step past the last corner and wraps with a modulo, so that
            // `corners[0]` is also visited and rounded before the figure returns to its start.
            for (int i = 1; i <= corners.Count; i++)
            {
                // `prev` uses `i - 1` without wrapping, which stays in range because `i` starts at
                // 1.
                var (p, rounded) = corners[i % corners.Count];
                var prev = corners[i - 1].Corner;      // 上一个角点
                var next = corners[(i + 1) % corners.Count].Corner; // 下一个角点
                
                // 直角
                if (!rounded || radius <= 0)
                {
                    ctx.LineTo(p + shift, isStroked: true, isSmoothJoin: false);
                    continue;
                }

                // The unit vectors along each adjoining edge locate the arc ends `radius` away
                // from the corner, so the radius must not exceed half the shortest edge.
                var fromPrev = prev - p; fromPrev.Normalize();
                var toNext   = next - p; toNext.Normalize();
                ctx.LineTo(p + fromPrev * radius + shift, isStroked: true, isSmoothJoin: false);
                // The arc sweeps clockwise, which matches the clockwise order of the corners in
                // screen coordinates and makes convex corners curve inward.
                ctx.ArcTo(p + toNext * radius + shift, new Size(radius, radius), 0,
                    isLargeArc: false, SweepDirection.Clockwise, isStroked: true, isSmoothJoin: false);
            }

            // The final line meets the midpoint the figure started from, completing the first
            // edge.
            ctx.LineTo(start, isStroked: true, isSmoothJoin: false); // 回到起点
        }

        geometry.Freeze();
        return geometry;
    }

    // 表格模式按行列放置；否则为每个项目添加一条轨道
    private void PlaceRadio(RadioButton radio, int index, GridLength itemTrack, ref int trackIndex)
    {
        // Cells fill rows left to right; for example, index 5 in 3 columns lands at row 1, column
        // 2.
        if (IsGrid)
        {
            Grid.SetRow(radio, index / _gridColumns);
            Grid.SetColumn(radio, index % _gridColumns);
            return;
        }

        // In row or column mode the track is created here, so the track count always equals the
        // button count.
        AddTrack(itemTrack);
        PlaceAt(radio, trackIndex++);
    }

    /// <summary>
    /// 在单元格的左边或上边添加一条 1 像素的分隔线。
    /// </summary>
    private void AddGridRule(int row, int column, int cell, int neighbor, bool vertical)
    {
        // The rule ignores hit testing so clicks on it reach the button beneath, and it snaps to
        // device pixels so the 1-pixel line stays sharp.
        var rule = new Rectangle { IsHitTestVisible = false, SnapsToDevicePixels = true };
        if (vertical)
        {
            rule.Width = 1;
            rule.HorizontalAlignment = HorizontalAlignment.Left;
        }
        else
        {
            rule.Height = 1;
            rule.VerticalAlignment = VerticalAlignment.Top;
        }

        // The rule is filled by resource reference, so the brush follows theme changes, and
        // `ApplyRuleBrush` swaps the key when `IsEnabled` changes.
        rule.SetResourceReference(Shape.FillProperty, RuleBrushKey);
        Grid.SetRow(rule, row);
        Grid.SetColumn(rule, column);
        _itemsPanel!.Children.Add(rule);
        // The two cell indexes are stored so `UpdatePillPosition` can hide this rule whenever
        // either cell is the selected one.
        _gridRules.Add((rule, cell, neighbor));
    }

    /// <summary>
    /// 紧凑模式下为 RadioButton 设置较小的内边距和字号（默认 11），字重默认 Medium。
    /// </summary>
    private void ApplyCompactOverrides(RadioButton radio)
    {
        // Compact mode is applied per button during a build, so toggling `IsCompact` relies on its
        // change callback to rebuild.
        if (!IsCompact) return;

        // Only font sizes coming from a style or a local value count as chosen for this control;
        // inherited or theme-default sizes fall back to 11.
        var fontSizeSource = DependencyPropertyHelper.GetValueSource(this, FontSizeProperty);
        var fontSize = fontSizeSource.BaseValueSource >= BaseValueSource.Style
            ? FontSize
            : 11.0;

        // The padding and weight overrides count only when set locally on this control; styled
        // values are ignored, and the 8,3,8,3 padding and Medium weight are used instead.
        var padding = ReadLocalValue(ItemPaddingProperty) != DependencyProperty.UnsetValue
            ? ItemPadding
            : new Thickness(8, 3, 8, 3);

        var fontWeight = ReadLocalValue(FontWeightProperty) != DependencyProperty.UnsetValue
            ? FontWeight
            : FontWeights.Medium;

        // 基于现有样式
        var baseStyle = radio.Style;
        // Basing the new style on the current one keeps the item style's template and triggers,
        // while these three setters win over its values.
        var compactStyle = new Style(typeof(RadioButton), baseStyle);
        compactStyle.Setters.Add(new Setter(PaddingProperty, padding));
        compactStyle.Setters.Add(new Setter(FontSizeProperty, fontSize));
        compactStyle.Setters.Add(new Setter(FontWeightProperty, fontWeight));
        // A style setter loses to the `TextBlock`'s own local values, so plain text is also given
        // the size and weight directly below.
        radio.Style = compactStyle;

        // 文本内容包装为 TextBlock，直接应用字号和字重
        if (radio.Content is string s)
            radio.Content = new TextBlock { Text = s, FontSize = fontSize, FontWeight = fontWeight };
    }
    
    /// <summary>
    /// Only the pill's resting layout is reset here; its real size and offset come from the next
    /// `UpdatePillPosition`.
    /// </summary>
    private void ApplyOrientationToPill()
    {
        if (_pill is null || _pillTranslate is null) return;
        // Running animations override local values, so they are removed before the local values
        // below can take effect.
        _pill.BeginAnimation(WidthProperty, null);
        _pill.BeginAnimation(HeightProperty, null);
        _pillTranslate.BeginAnimation(TranslateTransform.XProperty, null);
        _pillTranslate.BeginAnimation(TranslateTransform.YProperty, null);
        _pillTranslate.X = 0;
        _pillTranslate.Y = 0;

        // 滑块从左上角开始，通过 X/Y 偏移定位
        
        if (IsGrid)
        {
            // 宽高都由 UpdatePillPosition 设置
            _pill.HorizontalAlignment = HorizontalAlignment.Left;
            _pill.VerticalAlignment = VerticalAlignment.Top;
            // A zero size keeps the pill invisible in its new orientation until it is first
            // positioned.
            _pill.Width = 0;
            _pill.Height = 0;
        }
        else if (IsVertical)
        {
            _pill.HorizontalAlignment = HorizontalAlignment.Stretch;
            _pill.VerticalAlignment = VerticalAlignment.Top;
            // `NaN` is WPF's Auto, which lets the pill stretch across the column's width while its
            // height is set explicitly.
            _pill.Width = double.NaN;
            _pill.Height = 0;
        }
        else
        {
            _pill.HorizontalAlignment = HorizontalAlignment.Left;
            _pill.VerticalAlignment = VerticalAlignment.Stretch;
            _pill.Height = double.NaN;
            _pill.Width = 0;
        }
    }

    /// <summary>
    /// 同步每个 RadioButton 的选中状态
    /// </summary>
    private void UpdateRadioStates()
    {
        // Without the panel there are no buttons to sync, and the tab stop and pill updates are
        // skipped too.
        if (_itemsPanel is null) return;

        // 程序设置选中状态期间不触发 UserSelectionChanged
        bool save = _isApplyingSelectedValue;
        // The previous value is saved and restored, not reset to false, so nested calls cannot end
        // a sync that an outer call started.
        _isApplyingSelectedValue = true;
        try
        {
            // Setting `IsChecked` fires `RadioButton_Checked`, which writes `SelectedValue` again;
            // the flag keeps that echo from raising `UserSelectionChanged`.
            foreach (var child in _itemsPanel.Children)
            {
                if (child is RadioButton rb)
                    // 不可用的项目永远不选中
                    rb.IsChecked = GetIsItemAvailable(rb)
                                && SelectedValue != null && (rb.Tag?.ToString() == SelectedValue);
            }
        }
        finally
        {
            // Restoring in `finally` keeps the flag correct even if a checked handler throws.
            _isApplyingSelectedValue = save;
        }
        
        // The tab stop follows the selection, so it is updated after every sync.
        UpdateTabStops();

        // 首次渲染前由 BuildRadioButtons 以无动画方式定位
        if (_hasRendered)
            UpdatePillPosition(animate: true);
    }

    private void UpdatePillPosition(bool animate)
    {
        // `UpdatePillPosition` is reached from builds, selection syncs, resizes and deferred
        // layout, so all three parts are checked each time.
        if (_pill is null || _pillTranslate is null || _itemsPanel is null) return;

        UpdateOutlineGeometry();

        // 查找选中的项目及其序号
        RadioButton? checkedRadio = null;
        int checkedIndex = -1;
        int totalRadios = 0;

        // The panel also holds rule rectangles, so only buttons are counted; `checkedIndex` is a
        // button index that matches the cell numbers in `_gridRules`.
        foreach (var child in _itemsPanel.Children)
        {
            if (child is not RadioButton rb) continue;
            if (rb.IsChecked == true)
            {
                checkedRadio = rb;
                checkedIndex = totalRadios;
            }
            totalRadios++;
        }
        
        // 与选中单元格相邻的分隔线隐藏
        foreach (var (rule, cellA, cellB) in _gridRules)
            rule.Visibility = (checkedIndex == cellA || checkedIndex == cellB)
                ? Visibility.Hidden
                : Visibility.Visible;

        // With nothing checked, the pill is hidden by opacity and keeps its last geometry, and any
        // pending deferred placement is dropped.
        if (checkedRadio == null)
        {
            CancelPendingPillLayout();
            _pill.Opacity = 0;
            return;
        }

        // A zero extent means the selected button has not been arranged yet, so placing the pill
        // now would collapse it.
        if (ExtentOf(checkedRadio) == 0)
        {
            // 尚未完成布局，等布局后再定位
            DeferPillUntilLaidOut(animate);
            return;
        }

        // A valid size is available, so any earlier wait for layout is no longer needed.
        CancelPendingPillLayout();
        
        _pill.Opacity = 1;

        // The offset is measured in panel coordinates, which is the space the pill's transform
        // works in.
        var position = checkedRadio.TranslatePoint(new Point(0, 0), _itemsPanel);

        // 表格模式有分隔线时不使用动画
        if (IsGrid)
        {
            PositionGridPill(checkedRadio, checkedIndex, position, animate && _gridRules.Count == 0);
            return;
        }

        // Only the main axis is computed; the cross axis is stretched by `ApplyOrientationToPill`.
        double totalOffset = IsVertical ? position.Y : position.X;
        double totalMeasure = ExtentOf(checkedRadio);
        
        // 首尾项目的滑块向外延伸 1 像素，覆盖轨道边缘
        double panelSize = IsVertical ? _itemsPanel.ActualHeight : _itemsPanel.ActualWidth;
        // The first button reaches back to −1, past the panel's start edge.
        double sourceExtent = checkedIndex == 0 ? -1 : totalOffset;
        // The last button reaches to one past the panel's far edge, so any trailing space in the
        // panel is covered too.
        double pastExtent = checkedIndex == totalRadios - 1 ? panelSize + 1 : totalOffset + totalMeasure;
        
        // Every offset is shifted by 1. For three 50-pixel items in a 150-pixel panel: the first
        // gives offset 0 and extent 51; the middle gives 51 and 50; the last gives 101 and 51.
        totalOffset = sourceExtent + 1;
        totalMeasure = pastExtent - sourceExtent;

        // The axis properties are chosen by orientation, so the same call moves X/Width or
        // Y/Height.
        SetPillAxis(OffsetAxis, ExtentAxis, totalOffset, totalMeasure, animate);
    }

    /// <summary>
    /// 在表格模式下，将滑块覆盖到选中的单元格上；位于边缘的单元格向外延伸 1 像素。
    /// </summary>
    private void PositionGridPill(RadioButton radio, int index, Point position, bool animate)
    {
        // The row and column are read back from the button instead of being recomputed from
        // `index`, so they match where `PlaceRadio` actually put it.
        int column = Grid.GetColumn(radio);
        int row = Grid.GetRow(radio);
        // 最后一行未填满时，轮廓边缘处多延伸 1 像素
        double last = HasShortLastRow ? 1 : 0;
        
        // Cells in the first column or first row reach back to −1, the same edge rule as the
        // linear case.
        double left = column == 0 ? -1 : position.X;
        double top = row == 0 ? -1 : position.Y;
        // A cell in the last column reaches the panel edge plus 1. Otherwise, the final cell of a
        // short last row gets 1 extra pixel toward the notch in the outline.
        double right = column == _itemsPanel!.ColumnDefinitions.Count - 1 ? _itemsPanel.ActualWidth + 1 : position.X + radio.ActualWidth + (index == _cellCount - 1 ? last : 0);
        // A cell with no cell below it gets the extra pixel: with 7 items in 4 columns, cell 3 has
        // 3 + 4 ≥ 7, so its bottom reaches over the notch's top edge.
        double bottom = row == _itemsPanel.RowDefinitions.Count - 1 ? _itemsPanel.ActualHeight + 1 : position.Y + radio.ActualHeight + (index + _gridColumns >= _cellCount ? last : 0);

        // Both axes use the same +1 shift as the linear case, and the pill was aligned to the
        // top-left for table mode.
        SetPillAxis(TranslateTransform.XProperty, FrameworkElement.WidthProperty, left + 1, right - left, animate);
        SetPillAxis(TranslateTransform.YProperty, FrameworkElement.HeightProperty, top + 1, bottom - top, animate);
    }

    private double ExtentOf(FrameworkElement element) =>
        IsVertical ? element.ActualHeight : element.ActualWidth;

    private DependencyProperty OffsetAxis =>
        IsVertical ? TranslateTransform.YProperty : TranslateTransform.XProperty;

    private DependencyProperty ExtentAxis =>
        IsVertical ? FrameworkElement.HeightProperty : FrameworkElement.WidthProperty;

    /// <summary>
    /// 选中项尚未测量时，等到 LayoutUpdated 后再定位滑块。
    /// </summary>
    private void DeferPillUntilLaidOut(bool animate)
    {
        // 已在等待中
        if (_pendingPillLayout is not null) return;

        // The handler re-checks the size on every `LayoutUpdated` and removes itself once the size
        // is non-zero. Removing it first means a re-entrant call cannot run it twice.
        _pendingPillLayout = (_, _) =>
        {
            // `LayoutUpdated` fires for any layout pass in the window, so passes in which the
            // button is still unmeasured are ignored.
            if (CheckedRadioExtent() == 0) return;
            CancelPendingPillLayout();
            UpdatePillPosition(animate);
        };
        // Only one handler is stored at a time, so repeated deferrals share one wait.
        LayoutUpdated += _pendingPillLayout;
    }

    private void CancelPendingPillLayout()
    {
        // Calling this when nothing is pending does nothing, so it can be used freely before
        // hiding or placing the pill.
        if (_pendingPillLayout is null) return;
        LayoutUpdated -= _pendingPillLayout;
        _pendingPillLayout = null;
    }

    /// <summary>
    /// 选中项在排列方向上的尺寸；没有选中项时为 0。
    /// </summary>
    private double CheckedRadioExtent()
    {
        // The first checked button is taken; a shared group name keeps that to one in practice.
        if (_itemsPanel is null) return 0;
        foreach (var child in _itemsPanel.Children)
            if (child is RadioButton { IsChecked: true } radio)
                return ExtentOf(radio);
        return 0;
    }
    
    private static CubicEase CreateFrozenPillEase()
    {
        // The ease is frozen so that one instance can be shared by every animation of every
        // instance of the control.
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        ease.Freeze();
        return ease;
    }

    /// <summary>
    /// 设置滑块在一个轴上的偏移和尺寸。
    /// 有动画时使用共享的时长和缓动；否则清除动画并直接设置本地值。
    /// </summary>
    private void SetPillAxis(DependencyProperty offsetAxis, DependencyProperty extentAxis, double offset, double extent, bool animate)
    {
        // Each animation has only a `To` value, so it starts from the current value, including a
        // value in mid-flight, and holds the end value when done.
        if (animate)
        {
            _pillTranslate!.BeginAnimation(offsetAxis,
                new DoubleAnimation(offset, PillDuration) { EasingFunction = PillEase });
            _pill!.BeginAnimation(extentAxis,
                new DoubleAnimation(extent, PillDuration) { EasingFunction = PillEase });
        }
        else
        {
            // The animation is cleared first, because an active or held animation would mask the
            // value set next.
            _pillTranslate!.BeginAnimation(offsetAxis, null);
            _pill!.BeginAnimation(extentAxis, null);
            _pillTranslate.SetValue(offsetAxis, offset);
            _pill.SetValue(extentAxis, extent);
        }
    }
    
    /// <summary>
    /// 该按键是否在组内移动焦点：Home/End 始终有效；
    /// 左右键用于非垂直排列，上下键用于垂直排列或表格。
    /// </summary>
    public bool Navigates(Key key) => key switch
    {
        Key.Home or Key.End => true,
        Key.Left or Key.Right => !IsVertical,
        Key.Up or Key.Down => IsVertical || IsGrid,
        _ => false
    };

    /// <summary>
    /// Keys are handled only when no modifier is held and the key comes from one of this group's
    /// own buttons.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // `e.Handled` is checked after the base call, so earlier handlers can consume the key
        // first.
        if (e.Handled || Keyboard.Modifiers != ModifierKeys.None || !Navigates(e.Key)) return;
        // Keys from elements that are not inside one of the panel's buttons are left alone.
        if (RadioHolding(e.OriginalSource as DependencyObject) is not { } from) return;
        // The key is marked handled even when there is no neighbour, so WPF's default directional
        // navigation cannot move focus out of the group at an edge.
        e.Handled = true;

        // 到达边缘时焦点停留不动
        if (Neighbour(from, e.Key) is { } to)
            Keyboard.Focus(to);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // Focus moving within the group moves the single tab stop with it.
        UpdateTabStops();
    }

    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnIsKeyboardFocusWithinChanged(e);
        // When focus leaves the group, the tab stop falls back to the selected or first focusable
        // button.
        UpdateTabStops();
    }

    /// <summary>
    /// 面板中的所有 RadioButton。
    /// </summary>
    private List<RadioButton> Radios() => _itemsPanel?.Children.OfType<RadioButton>().ToList() ?? new List<RadioButton>();

    /// <summary>
    /// 项目能否接收键盘焦点。
    /// </summary>
    private static bool TakesFocus(RadioButton radio) =>
        radio.Focusable && radio.IsEnabled && GetIsItemAvailable(radio);

    /// <summary>
    /// 组内只保留一个 Tab 停靠：优先为当前有焦点的项目，其次为选中项，最后为第一个可聚焦项目。
    /// </summary>
    private void UpdateTabStops()
    {
        // `Radios()` returns a fresh list each call, which is safe because focus changes do not
        // touch the children.
        var radios = Radios();

        // For example, with focus on the third button and the first selected, Tab returns to the
        // third button; once focus leaves, it returns to the first.
        RadioButton? tabStop =
            radios.FirstOrDefault(r => r.IsKeyboardFocusWithin)
            ?? radios.FirstOrDefault(r => r.IsChecked == true && TakesFocus(r))
            ?? radios.FirstOrDefault(TakesFocus);

        // If no button can take focus, every button loses its tab stop and Tab skips the group.
        foreach (var radio in radios)
            KeyboardNavigation.SetIsTabStop(radio, radio == tabStop);
    }

    /// <summary>
    /// 从事件源向上查找直接位于面板中的 RadioButton。
    /// </summary>
    private RadioButton? RadioHolding(DependencyObject? source)
    {
        // The walk stops at this control, so elements outside the group never match.
        for (var node = source; node != null && node != this; node = ParentOf(node))
            if (node is RadioButton radio && ParentOf(radio) == _itemsPanel)
                return radio;

        // Only direct children of the panel are accepted, so a RadioButton nested inside an item's
        // content is not mistaken for a segment.
        return null;
    }

    /// <summary>
    /// 视觉元素优先取视觉父级，否则取逻辑父级。
    /// </summary>
    private static DependencyObject? ParentOf(DependencyObject node) =>
        node is Visual or Visual3D
            ? VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node)
            : LogicalTreeHelper.GetParent(node);

    /// <summary>
    /// 按方向键查找下一个可聚焦的项目；没有时返回 null。
    /// </summary>
    private RadioButton? Neighbour(RadioButton from, Key key)
    {
        // `takeFocus` keeps panel order, so `Home` and `End` pick the first and last focusable
        // buttons, skipping unavailable ones.
        var radios = Radios();
        var takeFocus = radios.Where(TakesFocus).ToList();

        if (key == Key.Home) return takeFocus.FirstOrDefault();
        if (key == Key.End) return takeFocus.LastOrDefault();

        // Non-table lists step through panel order, skipping buttons that cannot take focus;
        // `Navigates` has already limited the keys to the group's axis.
        if (!IsGrid)
        {
            // `from` was found by `RadioHolding`, so it is always in the list.
            int index = radios.IndexOf(from);
            return key is Key.Right or Key.Down
                ? radios.Skip(index + 1).FirstOrDefault(TakesFocus)
                : radios.Take(index).LastOrDefault(TakesFocus);
        }

        // 表格：在同一行或同一列中查找最近的项目
        int row = Grid.GetRow(from);
        // In a short last row, pressing Down from a column with no cell below returns null, so
        // focus stays put.
        int column = Grid.GetColumn(from);
        // Left and Right stay in the row, Up and Down stay in the column, and each takes the
        // nearest focusable cell, jumping over unavailable cells.
        return key switch
        {
            Key.Left => takeFocus.Where(r => Grid.GetRow(r) == row && Grid.GetColumn(r) < column).MaxBy(Grid.GetColumn),
            Key.Right => takeFocus.Where(r => Grid.GetRow(r) == row && Grid.GetColumn(r) > column).MinBy(Grid.GetColumn),
            Key.Up => takeFocus.Where(r => Grid.GetRow(r) < row && Grid.GetColumn(r) == column).MaxBy(Grid.GetRow),
            Key.Down => takeFocus.Where(r => Grid.GetRow(r) > row && Grid.GetColumn(r) == column).MinBy(Grid.GetRow),
            _ => null
        };
    }

    /// <summary>
    /// 记录指针进入的时间，供滚轮判断使用。
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        // The time is taken from `TickCount64`, in milliseconds, which is the unit of the hover
        // threshold it is compared against.
        _mouseEnterTicks = Environment.TickCount64;
    }

    /// <summary>
    /// 用鼠标滚轮切换选中的项目
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);

        // The global setting can turn the wheel feature off entirely; in that case the event
        // passes on unhandled.
        if (!ScrollWheelSettings.IsScrollToChangeEnabled) return;
        if (_itemsPanel is null) return;

        // 无键盘焦点且指针刚进入不足 300 毫秒时忽略滚轮
        if (!IsKeyboardFocusWithin &&
            Environment.TickCount64 - _mouseEnterTicks < ScrollWheelSettings.HoverThresholdMs) return;
        
        // Only available buttons take part, so the wheel skips unavailable items.
        var radios = _itemsPanel.Children
            .OfType<RadioButton>()
            .Where(r => GetIsItemAvailable(r))
            .ToList();

        // With fewer than two choices there is nothing to change to.
        if (radios.Count < 2) return;

        // If nothing is selected, the index is −1: scrolling down then selects the first item (−1
        // + 1 = 0), and scrolling up gives −2 and is ignored.
        int currentIndex = radios.FindIndex(r => (r.Tag?.ToString()) == SelectedValue);

        // 向上滚动选择前一项，向下滚动选择后一项
        int newIndex = currentIndex + (e.Delta > 0 ? -1 : 1);

        // The selection stops at the ends and does not wrap, and the event is left unhandled so an
        // outer scroll viewer can take the wheel.
        if (newIndex < 0 || newIndex >= radios.Count) return;
        
        // Setting `SelectedValue` re-syncs the checked states through its change callback before
        // the event is raised.
        SelectedValue = radios[newIndex].Tag?.ToString();
        // Wheel changes always count as user actions and raise the event directly.
        UserSelectionChanged?.Invoke(this, SelectedValue);
        e.Handled = true;
    }
    
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Resizes move the pill without animation, so it tracks the new layout immediately; before
        // the first placement the build's own pass handles it.
        if (_hasRendered)
            UpdatePillPosition(false);
    }

    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {
        // `Checked` is a routed event, so a check bubbling up from content inside the button is
        // ignored.
        if (e.OriginalSource != sender) return; // 忽略子元素冒泡的事件

        // 不可用的项目不允许被选中，恢复原来的选中状态
        if (sender is RadioButton unavailable && !GetIsItemAvailable(unavailable))
        {
            // Checking this button already unchecked the previous one in the group, so the sync
            // below re-checks the button that matches `SelectedValue`.
            unavailable.IsChecked = false;
            UpdateRadioStates();
            return;
        }

        // A button with a null `Tag`, such as a data item without a `SelectedValuePath`, can be
        // checked but never changes `SelectedValue`.
        if (sender is RadioButton { Tag: { } tagValue })
        {
            var tag = tagValue.ToString();
            // The flag is read before assignment, because setting `SelectedValue` runs
            // `UpdateRadioStates`, which toggles the flag during the call.
            bool wasApplying = _isApplyingSelectedValue;
            SelectedValue = tag;
            // 只有用户操作才触发 UserSelectionChanged
            if (!wasApplying)
                UserSelectionChanged?.Invoke(this, tag);
        }
    }
    
    /// <summary>
    /// 拦截不可用项目上的鼠标点击
    /// </summary>
    private static void OnUnavailableItemClick(object sender, MouseButtonEventArgs e)
    {
        // The event is handled in the preview phase, so the button never sees the press and cannot
        // become checked or take focus from the mouse.
        if (sender is RadioButton rb && !GetIsItemAvailable(rb))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// The argument is the new selected value as a string, and it is null when the chosen button's
    /// `Tag` is null.
    /// </summary>
    public event EventHandler<string?>? UserSelectionChanged;
    
    /// <summary>
    /// Each instance gets its own GUID-based group name, so two groups in the same window never
    /// uncheck each other's buttons.
    /// </summary>
    private readonly string _groupName = $"SegRadio_{Guid.NewGuid():N}";
    
    // 模板部件
    /// <summary>
    /// 项目面板
    /// </summary>
    private const string ItemsPanelPart = "PART_ItemsPanel";
    
    /// <summary>
    /// 滑块
    /// </summary>
    private const string PillPart = "PART_Pill";
    
    /// <summary>
    /// 轨道
    /// </summary>
    private const string TrackPart = "PART_Track";
    
    /// <summary>
    /// 轮廓
    /// </summary>
    private const string OutlinePart = "PART_Outline";
    
    // 模板部件引用
    private Grid? _itemsPanel;
    /// <summary>
    /// The track and outline are swapped by `ApplyTrackOutline`; only one of them draws the border
    /// at a time.
    /// </summary>
    private Border? _track;
    private Path? _outline;
    // 项目数量
    private int _cellCount;
    // 表格的实际列数
    private int _gridColumns = 1;
    // 表格分隔线，以及它两侧的单元格序号
    private readonly List<(Rectangle Rule, int CellA, int CellB)> _gridRules = new();
    /// <summary>
    /// `_pill` is sized and animated through its `Width` and `Height`; its position comes only from
    /// `_pillTranslate`.
    /// </summary>
    private Border? _pill;
    private TranslateTransform? _pillTranslate;
    
    /// <summary>
    /// This stays false from the start of a build until the first pill placement after layout.
    /// </summary>
    private bool _hasRendered;
    
    // 等待布局完成后定位滑块的处理程序
    private EventHandler? _pendingPillLayout;

    /// <summary>
    /// 程序正在同步选中状态时为真。
    /// </summary>
    private bool _isApplyingSelectedValue;

    // 指针最近一次进入的时间
    private long _mouseEnterTicks;
}
