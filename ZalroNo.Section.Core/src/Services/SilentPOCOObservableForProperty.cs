using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Tells ReactiveUI it can observe properties on any type without throwing or hooking INotifyPropertyChanged.
/// Every observation emits a single change on the main-thread scheduler and then never completes.
/// </summary>
public class SilentPOCOObservableForProperty : ICreatesObservableForProperty, IEnableLogger
{
	/// <summary>
	/// Returns 2 for every type and property, so any creator that returns a higher affinity takes
	/// precedence.
	/// </summary>
	public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) => 2;

	/// <summary>
	/// The one change carries a null value. Never keeps the sequence open, so subscribers never see
	/// completion.
	/// </summary>
	public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
		object sender,
		Expression expression,
		string propertyName,
		bool beforeChanged = false,
		bool suppressWarnings = false) =>
		Observable.Return(new ObservedChange<object, object>(sender, expression, null), RxSchedulers.MainThreadScheduler)
		          .Concat(Observable.Never<IObservedChange<object, object>>());
}
