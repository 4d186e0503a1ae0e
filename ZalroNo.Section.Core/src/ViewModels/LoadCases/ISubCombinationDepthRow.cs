using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>A design-force row view belonging to one combination's expanded tree: used to update one sub-combination row's displayed depth.</summary>
internal interface ISubCombinationDepthRow : IReactiveObject
{
    /// <summary>
    /// Raised under the IDesignForceRow name so that bindings to Depth refresh.
    /// </summary>
    void RaiseDepthChanged() => this.RaisePropertyChanged(nameof(IDesignForceRow.Depth));
}
