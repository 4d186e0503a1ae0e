using BeamEC2.Core.Interfaces.CrossSection;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

/// <summary>
/// An editor of one section shape: the section it holds and what the drawing needs of it.
/// </summary>
public interface ICrossSectionViewModel<out T> : IViewModelBase where T : IConcreteSection
{
    T CrossSection { get; }

    CSDrawingInfo DrawingInfo { get; }
}
