/*
 * Base for view models that validate themselves with a FluentValidation validator and report
 * errors to WPF through INotifyDataErrorInfo. RaiseValidation validates the whole object, stores
 * the failures, updates HasErrors and IsValid, and raises ErrorsChanged for every affected
 * property. GetErrors then serves the stored failures by property name.
 */
using FluentValidation;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels
{
    public abstract class ValidatableViewModelBase : ViewModelBase, INotifyDataErrorInfo
    {
        private IReadOnlyCollection<ValidationFailure> _errors = [];

        protected readonly IValidator _validator;

        protected readonly IObservable<bool> isValid;

        protected ValidatableViewModelBase(IValidator validator, string title = "") : base(title)
        {
            _validator = validator;

            // WhenAnyValue emits the current IsValid at once. Skip(1) drops that value and
            // StartWith(false) replaces it, so the stream starts false and then emits !HasErrors
            // after each IsValid change.
            isValid = this.WhenAnyValue(x => x.IsValid)
                .Skip(1)
                .Select(_ => !HasErrors)
                .StartWith(false);
        }

        [Reactive] public bool HasErrors { get; set; } = false;

        [Reactive] public bool IsValid { get; set; } = false;

        public IEnumerable GetErrors(string propertyName) => _errors.Where(x => x.PropertyName == propertyName);

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// The whole object is validated whatever propertyName is; the name only ensures that
        /// property gets an ErrorsChanged event.
        /// </summary>
        protected ValidationResult RaiseValidation(string propertyName)
        {
            // 1. Prepare the validation context specifying the entity to be validated.
            var context = new ValidationContext<ValidatableViewModelBase>(this);

            // 2. Get validation results.
            var results = _validator.Validate(context);

            // The old failures are kept so that properties whose errors have just cleared are
            // notified as well.
            var previousErrors = _errors;
            _errors = results.Errors;

            // HasErrors is set before IsValid so that the isValid stream, triggered by IsValid,
            // reads the updated HasErrors.
            HasErrors = results.Errors.Count > 0;
            IsValid = results.IsValid;

            // 3. Raise the ErrorsChanged event for any properties that were affected.
            foreach (var single in
                previousErrors
                    .Concat(results.Errors)
                    .Select(error => error.PropertyName)
                    .Append(propertyName)
                    .Distinct())

            {
                // For example, with old errors on Width, new errors on Depth and a call for
                // Height, one event each is raised for Width, Depth and Height.
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(single));
            }

            return results;
        }
    }
}
