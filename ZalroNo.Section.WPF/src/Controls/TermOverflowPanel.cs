/*
 * Lays out one row of containers built from ItemsSource, drawing the longest leading run of whole
 * items that fits the width, hiding the rest, and placing an optional label child after them.
 * Rebuild makes one ContentPresenter per item, kept in a private list apart from the label, and
 * runs again on every source, template, style or collection change. MeasureOverride packs that
 * list against the width, stores the drawn count and publishes the hidden total through
 * HiddenCount. ArrangeOverride reads the drawn count back, so it depends on the measure pass that
 * comes before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls
{
    /// <summary>
    /// A line of terms that draws only the whole terms that fit its width and
    /// counts the ones it does not draw. When terms are hidden, an overflow
    /// label child is shown after the drawn terms.
    ///
    /// Every item is measured unconstrained and packed against the available
    /// width, in order.
    /// </summary>
    public class TermOverflowPanel : Panel
    {
        /// <summary>
        /// Setting this moves the collection-change subscription from the old source to the new one
        /// and rebuilds all containers; a source that raises no change notifications is read once
        /// per rebuild.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource), typeof(IEnumerable), typeof(TermOverflowPanel),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
                nameof(ItemTemplate), typeof(DataTemplate), typeof(TermOverflowPanel),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnItemTemplateChanged));

        /// <summary>
        /// Uses the template's change handler because the style is applied only when a container is
        /// created, so a new style has to rebuild every container.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.Register(
                nameof(ItemContainerStyle), typeof(Style), typeof(TermOverflowPanel),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnItemTemplateChanged));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public Style ItemContainerStyle
        {
            get => (Style)GetValue(ItemContainerStyleProperty);
            set => SetValue(ItemContainerStyleProperty, value);
        }

        /// <summary>How many terms one element represents: a hidden element
        /// adds this many to the hidden count.</summary>
        public static readonly DependencyProperty RepresentsProperty =
            DependencyProperty.RegisterAttached("Represents", typeof(int), typeof(TermOverflowPanel),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>
        /// Read from each hidden container itself, so a value meant for a term has to be set on its
        /// ContentPresenter, for example through ItemContainerStyle; changing it re-measures the
        /// panel.
        /// </summary>
        public static int GetRepresents(DependencyObject element) => (int)element.GetValue(RepresentsProperty);
        public static void SetRepresents(DependencyObject element, int value) => element.SetValue(RepresentsProperty, value);

        /// <summary>True on the child that serves as the overflow label; it is
        /// shown after the drawn terms while any term is hidden.</summary>
        public static readonly DependencyProperty IsOverflowLabelProperty =
            DependencyProperty.RegisterAttached("IsOverflowLabel", typeof(bool), typeof(TermOverflowPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static bool GetIsOverflowLabel(DependencyObject element) => (bool)element.GetValue(IsOverflowLabelProperty);
        public static void SetIsOverflowLabel(DependencyObject element, bool value) => element.SetValue(IsOverflowLabelProperty, value);

        /// <summary>
        /// Written only through this key inside Apply, so HiddenCount can be read and bound from
        /// outside but not set; it sums Represents over the hidden containers instead of counting
        /// them.
        /// </summary>
        private static readonly DependencyPropertyKey HiddenCountPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(HiddenCount), typeof(int), typeof(TermOverflowPanel),
                new PropertyMetadata(0));

        public static readonly DependencyProperty HiddenCountProperty = HiddenCountPropertyKey.DependencyProperty;

        public int HiddenCount => (int)GetValue(HiddenCountProperty);

        /// <summary>True on the first container of the items.</summary>
        public static readonly DependencyProperty IsFirstItemProperty =
            DependencyProperty.RegisterAttached("IsFirstItem", typeof(bool), typeof(TermOverflowPanel),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsFirstItem(DependencyObject element) => (bool)element.GetValue(IsFirstItemProperty);
        public static void SetIsFirstItem(DependencyObject element, bool value) => element.SetValue(IsFirstItemProperty, value);

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (TermOverflowPanel)d;
            if (e.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= panel.OnSourceCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged now) now.CollectionChanged += panel.OnSourceCollectionChanged;
            panel.Rebuild();
        }

        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((TermOverflowPanel)d).Rebuild();

        /// <summary>
        /// Every kind of change, even a single add, discards and recreates all containers instead
        /// of patching the range that changed.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            // Only the panel's own containers are removed; the overflow label and any other
            // children declared on the panel stay in Children across rebuilds.
            foreach (var container in _containers)
                Children.Remove(container);
            _containers.Clear();
            // With no source the panel keeps no containers but still re-measures, so HiddenCount
            // drops to zero and the label collapses.
            if (ItemsSource is null)
            {
                InvalidateMeasure();
                return;
            }
            var first = true;
            foreach (var item in ItemsSource)
            {
                var container = new ContentPresenter
                {
                    Content = item,
                    ContentTemplate = ItemTemplate,
                    Style = ItemContainerStyle
                };
                SetIsFirstItem(container, first);
                first = false;
                _containers.Add(container);
                Children.Add(container);
            }
            InvalidateMeasure();
        }

        /// <summary>
        /// Number of leading containers drawn by the last measure pass; ArrangeOverride lays out
        /// exactly that many.
        /// </summary>
        private int _drawnCount;
        private readonly List<ContentPresenter> _containers = new();

        // Measures every container and the label unconstrained, packs as many
        // whole containers as fit, and reserves room for the label when some
        // do not. Decisions run over the private container list rather than
        // InternalChildren, which also holds the label.
        protected override Size MeasureOverride(Size availableSize)
        {
            var label = FindOverflowLabel();
            var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (var container in _containers) container.Measure(infinite);
            label?.Measure(infinite);
            var budget = availableSize.Width;
            // Example with a budget of 200, term widths 80, 70 and 90, and a label of 40: the
            // first pack fits 80+70=150 and stops at 240, and repacking against 160 still fits
            // 150, so two terms are drawn, one is hidden and the desired width is 150+40=190.
            int drawn = Pack(budget, 0);
            double reserve = 0;
            // The repack can draw fewer terms than the first pack: a budget of 170 fits 150 with
            // nothing reserved, but only 80 once 40 is reserved.
            if (drawn < _containers.Count && label is not null)
            {
                reserve = label.DesiredSize.Width;
                drawn = Pack(budget, reserve);
            }
            // At least the first term is always drawn, measured against the
            // room that is left.
            if (drawn == 0 && _containers.Count > 0)
            {
                // A lone term gets the whole budget, because nothing else can be hidden and the
                // label stays collapsed; otherwise the label's width is kept free. The term is
                // measured against that room, so it may come out narrower than its natural width.
                var room = _containers.Count == 1 ? budget : Math.Max(0, budget - reserve);
                _containers[0].Measure(new Size(room, availableSize.Height));
                drawn = 1;
            }
            int hidden = 0;
            // With the default Represents of 1, hidden equals the number of containers past the
            // drawn run.
            for (int i = drawn; i < _containers.Count; i++)
                hidden += GetRepresents(_containers[i]);
            Apply(drawn, hidden, label);
            _drawnCount = drawn;
            // Only drawn terms, plus the label while something is hidden, count toward the
            // reported size; hidden containers add nothing to the width or height.
            double width = 0, height = 0;
            for (int i = 0; i < drawn; i++)
            {
                width += _containers[i].DesiredSize.Width;
                height = Math.Max(height, _containers[i].DesiredSize.Height);
            }
            if (hidden > 0 && label is not null)
            {
                width += label.DesiredSize.Width;
                height = Math.Max(height, label.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Counts how many leading containers fit in budget minus reserve by their last measured
        /// widths, stopping at the first that overflows, so a narrower term after it is never
        /// drawn. An infinite or NaN budget counts every term as fitting.
        /// </summary>
        private int Pack(double budget, double reserve)
        {
            if (double.IsInfinity(budget) || double.IsNaN(budget))
                return _containers.Count;
            var available = budget - reserve;
            double used = 0;
            int count = 0;
            foreach (var container in _containers)
            {
                var next = used + container.DesiredSize.Width;
                if (next > available + FitEpsilon) break;
                used = next;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Half a unit of slack absorbs rounding in the summed widths, so a row that fits exactly
        /// is not cut off by a fractional excess.
        /// </summary>
        private const double FitEpsilon = 0.5;

        private UIElement FindOverflowLabel()
        {
            foreach (UIElement child in InternalChildren)
                if (GetIsOverflowLabel(child)) return child;
            return null;
        }

        // Hidden containers are hidden, not collapsed or removed, so the next pass still measures
        // their full width; the label is shown only while something is hidden.
        private void Apply(int drawn, int hidden, UIElement label)
        {
            for (int i = 0; i < _containers.Count; i++)
            {
                var visibility = i < drawn ? Visibility.Visible : Visibility.Hidden;
                if (_containers[i].Visibility != visibility)
                    _containers[i].Visibility = visibility;
            }
            if (label is not null)
            {
                var visibility = hidden > 0 ? Visibility.Visible : Visibility.Collapsed;
                if (label.Visibility != visibility)
                    label.Visibility = visibility;
            }
            // Compared first, so the read-only property is written, and its change raised, only
            // when the total changes.
            if (HiddenCount != hidden)
                SetValue(HiddenCountPropertyKey, hidden);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var label = FindOverflowLabel();
            double x = 0;
            for (int i = 0; i < _containers.Count; i++)
            {
                var child = _containers[i];
                var size = child.DesiredSize;
                if (i >= _drawnCount)
                {
                    // Arrange even a hidden member, so it does not keep its
                    // previous bounds.
                    child.Arrange(new Rect(0, 0, size.Width, size.Height));
                    continue;
                }
                // Centers each drawn term vertically: a term 20 high in a row 30 high sits at top
                // 5, and a term taller than the row is pinned to the top instead of going
                // negative.
                var top = Math.Max(0, (finalSize.Height - size.Height) / 2);
                child.Arrange(new Rect(x, top, size.Width, size.Height));
                x += size.Width;
            }
            if (label is not null)
            {
                var size = label.DesiredSize;
                var top = Math.Max(0, (finalSize.Height - size.Height) / 2);
                label.Arrange(new Rect(x, top, size.Width, size.Height));
            }
            return finalSize;
        }
    }
}
