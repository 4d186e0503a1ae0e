using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls
{
    /// <summary>
    /// A tab strip that sizes its tabs to the room its container grants, instead of
    /// measuring them without bound.
    ///
    /// It reserves a width at its right edge for the adjacent buttons. The reservation
    /// gives way when the tabs would otherwise have less than a minimum width. When the
    /// tabs do not all fit, they are either shrunk to a shared ceiling or, when the strip
    /// overflows to a menu, the tabs that do not fit are collapsed.
    /// </summary>
    public sealed class TabStripPanel : Panel
    {
        /// <summary>
        /// The width the tab strip keeps free at its right edge for the adjacent buttons.
        /// </summary>
        public static readonly DependencyProperty ReservedWidthProperty =
            DependencyProperty.RegisterAttached(
                "ReservedWidth", typeof(double), typeof(TabStripPanel),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.Inherits));

        public static void SetReservedWidth(DependencyObject element, double value) =>
            element.SetValue(ReservedWidthProperty, value);

        public static double GetReservedWidth(DependencyObject element) =>
            (double)element.GetValue(ReservedWidthProperty);

        /// <summary>
        /// The least width the tabs keep before the right-edge reservation gives way.
        /// </summary>
        private const double MinimumTabsWidth = 140;
        private const double LayoutRounding = 0.5;

        /// <summary>Height of the strip, published so the buttons to its right can float-center to it.</summary>
        public static readonly DependencyProperty StripHeightProperty =
            DependencyProperty.RegisterAttached(
                "StripHeight", typeof(double), typeof(TabStripPanel),
                new PropertyMetadata(double.NaN));
        public static void SetStripHeight(DependencyObject element, double value) =>
            element.SetValue(StripHeightProperty, value);
        public static double GetStripHeight(DependencyObject element) =>
            (double)element.GetValue(StripHeightProperty);

        /// <summary>
        /// True on the owning items control while tabs are collapsed into the overflow menu.
        /// </summary>
        public static readonly DependencyProperty HasOverflowProperty =
            DependencyProperty.RegisterAttached(
                "HasOverflow", typeof(bool), typeof(TabStripPanel),
                new PropertyMetadata(false));

        public bool OverflowsToMenu
        {
            get => (bool)GetValue(OverflowsToMenuProperty);
            set => SetValue(OverflowsToMenuProperty, value);
        }

        /// <summary>
        /// Declares a strip that sits under an overflow menu: drawing only as many tabs
        /// as fit and collapsing the rest is then correct. Defaults to false, in which
        /// case the tabs are shrunk to share the room instead.
        /// </summary>
        public static readonly DependencyProperty OverflowsToMenuProperty =
            DependencyProperty.Register(
                nameof(OverflowsToMenu), typeof(bool), typeof(TabStripPanel),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static void SetHasOverflow(DependencyObject element, bool value) =>
            element.SetValue(HasOverflowProperty, value);

        public static bool GetHasOverflow(DependencyObject element) =>
            (bool)element.GetValue(HasOverflowProperty);

        private Selector _owner;

        public TabStripPanel()
        {
            // The owner is resolved on Loaded and released on Unloaded, so the selector's event
            // does not keep an unloaded panel alive.
            Loaded += (_, _) => FollowSelection(Owner() as Selector);
            Unloaded += (_, _) => FollowSelection(null);
        }

        // Tracked here, not at the tab: the tab knows whether it is selected, but only
        // the panel knows the selection must be protected from being packed away, and
        // measuring has to decide that before arranging anything.
        private void FollowSelection(Selector owner)
        {
            if (_owner is not null) _owner.SelectionChanged -= OnSelectionChanged;
            _owner = owner;
            if (_owner is not null) _owner.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Falls back to the nearest ItemsControl ancestor when the panel is not an items host.
        /// </summary>
        private ItemsControl Owner() =>
            ItemsControl.GetItemsOwner(this) ??
            ElementTree.SelfAndAncestors(this).OfType<ItemsControl>().FirstOrDefault();

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) => InvalidateMeasure();

        private void PublishOverflow(bool overflows)
        {
            var owner = Owner();
            // Comparing before dispatching avoids queuing a write for a value already published.
            if (owner is null || GetHasOverflow(owner) == overflows) return;
            // Dispatched and guarded: the published value feeds back into the
            // strip's own measurement (the tabs reshape around the mark), and a
            // write made while the layout pass is running re-dirties it.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                // Checked again when the callback runs: an earlier queued callback may already
                // have written the same value.
                if (GetHasOverflow(owner) != overflows)
                    SetHasOverflow(owner, overflows);
            }));
        }

        // Members are collapsed, never removed.
        private static void Show(UIElement child, bool shown)
        {
            var visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            if (child.Visibility != visibility) child.Visibility = visibility;
        }

        private void PublishStripHeight(double height)
        {
            // The height is published only on a templated parent. A panel used outside a template
            // publishes nothing.
            if (TemplatedParent is DependencyObject owner)
                SetStripHeight(owner, height);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With an unbounded width the whole reservation is kept. Otherwise it is clamped so
            // the tabs keep at least MinimumTabsWidth, and it drops to 0 when even that is not
            // available. For example, width 300 with 200 reserved clamps the reservation to 160
            // and leaves a budget of 140.
            var reservedWidth = double.IsInfinity(availableSize.Width)
                ? Math.Max(0, GetReservedWidth(this))
                : Math.Clamp(GetReservedWidth(this), 0, Math.Max(0, availableSize.Width - MinimumTabsWidth));
            var budget = double.IsInfinity(availableSize.Width)
                ? double.PositiveInfinity
                : Math.Max(0, availableSize.Width - reservedWidth);
            // First pass measures with the withheld parts shown. These natural widths later decide
            // which shortened tabs need a tooltip.
            var (naturalWidths, natural, height) = Unconstrained(availableSize.Height, false);

            // Being within LayoutRounding of the budget counts as fitting, so sub-pixel rounding
            // does not trigger shrinking. An empty strip also lands here and reports just the
            // reservation with height 0.
            if (natural <= budget + LayoutRounding || InternalChildren.Count == 0)
            {
                // Everything fits: show every tab and clear the tooltips that
                // stood in for shortened headers.
                foreach (UIElement child in InternalChildren) Show(child, true);
                PublishOverflow(false);
                // Only string headers get a tooltip, so only those are cleared. Other headers keep
                // whatever tooltip they carry.
                foreach (var tab in InternalChildren.OfType<TabItem>()
                             .Where(tab => tab.Header is string))
                    tab.ToolTip = null;
                PublishStripHeight(height);
                return new Size(natural + reservedWidth, height);
            }

            // Not everything fits: measure the tabs with their withheld parts hidden.
            // If even that does not fit and the strip overflows to a menu, draw as
            // many tabs as fit and collapse the rest; otherwise shrink the tabs.
            var (full, uncapped, _) = Unconstrained(availableSize.Height, true);
            // Tabs move to the menu only when even the withheld measurement exceeds the budget.
            // Without a menu, the tabs are always shrunk instead.
            if (OverflowsToMenu && uncapped > budget + LayoutRounding)
                return MeasureOverflowing(full, budget, reservedWidth, height);

            foreach (UIElement child in InternalChildren) Show(child, true);
            PublishOverflow(false);
            // This aliases full, so the loop below overwrites the withheld widths in place.
            var tabWidths = full;
            // A tab that measures narrower than its cap gives the difference back, so the ceiling
            // is recomputed. The loop ends after a pass where no tab gave any back, and it runs at
            // most once per tab.
            for (var pass = 0; pass < InternalChildren.Count; pass++)
            {
                var shared = SharedCeiling(tabWidths, budget);
                var shortened = false;
                for (var i = 0; i < InternalChildren.Count; i++)
                {
                    var child = InternalChildren[i];
                    var capped = Math.Min(tabWidths[i], shared);
                    // Only tabs actually above the ceiling are constrained. The rest are measured
                    // unbounded so they keep their withheld width.
                    child.Measure(new Size(capped < tabWidths[i] ? capped : double.PositiveInfinity,
                        availableSize.Height));
                    if (child.DesiredSize.Width < capped - LayoutRounding)
                    {
                        tabWidths[i] = child.DesiredSize.Width;
                        shortened = true;
                    }
                }
                if (!shortened) break;
            }
            height = 0;
            double width = 0;
            for (var index = 0; index < InternalChildren.Count; index++)
            {
                var child = InternalChildren[index];
                if (child is TabItem { Header: string text } tab)
                    tab.ToolTip = child.DesiredSize.Width < naturalWidths[index] ? text : null;
                width += child.DesiredSize.Width;
                height = Math.Max(height, child.DesiredSize.Height);
            }
            PublishStripHeight(height);
            return new Size(width + Math.Max(0, reservedWidth), height);
        }

        /// <summary>
        /// Measures a strip whose tabs do not all fit the room, degrading to the
        /// overflow menu: the selected tab is always drawn, then the other tabs in
        /// order for as long as they fit what is left; once one does not fit, the
        /// remaining tabs are collapsed.
        /// One pass, not the shared-ceiling loop: a drawn tab keeps its natural width.
        /// </summary>
        private Size MeasureOverflowing(double[] bare, double budget, double reserved, double height)
        {
            // If several children report selected, the last one wins. With none selected, the
            // whole budget goes to the others.
            var selected = -1;
            for (var i = 0; i < InternalChildren.Count; i++)
                if (Selector.GetIsSelected(InternalChildren[i])) selected = i;

            // The selected tab's width is taken up front. If it alone exceeds the budget,
            // remaining goes negative and no other tab is drawn.
            var remaining = budget - (selected >= 0 ? bare[selected] : 0);
            double drawnWidth = 0;
            var fitting = true;
            for (var index = 0; index < InternalChildren.Count; index++)
            {
                var drawn = index == selected;
                // Once one tab misses, every later one is collapsed, even a narrower one that
                // would fit. The drawn tabs therefore stay a contiguous run, plus the selected tab
                // wherever it sits.
                if (!drawn && fitting && bare[index] <= remaining + LayoutRounding)
                {
                    remaining -= bare[index];
                    drawn = true;
                }
                else if (!drawn)
                    fitting = false;

                Show(InternalChildren[index], drawn);
                if (drawn) drawnWidth += bare[index];
            }
            PublishOverflow(true);
            PublishStripHeight(height);
            return new Size(drawnWidth + Math.Max(0, reserved), height);
        }

        private (double[] natural, double total, double tabHeight) Unconstrained(
            double height, bool withheld)
        {
            var naturalWidths = new double[InternalChildren.Count];
            double fullWidth = 0, tabHeight = 0;
            for (var i = 0; i < InternalChildren.Count; i++)
            {
                var child = InternalChildren[i];
                // A collapsed child measures to zero, so it is shown before measuring; the
                // overflow pass collapses again whatever does not fit.
                Show(child, true);
                Withhold(child, withheld);
                child.Measure(new Size(double.PositiveInfinity, height));
                naturalWidths[i] = child.DesiredSize.Width;
                fullWidth += naturalWidths[i];
                tabHeight = Math.Max(tabHeight, child.DesiredSize.Height);
            }
            return (naturalWidths, fullWidth, tabHeight);
        }

        /// <summary>
        /// Sets whether the withholdable parts found in a tab's visual tree are withheld.
        /// </summary>
        private static void Withhold(UIElement tab, bool withheld)
        {
            // Only parts whose state differs are touched, so repeated measures with the same flag
            // invalidate nothing.
            foreach (var part in PartsOf(tab).Where(part => part.Withheld != withheld))
            {
                part.Withheld = withheld;
                // Invalidate the part and its ancestors up to the tab, so the
                // change reaches the tab's measurement.
                foreach (var node in ElementTree.SelfAndAncestors(part).TakeWhile(node => node is UIElement).Cast<UIElement>())
                {
                    node.InvalidateMeasure();
                    if (ReferenceEquals(node, tab)) break;
                }
            }
        }

        private static IEnumerable<WholeOrNone> PartsOf(DependencyObject node)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                var child = VisualTreeHelper.GetChild(node, i);
                // The search does not descend into a part, so parts nested inside another part are
                // not collected.
                if (child is WholeOrNone part) yield return part;
                else foreach (var nested in PartsOf(child)) yield return nested;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                // A collapsed tab takes no space: it does not advance x, and the next drawn tab
                // takes its place.
                if (child.Visibility == Visibility.Collapsed)
                {
                    child.Arrange(new Rect(0, 0, child.DesiredSize.Width, finalSize.Height));
                    continue;
                }
                child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                x += child.DesiredSize.Width;
            }
            return finalSize;
        }

        /// <summary>
        /// The largest width any item may have so the items together fill the budget --
        /// the water-filling ceiling. Items wanting less keep theirs; the rest are held
        /// to an equal share, which is what makes a uniform grid come out uniform.
        /// </summary>
        private static double SharedCeiling(double[] wanted, double budget)
        {
            // Sorted ascending, so each step either grants the smallest remaining want in full or
            // stops. For example, wants 50, 100, 100 in budget 200: 50 is granted (150 left), then
            // 2 × 100 > 150, so the ceiling is 75.
            var sorted = (double[])wanted.Clone();
            System.Array.Sort(sorted);
            double remaining = budget;
            for (var i = 0; i < sorted.Length; i++)
            {
                var groups = sorted.Length - i;
                var full = sorted[i] * groups;
                if (full <= remaining) { remaining -= sorted[i]; continue; }
                // Math.Max keeps the ceiling from going below 0.
                return Math.Max(0, remaining / groups);
            }
            // Every want fits, or there are no items: no ceiling applies.
            return double.PositiveInfinity;
        }
    }
}
