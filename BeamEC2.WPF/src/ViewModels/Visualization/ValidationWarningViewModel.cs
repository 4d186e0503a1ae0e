/*
 * Wraps one validation warning for display, exposing its text, an optional fix command and a
 * dismissed flag.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace BeamEC2.WPF.ViewModels.Visualization
{
    public class ValidationWarningViewModel : ReactiveObject
    {
        Model.ValidationWarning validationWarning;

        public ValidationWarningViewModel(Model.ValidationWarning validationWarning)
        {
            this.validationWarning = validationWarning;

            // A warning without a fix action gets a no-op command, so FixCommand is never null and
            // the view hides the button via IsFixButtonVisible.
            this.FixCommand = ReactiveCommand
                .Create(validationWarning.fixAction ?? (() => { }));
        }

        public ReactiveCommand<Unit, Unit> FixCommand { get; }

        public bool IsFixButtonVisible => validationWarning.fixAction is not null;

        public string Warning => validationWarning.Warning;

        /// <summary>
        /// Dismissal is stored only in this view model and is never written back to the wrapped
        /// warning.
        /// </summary>
        [Reactive] public bool IsDismissed { get; set; } = false;
    }
}
