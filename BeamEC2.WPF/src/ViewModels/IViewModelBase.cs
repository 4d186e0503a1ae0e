namespace BeamEC2.WPF.ViewModels;

/// <summary>
/// A view model the drawings bind their text boxes to.
/// </summary>
public interface IViewModelBase;
