/*
 * Templated control that pairs a ToggleButton and a Popup, both looked up from its template by
 * part name, and keeps IsPopupOpen, the toggle's IsChecked and the popup's actual state in step.
 * Setting IsPopupOpen pushes the value into IsChecked. The popup's Opened and Closed events push
 * its real state back into IsPopupOpen and block mouse input on the toggle while the popup is
 * open. SuppressHoverScale is an attached flag that this class itself only resets, when the mouse
 * leaves the toggle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalroNo.UI.Controls;

[TemplatePart(Name = "PART_ToggleButton", Type = typeof(ToggleButton))]
[TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
public class TogglePopupButton : ContentControl
{
    public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
        nameof(ButtonContent),
        typeof(object),
        typeof(TogglePopupButton),
        new PropertyMetadata(null));

    public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register(
        nameof(ButtonStyle),
        typeof(Style),
        typeof(TogglePopupButton),
        new PropertyMetadata(null));

    public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register(
        nameof(PopupPlacement),
        typeof(PlacementMode),
        typeof(TogglePopupButton),
        new PropertyMetadata(PlacementMode.Bottom));

    public static readonly DependencyProperty PopupAnimationProperty = DependencyProperty.Register(
        nameof(PopupAnimation),
        typeof(PopupAnimation),
        typeof(TogglePopupButton),
        new PropertyMetadata(PopupAnimation.Fade));

    /// <summary>
    /// Two-way by default so a bound source also sees the popup closing on its own, which is
    /// written back through OnPopupStateChanged.
    /// </summary>
    public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
        nameof(IsPopupOpen),
        typeof(bool),
        typeof(TogglePopupButton),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

    /// <summary>
    /// Attached property owned by this class and set on the template's toggle; inside this file it
    /// is only ever cleared, in OnToggleButtonMouseLeave.
    /// </summary>
    public static readonly DependencyProperty SuppressHoverScaleProperty = DependencyProperty.RegisterAttached(
        "SuppressHoverScale",
        typeof(bool),
        typeof(TogglePopupButton),
        new FrameworkPropertyMetadata(false));

    static TogglePopupButton()
    {
        // Points the control at its default theme style, which must supply the template containing
        // PART_ToggleButton and PART_Popup.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TogglePopupButton), new FrameworkPropertyMetadata(typeof(TogglePopupButton)));
    }

    public object? ButtonContent { get => GetValue(ButtonContentProperty); set => SetValue(ButtonContentProperty, value); }
    public Style? ButtonStyle { get => (Style?)GetValue(ButtonStyleProperty); set => SetValue(ButtonStyleProperty, value); }
    public PlacementMode PopupPlacement { get => (PlacementMode)GetValue(PopupPlacementProperty); set => SetValue(PopupPlacementProperty, value); }
    public PopupAnimation PopupAnimation { get => (PopupAnimation)GetValue(PopupAnimationProperty); set => SetValue(PopupAnimationProperty, value); }
    public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }

    private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Before the template is applied the toggle is null and the change is skipped;
        // OnApplyTemplate later copies a true IsPopupOpen across.
        if (d is TogglePopupButton button && button._toggleButton != null)
            button._toggleButton.IsChecked = (bool)e.NewValue;
    }

    public static bool GetSuppressHoverScale(DependencyObject obj) => (bool)obj.GetValue(SuppressHoverScaleProperty);
    public static void SetSuppressHoverScale(DependencyObject obj, bool value) => obj.SetValue(SuppressHoverScaleProperty, value);

    private ToggleButton? _toggleButton;
    private Popup? _popup;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Handlers come off the previous template's parts first, so re-templating neither leaves
        // old parts wired nor subscribes twice.
        if (_toggleButton != null)
            _toggleButton.MouseLeave -= OnToggleButtonMouseLeave;

        if (_popup != null)
        {
            _popup.Opened -= OnPopupStateChanged;
            _popup.Closed -= OnPopupStateChanged;
        }

        // A missing part, or one of the wrong type, yields null; the related synchronisation is
        // then silently skipped.
        _toggleButton = GetTemplateChild("PART_ToggleButton") as ToggleButton;
        _popup = GetTemplateChild("PART_Popup") as Popup;

        if (_toggleButton != null)
        {
            _toggleButton.MouseLeave += OnToggleButtonMouseLeave;
        }

        if (_popup != null)
        {
            _popup.Opened += OnPopupStateChanged;
            _popup.Closed += OnPopupStateChanged;
        }

        // Only a true state is copied here, catching IsPopupOpen set before the template existed.
        if (IsPopupOpen && _toggleButton != null)
            _toggleButton.IsChecked = true;
    }

    private void OnToggleButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (_toggleButton == null)
            return;

        SetSuppressHoverScale(_toggleButton, false);
    }

    private void OnPopupStateChanged(object? sender, System.EventArgs e)
    {
        // Both Opened and Closed land here, so the popup's own IsOpen decides the state instead of
        // which event fired.
        bool isOpen = _popup?.IsOpen ?? false;
        // Writing IsPopupOpen re-enters OnIsPopupOpenChanged, which updates IsChecked, so the
        // toggle follows a popup that closed by itself.
        IsPopupOpen = isOpen;
        // While the popup is open the toggle receives no mouse input; it becomes clickable again
        // once Closed fires.
        if (_toggleButton != null)
            _toggleButton.IsHitTestVisible = !isOpen;
    }
}
