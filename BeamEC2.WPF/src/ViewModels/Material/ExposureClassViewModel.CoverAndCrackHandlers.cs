using System.Reactive.Disposables;
using System.Reactive.Linq;

using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Localization;
using BeamEC2.Model.Service;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using UnitsNet;

using Model.Extension;


namespace BeamEC2.WPF.ViewModels.Material;
/// <summary>
/// Represents the view model associated with an Exposure Class.
/// </summary>
public partial class ExposureClassViewModel : ViewModelBase
{
    private sealed partial class ManualEntryHandlers
    {
        /// <summary>
        /// Applies a manually entered minimum concrete cover to the lower edge.
        /// </summary>
        /// <param name="value">The cover in the current length unit.</param>
        internal void OnMinimumConcreteCoverLowerEdgeChanged(double value)
        {
            // Update the minimum concrete cover
            latestManualMinimumConcreteCover_LowerEdge = Length.From(value, viewModel._settingsService.LengthUnit);
            // The `with` expression copies the lower edge's current user-defined parameters and
            // replaces only the minimum cover, so the crack safety factor and maximum crack width
            // already set on that edge are kept.
            viewModel.ModelService.RefreshModel(concreteMaterial:
                viewModel.ModelService.BeamModel.ConcreteMaterial.UpdateWith(exposureClassUserdefParams_LowerEdge: viewModel.ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with { MinimumCover = latestManualMinimumConcreteCover_LowerEdge }));
        }

        /// <summary>
        /// Applies a manually entered minimum concrete cover to the sides.
        /// </summary>
        /// <param name="value">The cover in the current length unit.</param>
        internal void OnMinimumConcreteCoverSideChanged(double value)
        {
            // The value is read in whatever length unit the settings hold at the time of the
            // change, so the same number means a different cover after the unit is switched; the
            // Length keeps its unit, so later conversions stay correct.
            latestManualMinimumConcreteCoverSide = Length.From(value, viewModel._settingsService.LengthUnit);
            // Unlike the edge values, the side cover is passed to UpdateWith directly rather than
            // through an edge's user-defined parameters.
            viewModel.ModelService.RefreshModel(
                concreteMaterial: viewModel.ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    minimumConcreteCoverSide: latestManualMinimumConcreteCoverSide));
        }

        /// <summary>
        /// Applies a manually entered crack safety factor to the upper edge.
        /// </summary>
        /// <param name="value">The crack safety factor.</param>
        internal void OnCrackSafetyUpperEdgeChanged(double value)
        {
            // The factor is a plain number with no unit, so it is stored as given.
            latestManualCrackSafety_UpperEdge = value;
            // Only the upper edge parameters are replaced; the lower edge is left untouched.
            viewModel.ModelService.RefreshModel(concreteMaterial:
                viewModel.ModelService.BeamModel.ConcreteMaterial.UpdateWith(exposureClassUserdefParams_UpperEdge: viewModel.ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_UpperEdge with { CrackSafetyFactor = latestManualCrackSafety_UpperEdge }));
        }

        /// <summary>
        /// Applies a manually entered crack safety factor to the lower edge.
        /// </summary>
        /// <param name="value">The crack safety factor.</param>
        internal void OnCrackSafetyLowerEdgeChanged(double value)
        {
            latestManualCrackSafety_LowerEdge = value;
            viewModel.ModelService.RefreshModel(concreteMaterial:
                viewModel.ModelService.BeamModel.ConcreteMaterial.UpdateWith(exposureClassUserdefParams_LowerEdge: viewModel.ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with { CrackSafetyFactor = latestManualCrackSafety_LowerEdge }));
        }

        /// <summary>
        /// Applies a manually entered maximum crack width to both the upper and the lower edge.
        /// </summary>
        /// <param name="value">The crack width in the current length unit.</param>
        internal void OnMaximumCrackWidthChanged(double value)
        {
            // The same entered value is converted twice so each edge keeps its own stored width;
            // both are built from the current length unit, so they always hold equal values.
            latestManualMaximumCrackWidth_UpperEdge = Length.From(value, viewModel._settingsService.LengthUnit);
            latestManualMaximumCrackWidth_LowerEdge = Length.From(value, viewModel._settingsService.LengthUnit);
            // Both edges are updated in one RefreshModel call, so the model is refreshed once
            // instead of once per edge.
            viewModel.ModelService.RefreshModel(concreteMaterial:
                viewModel.ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    exposureClassUserdefParams_UpperEdge: viewModel.ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_UpperEdge with { MaximumCrackWidth = latestManualMaximumCrackWidth_UpperEdge },
                    exposureClassUserdefParams_LowerEdge: viewModel.ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with { MaximumCrackWidth = latestManualMaximumCrackWidth_LowerEdge }));
        }
    }
}
