/*
 * A templated banner whose whole state lives in dependency properties: severity, heading, message,
 * trailing content, two label-and-command action pairs, a close command and a form. Its look comes
 * from a default style keyed to the type. Each time a template is applied, it stamps banner-scoped
 * automation ids on the parts named Action, SecondaryAction and Close, then raises
 * TemplateApplied. A companion automation peer presents the banner as a group. When nothing is set
 * explicitly, the peer fills in its name, help text and item status from Heading, Message and
 * Severity.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.UI.Controls;

// The shared inline-status presentation: heading, message, optional trailing content, up to two action
// commands and a close command. The host decides lifetime and payloads.
public sealed class StatusBanner : Control
{
    /// <summary>
    /// Severity defaults to Warning, and the peer reports it as the enum member's name.
    /// </summary>
    public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register(
        nameof(Severity), typeof(StatusSeverity), typeof(StatusBanner),
        new FrameworkPropertyMetadata(StatusSeverity.Warning));

    public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
        nameof(Heading), typeof(string), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Trailing accepts any object, so the template decides how to present it.
    /// </summary>
    public static readonly DependencyProperty TrailingProperty = DependencyProperty.Register(
        nameof(Trailing), typeof(object), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ActionLabelProperty = DependencyProperty.Register(
        nameof(ActionLabel), typeof(string), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ActionCommandProperty = DependencyProperty.Register(
        nameof(ActionCommand), typeof(ICommand), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SecondaryActionLabelProperty = DependencyProperty.Register(
        nameof(SecondaryActionLabel), typeof(string), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SecondaryActionCommandProperty = DependencyProperty.Register(
        nameof(SecondaryActionCommand), typeof(ICommand), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
        nameof(CloseCommand), typeof(ICommand), typeof(StatusBanner),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty FormProperty = DependencyProperty.Register(
        nameof(Form), typeof(NoteForm), typeof(StatusBanner),
        new FrameworkPropertyMetadata(NoteForm.Line));

    /// <summary>
    /// The control has no look of its own. Its template comes from the style keyed by this type, so
    /// that style must be reachable for any part to exist.
    /// </summary>
    static StatusBanner() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(StatusBanner), new FrameworkPropertyMetadata(typeof(StatusBanner)));

    // Fires when OnApplyTemplate has run, so a host can reinstate logical focus after a rerender.
    public event EventHandler? TemplateApplied;

    protected override AutomationPeer OnCreateAutomationPeer() => new StatusBannerAutomationPeer(this);

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Give each template button an automation id scoped to this banner, so buttons of different
        // banners stay distinguishable.
        ScopeActionId("Action");
        ScopeActionId("SecondaryAction");
        ScopeActionId("Close");
        // Raised after the ids are stamped, so handlers see the template parts with their scoped
        // ids already set.
        TemplateApplied?.Invoke(this, EventArgs.Empty);
    }

    // Sets "<banner id>.<part>" on a template part without an explicit id. The banner id is its explicit
    // AutomationId, else its Name; an unnamed banner leaves its parts as they are.
    private void ScopeActionId(string part)
    {
        // Banner Name "SaveBanner" with no AutomationId gives the Close part the id
        // "SaveBanner.Close". A part that already has an id keeps it. A part missing from the
        // template, or not a FrameworkElement, is skipped.
        var bannerId = AutomationProperties.GetAutomationId(this);
        if (string.IsNullOrEmpty(bannerId)) bannerId = Name;
        if (!string.IsNullOrEmpty(bannerId) &&
            GetTemplateChild(part) is FrameworkElement element &&
            string.IsNullOrEmpty(AutomationProperties.GetAutomationId(element)))
        {
            AutomationProperties.SetAutomationId(element, bannerId + "." + part);
        }
    }

    /// <summary>
    /// XAML and bindings set the dependency properties directly and bypass these wrappers, so logic
    /// placed in a setter would not always run.
    /// </summary>
    public StatusSeverity Severity { get => (StatusSeverity)GetValue(SeverityProperty); set => SetValue(SeverityProperty, value); }
    public string? Heading { get => (string?)GetValue(HeadingProperty); set => SetValue(HeadingProperty, value); }
    public string? Message { get => (string?)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
    public object? Trailing { get => GetValue(TrailingProperty); set => SetValue(TrailingProperty, value); }
    public string? ActionLabel { get => (string?)GetValue(ActionLabelProperty); set => SetValue(ActionLabelProperty, value); }
    public ICommand? ActionCommand { get => (ICommand?)GetValue(ActionCommandProperty); set => SetValue(ActionCommandProperty, value); }
    public string? SecondaryActionLabel { get => (string?)GetValue(SecondaryActionLabelProperty); set => SetValue(SecondaryActionLabelProperty, value); }
    public ICommand? SecondaryActionCommand { get => (ICommand?)GetValue(SecondaryActionCommandProperty); set => SetValue(SecondaryActionCommandProperty, value); }
    public ICommand? CloseCommand { get => (ICommand?)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
    public NoteForm Form { get => (NoteForm)GetValue(FormProperty); set => SetValue(FormProperty, value); }
}

// The Automation peer for a status banner: a named group whose severity reads as item status.
public sealed class StatusBannerAutomationPeer : FrameworkElementAutomationPeer
{
    public StatusBannerAutomationPeer(StatusBanner owner) : base(owner) { }

    private StatusBanner Banner => (StatusBanner)Owner;

    protected override string GetClassNameCore() => nameof(StatusBanner);
    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

    protected override string GetNameCore()
    {
        // An explicit name wins. Otherwise the heading is used, then the message, then an empty
        // string. With Heading null and Message "Disk full", the name is "Disk full".
        var name = base.GetNameCore();
        if (!string.IsNullOrEmpty(name)) return name;
        return !string.IsNullOrEmpty(Banner.Heading) ? Banner.Heading : (Banner.Message ?? string.Empty);
    }

    protected override string GetHelpTextCore()
    {
        var help = base.GetHelpTextCore();
        // The message also serves as help text, so a banner named by its heading still exposes its
        // message.
        return !string.IsNullOrEmpty(help) ? help : (Banner.Message ?? string.Empty);
    }

    protected override string GetItemStatusCore()
    {
        var status = base.GetItemStatusCore();
        // Severity becomes item status only when no explicit status is set; Warning reads as
        // "Warning".
        return !string.IsNullOrEmpty(status) ? status : Banner.Severity.ToString();
    }
}
