using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace ZalroNo.Agent;

/// <summary>What the views asked ReactiveUI to keep in sync, recorded per view as each binding
/// is made and resolved to its two ends when asked for.</summary>
public sealed class ReactiveBindings : IPropertyBindingHook
{
    public static ReactiveBindings Instance { get; } = new();

    /// <summary>
    /// The table is weak by view, so recordings go away with the view. The lists inside are not
    /// thread-safe, hence the locks.
    /// </summary>
    private readonly ConditionalWeakTable<object, List<Recorded>> _byView = new();

    /// <summary>
    /// This holds the chain getters rather than their values, so each Resolve reads the objects
    /// bound at that moment.
    /// </summary>
    private sealed record Recorded(Func<IObservedChange<object, object>[]> ViewModelChain,
        Func<IObservedChange<object, object>[]> ViewChain, BindingDirection Direction)
    {
        public ReactiveBinding? Resolve()
        {
            try
            {
                var viewModel = ViewModelChain();
                var view = ViewChain();
                if (viewModel.Length == 0 || view.Length == 0) return null;
                // The last step is the bound member, and its Sender is the object that owns it,
                // such as Part for vm.Part.Thickness.
                var viewChange = view[^1];
                var viewModelChange = viewModel[^1];
                // A null Sender means the chain is broken part-way, for example by an unset view
                // model.
                if (viewModelChange.Sender is null || viewChange.Sender is null) return null;
                return new(viewChange.Sender, MemberName(viewChange.Expression),
                    viewModelChange.Sender, MemberName(viewModelChange.Expression),
                    Direction == BindingDirection.TwoWay);
            }
            catch
            {
                // A chain that throws drops only this binding from the listing.
                return null;
            }
        }

        // ReactiveUI records the step that reached a member as an expression: the member's own
        // name for a plain property, its Item accessor for an indexed one, or the call that was
        // made for a method.
        private static string MemberName(Expression expression) => expression switch
        {
            MemberExpression member => member.Member.Name,
            IndexExpression index => index.Indexer?.Name ?? "Item",
            MethodCallExpression call => call.Method.Name,
            _ => expression?.ToString() ?? "",
        };
    }

    public bool ExecuteHook(object source, object target, Func<IObservedChange<object, object>[]> getCurrentViewModelProperties,
        Func<IObservedChange<object, object>[]> getCurrentViewProperties, BindingDirection direction)
    {
        lock (_byView)
            _byView.GetOrCreateValue(target).Add(new(getCurrentViewModelProperties, getCurrentViewProperties, direction));
        // Returning true lets ReactiveUI go on and create the binding; this hook only records it.
        return true;
    }

    public IEnumerable<ReactiveBinding> Of(object view)
    {
        List<Recorded> recorded;
        lock (_byView)
        {
            if (!_byView.TryGetValue(view, out recorded!)) yield break;
            // The list is copied under the lock so that resolving runs outside it, and bindings
            // added meanwhile cannot disturb the loop.
            recorded = recorded.ToList();
        }
        foreach (var binding in recorded)
            if (binding.Resolve() is { } resolved) yield return resolved;
    }
}
