// Stand-in for the ReactiveUI.Fody package, which is not served. ToPropertyEx hands an observable
// to an [ObservableAsProperty] property: it stores the helper in the field the weaver added for the
// property, and every new value raises the property's change notifications.
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers;

public static class ObservableAsPropertyExtensions
{
    public static ObservableAsPropertyExHelper<TRet> ToPropertyEx<TObj, TRet>(
        this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property,
        bool deferSubscription = false, bool useScheduler = true)
        where TObj : IReactiveObject
    {
        var propertyInfo = GetProperty(property);
        // Without an initial value the property keeps the value it has until the observable says otherwise.
        var initialValue = (TRet)propertyInfo.GetValue(source)!;
        return Attach(item, source, propertyInfo, initialValue, deferSubscription, useScheduler);
    }

    public static ObservableAsPropertyExHelper<TRet> ToPropertyEx<TObj, TRet>(
        this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property,
        TRet initialValue, bool deferSubscription = false, bool useScheduler = true)
        where TObj : IReactiveObject =>
        Attach(item, source, GetProperty(property), initialValue, deferSubscription, useScheduler);

    private static ObservableAsPropertyExHelper<TRet> Attach<TObj, TRet>(
        IObservable<TRet> item, TObj source, PropertyInfo property, TRet initialValue,
        bool deferSubscription, bool useScheduler)
        where TObj : IReactiveObject
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(source);

        var field = property.DeclaringType!.GetField("$" + property.Name, BindingFlags.Instance | BindingFlags.NonPublic)
            ?? throw new InvalidOperationException(
                $"{property.DeclaringType}.{property.Name} has no [ObservableAsProperty] helper field: " +
                "mark the property [ObservableAsProperty] and import ReactiveUI.Fody.targets in its project.");
        if (field.FieldType != typeof(ObservableAsPropertyExHelper<TRet>))
        {
            throw new InvalidOperationException(
                $"{property.DeclaringType}.{property.Name} is of type {property.PropertyType}, the observable gives {typeof(TRet)}.");
        }

        var name = property.Name;
        IScheduler scheduler = useScheduler ? RxApp.MainThreadScheduler : ImmediateScheduler.Instance;
        // The helper is stored before it subscribes, so that a handler of the first change already reads the new value.
        var helper = new ObservableAsPropertyExHelper<TRet>(new ObservableAsPropertyHelper<TRet>(
            item,
            _ => source.RaisePropertyChanged(name),
            _ => source.RaisePropertyChanging(name),
            initialValue,
            deferSubscription: true,
            scheduler));
        field.SetValue(source, helper);
        if (!deferSubscription)
        {
            _ = helper.Value;
        }

        return helper;
    }

    private static PropertyInfo GetProperty<TObj, TRet>(Expression<Func<TObj, TRet>> property)
    {
        var body = property.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : property.Body;
        return (body as MemberExpression)?.Member as PropertyInfo
            ?? throw new ArgumentException("The expression must name a property of the source.", nameof(property));
    }
}
