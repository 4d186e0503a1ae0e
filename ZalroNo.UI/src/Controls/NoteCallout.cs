/*
 * Shows a StatusBanner as a floating note under a target element by hosting it in the target's
 * adorner layer, while the NoteCallout itself stays collapsed and takes no room in the layout.
 * Changes to the target, IsOpen, loading and unloading all go through Place. Place picks the
 * element to anchor to and watches whether it is visible. Show adds or removes a CalloutAdorner to
 * match that visibility. The adorner then positions the single shared banner on every layout pass,
 * below the target or Beneath and kept inside the layer's width.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalroNo.UI.Controls;

/// <summary>
/// A note anchored above another element rather than taking room in the flow.
/// It is lifted into the window's adorner layer, so it draws over the rows
/// beneath it.
/// </summary>
public sealed class NoteCallout : FrameworkElement
{
    /// <summary>Horizontal inset where the note no longer fits on its right.</summary>
    public const double LeftOfTarget = 10;

    /// <summary>Vertical gap between the note and what it stands on.</summary>
    public const double BelowTarget = 9;

    /// <summary>Width held for the note.</summary>
    public const double CalloutWidth = 318;

    /// <summary>
    /// Element the note is anchored to; changing it re-runs Place, which drops the old anchor
    /// before taking the new one.
    /// </summary>
    public static readonly DependencyProperty TargetProperty = DependencyProperty.Register(
        nameof(Target), typeof(FrameworkElement), typeof(NoteCallout),
        new FrameworkPropertyMetadata(
            null,
            (d, _) => ((NoteCallout)d).Place()));

    /// <summary>Shown only while this is true, so it can be switched off without unmounting its context.</summary>
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(NoteCallout),
        new FrameworkPropertyMetadata(
            false,
            (d, _) => ((NoteCallout)d).Place()));

    /// <summary>
    /// Element whose visible bottom edge bounds placement; the note sits below
    /// whichever of it and the target reaches lower.
    /// </summary>
    public static readonly DependencyProperty BeneathProperty = DependencyProperty.Register(
        nameof(Beneath), typeof(FrameworkElement), typeof(NoteCallout),
        new FrameworkPropertyMetadata(
            null,
            (d, _) => ((NoteCallout)d).adorner?.InvalidateArrange()));

    /// <summary>
    /// AddOwner shares StatusBanner's property identity and metadata, so these five properties are
    /// bound straight through to the inner banner in the constructor.
    /// </summary>
    public static readonly DependencyProperty SeverityProperty
        = StatusBanner.SeverityProperty.AddOwner(typeof(NoteCallout));

    public static readonly DependencyProperty MessageProperty
        = StatusBanner.MessageProperty.AddOwner(typeof(NoteCallout));

    public static readonly DependencyProperty ActionLabelProperty
        = StatusBanner.ActionLabelProperty.AddOwner(typeof(NoteCallout));

    public static readonly DependencyProperty ActionCommandProperty
        = StatusBanner.ActionCommandProperty.AddOwner(typeof(NoteCallout));

    public static readonly DependencyProperty CloseCommandProperty
        = StatusBanner.CloseCommandProperty.AddOwner(typeof(NoteCallout));

    /// <summary>
    /// One banner instance is reused by every adorner this callout creates, so it must be detached
    /// from one adorner before it is added to the next.
    /// </summary>
    private readonly StatusBanner banner;
    private CalloutAdorner? adorner;
    private FrameworkElement? anchoredTo;

    public NoteCallout()
    {
        // The callout element itself never renders; only the banner in the adorner layer is seen.
        Visibility = Visibility.Collapsed;

        banner = new StatusBanner
        {
            Form = NoteForm.Callout,
            Width = CalloutWidth,
            HorizontalAlignment = HorizontalAlignment.Left,
        };

        Bind(StatusBanner.SeverityProperty, SeverityProperty);
        Bind(StatusBanner.MessageProperty, MessageProperty);
        Bind(StatusBanner.ActionLabelProperty, ActionLabelProperty);
        Bind(StatusBanner.ActionCommandProperty, ActionCommandProperty);
        Bind(StatusBanner.CloseCommandProperty, CloseCommandProperty);

        // Place does nothing until IsLoaded is true, so the Loaded handler is needed to show a
        // note that was already open and targeted before load.
        Loaded += (_, _) => Place();
        Unloaded += (_, _) => Remove();
    }

    public StatusBanner Banner => banner;

    public FrameworkElement? Target
    {
        get => (FrameworkElement?)GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    public FrameworkElement? Beneath
    {
        get => (FrameworkElement?)GetValue(BeneathProperty);
        set => SetValue(BeneathProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public StatusSeverity Severity
    {
        get => (StatusSeverity)GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public string? ActionLabel
    {
        get => (string?)GetValue(ActionLabelProperty);
        set => SetValue(ActionLabelProperty, value);
    }

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(ActionCommandProperty);
        set => SetValue(ActionCommandProperty, value);
    }

    public ICommand? CloseCommand
    {
        get => (ICommand?)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    /// <summary>
    /// Binds the banner property to the callout property of the same name, so values set on the
    /// callout reach the banner whether or not an adorner exists yet.
    /// </summary>
    private void Bind(DependencyProperty onBanner, DependencyProperty onCallout)
        => banner.SetBinding(onBanner, new Binding { Source = this, Path = new PropertyPath(onCallout) });

    private void Place()
    {
        // With IsOpen false or the element not loaded, want is null, which detaches any current
        // anchor below.
        var want = IsOpen && IsLoaded ? Target : null;

        if (!ReferenceEquals(want, anchoredTo))
        {
            Remove();

            if (want is not null)
            {
                anchoredTo = want;
                want.IsVisibleChanged += OnTargetIsVisibleChanged;
            }
        }

        // Show runs even when the anchor is unchanged, so toggling IsOpen or re-placing after a
        // visibility change lands in the right state.
        Show(anchoredTo is not null && anchoredTo.IsVisible);
    }

    private void OnTargetIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        => Show(anchoredTo is not null && anchoredTo.IsVisible);

    private void Show(bool shown)
    {
        // Parsed as shown == (adorner is not null): nothing to do when the adorner's presence
        // already matches the wanted state.
        if (shown == adorner is not null)
        {
            return;
        }

        if (!shown)
        {
            RemoveAdorner();
            return;
        }

        var layer = AdornerLayer.GetAdornerLayer(anchoredTo);

        // A target with no adorner layer above it gets no note for now; a later Place or
        // visibility change tries again.
        if (layer is null)
        {
            return;
        }

        // The callout's AutomationId is copied to the banner, because only the banner is reachable
        // in the visual tree that UI automation sees.
        var id = AutomationProperties.GetAutomationId(this);

        if (!string.IsNullOrEmpty(id))
        {
            AutomationProperties.SetAutomationId(banner, id);
        }

        adorner = new CalloutAdorner(anchoredTo!, banner, this);
        layer.Add(adorner);

        Appear();
    }

    /// <summary>
    /// Called before re-anchoring and on Unloaded, so the target's IsVisibleChanged handler does
    /// not keep this callout alive or keep firing.
    /// </summary>
    private void Remove()
    {
        if (anchoredTo is not null)
        {
            anchoredTo.IsVisibleChanged -= OnTargetIsVisibleChanged;
        }

        RemoveAdorner();
        anchoredTo = null;
    }

    private void RemoveAdorner()
    {
        if (adorner is null)
        {
            return;
        }

        // The adorner is taken out of the layer first, then Release detaches the banner, so the
        // banner has no visual parent when the next adorner adopts it.
        AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
        adorner.Release();
        adorner = null;
    }

    private void Appear()
    {
        // When the system turns client-area animation off, the banner appears at once with no fade
        // or slide.
        if (!SystemParameters.ClientAreaAnimation)
        {
            return;
        }

        // The banner starts 4 pixels higher and fully transparent, then over 160 ms with ease-out
        // it slides down into place and fades in.
        var rise = new TranslateTransform(0, -4);
        banner.RenderTransform = rise;

        var quick = new Duration(TimeSpan.FromMilliseconds(160));
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };

        banner.BeginAnimation(OpacityProperty,
            new DoubleAnimation(0, 1, quick) { EasingFunction = ease });
        rise.BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(-4, 0, quick) { EasingFunction = ease });
    }

    /// <summary>
    /// Hosts the banner over its target. The banner is not a child of the
    /// adorned element, so the only way it takes space or affects the tree is
    /// if we arrange it ourselves.
    /// </summary>
    private sealed class CalloutAdorner : Adorner
    {
        private readonly NoteCallout owner;
        private StatusBanner? child;
        private Point arrangedAt;

        public CalloutAdorner(UIElement target, StatusBanner banner, NoteCallout owner)
            : base(target)
        {
            this.owner = owner;
            child = banner;

            // Adding the banner as both visual and logical child lets it render here and lets
            // inherited values and resources reach it through this adorner.
            AddVisualChild(banner);
            AddLogicalChild(banner);
            // LayoutUpdated fires after any layout pass in the window, which catches the target
            // moving, for example through scrolling, without the adorner's own size changing.
            LayoutUpdated += OnLayoutUpdated;
        }

        public void Release()
        {
            if (child is null)
            {
                return;
            }

            // Detaching the banner here is needed because a WPF element can have only one visual
            // parent at a time.
            LayoutUpdated -= OnLayoutUpdated;
            RemoveVisualChild(child);
            RemoveLogicalChild(child);
            child = null;
        }

        protected override int VisualChildrenCount => child is null ? 0 : 1;

        protected override Visual GetVisualChild(int index) => child!;

        protected override Size MeasureOverride(Size constraint)
        {
            // Measuring with infinite space gives the banner its natural height at its fixed
            // width.
            child?.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // The adorner reports the target's size; the banner is drawn outside that box through
            // the offset from PlaceFor.
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (child is not null)
            {
                arrangedAt = PlaceFor(child.DesiredSize);
                child.Arrange(new Rect(arrangedAt, child.DesiredSize));
            }

            return finalSize;
        }

        private void OnLayoutUpdated(object? sender, EventArgs e)
        {
            if (child is null)
            {
                return;
            }

            var there = PlaceFor(child.DesiredSize);

            // Re-arrange only when the wanted position has moved by more than half a pixel, so
            // sub-pixel jitter does not trigger another arrange pass.
            if ((there - arrangedAt).Length > 0.5)
            {
                InvalidateArrange();
            }
        }

        private Point PlaceFor(Size callout)
        {
            var target = AdornedElement;
            var targetSize = target.RenderSize;
            var bottomLimit = targetSize.Height;

            // Beneath counts only while it is visible and shares a visual ancestor with the
            // target, since TranslatePoint fails between unrelated trees.
            if (owner.Beneath is { } below
                && below.IsVisible
                && below.FindCommonVisualAncestor(target) is not null)
            {
                // The note drops below whichever edge is lower. For example, a 30-pixel target
                // with Beneath ending at 50 in target coordinates gives Y = 50 + 9 = 59.
                bottomLimit = Math.Max(
                    bottomLimit,
                    below.TranslatePoint(new Point(0, below.RenderSize.Height), target).Y);
            }

            // With no usable layer, the note starts 10 pixels left of the target's left edge.
            var gap = -LeftOfTarget;

            // Scroll clipping is invisible to RenderSize, so measure the space
            // that actually exists in the adorner layer the target is drawn in.
            if (VisualTreeHelper.GetParent(this) is AdornerLayer layer
                && layer.ActualWidth > 0
                && target.FindCommonVisualAncestor(layer) is not null)
            {
                // Clamps X so the note stays 10 pixels inside both edges of the layer. With a
                // layer 800 wide, a callout 318 wide and the target at X 600, min(-10, -128) and
                // max(-128, -590) give -128. With the target at X 5, the result is max(-10, 5) =
                // 5.
                var screenOrigin = target.TranslatePoint(default, layer);
                gap = Math.Max(
                    Math.Min(gap, layer.ActualWidth - LeftOfTarget - callout.Width - screenOrigin.X),
                    LeftOfTarget - screenOrigin.X);
            }

            return new Point(gap, bottomLimit + BelowTarget);
        }
    }
}
