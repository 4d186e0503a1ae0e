/*
 * Builds a snapshot of what can be set or pressed in one or more live WPF element trees, keying
 * each entry by a path that ObjectPaths derives from the bound objects. Of walks every root and,
 * for each shown element, checks reactive bindings, item-button groups, DataGrid cells, buttons,
 * radio selection groups and writing dependency-property bindings. Each dictionary keeps the first
 * entry seen for a path. Bindings that write back but cannot be given a path are kept as readable
 * descriptions. Every input record holds the controls it needs so that Set can later write a
 * value, returning null on success or a message.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ZalroNo.Agent;

/// <summary>The manoeuvres the running binary offers right now.</summary>
public sealed class Catalog
{
    /// <summary>Value properties, column cells and groups of radios.</summary>
    public IReadOnlyList<Input> Inputs { get; }

    /// <summary>Buttons that can be pressed.</summary>
    public IReadOnlyList<Pressable> Actions { get; }

    /// <summary>
    /// Writing bindings that could not be offered, described for the human.
    /// </summary>
    public IReadOnlyList<string> Unaddressed { get; }

    /// <summary>
    /// Only Of builds a Catalog, so the three lists are fixed for the lifetime of the snapshot.
    /// </summary>
    private Catalog(IReadOnlyList<Input> inputs, IReadOnlyList<Pressable> actions, IReadOnlyList<string> unaddressed)
    {
        Inputs = inputs;
        Actions = actions;
        Unaddressed = unaddressed;
    }

    /// <summary>
    /// Roots and their elements are visited in walk order, and TryAdd keeps whichever input or
    /// action reached a path first. For example, two TextBoxes bound to the same source property
    /// yield one input, tied to the control met first.
    /// </summary>
    public static Catalog Of(IEnumerable<DependencyObject> roots, ObjectPaths paths)
    {
        // Ordinal keys make paths that differ only in letter case separate entries.
        Dictionary<string, Input> inputs = new(StringComparer.Ordinal);
        Dictionary<string, Pressable> actions = new(StringComparer.Ordinal);
        List<string> unaddressed = [];

        foreach (DependencyObject root in roots)
            foreach (Visited visited in ElementTree.Walk(root))
            {
                // Elements reported as not shown add nothing themselves.
                if (!visited.Shown) continue;
                DependencyObject control = visited.Element;
                string menu = visited.Menu;

                // Reactive bindings are read before the choice-group check, so they are recorded
                // even for controls whose own further checks are skipped by the continue below.
                foreach (ReactiveBinding binding in ReactiveBindings.Instance.Of(control))
                {
                    if (!binding.WritesBack) continue;
                    if (binding.Target is not DependencyObject target) continue;
                    // A binding is only considered when it writes back and its target is a
                    // DependencyObject that Reactive can give a path.
                    if (Reactive(target, binding, paths, menu) is { } input) inputs.TryAdd(input.Path, input);
                }

                // A non-Selector ItemsControl whose items form a choice group becomes one input,
                // and continue skips the grid, button, selection-group and property checks for
                // that element.
                if (control is ItemsControl items and not Selector
                    && ChoiceGroup(items, paths, menu) is { } radios)
                {
                    inputs.TryAdd(radios.Path, radios);
                    continue;
                }

                if (control is DataGrid grid)
                    foreach (Input cell in Cells(grid, paths, menu))
                        inputs.TryAdd(cell.Path, cell);

                if (control is ButtonBase button && PressableOf(button, paths, menu) is { } press)
                    actions.TryAdd(press.Path, press);

                // Popups are left out of both the selection-group check and the
                // dependency-property scan.
                if (control is FrameworkElement element and not Popup)
                {
                    if (SelectionGroup(element, paths, menu) is { } ringGroup)
                        inputs.TryAdd(ringGroup.Path, ringGroup);

                    foreach (DependencyProperty property in PropertiesOf(element.GetType()))
                    {
                        BindingExpression? expression = BindingOperations.GetBindingExpression(element, property);
                        if (expression is null || !WritesBack(expression, property, element)) continue;
                        // Bindings whose source path ends in "Open" are dropped entirely, without
                        // being listed as unaddressed.
                        if (Opens(expression.ResolvedSourcePropertyName ?? expression.ParentBinding.Path?.Path ?? ""))
                            continue;

                        // Bound returns null when the source is unresolved, has no path, or lacks
                        // a public instance property of that name; such bindings are only
                        // described.
                        if (Bound(element, property, expression, paths, menu) is { } found)
                            inputs.TryAdd(found.Path, found);
                        else
                            unaddressed.Add(Describe(element, property, expression));
                    }
                }
            }

        // Inputs and actions come out in the dictionaries' enumeration order; unaddressed entries
        // keep the order they were found in.
        return new Catalog([.. inputs.Values], [.. actions.Values], unaddressed);
    }

    /// <summary>
    /// Gives "name.Property -&gt; SourceType.path", using the control's type name when it has no
    /// Name. For an unnamed TextBox whose Text binding to Speed never resolved, the text reads
    /// "TextBox.Text -&gt; unresolved " followed by the binding status and ".Speed".
    /// </summary>
    private static string Describe(FrameworkElement control, DependencyProperty property,
        BindingExpression expression)
    {
        string name = string.IsNullOrEmpty(control.Name) ? control.GetType().Name : control.Name;
        string source = expression.ResolvedSource?.GetType().Name ?? $"unresolved {expression.Status}";
        return $"{name}.{property.Name} -> {source}.{expression.ResolvedSourcePropertyName ?? expression.ParentBinding.Path?.Path}";
    }

    /// <summary>
    /// Per-type cache of the writable, non-ignored dependency properties, filled on first use by
    /// PropertiesOf.
    /// </summary>
    private static readonly Dictionary<Type, DependencyProperty[]> Properties = [];
    /// <summary>
    /// Matching is by property name alone, so a property with one of these names on any type is
    /// never scanned.
    /// </summary>
    private static readonly HashSet<string> IgnoredProperties =
    [
        "IsOpen", "IsDropDownOpen", "IsSubmenuOpen", "IsExpanded", "IsSelected", "SelectedIndex",
        "Visibility", "IsEnabled", "Width", "Height",
    ];

    /// <summary>
    /// PropertyFilterOptions.All lists properties whether or not they are set locally. FromProperty
    /// yields null for plain CLR properties, and those are dropped along with read-only dependency
    /// properties.
    /// </summary>
    private static DependencyProperty[] PropertiesOf(Type type)
    {
        if (Properties.TryGetValue(type, out DependencyProperty[]? cached)) return cached;
        DependencyProperty[] properties = TypeDescriptor.GetProperties(type, [new PropertyFilterAttribute(PropertyFilterOptions.All)])
            .Cast<PropertyDescriptor>()
            .Select(DependencyPropertyDescriptor.FromProperty)
            .Where(static d => d is not null && !d.IsReadOnly)
            .Select(static d => d!.DependencyProperty)
            .Where(static p => !Ignored(p))
            .ToArray();
        Properties[type] = properties;
        return properties;
    }

    private static bool Ignored(DependencyProperty property) => IgnoredProperties.Contains(property.Name);

    /// <summary>
    /// A Default mode is resolved from the property's metadata. TextBox.Text binds two-way by
    /// default, so it counts as writing back. A property without BindsTwoWayByDefault is treated as
    /// OneWay and does not.
    /// </summary>
    private static bool WritesBack(BindingExpression expression, DependencyProperty property,
        DependencyObject target)
    {
        BindingMode mode = expression.ParentBinding.Mode;
        if (mode == BindingMode.Default)
            mode = property.GetMetadata(target.DependencyObjectType) is FrameworkPropertyMetadata metadata
                   && metadata.BindsTwoWayByDefault
                ? BindingMode.TwoWay
                : BindingMode.OneWay;
        return mode is BindingMode.TwoWay or BindingMode.OneWayToSource;
    }

    /// <summary>
    /// The path is the source object's path plus the resolved property name. A source at "settings"
    /// bound through "Speed" becomes "settings.Speed".
    /// </summary>
    private static Input? Bound(FrameworkElement control, DependencyProperty property,
        BindingExpression expression, ObjectPaths paths, string menu)
    {
        if (expression.ResolvedSource is not { } source) return null;
        if (expression.ResolvedSourcePropertyName is not { Length: > 0 } name) return null;
        string? path = paths.PathOf(source);
        if (path is null) return null;

        PropertyInfo? info = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        if (info is null) return null;

        string full = $"{path}.{name}";
        string label = Labels.Of(control, name);
        string? unit = Labels.UnitBeside(control);

        // ItemsControls are always offered as a Choice among their items' text. A SelectedIndex
        // value is shown as the chosen item's text: index 2 of Low, Mid, High shows "High", while
        // -1 or an index past the end falls back to the text of the raw number.
        if (control is ItemsControl items)
        {
            List<string> choices = items.Items.Cast<object>().Select(Labels.ItemText).ToList();
            object? raw = info.GetValue(source);
            string value = property == Selector.SelectedIndexProperty && raw is int i and >= 0 && i < choices.Count
                ? choices[i]
                : Labels.ItemText(raw);
            return new DependencyInput(full, label, InputKind.Choice, value, unit,
                choices, control.IsEnabled, menu, control, property, expression, items);
        }

        // Nullable types are unwrapped, so a bool? property is a Toggle and an int? property is a
        // Number.
        Type type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
        InputKind kind = Kind(type);
        // Enum properties offer their names. Other properties offer whatever the control's
        // ItemsSource holds, and any non-empty offer turns the input into a Choice.
        IReadOnlyList<string> offered = type.IsEnum ? Enum.GetNames(type) : OfferedBy(control);
        if (offered.Count > 0) kind = InputKind.Choice;

        return new DependencyInput(full, label, kind, Labels.Format(info.GetValue(source)), unit,
            offered, control.IsEnabled, menu, control, property, expression, null);
    }

    /// <summary>
    /// Works from the names a reactive binding reports rather than a BindingExpression. The target
    /// property is looked up by name on the control's own type, and a missing or read-only one
    /// yields nothing.
    /// </summary>
    private static Input? Reactive(DependencyObject control, ReactiveBinding binding, ObjectPaths paths, string menu)
    {
        if (Opens(binding.SourceProperty) || paths.PathOf(binding.Source) is not { } owner) return null;

        PropertyInfo? info = binding.Source.GetType().GetProperty(binding.SourceProperty, BindingFlags.Public | BindingFlags.Instance);
        if (info is null) return null;

        DependencyPropertyDescriptor? descriptor =
            DependencyPropertyDescriptor.FromName(binding.TargetProperty, control.GetType(), control.GetType());
        if (descriptor is null || descriptor.IsReadOnly) return null;

        FrameworkElement? element = control as FrameworkElement;
        string label = element is null ? binding.SourceProperty : Labels.Of(element, binding.SourceProperty);
        string? unit = element is null ? null : Labels.UnitBeside(element);
        Type type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
        ItemsControl? items = control as ItemsControl;
        List<string> choices = items is not null
            ? items.Items.Cast<object>().Select(Labels.ItemText).ToList()
            : type.IsEnum ? Enum.GetNames(type).ToList() : [];
        InputKind kind = items is not null ? InputKind.Choice : Kind(type);
        // Controls that are not FrameworkElements have no IsEnabled to read and count as enabled.
        bool enabled = element?.IsEnabled ?? true;

        // No BindingExpression is stored, so Set for this input only sets the control's current
        // value.
        return new DependencyInput($"{owner}.{binding.SourceProperty}", label, kind,
            Labels.ItemText(info.GetValue(binding.Source)), unit, choices, enabled, menu,
            control, descriptor.DependencyProperty, null, items);
    }

    /// <summary>
    /// A ToggleButton with a bound IsChecked is kept only when that binding resolves to its
    /// templated parent. The address is then chosen in order: the bound Command's path, a shared
    /// command's path, the CommandParameter's path, and otherwise the label.
    /// </summary>
    private static Pressable? PressableOf(ButtonBase button, ObjectPaths paths, string menu)
    {
        BindingExpression? toggle = button is ToggleButton
            ? BindingOperations.GetBindingExpression(button, ToggleButton.IsCheckedProperty)
            : null;

        bool template = toggle is not null && button.TemplatedParent is not null && ReferenceEquals(toggle.ResolvedSource, button.TemplatedParent);
        if (toggle is not null && !template) return null;

        string label = Labels.Of(button, "");
        // Buttons without any label text are not offered.
        if (label.Length == 0) return null;
        // A templated toggle whose DataContext has a path is told apart per row, for example
        // "Delete(items[2])" when the row's path is "items[2]".
        string word = template && paths.PathOf(button.DataContext) is { } row
            ? $"{label}({row})"
            : label;

        // A Command bound to "Save" on a source at "editor" with the string parameter "x" gives
        // "editor.Save(x)".
        if (BindingOperations.GetBindingExpression(button, ButtonBase.CommandProperty) is { ResolvedSource: { } source } expression
            && expression.ResolvedSourcePropertyName is { Length: > 0 } command
            && paths.PathOf(source) is { } owner)
            return new Pressable($"{owner}.{command}{Argument(button, paths, label)}", label, button.IsEnabled, menu, button);

        if (button.Command is { } shared && paths.PathOfCommand(shared) is { } routed)
            return new Pressable($"{routed}{Argument(button, paths, label)}", label, button.IsEnabled, menu, button);

        // Reached only when the command itself has no path, so the label stands in as the verb and
        // the parameter's path as its argument.
        if (button.CommandParameter is { } parameter && paths.PathOf(parameter) is { } called)
            return new Pressable($"{label}({called})", label, button.IsEnabled, menu, button);

        return new Pressable(word, label, button.IsEnabled, menu, button);
    }

    /// <summary>
    /// The command's argument as the address shows it: the parameter's path, a plain value as
    /// written, else the button's own label.
    /// </summary>
    private static string Argument(ButtonBase button, ObjectPaths paths, string label) => button.CommandParameter switch
    {
        null => "",
        { } parameter when paths.PathOf(parameter) is { } item => $"({item})",
        string or ValueType => $"({button.CommandParameter})",
        _ => $"(\"{label}\")",
    };

    /// <summary>
    /// One input per editable bound column of each row; a row without a path is addressed by the
    /// grid's name and its position.
    /// </summary>
    private static IEnumerable<Input> Cells(DataGrid grid, ObjectPaths paths, string menu)
    {
        // A read-only grid offers no cells.
        if (grid.IsReadOnly) yield break;
        int row = 0;
        foreach (object? item in grid.Items)
        {
            // The new-item placeholder row and null items are skipped and not counted.
            if (item == CollectionView.NewItemPlaceholder || item is null) continue;
            // The fallback position counts from zero, but row is incremented before the cells are
            // made, so labels count from one. In a grid named "Orders", the first item without a
            // path is addressed as "Orders[0].Qty" and labelled "Qty, row 1".
            string owner = paths.PathOf(item) ?? $"{(string.IsNullOrEmpty(grid.Name) ? "grid" : grid.Name)}[{row}]";
            row++;
            foreach (DataGridColumn column in grid.Columns)
            {
                if (column.IsReadOnly) continue;
                // Only bound columns whose Binding has a non-empty path qualify, so template
                // columns are skipped.
                if (column is not DataGridBoundColumn { Binding: Binding { Path.Path: { Length: > 0 } name } }) continue;
                string header = Labels.Plain(Labels.ItemText(column.Header));
                // The displayed TextBlock's text is preferred. The item's property read through
                // reflection is used only when the cell does not show a TextBlock.
                string? value = column.GetCellContent(item) is TextBlock block
                    ? ElementTree.TextOfBlock(block)
                    : Labels.Format(item.GetType().GetProperty(name)?.GetValue(item));
                yield return new CellInput(
                    $"{owner}.{name}",
                    $"{header}, row {row}",
                    value,
                    grid.IsEnabled, menu, grid, item, column);
            }
        }
    }

    /// <summary>
    /// The text of each item the control's ItemsSource offers — its SelectedValuePath value where
    /// it has one — or nothing when the control has no ItemsSource.
    /// </summary>
    private static IReadOnlyList<string> OfferedBy(FrameworkElement control)
    {
        // Reflection lets any control type with an ItemsSource property be read. A control with no
        // ItemsSource, or one that is not enumerable, offers nothing.
        Type type = control.GetType();
        if (type.GetProperty("ItemsSource")?.GetValue(control) is not IEnumerable items) return [];
        string? valuePath = type.GetProperty("SelectedValuePath")?.GetValue(control) as string;

        // Items that lack the SelectedValuePath property, or hold null there, fall back to the
        // item's own text.
        return [.. items.Cast<object>().Select(item =>
            valuePath is { Length: > 0 } && item?.GetType().GetProperty(valuePath)?.GetValue(item) is { } value
                ? Labels.ItemText(value)
                : Labels.ItemText(item))];
    }

    /// <summary>A path that opens a menu is navigation the controller already supplies.</summary>
    private static bool Opens(string property) => property.EndsWith("Open", StringComparison.Ordinal);

    /// <summary>
    /// Every type other than bool, string or an enum is treated as a Number.
    /// </summary>
    private static InputKind Kind(Type type)
    {
        if (type == typeof(bool)) return InputKind.Toggle;
        if (type == typeof(string)) return InputKind.Text;
        if (type.IsEnum) return InputKind.Choice;
        return InputKind.Number;
    }

    /// <summary>
    /// The items of a bound ItemsControl that each carry IsSelected and a button with a command,
    /// offered as ONE choice under the source's collection property.
    /// </summary>
    private static Input? ChoiceGroup(ItemsControl items, ObjectPaths paths, string menu)
    {
        // The ItemsSource binding must resolve to a source with a path and a named collection
        // property; that path plus the property name becomes the group's path.
        if (BindingOperations.GetBindingExpression(items, ItemsControl.ItemsSourceProperty) is not
            { ResolvedSource: { } source } expression
            || expression.ResolvedSourcePropertyName is not { Length: > 0 } collection
            || paths.PathOf(source) is not { } owner) return null;

        List<(string Text, ButtonBase Button, bool Chosen)> offered = [];
        foreach (object item in items.Items)
        {
            PropertyInfo? chosen = item?.GetType().GetProperty("IsSelected", BindingFlags.Public | BindingFlags.Instance);
            // A single item without a public bool IsSelected, including a null item, rejects the
            // whole group.
            if (chosen is not { PropertyType: var type } || type != typeof(bool)) return null;

            // Items with no generated container, such as ones not yet realized, also reject the
            // group.
            DependencyObject? container = items.ItemContainerGenerator.ContainerFromItem(item);
            if (container is null) return null;

            // Each item's first button that has a Command inside its container is the one later
            // pressed.
            ButtonBase? button = ElementTree.Walk(container)
                .Select(static v => v.Element)
                .OfType<ButtonBase>()
                .FirstOrDefault(static b => b.Command is not null);
            if (button is null) return null;

            string text = ElementTree.TextOf(button);
            // Button text is preferred; an empty text falls back to the item's text.
            offered.Add((text.Length > 0 ? text : Labels.ItemText(item), button, (bool)chosen.GetValue(item)!));
        }
        // An empty collection gives no group.
        if (offered.Count == 0) return null;

        // With no item selected, FirstOrDefault yields a default tuple whose Text is null, so the
        // value becomes "".
        string value = offered.FirstOrDefault(static o => o.Chosen).Text ?? "";
        return new ChoiceGroupInput($"{owner}.{collection}", Labels.Of(items, collection), value,
            [.. offered.Select(static o => o.Text)], items.IsEnabled, menu, offered);
    }

    /// <summary>
    /// The radio buttons within a single-selection control whose AutomationId names a property of
    /// its model, offered as ONE choice under that property and chosen among through automation.
    /// </summary>
    private static Input? SelectionGroup(FrameworkElement control, ObjectPaths paths, string menu)
    {
        // The AutomationId must name a public instance property of the control's DataContext, and
        // that model must have a path.
        string field = AutomationProperties.GetAutomationId(control);
        if (string.IsNullOrEmpty(field)) return null;
        if (control.DataContext is not { } model
            || model.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance) is null) return null;
        if (paths.PathOf(model) is not { } owner) return null;

        // Only controls whose automation peer exposes a single-selection Selection pattern
        // qualify.
        if (UIElementAutomationPeer.CreatePeerForElement(control)?.GetPattern(PatternInterface.Selection)
                is not ISelectionProvider provider
            || provider.CanSelectMultiple) return null;

        List<SelectionOption> offered = [];
        // Every RadioButton in the walk whose peer supports SelectionItem becomes an option, named
        // by its peer.
        foreach (Visited visited in ElementTree.Walk(control))
        {
            if (visited.Element is not RadioButton choice) continue;
            AutomationPeer? peer = UIElementAutomationPeer.CreatePeerForElement(choice);
            if (peer?.GetPattern(PatternInterface.SelectionItem) is not ISelectionItemProvider item) continue;
            offered.Add(new SelectionOption(peer.GetName(), peer, item));
        }
        if (offered.Count == 0) return null;

        string full = $"{owner}.{field}";
        string label = Labels.Of(control, field);
        // No selected option gives an empty value.
        string value = offered.FirstOrDefault(static option => option.Item.IsSelected)?.Text ?? "";
        return new SelectionInput(full, label, value,
            [.. offered.Select(static option => option.Text)], control.IsEnabled, menu, control, offered);
    }

    private sealed record SelectionOption(string Text, AutomationPeer Peer, ISelectionItemProvider Item);

    /// <summary>One editable cell of a DataGrid, committed in place.</summary>
    private sealed record CellInput(
        string Path, string Label, string? Value, bool Enabled, string Menu,
        DataGrid Grid, object Item, DataGridColumn Column) : Input(Path, Label, InputKind.Number, Value,
            Unit: null, Choices: [], Enabled, Menu)
    {
        /// <summary>
        /// Scrolling and a layout pass realize the target cell before it is made current. The
        /// second layout pass lets the editing element appear. The value is typed as text, so the
        /// column's binding does any conversion.
        /// </summary>
        public override string? Set(string value)
        {
            if (!Grid.IsEnabled) return $"{Path} is disabled";

            Grid.ScrollIntoView(Item, Column);
            Grid.UpdateLayout();
            Grid.CurrentCell = new DataGridCellInfo(Item, Column);
            if (!Grid.BeginEdit()) return $"{Path}: the grid would not edit this cell";
            Grid.UpdateLayout();

            if (Column.GetCellContent(Item) is not TextBox editor)
            {
                // Editing is cancelled so the grid is not left in edit mode when no TextBox is
                // found.
                Grid.CancelEdit();
                return $"{Path}: the cell has no text editor";
            }

            editor.Text = value;
            // Committing the cell and then the row pushes the edit through to the item.
            Grid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
            Grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
            return null;
        }
    }

    /// <summary>
    /// A group of radio buttons chosen among through their automation peers: the matching
    /// option's SelectionItem pattern is invoked.
    /// </summary>
    private sealed record SelectionInput(
        string Path, string Label, string Value, IReadOnlyList<string> Choices, bool Enabled, string Menu,
        FrameworkElement Control, IReadOnlyList<SelectionOption> Options)
        : Input(Path, Label, InputKind.Choice, Value, Unit: null, Choices, Enabled, Menu)
    {
        /// <summary>
        /// The value must match exactly one option's text. Zero or several matches give
        /// Labels.NoMatch's message with the count.
        /// </summary>
        public override string? Set(string value)
        {
            var matches = Options.Where(option => Labels.Matches(option.Text, value)).ToList();
            if (matches.Count != 1) return Labels.NoMatch(value, Choices, matches.Count);
            SelectionOption chosen = matches[0];
            // An option disabled through its peer is refused without being selected.
            if (!chosen.Peer.IsEnabled()) return $"{chosen.Text} is disabled";
            chosen.Item.Select();
            return null;
        }
    }

    /// <summary>A group of item buttons, set by pressing the one whose text matches.</summary>
    private sealed record ChoiceGroupInput(
        string Path, string Label, string Value, IReadOnlyList<string> Choices, bool Enabled, string Menu,
        IReadOnlyList<(string Text, ButtonBase Button, bool Chosen)> Options) : Input(Path, Label,
            InputKind.Choice, Value, Unit: null, Choices, Enabled, Menu)
    {
        /// <summary>
        /// Selection is done by pressing the matching item's button through a temporary Pressable,
        /// and its result is returned.
        /// </summary>
        public override string? Set(string value)
        {
            var matches = Options.Where(option => Labels.Matches(option.Text, value)).ToList();
            if (matches.Count != 1) return Labels.NoMatch(value, Choices, matches.Count);
            (string text, ButtonBase button, _) = matches[0];
            return new Pressable(Path, text, button.IsEnabled, Menu, button).Press();
        }
    }

    /// One bound property.
    private sealed record DependencyInput(
        string Path, string Label, InputKind Kind, string? Value, string? Unit,
        IReadOnlyList<string> Choices, bool Enabled, string Menu,
        DependencyObject Control, DependencyProperty Property, BindingExpression? Expression,
        ItemsControl? Items) : Input(Path, Label, Kind, Value, Unit, Choices, Enabled, Menu)
    {
        /// <summary>
        /// Writes by one of three routes: picking an item for ItemsControls, matching an offered
        /// choice for object or string properties, or converting the text to the property type.
        /// </summary>
        public override string? Set(string value)
        {
            if (Control is UIElement element && !element.IsEnabled) return $"{Path} is disabled";

            object? converted;
            if (Items is not null)
            {
                // A SelectedValue property receives the picked item's SelectedValuePath value,
                // SelectedIndex receives the item's position, and any other property receives the
                // item itself.
                IReadOnlyList<object> matches = Labels.Pick(Items.Items.Cast<object>().ToList(), value);
                if (matches.Count != 1) return Labels.NoMatch(value, Choices, matches.Count);

                converted = Property.Name == "SelectedValue"
                           && Items is Selector { SelectedValuePath.Length: > 0 } selector
                    ? matches[0]?.GetType().GetProperty(selector.SelectedValuePath)?.GetValue(matches[0])
                    : Property.Name == "SelectedIndex"
                    ? Items.Items.IndexOf(matches[0])
                    : matches[0];
            }
            else if (Choices.Count > 0 && Property.PropertyType == typeof(object)
                     || Property.PropertyType == typeof(string) && Choices.Count > 0)
            {
                // Both alternatives of the condition above require a non-empty choice list. The
                // stored value is the matched choice's text, not the raw input.
                List<string> choices = Choices.Where(c => Labels.Matches(c, value)).ToList();
                if (choices.Count != 1) return Labels.NoMatch(value, Choices, choices.Count);
                converted = choices[0];
            }
            else if (!Labels.TryConvert(value, Property.PropertyType, out converted, out string? failure))
            {
                // The conversion's own failure message is returned, and nothing is written.
                return failure;
            }

            // SetCurrentValue changes the value without removing the binding. UpdateSource then
            // pushes it to the source at once, whatever the binding's update trigger.
            Control.SetCurrentValue(Property, converted);
            Expression?.UpdateSource();
            return null;
        }
    }
}
