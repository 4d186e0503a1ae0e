/*
 * Wraps a reinforcement steel quality for selection in the view, exposing it with its name.
 */
using BeamEC2.Core.Material.Concrete;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;

namespace BeamEC2.WPF.ViewModels.Material;

public class SteelViewModel : ViewModelBase
{
    public SteelViewModel(IReinforcementQuality steel) : base("")
    {
        Steel = steel;
        // The name is copied once here, so later changes to the steel's name are not reflected.
        Name = steel.Name;
    }

    public string Name { get; }
    public IReinforcementQuality Steel { get; }
}
