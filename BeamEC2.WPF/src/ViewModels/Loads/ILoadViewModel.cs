using BeamEC2.Core.Domain.Loads;

namespace BeamEC2.WPF.ViewModels.Loads;

/// <summary>
/// A load row whose position is entered in one of the four coordinate modes.
/// </summary>
public interface ILoadViewModel
{
    LoadCoordinates LoadCoordinates { get; }
}

/// <summary>
/// A load spread over a length of the beam.
/// </summary>
public interface IDistributedLoadViewModel : ILoadViewModel;
