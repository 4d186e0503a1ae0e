using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
using Key = System.Windows.Input.Key;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
///     The load editor: a small popover anchored next to a load's line in the detailing
///     plot.
/// </summary>
/// <remarks>
///     The editor carries what the load is, its place, its extent, its side and
///     its stages.
///     <para>
///         The refusal rules live in <see cref="LoadEditorViewModel" />; this view
///         is the WPF host.
///         Enter commits from any text field; the Enter that a focused button
///         itself responds to is left alone.
///     </para>
/// </remarks>
public partial class LoadPopover : UserControl
{
    public LoadPopover()
    {
        this.InitializeComponent();
        this.KindOptions.BindOptions<LoadEditorViewModel,
                LoadKindOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.Kinds),
            c => c.Label,
            v => v.PickKindCommand);
        this.FamilyOptions.BindOptions<LoadEditorViewModel,
                LoadFamilyOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.Families),
            c => c.Label,
            v => v.PickFamilyCommand);
        this.SubcategoryOptions.BindOptions<LoadEditorViewModel,
                LoadSubcategoryOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.Subcategories),
            c => c.Label,
            v => v.PickSubcategoryCommand);
        this.ExtentOptions.BindOptions<LoadEditorViewModel,
                LoadExtentOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.Extents),
            c => c.Label,
            v => v.PickExtentCommand);
        this.PlacementOptions.BindOptions<LoadEditorViewModel,
                LoadPlacementOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.Placements),
            c => c.Label,
            v => v.PickPlacementCommand);
        this.FromStageOptions.BindOptions<LoadEditorViewModel,
                LoadStageOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.FromStages),
            c => c.Label,
            v => v.PickFromCommand);
        this.ToStageOptions.BindOptions<LoadEditorViewModel,
                LoadStageOption>(v => RefusedEditBinding.WhenAnyValue(v, x => x.ToStages),
            c => c.Label,
            v => v.PickToCommand);


        this.IsVisibleChanged += this.OnIsVisibleChanged;
        // A new data context means another load is being edited, so the opening field is focused
        // again.
        this.DataContextChanged += (_, _) => this.FocusWhenShown();
        this.PreviewKeyDown += this.OnPreviewKeyDown;
        // A mouse press ends the focus wait, so a retry still queued cannot pull focus away from
        // whatever the user clicked.
        this.PreviewMouseDown += (_, _) => this._awaitsFocus = false;
    }

    /// <summary>Enter saves from any field; a focused button keeps its own Enter.</summary>
    private void OnPreviewKeyDown(object sender,
        KeyEventArgs e)
    {
        // Only an Enter raised inside a text box saves; an Enter on a focused button passes
        // through to that button.
        if (e.Key != Key.Enter || e.OriginalSource is not TextBox field)
        {
            return;
        }

        // Posted, so the key press finishes before Save runs.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Input,
            () => this.SaveOnEnter(field));
    }

    /// <summary>The popover saves only while it is shown.</summary>
    private void SaveOnEnter(TextBox field)
    {
        // The save is posted, so the popover may have closed before it runs; the command's own
        // CanExecute still decides.
        if (!this.IsVisible || this.SaveButton.Command is not { } saving ||
                !saving.CanExecute(null))
        {
            return;
        }

        saving.Execute(null);
        // Saving may close the popover; focus goes back to the field only if it is still shown, so
        // typing can go on.
        if (this.IsVisible)
        {
            Keyboard.Focus(field);
        }
    }

    /// <summary>
    ///     The popover takes the keyboard when it is shown, so the load's first
    ///     field is ready with no mouse needed.
    /// </summary>
    private void OnIsVisibleChanged(object sender,
        DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true)
        {
            this.FocusWhenShown();
        }
    }

    /// <summary>
    ///     Marks the popover as waiting for focus and tries to focus its
    ///     opening field right away.
    /// </summary>
    internal void FocusAsThePopupOpens()
    {
        // If this first try misses, the flag stays set and any retry already queued can still
        // land.
        this._awaitsFocus = true;
        this.FocusTheOpeningField();
    }

    /// <summary>
    ///     Retries focusing the opening field at several dispatcher priorities,
    ///     so it lands once the data-context binding has applied. A mouse press
    ///     or a field that took focus ends the wait.
    /// </summary>
    private void FocusWhenShown()
    {
        this._awaitsFocus = true;
        // Three posts at falling priorities; the first that focuses the field clears the flag and
        // the rest return early.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, this.FocusTheOpeningField);
        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, this.FocusTheOpeningField);
        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, this.FocusTheOpeningField);
    }

    private void FocusTheOpeningField()
    {
        if (!this._awaitsFocus || !this.IsVisible ||
                this.DataContext is not LoadEditorViewModel editor)
        {
            return;
        }

        TextBox opening = this.OpeningField(editor);
        Keyboard.Focus(opening);
        opening.SelectAll();
        // The wait stays open while focus did not take, for example before layout has run.
        this._awaitsFocus = !opening.IsKeyboardFocused;
    }

    /// <summary>
    ///     The first field of the load being edited — a slab span when the
    ///     editor opens on one and that field is visible and enabled, otherwise
    ///     the name field.
    /// </summary>
    private TextBox OpeningField(LoadEditorViewModel editor)
    {
        switch (editor.OpensOn)
        {
            // A span field is chosen only while it is visible and enabled; otherwise the name
            // field opens.
            case LoadField.LeftSlabSpan
                when this.LeftSlabSpanField is { IsVisible: true, IsEnabled: true } left:
                return this.LeftSlabSpanField;
            case LoadField.RightSlabSpan
                when this.RightSlabSpanField is { IsVisible: true, IsEnabled: true } right:
                return this.RightSlabSpanField;
            default:
                return this.NameField;
        }
    }

    private bool _awaitsFocus;
}
