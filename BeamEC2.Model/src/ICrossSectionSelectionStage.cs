using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Model.Factories;
using UnitsNet;

namespace BeamEC2.Model
{
    /// <summary>
    /// Each section option moves the builder on to material selection, so the section has to be
    /// chosen before the concrete.
    /// </summary>
    public interface ICrossSectionSelectionStage
    {
        /// <summary>
        /// Selects a slab section for the beam model.
        /// </summary>
        /// <param name="height">Height of the slab section</param>
        IMaterialSelectionStage WithSlabSection(Length height);

        /// <summary>
        /// Selects a rectangular section for the beam model.
        /// </summary>
        /// <param name="webWidth">Width of the rectangle section</param>
        /// <param name="height">Height of the rectangle section</param>
        IMaterialSelectionStage WithRectangularSection(Length webWidth, Length height);

        /// <summary>
        /// Selects a rectangular section for the beam model, but defers the height calculation.
        /// </summary>
        /// <param name="webWidth">Width of the rectangle section</param>
        IMaterialSelectionStage WithRectangularSection_CalculateHeight(Length webWidth);

        /// <summary>
        /// Selects a T-section for the beam model.
        /// </summary>
        IMaterialSelectionStage WithTSection(Length webWidth, Length height, Length flangeThickness, Length flangeWidth);
    }
}
