/*
 * Maps, once at construction, every object reachable from the named roots through public
 * properties and collection items, breadth-first, so each object keeps the shortest path that
 * first reached it. Each mapped object's ICommand properties are recorded against that object's
 * path. Lookups then run object to path, path to object, and command to path. The walk is bounded
 * by depth, total object count and items per collection.
 */
using System.Reflection;
using System.Windows.Input;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ZalroNo.Agent;

/// <summary>Every command and every object reachable from the shell, under a path that says how
/// to get there - the command palette needs both ends: a command can only be run if something
/// holds it.</summary>
public sealed class ObjectPaths
{
    /// <summary>
    /// Keyed by reference, so an object that overrides Equals still gets its own entry and path.
    /// </summary>
    private readonly Dictionary<object, string> _paths = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<string, object> _objects = new(StringComparer.Ordinal);
    /// <summary>
    /// TryAdd keeps the first holder found, which under breadth-first order is the shallowest one.
    /// </summary>
    private readonly Dictionary<object, string> _commands = new(ReferenceEqualityComparer.Instance);
    // The shape of each type is computed once.
    private static readonly ConditionalWeakTable<Type, PropertyInfo[]> PropertyCache = new();
    private static readonly ConditionalWeakTable<Type, PropertyInfo[]> CommandCache = new();
    private const int DepthLimit = 7;
    private const int NodeLimit = 20_000;
    private const int ItemLimit = 400;

    public ObjectPaths(IEnumerable<KeyValuePair<string, object>> roots)
    {
        var queue = new Queue<(object Node, string Path, int Depth)>();
        foreach (var (name, root) in roots)
            if (Add(root, name)) queue.Enqueue((root, name, 0));
        // The limit is checked only before each node is expanded, so the map can end somewhat
        // above 20,000 entries.
        while (queue.Count > 0 && _paths.Count < NodeLimit)
        {
            var (node, path, depth) = queue.Dequeue();
            // A node at depth 7 is still mapped; only its children are not followed.
            if (depth >= DepthLimit) continue;
            foreach (var (label, child) in Children(node))
            {
                // "Shell" with "[3]" gives "Shell[3]"; "Shell" with "Items" gives "Shell.Items".
                var childPath = label.StartsWith('[') ? path + label : path + "." + label;
                if (Add(child, childPath)) queue.Enqueue((child, childPath, depth + 1));
            }
        }
    }

    /// <summary>Where <paramref name="node"/> lives, if it is reachable at all.</summary>
    public string? PathOf(object? node) => node is null ? null : _paths.GetValueOrDefault(node);

    /// <summary>Where <paramref name="command"/> is held: the same instance, held by a control or
    /// a view model, is the same command - that identity is how a palette entry is run.</summary>
    public string? PathOfCommand(ICommand command) => _commands.GetValueOrDefault(command);

    /// <summary>The live object a path names.</summary>
    public object? At(string path) => _objects.GetValueOrDefault(path);

    public IEnumerable<KeyValuePair<string, object>> All => _objects;

    private bool Add(object node, string path)
    {
        // Returning false stops an object already mapped from being queued again, which also ends
        // cycles.
        if (_paths.ContainsKey(node)) return false;
        _paths[node] = path;
        _objects[path] = node;
        foreach (var property in Commands(node.GetType()))
        {
            // Property getters can throw once they touch UI state.
            try
            {
                // Reads the runtime value, so a property typed as a base command type still
                // counts.
                if (property.GetValue(node) is ICommand command)
                    _commands.TryAdd(command, path + "." + property.Name);
            }
            catch { }
        }
        return true;
    }

    private static IEnumerable<(string Label, object Child)> Children(object node)
    {
        // Collections that raise property-change notifications are walked as items only when they
        // are lists.
        if (node is IEnumerable and not string and not INotifyPropertyChanged || node is IList)
        {
            var index = 0;
            foreach (var item in Items(node))
            {
                // The index counts skipped items too, so "[5]" is the item's real position in the
                // collection.
                if (index >= ItemLimit) break;
                if (FollowedItem(item))
                    yield return ($"[{index}]", item!);
                index++;
            }
            // A list's own properties, such as Count, are not walked.
            if (node is IList) yield break;
        }
        foreach (var property in Properties(node.GetType()))
        {
            object? value;
            try { value = property.GetValue(node); }
            catch { continue; }
            if (Followed(value)) yield return (property.Name, value!);
        }
    }

    private static System.Collections.IEnumerable Items(object node)
    {
        // Copying the items first means an enumeration that throws partway yields no items at all.
        try { return ((IEnumerable)node).Cast<object?>().ToList(); }
        catch { return Array.Empty<object?>(); }
    }

    /// <summary>
    /// Only parameterless getters whose declared type could lead somewhere are kept.
    /// </summary>
    private static PropertyInfo[] Properties(Type type) => PropertyCache.GetValue(type, t =>
        t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod is not null && Navigable(p.PropertyType))
            .ToArray());

    private static PropertyInfo[] Commands(Type type) => CommandCache.GetValue(type, t =>
        t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod is not null && typeof(ICommand).IsAssignableFrom(p.PropertyType))
            .ToArray());

    /// <summary>
    /// Filters out values, text, commands, delegates, UI elements and reactive streams, none of
    /// which lead to more view-model state.
    /// </summary>
    private static bool Navigable(Type type) =>
        !type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(decimal) &&
        !typeof(ICommand).IsAssignableFrom(type) &&
        !typeof(Delegate).IsAssignableFrom(type) &&
        !typeof(DependencyObject).IsAssignableFrom(type) &&
        !IsObservable(type) &&
        type.Namespace?.StartsWith("System.Reactive", StringComparison.Ordinal) != true;

    private static bool IsObservable(Type type) =>
        (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>)) ||
        type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IObservable<>));

    /// <summary>
    /// Properties are followed only into notifying objects or collections, while list items need
    /// only be navigable reference types.
    /// </summary>
    private static bool Followed(object? value) =>
        value is not null && Navigable(value.GetType()) &&
        (value is INotifyPropertyChanged || value is IEnumerable);

    private static bool FollowedItem(object? item) =>
        item is not null && !item.GetType().IsValueType && Navigable(item.GetType());
}
