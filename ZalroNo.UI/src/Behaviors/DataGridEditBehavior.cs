using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// 행 클릭 시 편집 모드로 진입하고, 셀에 포함된 컨트롤을 클릭 가능하게 하는 동작
/// </summary>
/// <remarks>
/// 상세 동작:
/// 1. 행 클릭 시 DataGrid가 자동으로 편집 모드로 전환됨
/// 2. PreviewMouseLeftButtonDown에서 클릭한 요소가 셀 안의 콤보박스나 버튼이면 Handled를 설정하여
///    DataGrid의 선택 및 편집 진입을 방지함 (콤보박스 드롭다운 열기/버튼 커맨드 실행)
/// 3. 단순 셀 클릭은 PreviewMouseLeftButtonUp에서 BeginEdit를 호출 (수정자 키/다중 선택 시 제외)
/// 4. TextBox 편집 진입 시 전체 텍스트가 선택되어 곧바로 덮어쓸 수 있도록 함
///    (텍스트 입력으로 편집이 시작된 경우에는 입력 내용이 유지되도록 건너뜀)
/// </remarks>
public static class DataGridEditBehavior
{
    /// <summary>
    /// Attached to a DataGrid to turn on click-to-edit; setting it on any other element has no
    /// effect.
    /// </summary>
    public static readonly DependencyProperty EnableSingleClickEditProperty =
        DependencyProperty.RegisterAttached(
            "EnableSingleClickEdit",
            typeof(bool),
            typeof(DataGridEditBehavior),
            new PropertyMetadata(false, OnEnableSingleClickEditChanged));

    // 텍스트 입력으로 BeginEdit가 호출된 직후 PreparingCellForEdit에서 전체 선택을 건너뜀
    internal static bool SkipSelectAll { get; set; }

    /// <summary>
    /// The text typed to open a template column's editor. Its text box does not receive that
    /// keystroke, so it takes it from here, once.
    /// </summary>
    internal static string? PendingTypedChar { get; set; }

    internal static string? ConsumePendingTypedChar()
    {
        var pending = PendingTypedChar;
        PendingTypedChar = null;
        return pending;
    }

    public static bool GetEnableSingleClickEdit(DependencyObject obj) => (bool)obj.GetValue(EnableSingleClickEditProperty);

    public static void SetEnableSingleClickEdit(DependencyObject obj, bool value) => obj.SetValue(EnableSingleClickEditProperty, value);

    /// <summary>
    /// Setting true then false detaches the same three handlers, so the grid keeps no reference to
    /// this class afterwards.
    /// </summary>
    private static void OnEnableSingleClickEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            dataGrid.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            dataGrid.PreparingCellForEdit += OnPreparingCellForEdit;
        }
        else
        {
            dataGrid.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            dataGrid.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
            dataGrid.PreparingCellForEdit -= OnPreparingCellForEdit;
        }
    }

    private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // OriginalSource can be a non-visual element such as a Run, in which case nothing is
        // intercepted: the visual-tree walks below accept only visuals.
        if (sender is not DataGrid || e.OriginalSource is not Visual source)
        {
            return;
        }

        var cell = FindVisualParent<DataGridCell>(source);
        // While a cell is already editing, clicks go through untouched so the editor receives the
        // caret and selection normally.
        if (cell == null || cell.IsEditing)
        {
            return;
        }

        // 셀 안의 콤보박스 클릭: 행 선택/편집 진입 방지. 드롭다운은 수동으로 연다.
        if (FindAncestorBetween<ComboBox>(source, cell) is { } comboBox)
        {
            e.Handled = true;
            // The toggle is deferred so that it runs after the handled mouse-down has finished
            // routing; setting it inline would lose to the grid's own focus handling.
            comboBox.Dispatcher.BeginInvoke(() => comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen);
            return;
        }

        // 셀 안의 버튼 클릭: 선택 진입 방지. 커맨드는 자동화 피어를 통해 실행한다.
        if (FindAncestorBetween<ButtonBase>(source, cell) is { } button)
        {
            e.Handled = true;
            // Marking the event handled stops the button from seeing its own press, so the click
            // is replayed through the automation Invoke pattern, or Toggle for toggle buttons.
            button.Dispatcher.BeginInvoke(() =>
            {
                var peer = UIElementAutomationPeer.CreatePeerForElement(button);
                if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
                {
                    invoke.Invoke();
                }
                else if (peer?.GetPattern(PatternInterface.Toggle) is IToggleProvider toggle)
                {
                    toggle.Toggle();
                }
            });
        }
    }

    private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // A non-visual OriginalSource, such as a Run, is left to the grid as on mouse-down.
        if (sender is not DataGrid dataGrid || e.OriginalSource is not Visual source)
        {
            return;
        }

        // 수정자 키로 인한 다중 선택 동작은 건드리지 않음
        if (Keyboard.Modifiers != ModifierKeys.None || dataGrid.SelectedCells.Count > 1)
        {
            return;
        }

        var cell = FindVisualParent<DataGridCell>(source);
        if (cell == null || cell.IsEditing || cell.IsReadOnly)
        {
            return;
        }

        // These clicks were already handled on mouse-down, so they must not also start an edit.
        if (FindAncestorBetween<ComboBox>(source, cell) != null ||
            FindAncestorBetween<ButtonBase>(source, cell) != null)
        {
            return;
        }

        cell.Focus();
        // BeginEdit acts on the current cell, so the focus above has to happen first; the call is
        // deferred until the grid has applied the click.
        dataGrid.Dispatcher.BeginInvoke(() => dataGrid.BeginEdit());
    }

    private static void OnPreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
    {
        // The flag is one-shot: it is read and reset on every edit, so a stale true can affect at
        // most the next edit.
        var skipSelectAll = SkipSelectAll;
        SkipSelectAll = false;

        if (e.EditingElement is TextBox textBox && !skipSelectAll)
        {
            // Deferred because selecting inside the event would be undone when the TextBox gets
            // focus and places its caret.
            textBox.Dispatcher.BeginInvoke(textBox.SelectAll);
        }
    }

    /// <summary>
    /// Stops at the cell, so controls outside the cell, such as the grid itself, are never matched;
    /// returns null if the boundary is reached first.
    /// </summary>
    private static T? FindAncestorBetween<T>(DependencyObject source, DependencyObject boundary)
        where T : DependencyObject
    {
        for (var current = source; current != null && current != boundary; current = VisualTreeHelper.GetParent(current))
        {
            if (current is T match)
            {
                return match;
            }
        }

        return default;
    }

    private static T? FindVisualParent<T>(DependencyObject? child) where T : DependencyObject
    {
        while (child is not null)
        {
            if (child is T parent)
            {
                return parent;
            }

            child = VisualTreeHelper.GetParent(child);
        }

        return null;
    }
}
