using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;

namespace ZalroNo.Section.WPF;

/// <summary>
/// A two-way property binding that keeps the model's refusal when the model holds the
/// property.
/// <para/>
/// On top of ReactiveUI's two-way binding, every later value of the view model's property
/// is written back into the view whenever the view holds a different value, so a refused
/// edit shows the model's value again.
/// </summary>
public static class RefusedEditBinding
{
    /// <summary>
    /// Observes a property of the sender. When the expression ends in a member, the owner
    /// of that member is followed and the value is read again each time the owner raises
    /// PropertyChanged for the member or for all properties; any other expression is
    /// observed through ReactiveUI.
    /// </summary>
    public static System.IObservable<TRet> WhenAnyValue<TSender, TRet>(
        this TSender sender,
        System.Linq.Expressions.Expression<System.Func<TSender, TRet>> property)
    {
        // A convert around the member, such as a value type boxed to object, is
        // unwrapped so the member beneath it is the one observed.
        var body = property.Body is System.Linq.Expressions.UnaryExpression unary
            && unary.NodeType == System.Linq.Expressions.ExpressionType.Convert
                ? unary.Operand : property.Body;

        // A member with no owner expression is static; that, and any body that is not a member,
        // goes to ReactiveUI's own observation.
        if (body is not System.Linq.Expressions.MemberExpression member ||
            member.Expression is not { } chain)
            return WhenAnyMixin.WhenAnyValue(sender, property);

        // The reader takes the whole expression from the sender, not from the owner, so each read
        // follows the chain as it currently stands.
        var read = CompiledOncePerChain.Read(property);

        // When the member sits directly on the sender, the sender is the only owner. Otherwise the
        // owner is observed through ReactiveUI. When a new owner arrives, Switch drops the
        // previous owner's events, so an old owner cannot push stale values. StartWith gives the
        // value as soon as an owner is reached. An owner without PropertyChanged, a null one
        // included, falls back to ReactiveUI.
        return (chain is System.Linq.Expressions.ParameterExpression
                ? System.Reactive.Linq.Observable.Return<object?>(sender)
                : WhenAnyMixin.WhenAnyValue(sender,
                    System.Linq.Expressions.Expression.Lambda<System.Func<TSender, object?>>(
                        System.Linq.Expressions.Expression.Convert(chain, typeof(object)),
                        property.Parameters[0])))
            .Select(owner => owner is INotifyPropertyChanged notifying
                ? System.Reactive.Linq.Observable
                    .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => notifying.PropertyChanged += h,
                        h => notifying.PropertyChanged -= h)
                    .Where(e => e.EventArgs.PropertyName == member.Member.Name
                             || string.IsNullOrEmpty(e.EventArgs.PropertyName))
                    .Select(_ => read(sender))
                    .StartWith(read(sender))
                : WhenAnyMixin.WhenAnyValue(sender, property))
            .Switch();
    }

    /// <summary>
    /// Compiled readers and writers, shared per delegate type and member chain, so an
    /// accessor for the same chain is compiled only once.
    /// </summary>
    private static class CompiledOncePerChain
    {
        /// <summary>
        /// The delegate type is part of the key, so a reader and a writer for one chain never share
        /// an entry, and the casts below match the stored delegate.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type Delegate, string Chain), Delegate>
            Compiled = new();

        // An expression that is not a pure member chain - an unsupported convert, an
        // index segment - does not key; it is compiled on every call.
        public static Func<T, TRet> Read<T, TRet>(Expression<Func<T, TRet>> property)
        {
            var chain = ChainOf(property.Body, property.Parameters[0]);

            return chain is null
                ? property.Compile()
                : (Func<T, TRet>)Compiled.GetOrAdd((typeof(Func<T, TRet>), chain),
                    _ => property.Compile());
        }

        /// <summary>
        /// Expression.Assign throws when the member cannot be written, so a view property without a
        /// setter fails when Bind is called.
        /// </summary>
        public static Action<T, TRet> Write<T, TRet>(
            Expression<Func<T, TRet>> property, MemberExpression member)
        {
            Action<T, TRet> compile()
            {
                var value = Expression.Parameter(typeof(TRet));

                return Expression.Lambda<Action<T, TRet>>(
                    Expression.Assign(member, value),
                    property.Parameters[0],
                    value).Compile();
            }

            var chain = ChainOf(member, property.Parameters[0]);

            return chain is null
                ? compile()
                : (Action<T, TRet>)Compiled.GetOrAdd((typeof(Action<T, TRet>), chain),
                    _ => compile());
        }

        /// <summary>
        /// The parameter's name is not in the key, so v =&gt; v.Width and w =&gt; w.Width share one
        /// entry. Each member carries its declaring type, so same-named members of different types
        /// do not. For v =&gt; v.Width the key is "/", the declaring type's assembly-qualified
        /// name, then ".Width". A static member has a null owner, which falls to the last arm, so
        /// it gets no key. A convert through a user-defined method gets no key either.
        /// </summary>
        private static string? ChainOf(Expression node, ParameterExpression parameter) =>
            node switch
            {
                ParameterExpression p when ReferenceEquals(p, parameter) => "",
                MemberExpression m
                    when ChainOf(m.Expression!, parameter) is { } outer =>
                    $"{outer}/{m.Member.DeclaringType?.AssemblyQualifiedName}.{m.Member.Name}",
                UnaryExpression u when u.NodeType == ExpressionType.Convert
                        && u.Method is null
                        && ChainOf(u.Operand, parameter) is { } outer =>
                    $"{outer}/({u.Type.AssemblyQualifiedName})",
                _ => null,
            };
    }

    public static IDisposable Bind<TViewModel, TView, TProp>(
        this TView view,
        TViewModel viewModel,
        Expression<Func<TViewModel, TProp>> vmProperty,
        Expression<Func<TView, TProp>> viewProperty)
        where TViewModel : class
        where TView : class, IViewFor
    {
        var one = PropertyBindingMixins.Bind<TViewModel, TView, TProp, TProp>(
            view, viewModel, vmProperty, viewProperty);

        // Without a view model, or without a plain member on the view side, there is nothing to
        // write back, so only the plain binding is returned.
        if (viewModel is null ||
            viewProperty.Body is not MemberExpression viewMember)
            return one;

        var readView = CompiledOncePerChain.Read(viewProperty);
        var writeView = CompiledOncePerChain.Write(viewProperty, viewMember);

        // The first value is the one the two-way binding has just placed in the view; only later
        // values are compared.
        var coerce = viewModel.WhenAnyValue(vmProperty)
            .Skip(1)
            .Subscribe(stored =>
            {
                // Writing only on a difference leaves an accepted edit alone and puts the stored
                // value back after a refusal.
                if (!Equals(readView(view), stored))
                    writeView(view, stored);
            });

        return new System.Reactive.Disposables
                .CompositeDisposable(one, coerce);
    }
}
