// Stand-in for ReactiveUI.Wpf's observation of dependency properties, which WhenAnyValue and the
// bindings use on views: a property X of a DependencyObject is watched through its static
// XProperty field. Dependency properties only report after a change.
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace ReactiveUI;

public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
{
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
        !beforeChanged && typeof(DependencyObject).IsAssignableFrom(type) && FindDependencyProperty(type, propertyName) is not null ? 4 : 0;

    public IObservable<IObservedChange<object, object?>> GetNotificationForProperty(
        object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
    {
        Type type = sender.GetType();
        DependencyProperty property = FindDependencyProperty(type, propertyName)
            ?? throw new ArgumentException($"{type.FullName} has no dependency property {propertyName}.", nameof(propertyName));
        DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(property, type);

        return Observable.Create<IObservedChange<object, object?>>(observer =>
        {
            EventHandler changed = (_, _) => observer.OnNext(new ObservedChange<object, object?>(sender, expression, default));
            descriptor.AddValueChanged(sender, changed);
            return Disposable.Create(() => descriptor.RemoveValueChanged(sender, changed));
        });
    }

    private static DependencyProperty? FindDependencyProperty(Type type, string propertyName) =>
        type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as DependencyProperty;
}
