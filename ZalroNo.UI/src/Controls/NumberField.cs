using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ZalroNo.UI.Helpers;

namespace ZalroNo.UI.Controls;

/// <summary>
///     A numeric box that cannot hold a number outside its range:
///     <list type="bullet">
///         <item>
///             <description>
///                 Clamping the typed value to the range <em>replaces what the user meant</em>, so
///                 it is said in a short-lived note. The bound shown is rounded to the decimals the
///                 field holds.
///             </description>
///         </item>
///         <item>
///             <description>
///                 Escape reverts a pending edit to the committed value, and is swallowed only when
///                 there was an edit to revert. Enter commits the edit and puts the caret at its end.
///             </description>
///         </item>
///         <item>
///             <description>
///                 With <see cref="RequiresValue" />, emptying a committed field keeps the committed
///                 value, and what happened instead is said.
///             </description>
///         </item>
///     </list>
/// </summary>
/// <remarks>
///     <para>
///         Commit runs where a <see cref="TextBox" /> commits — lost focus — and does
///         nothing when the text is unchanged, so merely passing through a field neither
///         reformats it nor disturbs its binding. A changed value is written to the binding
///         source on lost focus; a value stepped from the spin buttons is written at once.
///         Arrow and page keys step the value in place.
///     </para>
///     <para>
///         Text is free-form while it is being typed and rewritten only on commit, since
///         reformatting mid-edit would fight <see cref="TextBox" />'s own editing.
///     </para>
///     <para>
///         Value conversion goes through <see cref="FlexibleDecimalNumberFormatter" />.
///     </para>
///     <para>
///         Automation reads the field's own label, placeholder and unit: the label before the
///         field gives its name, and a unit label after it its help text.
///     </para>
/// </remarks>
[TemplatePart(Name = "PART_Increment", Type = typeof(RepeatButton))]
[TemplatePart(Name = "PART_Decrement", Type = typeof(RepeatButton))]
[TemplatePart(Name = "PART_ClampNote", Type = typeof(Popup))]
public sealed partial class NumberField : TextBox
{
    /// How long the clamp note stays. It goes with the next keystroke, a value set from
    ///     outside, or when the field is hidden or unloaded, if that comes sooner.
    public static readonly TimeSpan ClampNoteDuration = TimeSpan.FromSeconds(3.5);

    /// Clears the clamp note once <see cref="ClampNoteDuration" /> has passed.
    private readonly System.Windows.Threading.DispatcherTimer _clampNoteTimer = new() { Interval = ClampNoteDuration };

    /// The gap between this field's right edge and its clamp note, and between
    ///     the field's trailing unit label and its clamp note; at least the unit label's
    ///     padding, so the note does not touch the word before it.
    public const double ClampNoteGap = 6;

    /// How close another visible element's left edge must be to this field's
    ///     right edge before the note is fitted beside it — the distance of a trailing unit
    ///     label, not an enclosing border's.
    public const double AdjacentLabelReach = 16;

    /// The field's bounds in its window where the note was last placed.
    private Rect? _clampNoteAnchor;

    /// True while the clamped value is written back, so the
    ///     change callback keeps the note that explains the adjustment.
    private bool _committing;

    /// The committed value; binds two-way by default and updates its source on
    ///     every change.
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value),
            typeof(double?),
            typeof(NumberField),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged,
                null,
                false,
                UpdateSourceTrigger.PropertyChanged));

    /// Minimum; interacts with <see cref="MaximumProperty" />.
    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumberField),
            new FrameworkPropertyMetadata(double.MinValue));

    /// Maximum; interacts with <see cref="MinimumProperty" />.
    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumberField),
            new FrameworkPropertyMetadata(double.MaxValue));

    /// Up/down arrow steps, both in place and with the buttons.
    public static readonly DependencyProperty SmallChangeProperty =
        DependencyProperty.Register(nameof(SmallChange), typeof(double), typeof(NumberField),
            new FrameworkPropertyMetadata(1d));

    /// Page up/down steps.
    public static readonly DependencyProperty LargeChangeProperty =
        DependencyProperty.Register(nameof(LargeChange), typeof(double), typeof(NumberField),
            new FrameworkPropertyMetadata(10d));

    /// Upper bound of decimal places shown; the shown value is rounded to it, and
    ///     with <see cref="KeepsTrailingZerosProperty" /> it is the exact count.
    public static readonly DependencyProperty MaxDecimalPlacesProperty =
        DependencyProperty.Register(nameof(MaxDecimalPlaces), typeof(int), typeof(NumberField),
            new FrameworkPropertyMetadata(6, (d, _) => ((NumberField)d).ShowValue()));

    /// True shows exactly <see cref="MaxDecimalPlacesProperty" />; false shows the
    ///     formatter's text.
    public static readonly DependencyProperty KeepsTrailingZerosProperty =
        DependencyProperty.Register(nameof(KeepsTrailingZeros), typeof(bool), typeof(NumberField),
            new FrameworkPropertyMetadata(false, (d, _) => ((NumberField)d).ShowValue()));

    /// Lower bound of decimal places shown; moot with
    ///     <see cref="KeepsTrailingZerosProperty" />, whose format already fixes the count.
    public static readonly DependencyProperty MinDecimalPlacesProperty =
        DependencyProperty.Register(nameof(MinDecimalPlaces), typeof(int), typeof(NumberField),
            new FrameworkPropertyMetadata(0, (d, _) => ((NumberField)d).ShowValue()));

    /// The hint shown when the value is empty.
    public static readonly DependencyProperty PlaceholderTextProperty =
        DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(NumberField),
            new FrameworkPropertyMetadata(string.Empty));

    /// True shows the placeholder as the actual value.
    public static readonly DependencyProperty PlaceholderIsValueProperty =
        DependencyProperty.Register(nameof(PlaceholderIsValue), typeof(bool), typeof(NumberField),
            new FrameworkPropertyMetadata(false));

    /// True reverts an empty edit to the committed value (and says so)
    ///     rather than clearing it.
    public static readonly DependencyProperty RequiresValueProperty =
        DependencyProperty.Register(nameof(RequiresValue), typeof(bool), typeof(NumberField),
            new FrameworkPropertyMetadata(false));

    /// Whether the spin buttons are shown.
    public static readonly DependencyProperty ShowsSpinButtonsProperty =
        DependencyProperty.Register(nameof(ShowsSpinButtons), typeof(bool), typeof(NumberField),
            new FrameworkPropertyMetadata(true));

    /// Writable private key for the read-only public
    ///     property — the clamp note the control says of its own accord. Null when nothing
    ///     was adjusted.
    private static readonly DependencyPropertyKey ClampNotePropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(ClampNote), typeof(string), typeof(NumberField),
            new FrameworkPropertyMetadata(null));

    /// The read-only clamp note.
    public static readonly DependencyProperty ClampNoteProperty = ClampNotePropertyKey.DependencyProperty;

    /// Raised when the committed value changes.
    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumberField));

    static NumberField()
    {
        // The default style, and with it the template and its parts, is looked up by this type.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberField),
            new FrameworkPropertyMetadata(typeof(NumberField)));

        // Enter commits rather than inserting a newline.
        AcceptsReturnProperty.OverrideMetadata(typeof(NumberField), new FrameworkPropertyMetadata(false));

        // One line only.
        MaxLinesProperty.OverrideMetadata(typeof(NumberField), new FrameworkPropertyMetadata(1));
        MinLinesProperty.OverrideMetadata(typeof(NumberField), new FrameworkPropertyMetadata(1));
    }

    /// Clears the clamp note when its time is up, and when the field is hidden or unloaded.
    public NumberField()
    {
        _clampNoteTimer.Tick += (_, _) => ClearClampNote();
        IsVisibleChanged += (_, e) =>
        {
            // Hiding the field takes the note away at once rather than after the timer.
            if (e.NewValue is false) ClearClampNote();
        };
        Unloaded += (_, _) => ClearClampNote();
    }

    /// <summary>Creates a peer with field-specific accessibility semantics.</summary>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new NumberFieldAutomationPeer(this);
    }

    /// The committed value; null is an empty field.
    public double? Value
    {
        get { return (double?)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    /// Gets the inclusive lower commit bound.
    public double Minimum
    {
        get { return (double)GetValue(MinimumProperty); }
        set { SetValue(MinimumProperty, value); }
    }

    /// Gets the inclusive upper commit bound.
    public double Maximum
    {
        get { return (double)GetValue(MaximumProperty); }
        set { SetValue(MaximumProperty, value); }
    }

    /// Gets the step applied by the spin buttons and arrow keys.
    public double SmallChange
    {
        get { return (double)GetValue(SmallChangeProperty); }
        set { SetValue(SmallChangeProperty, value); }
    }

    /// Gets the step applied by large arrow-key navigation.
    public double LargeChange
    {
        get { return (double)GetValue(LargeChangeProperty); }
        set { SetValue(LargeChangeProperty, value); }
    }

    /// Gets the maximum number of decimal places shown for the value.
    public int MaxDecimalPlaces
    {
        get { return (int)GetValue(MaxDecimalPlacesProperty); }
        set { SetValue(MaxDecimalPlacesProperty, value); }
    }

    /// Gets a value indicating whether fixed decimal precision is displayed.
    public bool KeepsTrailingZeros
    {
        get { return (bool)GetValue(KeepsTrailingZerosProperty); }
        set { SetValue(KeepsTrailingZerosProperty, value); }
    }

    /// Gets the minimum number of decimal places shown for the value.
    public int MinDecimalPlaces
    {
        get { return (int)GetValue(MinDecimalPlacesProperty); }
        set { SetValue(MinDecimalPlacesProperty, value); }
    }

    /// Gets the placeholder text displayed while no value exists.
    public string PlaceholderText
    {
        get { return (string)GetValue(PlaceholderTextProperty); }
        set { SetValue(PlaceholderTextProperty, value); }
    }

    /// Gets a value indicating whether the placeholder is shown as the actual value.
    public bool PlaceholderIsValue
    {
        get { return (bool)GetValue(PlaceholderIsValueProperty); }
        set { SetValue(PlaceholderIsValueProperty, value); }
    }

    /// Gets a value indicating whether the field must retain a value.
    public bool RequiresValue
    {
        get { return (bool)GetValue(RequiresValueProperty); }
        set { SetValue(RequiresValueProperty, value); }
    }

    /// Whether the spin buttons are shown.
    public bool ShowsSpinButtons
    {
        get { return (bool)GetValue(ShowsSpinButtonsProperty); }
        set { SetValue(ShowsSpinButtonsProperty, value); }
    }

    /// Public read-only view of <see cref="ClampNoteProperty" /> —
    ///     written by the control itself; null once cleared.
    public string? ClampNote => (string?)GetValue(ClampNoteProperty);

    /// Raised with the old and new committed value.
    public event RoutedPropertyChangedEventHandler<double?> ValueChanged
    {
        add => AddHandler(ValueChangedEvent, value);
        remove => RemoveHandler(ValueChangedEvent, value);
    }

    /// Applies the template.
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (GetTemplateChild("PART_Increment") is RepeatButton increment)
            increment.Click += (_, _) => StepBy(SmallChange);

        if (GetTemplateChild("PART_Decrement") is RepeatButton decrement)
            decrement.Click += (_, _) => StepBy(-SmallChange);

        ShowValue();
    }

    /// Handles a keyboard shortcut.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Left unhandled when the text already matches the committed value, so the key keeps
        // routing.
        if (e.Key == Key.Escape)
        {
            // Escape reverts a pending edit, and is only swallowed when there was one.
            e.Handled = RevertPendingEdit();
        }

        // Enter is not marked handled, so it keeps routing after the commit.
        if (e.Key == Key.Enter)
        {
            // Enter commits the edit.
            Commit();
            // The commit may rewrite the text, so the caret is put back at its end.
            CaretIndex = Text.Length;
        }

        // A read-only field does not step, though Escape and Enter above still run.
        if (!IsReadOnly)
        {
            var change = e.Key switch
            {
                Key.Up => SmallChange,
                Key.Down => -SmallChange,
                Key.PageUp => LargeChange,
                Key.PageDown => -LargeChange,
                _ => 0d
            };

            // Arrow and page keys step the value in place.
            if (change != 0)
            {
                Step(change);
                e.Handled = true;
            }
        }

        base.OnPreviewKeyDown(e);
    }

    /// Handles preview text input.
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        // Typing is what saying a clamp was for: once acted on, the note is gone.
        ClearClampNote();
        base.OnPreviewTextInput(e);
    }

    /// Leaves the focused state.
    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        // Read before the commit so only a real change writes the source; the explicit update also
        // works when the binding's trigger is Explicit.
        var before = Value;
        Commit();

        // A value changed by the commit is written to the binding source.
        if (!Equals(before, Value) && GetBindingExpression(ValueProperty) is { } expression)
            expression.UpdateSource();
    }

    /// <summary>Reverts the field to its committed value and selects it, when an edit was pending.</summary>
    private bool RevertPendingEdit()
    {
        // Rewriting first and comparing after tells whether there was an edit: text already equal
        // to the committed value's format counts as none.
        var pending = Text;
        ShowValue();

        if (Text == pending)
            return false;

        // Selected so the next keystroke replaces the restored value.
        SelectAll();
        return true;
    }

    /// <summary>Commits the typed text to <see cref="Value" />, rewriting it in its format.</summary>
    /// <remarks>
    ///     An out-of-range number is raised or lowered to the nearest bound, and the field
    ///     says what it did, since the committed value is not what was typed.
    /// </remarks>
    private void Commit()
    {
        // Trimmed before comparing, so surrounding spaces alone count as no edit and stay in the
        // text.
        var text = Text.Trim();

        if (text == FormatValue())
            return;

        // Only with a committed value; an empty required field with no value falls through and
        // stays empty.
        if (text.Length == 0 && RequiresValue && Value is { } committed)
        {
            // An emptied required field keeps its value, and says so.
            ShowValue();
            ShowClampNote(NumberFieldCopy.KeptWhenEmptied(FormatNumber(committed)));
            return;
        }

        if (text.Length == 0)
        {
            // SetCurrentValue keeps any binding on Value in place, where SetValue would replace it
            // with a local value.
            SetCurrentValue(ValueProperty, null);
            return;
        }

        var parsed = FlexibleDecimalNumberFormatter.Instance.ParseDouble(Unformatted(text));
        if (!parsed.HasValue)
        {
            // Unparseable text is replaced by the committed value.
            ShowValue();
            return;
        }

        // The same number typed differently only has its text rewritten; the value, the binding
        // and any note are left alone.
        if (Equals(Value, parsed))
        {
            ShowValue();
            return;
        }

        KeepWithinBounds(parsed.Value);
    }

    /// Writes the request held within the committed bounds, and says what it did with it.
    private void KeepWithinBounds(double requested)
    {
        // The flag is reset in finally so a throwing write cannot leave later outside changes
        // unable to clear the note.
        _committing = true;
        try
        {
            // Math.Clamp throws when Minimum exceeds Maximum, so Minimum must never be set above
            // Maximum. With 0 to 100, a request of 120 commits as 100.
            SetCurrentValue(ValueProperty, Math.Clamp(requested, Minimum, Maximum));
        }
        finally
        {
            _committing = false;
        }

        // Rewritten even when the value did not change: with Value already 100 and Maximum 100,
        // typing 150 writes 100 again, no change callback runs, and only this replaces the typed
        // 150.
        ShowValue();

        // The request, not the written value, decides the note, so a request exactly at a bound
        // says nothing and clears any earlier note.
        if (requested < Minimum)
            ShowClampNote(NumberFieldCopy.RaisedToMinimum(FormatNumber(Minimum)));
        else if (requested > Maximum)
            ShowClampNote(NumberFieldCopy.LoweredToMaximum(FormatNumber(Maximum)));
        else
            ClearClampNote();
    }

    /// Publishes the note, places it beside the field and restarts its timer; while
    ///     it shows, it follows the field. <see cref="ClearClampNote" /> takes it away.
    private void ShowClampNote(string note)
    {
        PlaceClampNote();
        SetValue(ClampNotePropertyKey, note);
        // Removed before adding so repeated notes never attach the handler twice.
        LayoutUpdated -= FollowBoxWithClampNote;
        LayoutUpdated += FollowBoxWithClampNote;
        // Stopping first restarts the full ClampNoteDuration for each new note.
        _clampNoteTimer.Stop();
        _clampNoteTimer.Start();
    }

    private void PlaceClampNote()
    {
        _clampNoteAnchor = BoundsInWindow();
        if (GetTemplateChild("PART_ClampNote") is not Popup popup)
            return;

        RepositionEvenAtAnUnchangedOffset(popup, ClampNoteOffset());
    }

    /// <summary>
    ///     Popup only recalculates its window position when
    ///     <see cref="Popup.HorizontalOffset" /> changes — writing the same value leaves the
    ///     note where the field was when it opened. So the offset is stepped and restored.
    /// </summary>
    private static void RepositionEvenAtAnUnchangedOffset(Popup popup, double offset)
    {
        popup.HorizontalOffset = offset + 1;
        popup.HorizontalOffset = offset;
    }

    /// <summary>
    ///     The field can move while its note shows, and the popup holds the screen position
    ///     it was opened at, so the note is placed again when the field's bounds change.
    /// </summary>
    private void FollowBoxWithClampNote(object? sender, EventArgs e)
    {
        // LayoutUpdated fires on any layout pass, not just this field's, so the note moves only
        // when the field's window bounds differ from where it was placed.
        if (ClampNote is not null && BoundsInWindow() != _clampNoteAnchor)
            PlaceClampNote();
    }

    private Rect? BoundsInWindow()
    {
        // Null when the field is not connected to a presentation source; two nulls compare equal,
        // so a detached field is not placed again.
        if (PresentationSource.FromVisual(this)?.RootVisual is not { } root || !root.IsAncestorOf(this)) return null;

        return TransformToAncestor(root).TransformBounds(new Rect(RenderSize));
    }

    /// <summary>
    ///     The note starts past the trailing unit label when there is one: the nearest
    ///     visible element to the field's right, in the field's panel, on the same row and
    ///     within <see cref="AdjacentLabelReach" /> of its right edge.
    /// </summary>
    private double ClampNoteOffset()
    {
        // Unlike the neighbour search used for automation, wrappers are not climbed, so a field
        // not placed directly in a panel gets just the plain gap.
        if (VisualTreeHelper.GetParent(this) is not Panel row) return ClampNoteGap;

        Rect? adjacent = null;
        foreach (UIElement element in row.Children)
        {
            if (ReferenceEquals(element, this) || element.Visibility != Visibility.Visible) continue;

            var bounds = element.TransformToVisual(this).TransformBounds(new Rect(element.RenderSize));
            // In the field's coordinates, only elements starting at or past its right edge, on its
            // row and within AdjacentLabelReach are kept.
            if (bounds.Left < ActualWidth || bounds.Top >= ActualHeight || bounds.Bottom <= 0 ||
                bounds.Left - ActualWidth > AdjacentLabelReach) continue;

            if (adjacent is not { } nearest || bounds.Left < nearest.Left) adjacent = bounds;
        }

        // Measured from the field's right edge: with width 120 and a label spanning 126 to 150,
        // the offset is 150 - 120 + 6 = 36.
        return adjacent is { } label ? label.Right - ActualWidth + ClampNoteGap : ClampNoteGap;
    }

    private void ClearClampNote()
    {
        // Clearing returns the note to its null default, which also empties the automation item
        // status.
        _clampNoteTimer.Stop();
        LayoutUpdated -= FollowBoxWithClampNote;
        _clampNoteAnchor = null;
        ClearValue(ClampNotePropertyKey);
    }

    private void Step(double change)
    {
        // Committing first makes a pending edit the base of the step: typing 7 and then pressing
        // Up with SmallChange 1 gives 8.
        Commit();

        // An empty field steps from 0; with a range of 5 to 10, Up requests 1, which is raised to
        // 5 with a note.
        KeepWithinBounds((Value ?? 0) + change);

        CaretIndex = Text.Length;
    }

    /// <summary>Applies a step and commits it immediately — no focus or mouse release required.</summary>
    public void StepBy(double change)
    {
        Step(change);

        // The stepped value is written to the binding source at once.
        if (GetBindingExpression(ValueProperty) is { } expression)
            expression.UpdateSource();
    }

    private void ShowValue()
    {
        SetCurrentValue(TextProperty, FormatValue());
    }

    private string FormatValue()
    {
        return Value is { } value ? FormatNumber(value) : string.Empty;
    }

    private string FormatPlain(double value)
    {
        // Math.Round accepts only 0 to 15 places, so MaxDecimalPlaces must stay in that range.
        // Midpoints round to even, so 2.5 at no places gives 2.
        var rounded = Math.Round(value, MaxDecimalPlaces);
        if (KeepsTrailingZeros)
            return (rounded + 0).ToString($"F{MaxDecimalPlaces}", CultureInfo.CurrentCulture);

        var shortest = FlexibleDecimalNumberFormatter.Instance.FormatDouble(rounded);
        // A floor above the maximum is capped: MinDecimalPlaces 4 with MaxDecimalPlaces 2 pads to
        // 2.
        var floor = Math.Min(MinDecimalPlaces, MaxDecimalPlaces);

        // Without a floor, or in exponent form, the formatter's text is shown as it is.
        if (floor <= 0 || shortest.Contains('E', StringComparison.OrdinalIgnoreCase))
            return shortest;

        var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        var shown = shortest.IndexOf(separator, StringComparison.Ordinal);
        // Places after the current culture's separator: "12.5" with "." gives 4 - 2 - 1 = 1.
        var shownPlaces = shown < 0 ? 0 : shortest.Length - shown - separator.Length;

        // Short of the floor, the rounded value is formatted with exactly that many places, so
        // 12.5 with a floor of 2 becomes 12.50 under a culture using ".".
        return shownPlaces < floor
            ? rounded.ToString("F" + floor, CultureInfo.CurrentCulture)
            : shortest;
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var field = (NumberField)d;
        // Raised for every change, whether from a commit, a step or outside.
        field.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>(
            (double?)e.OldValue,
            (double?)e.NewValue,
            ValueChangedEvent));

        // A value set from outside a clamp supersedes the note the edit had earned.
        if (!field._committing) field.ClearClampNote();

        // Any new value, whether set from outside or by a commit, is rewritten in the field's
        // format.
        field.ShowValue();
    }
}
