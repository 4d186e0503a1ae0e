namespace ZalroNo.Section.WPF.Views.PrecastElement;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core.ViewModels.PrecastElement;
using Helpers;
using static Core.ViewModels.PrecastElement.OverviewColumns;
/// <summary>
/// Fits the overview's tables to the room their host leaves them: picks a column layout for
/// that width and gives it to every grid marked with <see cref="FitsProperty"/>.
/// </summary>
public sealed class OverviewTable : Border {
    /// <summary>
    /// True when the grid's columns should follow the room its host leaves it.
    /// </summary>
    public static bool GetFits(DependencyObject element) => (bool)element.GetValue(FitsProperty);

    /// <summary>Whether the grid's columns should follow the room its host leaves it.</summary>
    public static void SetFits(DependencyObject element, bool value)
        => element.SetValue(FitsProperty, value);

    /// <summary>
    /// True when the grid's columns should follow the room its host leaves it.
    /// </summary>
    public static readonly DependencyProperty FitsProperty =
        DependencyProperty.RegisterAttached(nameof(GetFits).AsSpan(3).ToString(), typeof(bool),
            typeof(OverviewTable), new(false, OnFitsChanged));

    /// <summary>The view-model watched for changes of its <c>ShowsFire</c>.</summary>
    private INotifyPropertyChanged? _watched;

    /// <summary>The element whose width the table fits into.</summary>
    private FrameworkElement? _room;

    /// <summary>Whether the narrow layout is applied.</summary>
    private bool _narrow;

    /// <summary>The column widths assigned last.</summary>
    private GridLength[] _widths = [];

    /// <summary>The width of the strip plates last applied.</summary>
    private double _strip = 104d;

    /// <summary>
    /// Starts from the drawn layout so a grid that is laid before the first fit still gets column
    /// widths.
    /// </summary>
    public OverviewTable() {
        Apply(new AsDrawn(), false);
        Loaded += (_, _) => {
            if (_room is not null) {
                // Loaded can fire again after the table is moved, so the old room is let go first
                // and no room ever holds two handlers.
                _room.SizeChanged -= OnRoomSized;
            }
            // The room is the table's direct parent. The table fits the width that parent leaves
            // it.
            _room = Parent as FrameworkElement;
            if (_room is not null) {
                _room.SizeChanged += OnRoomSized;
            }
            Fit();
        };
        // Dropping the subscription also drops the room's reference to this table.
        Unloaded += (_, _) => {
            if (_room is not null) {
                _room.SizeChanged -= OnRoomSized;
            }
            _room = null;
        };
        AddHandler(NaturalWidthProbe.NaturalWidthChangedEvent, new RoutedEventHandler((_, _) => Fit()));
        DataContextChanged += (_, e) => {
            if (_watched is not null) {
                _watched.PropertyChanged -= OnOverviewChanged;
            }
            // A data context without change notification is not watched, but the table is still
            // fitted.
            _watched = e.NewValue as INotifyPropertyChanged;
            if (_watched is not null) {
                _watched.PropertyChanged += OnOverviewChanged;
            }
            Fit();
        };
    }

    /// <summary>Lays a grid that is marked to fit once it is loaded.</summary>
    private static void OnFitsChanged(DependencyObject element, DependencyPropertyChangedEventArgs e) {
        if (element is Grid grid && e.NewValue is true) {
            // A grid outside any table is left as it is. Grids inside a table are laid again
            // whenever the table applies a new layout.
            grid.Loaded += (_, _) => TableOf(grid)?.Lay(grid);
        }
    }

    /// <summary>The table the element sits in, if any.</summary>
    private static OverviewTable? TableOf(DependencyObject element)
        => ElementTree.SelfAndAncestors(ElementTree.ParentOf(element)).OfType<OverviewTable>()
            .FirstOrDefault();

    private void OnRoomSized(object sender, SizeChangedEventArgs e) => Fit();

    private void OnOverviewChanged(object? sender, PropertyChangedEventArgs e) {
        if (e.PropertyName == nameof(OverviewTabViewModel.ShowsFire)) {
            Fit();
        }
    }

    /// <summary>
    /// Takes the room the table is given and fits the grids inside it: keeps the host's
    /// minimum width at what the narrow layout needs, picks the layout for the room and
    /// sizes and aligns the table to it.
    /// </summary>
    private void Fit() {
        // A zero width means the header or the room has not been laid out yet, so there is nothing
        // to fit against.
        if (FindName("OverviewHead") is not FrameworkElement { ActualWidth: > 0 } header
            || _room is not { ActualWidth: > 0 } room) {
            return;
        }
        // The room the border itself takes around the header. For example, a table 900 wide around
        // a header 880 wide leaves 20.
        var chrome = ActualWidth - header.ActualWidth;
        var wide = DataContext as OverviewTabViewModel is { ShowsFire: true };
        // The widest natural width among the probes, or 0 when there are none.
        var fit = Probes(this).Select(probe => probe.NaturalWidth).DefaultIfEmpty().Max();
        if (room.Parent is FrameworkElement { } docker) {
            // The host may never shrink below the narrow layout. For example, a least width of
            // 700, chrome of 20 and margins of 8 and 8 give 736.
            var neededHost = NarrowLeast(wide) + chrome + room.Margin.Left + room.Margin.Right;

            // Assigned only on change, since each assignment runs another layout pass.
            if (!neededHost.Equals(docker.MinWidth)) {
                docker.MinWidth = neededHost;
            }
        }
        var columns = OverviewColumns.Fit(room.ActualWidth - chrome, fit, wide);

        Apply(columns, wide);
        // Only a strip layout at its cap is given a fixed width and pinned left. Every other
        // layout goes back to automatic width and stretches.
        var (width, alignment) = columns switch {
            AsDrawn or Narrow => (double.NaN, HorizontalAlignment.Stretch),
            StripTakesTheSpare { IsAtItsCap: true } grown
                => (grown.Table + chrome, HorizontalAlignment.Left),
            StripTakesTheSpare => (double.NaN, HorizontalAlignment.Stretch)
        };

        // Equals rather than ==, since NaN never equals itself with ==. Otherwise the automatic
        // width would be reassigned on every fit.
        if (!width.Equals(Width)) {
            Width = width;
        }
        if (HorizontalAlignment != alignment) {
            HorizontalAlignment = alignment;
        }
    }

    /// <summary>Sets the column definitions to the layout's widths.</summary>
    /// <remarks>
    /// Changed only when they change, since each assignment runs a measure.
    /// </remarks>
    /// <param name="showsFire">Whether the fire rating keeps its column.</param>
    private void Apply(OverviewColumns columns, bool showsFire) {
        var grown = columns is StripTakesTheSpare;
        var narrow = columns is Narrow;

        // In the narrow layout every rest column is 76 pixels. When the strip takes the spare, the
        // rest columns become stars weighted by their drawn widths, so 94* and 120* share the room
        // in that ratio.
        GridLength Rest(double width) => new(
            narrow ? 76d : width,
            grown ? GridUnitType.Star : GridUnitType.Pixel);
        GridLength[] widths;
        // The narrow layout hides the figures' column and column 10 at zero width. The row actions
        // then span columns 8 to 10.
        if (narrow) {
            widths =
            [
                new(100d),
                new(1d, GridUnitType.Star),
                new(0d),
                Rest(94d), Rest(94d), Rest(94d), Rest(94d),
                showsFire ? Rest(94d) : new(0d),
                new(100d),
                new(108d),
                new(0d),
                new(12d)
            ];
        } else {
            widths =
            [
                new(140d),
                columns switch {
                    AsDrawn or Narrow => new(1d, GridUnitType.Star),
                    StripTakesTheSpare spare => new(spare.Governs)
                },
                // The figures' column.
                new(columns is StripTakesTheSpare envelope ? envelope.EnvelopeWidth : 118d),
                Rest(94d), Rest(94d), Rest(94d), Rest(94d),
                showsFire ? Rest(94d) : new(0d),
                Rest(120d),
                Rest(106d),
                new(84d),
                new(12d)
            ];
        }
        var strip = columns is StripTakesTheSpare stripped ? stripped.StripWidth : 104d;
        // Nothing is relaid when the widths, the strip width and the narrow flag are all
        // unchanged.
        if (_widths.SequenceEqual(widths) && strip.Equals(_strip) && narrow == _narrow) {
            return;
        }
        _widths = widths;
        _strip = strip;
        _narrow = narrow;
        // Only grids already in the visual tree are reached here. The rest lay themselves when
        // they load.
        foreach (var grid in Descendants<Grid>(this).Where(GetFits)) {
            Lay(grid);
        }
    }

    /// <summary>Sets every mini strip's longest length to the longest of them all.</summary>
    internal void Rescale() {
        var strips = Descendants<MiniStripView>(this).ToList();
        // With no strips, the longest length is 0.
        var longest = strips.Select(strip => strip.Length_m)
            .DefaultIfEmpty().Max();

        foreach (var strip in strips) {
            if (!strip.Longest_m.Equals(longest)) {
                strip.Longest_m = longest;
            }
        }
    }

    /// <summary>
    /// Assigns one grid the applied layout: its columns, its strip plates, what sits in the
    /// figures' column and where its row actions go.
    /// </summary>
    /// <param name="grid">A grid of the table.</param>
    private void Lay(Grid grid) {
        var layout = grid.ColumnDefinitions;

        // A grid with fewer columns takes only the leading widths. Widths beyond the layout's
        // count are ignored.
        for (var column = 0; column < Math.Min(layout.Count, _widths.Length); column++) {
            if (layout[column].Width != _widths[column]) {
                layout[column].Width = _widths[column];
            }
        }
        // The strip plates are children rather than definitions: the same width, whichever
        // grid hosts them.
        foreach (var strip in grid.Children.OfType<MiniStripView>()) {
            if (!strip.Width.Equals(_strip)) {
                strip.Width = _strip;
            }
        }
        // The figures' column is collapsed in the narrow layout.
        foreach (var child in grid.Children.OfType<FrameworkElement>().Where(child
            => Grid.GetColumn(child) == 2 && child is not MiniStripView)) {
            if (_narrow && child.Visibility != Visibility.Collapsed) {
                child.Visibility = Visibility.Collapsed;
            }
            // Only the local value set here is cleared, so a style or binding decides the
            // visibility again instead of a forced Visible.
            if (!_narrow && child.ReadLocalValue(UIElement.VisibilityProperty)
                != DependencyProperty.UnsetValue) {
                child.ClearValue(UIElement.VisibilityProperty);
            }
        }
        foreach (var actions in grid.Children.OfType<FrameworkElement>().Where(child
            => child.Name == "OverviewRowActions")) {
            // In the narrow layout the actions cover columns 8 to 10, which are 100, 108 and 0
            // wide. Otherwise they sit in column 10 alone, which is 84 wide.
            var (column, span) = _narrow ? (8, 3) : (10, 1);

            if (Grid.GetColumn(actions) != column) {
                Grid.SetColumn(actions, column);
            }
            if (Grid.GetColumnSpan(actions) != span) {
                Grid.SetColumnSpan(actions, span);
            }
        }
    }

    /// <summary>Every <see cref="NaturalWidthProbe"/> beneath the element, deep.</summary>
    private static IEnumerable<NaturalWidthProbe> Probes(DependencyObject parent)
        => Descendants<NaturalWidthProbe>(parent);

    /// <summary>Every element of the given type beneath the element, deep.</summary>
    private static IEnumerable<T> Descendants<T>(DependencyObject parent)
        where T : DependencyObject
    {
        // Depth-first through the visual tree. Elements that have not been realised yet are not
        // found.
        for (var child = 0; child < VisualTreeHelper.GetChildrenCount(parent); child++) {
            var element = VisualTreeHelper.GetChild(parent, child);
            if (element is T found) {
                yield return found;
            }

            foreach (var descendant in Descendants<T>(element)) {
                yield return descendant;
            }
        }
    }
}
