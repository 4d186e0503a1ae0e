/*
 * Abstract base for combination view models: it adds a reactive IsExpanderExpanded flag and passes
 * an empty string to the base constructor.
 */
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using ReactiveUI.Fody.Helpers;
namespace BeamEC2.WPF.ViewModels
{
    public abstract class LoadCombinationViewModelBase : ViewModelBase
    {
        protected LoadCombinationViewModelBase() : base(string.Empty)
        {
        }

        [Reactive]
        public bool IsExpanderExpanded { get; set; }
    }
}
