using ZalroNo.Section.Core;
using System.Collections;
using System.ComponentModel;
using FluentValidation;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Splat;

namespace ZalroNo.Section.Core.ViewModels.Base;

public abstract class ValidatableViewModelBase : RoutableViewModelBase, INotifyDataErrorInfo
{
    private readonly Dictionary<string, List<string>> _errors = new();

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public IObservable<bool> IsValid { get; private set; } = Observable.Return(true);
    public bool HasErrors => _errors.Count > 0;

    protected ValidatableViewModelBase(IScreen hostScreen, string urlPathSegment)
        : base(hostScreen, urlPathSegment) { }

    public IEnumerable GetErrors(string? propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
            return _errors.Values.SelectMany(e => e);
        // An unknown property yields an empty list, never null.
        return _errors.TryGetValue(propertyName, out var errors) ? errors : new List<string>();
    }

    protected void SetupValidation<T>(
        IValidator<T> validator,
        CompositeDisposable disposables,
        IScheduler validationClock,
        int throttleMs = 200) where T : ValidatableViewModelBase
    {
        // Throws InvalidCastException unless T is this instance's own type or one of its bases, so
        // callers pass their own validator type.
        var self = (T)this;
        // Publish shares one validator run per throttled change between the error display and
        // IsValid, instead of validating once per subscriber.
        var validation = Changed
            .Throttle(TimeSpan.FromMilliseconds(throttleMs), validationClock)
            .Select(_ => validator.Validate(self))
            .Publish();

        validation
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(result => ApplyValidationResult(result))
            .DisposeWith(disposables);

        // StartWith validates synchronously so IsValid has a value before any property changes;
        // Replay(1), connected here, gives late subscribers the latest state.
        var isValid = validation
            .Select(r => r.IsValid)
            .StartWith(validator.Validate(self).IsValid)
            .DistinctUntilChanged()
            .Replay(1);
        isValid.Connect().DisposeWith(disposables);
        IsValid = isValid;

        // Connected only after both subscribers are attached, so neither misses the first
        // throttled result.
        validation.Connect().DisposeWith(disposables);
    }

    /// <summary>
    /// Synchronously validate the VM at a user-action boundary (e.g. EndEdit on
    /// a numeric text box) and surface errors immediately, bypassing the
    /// Throttle on the reactive Changed stream. The reactive pipeline still runs in
    /// parallel, so steady-state consumers that observe IsValid keep their
    /// Throttle-paced view; only the on-screen error UI gets the snappier sync
    /// answer when specific call sites invoke this helper.
    /// </summary>
    protected void Validate<T>(IValidator<T> validator) where T : ValidatableViewModelBase
    {
        var result = validator.Validate((T)this);
        ApplyValidationResult(result);
    }

    private void ApplyValidationResult(FluentValidation.Results.ValidationResult result)
    {
        // Old keys are captured before clearing so properties whose errors just vanished also
        // raise ErrorsChanged and their error UI clears.
        var oldProps = new HashSet<string>(_errors.Keys);
        _errors.Clear();
        foreach (var error in result.Errors)
        {
            if (!_errors.TryGetValue(error.PropertyName, out var list))
            {
                list = new List<string>();
                _errors[error.PropertyName] = list;
            }
            list.Add(error.ErrorMessage);
        }

        var changedProps = new HashSet<string>(_errors.Keys);
        foreach (var prop in oldProps.Union(changedProps))
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(prop));

        this.RaisePropertyChanged(nameof(HasErrors));
    }
}
